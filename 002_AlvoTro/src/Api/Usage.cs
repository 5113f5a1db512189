/*
 * Wraps a payload of any default-constructible type with a session string and a creation time, for
 * JSON serialization.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AlvoTro.Api;

public enum UsageType
{
    Unknown,
    Rebind,
}

public class Usage<T> where T : new()
{
    public DateTime Timestamp { get; set; }

    [JsonPropertyName("session")]
    public string Session { get; set; } = string.Empty;

    public T Data { get; set; } = new();

    public Usage() {
        // This uses local clock time, not UTC.
        Timestamp = DateTime.Now;
    }
}
