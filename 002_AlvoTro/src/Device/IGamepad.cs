/*
 * Gamepad contract with a single member that returns modifiers as an integer array.
 */
namespace AlvoTro.Device
{
    public interface IGamepad
    {
        public int[] GetModifiers();
    }
}
