/*
 * Returns the element whose selected key is smallest or largest, or default for an empty sequence.
 * Ties keep the earlier element, because the comparisons use <= and >=.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollavex.Millefoglie
{
  public static class LinqExtension
  {
    public static T MinOne<T, U>(this IEnumerable<T> collection, Func<T, U> selector) where U : IComparable<U>
    {
      if (!collection.Any()) return default;
      return collection.Aggregate((e0, e1) => selector(e0).CompareTo(selector(e1)) <= 0 ? e0 : e1);
    }
    public static T MaxOne<T, U>(this IEnumerable<T> collection, Func<T, U> selector) where U : IComparable<U>
    {
      if (!collection.Any()) return default;
      return collection.Aggregate((e0, e1) => selector(e0).CompareTo(selector(e1)) >= 0 ? e0 : e1);
    }
  }
}
