/*
 * Keyboard counterpart of IGamepad, with the same member but no shared base interface.
 */
namespace AlvoTro.Device
{
    public interface IKeyboard
    {
        public int[] GetModifiers();
    }
}
