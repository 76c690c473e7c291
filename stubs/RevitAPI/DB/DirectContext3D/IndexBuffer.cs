// Stand-in for the Revit API (Autodesk.Revit.DB.DirectContext3D.IndexBuffer): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB.DirectContext3D
{
    /// <summary>Holds the indices written through its index streams while it is mapped.</summary>
    public class IndexBuffer : IDisposable
    {
        private int[] _data;

        public IndexBuffer(int sizeInShortInts)
        {
            _data = new int[sizeInShortInts];
        }

        public bool IsMapped { get; private set; }

        /// <summary>Number of indices written since the last Map.</summary>
        public int WrittenIndices { get; internal set; }

        public int[] Data => _data;

        public void Map(int sizeInShortInts)
        {
            if (sizeInShortInts > _data.Length)
                throw new ArgumentException("Map size exceeds the buffer size.");
            IsMapped = true;
            WrittenIndices = 0;
        }

        public void Unmap() => IsMapped = false;

        public IndexStreamPoint GetIndexStreamPoint() => new IndexStreamPoint(this);

        public IndexStreamLine GetIndexStreamLine() => new IndexStreamLine(this);

        public IndexStreamTriangle GetIndexStreamTriangle() => new IndexStreamTriangle(this);

        internal void Write(params int[] values)
        {
            if (!IsMapped)
                throw new InvalidOperationException("The index buffer is not mapped.");
            if (WrittenIndices + values.Length > _data.Length)
                throw new InvalidOperationException("The index buffer is full.");
            Array.Copy(values, 0, _data, WrittenIndices, values.Length);
            WrittenIndices += values.Length;
        }

        public void Dispose() => _data = null;
    }
}
