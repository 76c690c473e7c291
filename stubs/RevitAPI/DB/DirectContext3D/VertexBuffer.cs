// Stand-in for the Revit API (Autodesk.Revit.DB.DirectContext3D.VertexBuffer): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB.DirectContext3D
{
    /// <summary>Holds the floats written through its vertex streams while it is mapped.</summary>
    public class VertexBuffer : IDisposable
    {
        private float[] _data;

        public VertexBuffer(int sizeInFloats)
        {
            _data = new float[sizeInFloats];
        }

        public bool IsMapped { get; private set; }

        /// <summary>Number of floats written since the last Map.</summary>
        public int WrittenFloats { get; internal set; }

        public float[] Data => _data;

        public void Map(int sizeInFloats)
        {
            if (sizeInFloats > _data.Length)
                throw new ArgumentException("Map size exceeds the buffer size.");
            IsMapped = true;
            WrittenFloats = 0;
        }

        public void Unmap() => IsMapped = false;

        public VertexStreamPosition GetVertexStreamPosition() => new VertexStreamPosition(this);

        public VertexStreamPositionNormal GetVertexStreamPositionNormal() => new VertexStreamPositionNormal(this);

        internal void Write(params float[] values)
        {
            if (!IsMapped)
                throw new InvalidOperationException("The vertex buffer is not mapped.");
            if (WrittenFloats + values.Length > _data.Length)
                throw new InvalidOperationException("The vertex buffer is full.");
            Array.Copy(values, 0, _data, WrittenFloats, values.Length);
            WrittenFloats += values.Length;
        }

        public void Dispose() => _data = null;
    }
}
