/*
 * Opens an application asset as a stream through Avalonia's AssetLoader and wraps it in an
 * AvaloniaBitmap that also implements IPBitmap. A path that does not start with "avares" is
 * treated as relative to the GarviNex.Shared resources. AvaloniaBitmap gives Width and Height as
 * ints by truncating Avalonia's Size.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;
using AlvoTro.Platform;
using System;
using System.IO;

namespace GarviNex.Platform
{
    internal class AvaloniaAssetManager : IAssetManager
    {
        private const String ASSEMBLYNAME = "GarviNex.Shared";
        public Stream? GetAssetStream(String path)
        {
            Uri? uri;
            if (!path.StartsWith("avares"))
            {
                uri = new Uri("avares://GarviNex.Shared/" + path);
            } else
            {
                uri = new Uri(path);
            }
            return AssetLoader.Open(uri);
        }

        public IPBitmap? GetBitmap(String path)
        {
            Stream? stream = GetAssetStream(path);
            if (stream == null) return null;
            return new AvaloniaBitmap(stream);
        }
    }
    
    public class AvaloniaBitmap : Avalonia.Media.Imaging.Bitmap, IPBitmap
    {
        public AvaloniaBitmap(String filename) : base(filename)
        {
        }

        public AvaloniaBitmap(Stream stream) : base(stream)
        {
        }

        public AvaloniaBitmap(Avalonia.Platform.IBitmapImpl impl) : base(impl)
        {
        }
        public int Height => (int)this.Size.Height;

        public int Width => (int)this.Size.Width;
    }
}
