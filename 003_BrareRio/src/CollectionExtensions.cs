using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio
{
  public static class CollectionExtensions
  {
    /// <summary>Runs the action on each item, in order.</summary>
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
      foreach (T item in source)
        action(item);
    }

    /// <summary>Runs through the sequence, so a lazy one is evaluated.</summary>
    public static void Consume<T>(this IEnumerable<T> source)
    {
      foreach (T item in source)
      {
      }
    }

    public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
    {
      return source == null || !source.Any();
    }

    /// <summary>The first item of each key, in order.</summary>
    public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
    {
      var keys = new HashSet<TKey>();
      foreach (T item in source)
        if (keys.Add(keySelector(item)))
          yield return item;
    }
  }
}
