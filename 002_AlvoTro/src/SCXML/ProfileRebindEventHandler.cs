/*
 * Rebind event signature; a delegate with the same name also exists in Keybinding.
 */
namespace AlvoTro.SCXML
{
    public delegate void ProfileRebindEventHandler(object sender, ProfileRebindEventArgs args);
}
