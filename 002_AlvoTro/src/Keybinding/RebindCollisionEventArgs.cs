/*
 * Signature for rebind collision events and the collision states they report.
 */
using AlvoTro.Device;
using AlvoTro.SCXML;

namespace AlvoTro.Keybinding
{
    public delegate void RebindCollisionEventHandler(object sender, RebindCollisionEventArgs args);

    public enum RebindCollisionState
    {
        Unknown,
        Collision,
        Solved
    }
}
