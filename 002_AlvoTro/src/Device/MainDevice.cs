/*
 * Loads device images from a stream or a file and announces each successful load through a static
 * event that is raised with the shared instance as sender. Load failures are reported to the user
 * instead of being thrown, within the exception types each loader catches.
 */
using System;
using System.IO;
using System.Linq;

namespace AlvoTro.Device
{
    public class MainDevice
    {
        public const string STOCK_FILE_PATH = "Assets/fixed-devices/";

        /// <summary>
        /// Sender passed to DeviceLoaded handlers. It is created once when the type initializes.
        /// </summary>
        public static MainDevice Instance { get; private set; } = new MainDevice();

        /// <summary>
        /// Starts with an empty handler, so raising it with no subscribers does not throw.
        /// </summary>
        public static event OnDeviceLoadedEventHandler DeviceLoaded = delegate { };

        public MainDevice()
        {
        }

        /// <summary>
        /// Handlers run synchronously inside the try. An exception from a handler is therefore
        /// caught and reported as a failed load, as is any exception from parsing. No event is
        /// raised when FromStream returns null.
        /// </summary>
        public static void LoadDeviceFromStream(Stream stream, Uri source)
        {
            try
            {
                DeviceImage? image = null;
                image = DeviceImage.FromStream(stream, source);
                if (image != null)
                {
                    DeviceLoaded(Instance, new DeviceLoadedEventArgs()
                    {
                        DeviceImage = (DeviceImage)image,
                        Source = source
                    });
                }
            }
            catch (Exception ex)
            {
                NotifyUser.Error("Unable to load device from stream", ex);
            }
        }

        /// <summary>
        /// Only IOException is caught and reported. Any other exception from reading, parsing or a
        /// handler reaches the caller. The file is opened from the URI's local path.
        /// </summary>
        public static void LoadDeviceFromFile(Uri path)
        {
            try
            {
                DeviceImage? image = null;
                image = DeviceImage.FromFile(path.LocalPath);
                if (image != null)
                {
                    DeviceLoaded(Instance, new DeviceLoadedEventArgs()
                    {
                        DeviceImage = (DeviceImage)image,
                        Source = path
                    });
                }
            }
            catch (IOException e)
            {
                NotifyUser.Error($"Unable to load device from file {path.AbsolutePath}", e);
            }
        }
        
    }
}
