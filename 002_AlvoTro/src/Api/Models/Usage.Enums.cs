/*
 * Kinds of usage, with explicit integer values so reordering members leaves them unchanged.
 */
namespace AlvoTro.Api.Models
{
    public enum UsageType : int
    {
        Unknown = 0,
        Rebind = 1
    }
}
