/*
 * Profile event signatures. AlvoTro.SCXML declares two delegates with the same names, so code that
 * imports both namespaces must qualify them.
 */
using AlvoTro.SCXML;

namespace AlvoTro.Keybinding
{
    public delegate void ProfileChangedEventHandler(object sender, ProfileChangedEventArgs args);
    public delegate void ProfileEventHandler(object sender, ProfileEventArgs args);
    public delegate void ProfileRebindEventHandler(object sender, ProfileRebindEventArgs args);
}
