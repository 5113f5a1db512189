/*
 * Profile-loaded signature, passing plain EventArgs with no extra data.
 */
using System;

namespace AlvoTro.Keybinding
{
    public delegate void OnProfileLoaded(object sender, System.EventArgs args);
}
