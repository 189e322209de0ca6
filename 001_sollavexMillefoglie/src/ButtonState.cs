/*
 * Bit 0x01 is set in Press and Hold, and bit 0x10 in Hold and Release; the remaining names are
 * aliases of these.
 */
namespace sollavex.Millefoglie
{
    public enum ButtonState
    {
        Free = 0x00,
        Press = 0x01,
        Hold = 0x10 | 0x01,
        Release = 0x10,
        Down = Press,
        Pressed = Release,
        Push = Press,
        Trigger = Press,
        Released = Release
    }
}
