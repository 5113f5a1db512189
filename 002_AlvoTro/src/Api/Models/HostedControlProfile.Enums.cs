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
        Featured
    }
}
