/*
 * Reverses the byte order of 64-, 32- and 16-bit unsigned values by masking each byte and shifting
 * it to its mirrored position.
 */
namespace sollavex.Millefoglie
{
  public static class BitExtensions
  {
    public static ulong Reverse(this ulong value)
    {
      return (value & 0x00000000000000FFUL) << 7 * 8 |
             (value & 0x000000000000FF00UL) << 5 * 8 |
             (value & 0x0000000000FF0000UL) << 3 * 8 |
             (value & 0x00000000FF000000UL) << 1 * 8 |
             (value & 0x000000FF00000000UL) >> 1 * 8 |
             (value & 0x0000FF0000000000UL) >> 3 * 8 |
             (value & 0x00FF000000000000UL) >> 5 * 8 |
             (value & 0xFF00000000000000UL) >> 7 * 8;
    }
    public static uint Reverse(this uint value)
    {
      // Example: 0x11223344 becomes 0x44332211. Multiplication binds tighter than the shift, and
      // the shift tighter than |, so each line moves one byte by 24 or 8 bits.
      return (value & 0x000000FF) << 3 * 8 |
             (value & 0x0000FF00) << 1 * 8 |
             (value & 0x00FF0000) >> 1 * 8 |
             (value & 0xFF000000) >> 3 * 8;
    }
    public static ushort Reverse(this ushort value)
    {
      return (ushort)((value & 0x00FF) << 8 | (value & 0xFF00) >> 8);
    }
  }
}
