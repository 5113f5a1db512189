/*
 * Exception carrying a message about an invalid model.
 */
namespace AlvoTro.Api.DTO;

public class InvalidModelException : Exception
{
    public InvalidModelException(string error) : base(error)
    {
    }
}
