/*
 * Profile event signature in the SCXML namespace, separate from the Keybinding delegate of the
 * same name.
 */
using System.Xml.Serialization;
using AlvoTro.Utility;
using AlvoTro.Device;
using System.Security.Cryptography;
using AlvoTro.Models;

namespace AlvoTro.SCXML
{
    public delegate void ProfileEventHandler(object sender, ProfileEventArgs args);
}
