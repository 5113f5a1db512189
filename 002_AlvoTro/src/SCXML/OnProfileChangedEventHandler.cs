using AlvoTro.Keybinding;

namespace AlvoTro.SCXML
{
    /// <summary>
    /// Handler raised when a profile changes.
    /// </summary>
    public delegate void OnProfileChangedEventHandler(object sender, ProfileChangedEventArgs args);
}
