namespace AlvoTro.Api.Models
{
    /// <summary>
    /// Visibility levels of a hosted profile.
    /// </summary>
    public enum HostedControlProfileVisibility
    {
        Hidden,
        Owner,
        LinkOnly,
        Public,
        Featured,
        // used by the app, no counterpart above
        None,
        Draft,
        Confirmed,
        Preview
    }
}
