using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace GarviNex.Tests;

/// <summary>
/// The server stand-in (stubs/RepositoryServer, copied to the test output as RepositoryServer.dll)
/// as a process listening on a loopback address.
/// </summary>
public sealed class RepositoryStandIn : IDisposable
{
    private readonly Process _server;

    /// <summary>An address on a loopback port that is free now, e.g. "http://127.0.0.1:40123/".</summary>
    public static string FreeUrl()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
        listener.Stop();
        return url;
    }

    /// <summary>Starts the stand-in on url with its further arguments and waits until it answers.</summary>
    public RepositoryStandIn(string url, params string[] args)
    {
        _server = Process.Start("dotnet", new[] { Path.Join(AppContext.BaseDirectory, "RepositoryServer.dll"), "--urls", url }.Concat(args))!;
        using var client = new HttpClient();
        var until = DateTime.Now.AddSeconds(30);
        while (true)
        {
            try { client.GetAsync(url).Wait(); return; }
            catch (AggregateException) when (DateTime.Now < until && !_server.HasExited) { Thread.Sleep(100); }
        }
    }

    public void Dispose()
    {
        _server.Kill();
        _server.WaitForExit();
    }
}
