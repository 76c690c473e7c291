// Stand-in for the maker's native geometry library (the native heap behind the proxies' pointers): not the maker's code, written from the callers.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BrareRio.Geometry.Native
{
  /// <summary>
  /// Native objects are plain managed objects; a pointer is a handle into this table. An object
  /// keeps one pointer for its life, so a borrowed pointer to a part (an arc's centre, a poly
  /// curve's segment) is the same pointer each time.
  /// </summary>
  internal static class NativeHeap
  {
    private sealed class RefEq : IEqualityComparer<object>
    {
      public new bool Equals(object a, object b) => ReferenceEquals(a, b);
      public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
    }

    private static readonly Dictionary<IntPtr, object> _objects = new Dictionary<IntPtr, object>();
    private static readonly Dictionary<object, IntPtr> _pointers = new Dictionary<object, IntPtr>(new RefEq());
    private static long _next = 0x1000;

    public static IntPtr Alloc(object o)
    {
      if (o == null)
        return IntPtr.Zero;
      lock (_objects)
      {
        if (_pointers.TryGetValue(o, out IntPtr p))
          return p;
        _next += 16;
        p = new IntPtr(_next);
        _objects[p] = o;
        _pointers[o] = p;
        return p;
      }
    }

    public static object Get(IntPtr p)
    {
      if (p == IntPtr.Zero)
        return null;
      lock (_objects)
      {
        if (_objects.TryGetValue(p, out object o))
          return o;
      }
      throw new InvalidOperationException("Access through a deleted or unknown native pointer.");
    }

    public static T Get<T>(HandleRef h) where T : class
    {
      object o = Get(h.Handle);
      if (o == null)
        throw new ArgumentNullException(typeof(T).Name, "null native object");
      return o as T ?? throw new InvalidCastException("native object is a " + o.GetType().Name + ", not a " + typeof(T).Name);
    }

    public static T GetOrNull<T>(HandleRef h) where T : class => Get(h.Handle) as T;

    public static void Free(HandleRef h)
    {
      lock (_objects)
      {
        if (_objects.TryGetValue(h.Handle, out object o))
        {
          _objects.Remove(h.Handle);
          _pointers.Remove(o);
        }
      }
    }

    /// <summary>A proxy's Dispose: frees the object when the proxy owns it, and clears the proxy's pointer.</summary>
    public static void Release(ref HandleRef h, ref bool own)
    {
      if (h.Handle != IntPtr.Zero)
      {
        if (own)
        {
          own = false;
          Free(h);
        }
        h = new HandleRef(null, IntPtr.Zero);
      }
    }
  }
}
