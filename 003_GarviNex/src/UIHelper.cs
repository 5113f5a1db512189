using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using AlvoTro.SCXML;
using ReactiveUI;

namespace GarviNex
{
    class UIHelper
    {
        public const string ASSEMBLYNAME = "GarviNex.Shared";
        public static void Show(string message)
        {
            AlvoTro.NotifyUser.Show(message);
        }

        public static void Error(string message, string details = "")
        {
            AlvoTro.NotifyUser.Error(message, details);
        }

        /// <summary>
        /// Picks the NotifyUser overload from what was supplied: the action is passed only together
        /// with link text, so an action given without text is dropped and a plain message is shown.
        /// </summary>
        public static void Success(string message, string? linkText = null, System.Action? linkAction = null)
        {
            if (linkAction != null && linkText != null)
            {
                AlvoTro.NotifyUser.Success(message, linkText, linkAction);
            }
            else if (linkText != null)
            {
                AlvoTro.NotifyUser.Success(message, linkText);
            }
            else
            {
                AlvoTro.NotifyUser.Success(message);
            }
        }

        public static void MessageBox()
        {

        }

        public static void Clear()
        {
            AlvoTro.NotifyUser.Clear();
        }
        public static bool Confirm_YesNo(string message, string title)
        {
            throw new NotImplementedException("Missing Messagebox");
        }
        /// <summary>
        /// Returns to the caller at the first await. The picker offers only XmlFile with a single
        /// selection, and the callback runs later, only when exactly one file was picked;
        /// cancelling never calls it.
        /// </summary>
        public static async void OpenFileDialog(string filter, Action<string> fileSelected)
        {
            var topLevel = Views.MainWindow.GetMainWindow();

            if (topLevel == null)
            {
                throw new Exception("Unable to open file dialog");
            }

            var options = new Avalonia.Platform.Storage.FilePickerOpenOptions()
            {
                AllowMultiple = false,
                FileTypeFilter = new List<Avalonia.Platform.Storage.FilePickerFileType>() { XmlFile }
            };

            var files = await topLevel.StorageProvider.OpenFilePickerAsync(options);

            if (files.Count == 1)
            {
                // LocalPath is the path on disk, with characters such as spaces no longer percent-encoded.
                fileSelected(files[0].Path.LocalPath);
            }
        }

        /// <summary>
        /// As with OpenFileDialog, the callback runs after the picker closes and only when a target
        /// was chosen; a cancelled picker yields null and nothing is called.
        /// </summary>
        public static async void SaveFileDialog(string filter, Action<string> fileSelected)
        {
            var topLevel = Views.MainWindow.GetMainWindow();

            if (topLevel == null)
            {
                throw new Exception("Unable to open file dialog");
            }

            var options = new Avalonia.Platform.Storage.FilePickerSaveOptions()
            {
                FileTypeChoices = new List<Avalonia.Platform.Storage.FilePickerFileType>() { XmlFile }
            };

            var file = await topLevel.StorageProvider.SaveFilePickerAsync(options);

            if (file != null)
            {
                fileSelected(file.Path.LocalPath);
            }
        }

        /// <summary>
        /// One filter described three ways, as glob patterns, Apple uniform type identifiers and a
        /// MIME type, so each platform's picker can apply it.
        /// </summary>
        public static Avalonia.Platform.Storage.FilePickerFileType XmlFile { get; } = new("Xml Files")
        {
            Patterns = new[] { "*.xml" },
            AppleUniformTypeIdentifiers = new[] { "public.content" },
            MimeTypes = new[] { "application/xml" }
        };
        /// <summary>
        /// Eight shared brushes, ordered so that instance number n maps to entry n-1.
        /// </summary>
        private static ISolidColorBrush[] wongColors = new[]
        {
            SolidColorBrush.Parse("#FF0072B2"),
            SolidColorBrush.Parse("#FFE69F00"),
            SolidColorBrush.Parse("#FF009E73"),
            SolidColorBrush.Parse("#FFF0E442"),
            SolidColorBrush.Parse("#FFCC79A7"),
            SolidColorBrush.Parse("#FFCC79A7"),
            SolidColorBrush.Parse("#FFD55E00"),
            SolidColorBrush.Parse("#FF888888"),
        };

        /// <summary>
        /// Type must be one of four lowercase names, matched case-sensitively by the dictionary.
        /// Instance is parsed as a 1-based number: "3" gives index 3 and returns wongColors[2]; a
        /// non-numeric Instance leaves index at 0 and, like anything above 8, falls through to
        /// black.
        /// </summary>
        public static ISolidColorBrush GetColorFromDeviceInstance(DeviceInstance device)
        {
            // device type to colors
            Dictionary<string, ISolidColorBrush[]> typeToColors = new()
            {
                { "keyboard", wongColors },
                { "joystick", wongColors},
                { "mouse", wongColors },
                { "gamepad", wongColors},
            };

            if (typeToColors.ContainsKey(device.Type))
            {
                int index = 0;
                int.TryParse(device.Instance, out index);
                if (index <= typeToColors[device.Type].Length && index > 0)
                {
                    return typeToColors[device.Type][index - 1];
                }
            }
            return Brushes.Black;
        }

        /// <summary>
        /// Same mapping keyed by InterfaceType with an already numeric instance: 1 returns the
        /// first brush, while 0, negatives, values above 8 and other interface types return black.
        /// </summary>
        public static ISolidColorBrush GetColorFromActionRebind(InterfaceType interfaceType, int instance)
        {
            // device type to colors
            Dictionary<InterfaceType, ISolidColorBrush[]> typeToColors = new()
            {
                { InterfaceType.Keyboard, wongColors},
                { InterfaceType.Joystick, wongColors},
                { InterfaceType.Mouse, wongColors },
                { InterfaceType.Gamepad, wongColors},
            };

            if (typeToColors.ContainsKey(interfaceType) && instance <= typeToColors[interfaceType].Length && instance > 0)
            {
                return typeToColors[interfaceType][instance - 1];
            }
            return Brushes.Black;
        }


        public static Bitmap GetBitmapFromAssets(string name)
        {
            return GetBitmap(new Uri("avares://GarviNex.Shared/Assets/" + name));
        }

        public static Bitmap GetBitmap(Uri uri)
        {
            return new Bitmap(GetStream(uri));
        }

        /// <summary>
        /// A rooted path is read from disk; anything else is treated as an asset path and resolved
        /// by GetStream.
        /// </summary>
        public static Bitmap GetBitmap(string path)
        {
            if (System.IO.Path.IsPathRooted(path))
            {
                return new Bitmap(File.OpenRead(path));
            }
            return new Bitmap(GetStream(path));
        }
        public static Stream GetStream(string rawUri)
        {
            Uri uri;
            if (!rawUri.StartsWith("avares"))
            {
                uri = new Uri("avares://GarviNex.Shared/" + rawUri);
            }
            else
            {
                uri = new Uri(rawUri);
            }
            return AssetLoader.Open(uri);
        }
        public static Stream GetStream(Uri uri)
        {
            return AssetLoader.Open(uri);
        }
        /// <summary>
        /// Sizes the buffer from the stream's Length and decodes it as UTF-8; any other encoding
        /// name, even "utf-8", throws NotImplementedException.
        /// </summary>
        public static string ReadAssetAsText(string rawUri, string encoding = "UTF8")
        {
            var stream = GetStream(rawUri);
            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);
            if (encoding == "UTF8")
            {
                return Encoding.UTF8.GetString(bytes);
            }

            throw new NotImplementedException("Only UTF8 text is supported");
        }

        /// <summary>
        /// Windows needs UseShellExecute so the URL goes to its default handler instead of being
        /// run as a program; Linux and macOS pass it to xdg-open and open, and other platforms do
        /// nothing.
        /// </summary>
        public static void OpenBrowser(string url)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                Process.Start("xdg-open", url);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                Process.Start("open", url);
            }
        }
    }
}
