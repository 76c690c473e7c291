/*
 * Opaque fixed-size types that match the native graph and vertex record layouts; a graph is
 * released through its Destruct call.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace boost
{
  [StructLayout(LayoutKind.Sequential, Size = 56)]
  [NativeCppClass]
  internal struct NativeGraph
  {
    private long data;

    public static unsafe void Destruct(NativeGraph* graph)
    {
      Module1.DestructGraph(graph);
    }
  }

  [StructLayout(LayoutKind.Sequential, Size = 40)]
  [NativeCppClass]
  internal struct NativeVertexRecord
  {
    private long data;
  }
}
