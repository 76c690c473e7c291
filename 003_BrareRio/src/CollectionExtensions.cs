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

    /// <summary>The items up to and including the first one the predicate holds for.</summary>
    public static IEnumerable<T> TakeUntil<T>(this IEnumerable<T> source, Func<T, bool> predicate)
    {
      foreach (T item in source)
      {
        yield return item;
        if (predicate(item))
          yield break;
      }
    }

    /// <summary>The first item with the smallest key; throws on an empty sequence.</summary>
    public static T MinBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
    {
      Comparer<TKey> comparer = Comparer<TKey>.Default;
      using (IEnumerator<T> e = source.GetEnumerator())
      {
        if (!e.MoveNext())
          throw new InvalidOperationException("Sequence contains no elements");
        T min = e.Current;
        TKey minKey = keySelector(min);
        while (e.MoveNext())
        {
          TKey key = keySelector(e.Current);
          if (comparer.Compare(key, minKey) < 0)
          {
            min = e.Current;
            minKey = key;
          }
        }
        return min;
      }
    }
  }
}
