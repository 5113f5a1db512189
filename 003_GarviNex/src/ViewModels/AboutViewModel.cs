/*
 * Backs the about screen: three commands open fixed external pages in the system browser,
 * VersionNumber reads the executing assembly's informational version, and BuildTime reads a build
 * stamp from a text file next to that assembly through the platform abstraction. The version and
 * build time are recomputed on every property read.
 */
using Avalonia;
using Avalonia.Controls;
using System;
using System.Reactive;
using ReactiveUI;
using System.Numerics;
using System.Runtime.InteropServices;
using AlvoTro.Keybinding;
using AlvoTro.Device;
using AlvoTro.Platform;
using System.Reflection;
using System.Security.AccessControl;
using System.Linq;

namespace GarviNex.ViewModels
{
    public class AboutViewModel : ViewModelBase
    {
        public ReactiveCommand<Unit, Unit> VisitPatreonCommand { get; }
        public ReactiveCommand<Unit, Unit> VisitTrelloCommand { get; } = ReactiveCommand.Create(() => { 
            OpenBrowser("https://trello.example/b/example-board");
        });
        public ReactiveCommand<Unit, Unit> JoinDiscordCommand { get; } = ReactiveCommand.Create(() => {
            OpenBrowser("https://discord.example/example-invite");
        });

        public AboutViewModel(IPlatform platform) : base(platform) {
            VisitPatreonCommand = ReactiveCommand.Create(() => {
                OpenBrowser("https://patreon.example/user?u=0");
            });
        }

        /// <summary>
        /// Picks a launcher per operating system: shell execution on Windows, xdg-open on Linux and
        /// open on macOS. On any other system the call does nothing.
        /// </summary>
        public static void OpenBrowser(string url) {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                System.Diagnostics.Process.Start("xdg-open", url);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                System.Diagnostics.Process.Start("open", url);
            }
        }

        public string VersionNumber {
            get {
                // Takes the first informational version attribute, falling back to "0.0.0" when
                // the assembly carries none.
                string informationalVersion = ((AssemblyInformationalVersionAttribute)Assembly.GetExecutingAssembly()
                    .GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false).FirstOrDefault())?.InformationalVersion ?? "0.0.0";

                // Do some instance trimming on version number since we don't need the git dirty stamp for normal users
                if (informationalVersion.IndexOf("+") != -1)
                {
                    // Everything from the first "+" on is dropped, so "1.4.2+abc123" becomes
                    // "1.4.2".
                    informationalVersion = informationalVersion.Substring(0, informationalVersion.IndexOf("+"));
                }

                // Round-tripping through Version gives a numeric version string, so "1.4.2" comes
                // back as "1.4.2".
                return System.Version.Parse(informationalVersion).ToString();
            }
        }

        public string BuildTime {
            get {
                DateTime buildTime = DateTime.MinValue;

                // build.txt is looked up in the folder of the executing assembly, not the working
                // directory.
                string executablePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string buildTextLocation = System.IO.Path.Join(executablePath, "build.txt");

                if (_platform.FileExists(buildTextLocation))
                {
                    // Splitting on "\n" alone leaves a trailing "\r" on Windows line endings,
                    // which the Trim below removes.
                    string[] buildTextFile = _platform.FileReadAllText(buildTextLocation).Split("\n");
                    // Only the second line holds the timestamp; the first line is ignored.
                    if (buildTextFile.Length >= 2)
                    {
                        string buildString = buildTextFile[1].Trim();

                        try
                        {
                            // A timestamp that cannot be parsed is swallowed by the empty catch
                            // and falls through to the empty result.
                            buildTime = DateTime.Parse(buildString);

                            return buildTime.ToShortDateString() + " " + buildTime.ToShortTimeString();
                        }
                        catch{}
                    }
                }

                // Empty when the file is missing, has fewer than two lines, or its second line is
                // not a date.
                return "";
            }
        }
    }
}
