// Stand-in for the native boost adjacency-list graph behind the 002 glue (boost::NativeGraph): not boost's code, written from the callers: the vertices kept per graph object, found by the object's address.
using System;
using System.Collections.Generic;

namespace NativeCdb
{
    public sealed class AdjacencyGraph
    {
        private static readonly Dictionary<IntPtr, AdjacencyGraph> s_graphs = new Dictionary<IntPtr, AdjacencyGraph>();

        private readonly List<List<ulong>> m_adjacent = new List<List<ulong>>(); // adjacency list per vertex

        /// <summary>The graph kept for the native graph object at this address; created on first use.</summary>
        public static unsafe AdjacencyGraph Of(void* graph)
        {
            lock (s_graphs)
            {
                AdjacencyGraph g;
                if (!s_graphs.TryGetValue((IntPtr)graph, out g))
                {
                    g = new AdjacencyGraph();
                    s_graphs[(IntPtr)graph] = g;
                }
                return g;
            }
        }

        /// <summary>Adds a vertex to the graph object at this address and returns its descriptor (0, 1, ...).</summary>
        public static unsafe ulong AddVertex(void* graph)
        {
            AdjacencyGraph g = Of(graph);
            g.m_adjacent.Add(new List<ulong>());
            return (ulong)(g.m_adjacent.Count - 1);
        }

        /// <summary>Drops the graph kept for the object at this address.</summary>
        public static unsafe void DestructGraph(void* graph)
        {
            lock (s_graphs)
                s_graphs.Remove((IntPtr)graph);
        }
    }
}
