using AlvoTro.Api.Models;

namespace AlvoTro.Api.Queries;

public class HostedControlProfileQuery
{
    public string SCVersion { get; set; } = "";
    public string? ProfileName { get; set; } = null;

    public int? Limit { get; set; } = null;
    public string? Author { get; set; } = null;

    /// <summary>
    /// Author is not included. Null values give empty parameters, e.g.
    /// "?profileName=&amp;limit=&amp;scVersion=4.5.0"; the values are URL-encoded.
    /// </summary>
    public override string ToString()
    {
        return $"?profileName={Uri.EscapeDataString(ProfileName ?? "")}&limit={Limit}&scVersion={Uri.EscapeDataString(SCVersion)}";
    }
}
