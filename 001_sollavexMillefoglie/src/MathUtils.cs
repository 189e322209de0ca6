/*
 * Wraps angles to within half a turn of zero, approximates sine and cosine with truncated Taylor
 * series, and exposes one shared Random.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace sollavex.Millefoglie
{
  public static class MathUtils
  {
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float NormalizeAngle(float angle)
    {
      // Keeps only the sign bit of angle and combines it with the bit pattern of 0.5f, giving +0.5
      // or -0.5 with the angle's sign.
      var degree = BitConverter.ToSingle(BitConverter.GetBytes(BitConverter.ToInt32(BitConverter.GetBytes(angle)) & 0x80000000 | 0x3f000000));
      // Subtracts whole turns after rounding half away from zero. Example: 7 / 6.283 = 1.114, plus
      // 0.5 gives 1.614, truncated to 1, so the result is 0.717.
      return angle - (int)(angle * 1 / ((float)(Math.PI * 2)) + degree) * ((float)(Math.PI * 2));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static (float sin, float cos) CalcSinCos(float angle)
    {
      angle = NormalizeAngle(angle);

      // The powers are x², x⁴, x⁶, x⁸, x¹⁰ and x¹², so sine runs to the x¹³ term and cosine to the
      // x¹² term.
      var sq = angle * angle;
      var qb = sq * sq;
      var cb = sq * qb;
      var eq = qb * qb;
      var ec = sq * eq;
      var pc = qb * eq;

      // 1/(2n+1)!
      var sin = angle * (1 - sq /         6 + qb /       120 - cb /        5040 + eq /        362880 - ec /      39916800 + pc /       6227020800);
      // 1/(2n)!
      var cos = 1 - sq /         2 + qb /        24 - cb /         720 + eq /        40320 - ec /       3628800 + pc /        479001600;
      return (sin, cos);
    }

    /// <summary>
    /// All callers share one Random instance, and max is exclusive in every overload.
    /// </summary>
    static Random Random = new Random();
    internal static int GetRandomInt()
    {
      return Random.Next();
    }
    internal static int GetRandomInt(int max)
    {
      return Random.Next(max);
    }
    internal static int GetRandomInt(int min, int max)
    {
      return Random.Next(min, max);
    }
    internal static float GetRandomFloat()
    {
      return (float)Random.NextDouble();
    }
  }
}
