using AlvoTro.Utility;

namespace GarviNex.Launcher;

/// <summary>
/// A version of GarviNex: the URL (or absolute path) of its package file, e.g.
/// ".../versions/release/GarviNex-1.2.3.tar.gz". The number is read from the file name, the
/// channel is the folder the file is in.
/// </summary>
public class QUAREBEXVersion
{
    public Uri Url { get; }
    public Version? Version { get; }
    public string Channel { get; }

    public QUAREBEXVersion(Uri url)
    {
        Url = url;
        var segments = url.Segments;
        // Only the file name: a host, port or folder can hold numbers too.
        Version = VersionHelper.ExtractVersion(Uri.UnescapeDataString(segments.Last()));
        Channel = segments.Length > 2 ? Uri.UnescapeDataString(segments[^2].TrimEnd('/')) : "";
    }

    /// <summary>Null when the string is no URL or its file name holds no version.</summary>
    public static QUAREBEXVersion? FromUrlString(string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            return null;
        var version = new QUAREBEXVersion(uri);
        return version.Version == null ? null : version;
    }

    public static bool operator <(QUAREBEXVersion a, QUAREBEXVersion b) => a.Version < b.Version;
    public static bool operator >(QUAREBEXVersion a, QUAREBEXVersion b) => a.Version > b.Version;

    public override string ToString() => Url.ToString();
}
