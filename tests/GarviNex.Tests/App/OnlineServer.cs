using System.Runtime.CompilerServices;

namespace GarviNex.Tests.App;

/// <summary>
/// The server stand-in for the app's online jobs. Its address is fixed per test process and written
/// into the app's config.xml (RepositoryAddress) before any test starts the app, as a user would point
/// the app at it; the server itself runs while a test class using this fixture runs.
/// </summary>
public sealed class OnlineServer : IDisposable
{
    public static readonly string Url = RepositoryStandIn.FreeUrl();
    private RepositoryStandIn? _server;

    [ModuleInitializer]
    internal static void PointTheAppAtIt()
    {
        // TestApp's user folder: XDG_DATA_HOME/GarviNex.
        var folder = Directory.CreateDirectory(Path.Join(TestApp.Home, "data", "GarviNex")).FullName;
        File.WriteAllText(Path.Join(folder, "config.xml"), $"<Config><Settings><RepositoryAddress>{Url}</RepositoryAddress></Settings></Config>");
    }

    public OnlineServer() => Start();

    /// <summary>Starts the server again (with its seed data) after Stop.</summary>
    public void Start() => _server ??= new RepositoryStandIn(Url);

    public void Stop()
    {
        _server?.Dispose();
        _server = null;
    }

    public void Dispose() => Stop();
}
