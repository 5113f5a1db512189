/*
 * Asset access by path, returning either a raw stream or a bitmap.
 */
using System.IO;

namespace AlvoTro.Platform
{
    public interface IAssetManager
    {
        Stream GetAssetStream(string path);
        IPBitmap GetBitmap(string path);
    }
}
