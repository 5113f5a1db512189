/*
 * Platform bitmap that exposes only its height and width.
 */
namespace AlvoTro.Platform
{
    public interface IPBitmap
    {
        int Height { get; }
        int Width { get; }
    }
}
