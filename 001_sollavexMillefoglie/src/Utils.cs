/*
 * Grows an array, keeping its contents, to at least the requested capacity, and returns whether it
 * reallocated.
 */
using System;
using System.Buffers;

namespace sollavex.Millefoglie
{
  internal static class Utils
  {
    internal static bool EnsureArrayCapacity<T>(ref T[] array, int capacity)
    {
      if (array.Length < capacity)
      {
        // Rounds up to a multiple of 64: 100 becomes 163 & ~63, which is 128.
        capacity = (capacity + 0x3f) & ~0x3f;

        var newArray = new T[capacity];
        Array.Copy(array, newArray, array.Length);
        array = newArray;

        return true;
      }
      return false;
    }
  }
}
