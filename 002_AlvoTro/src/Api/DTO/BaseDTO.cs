/*
 * Abstract base type shared by every API data transfer class.
 */
namespace AlvoTro.Api.DTO
{
    public abstract class BaseDTO
    {
    }
}
