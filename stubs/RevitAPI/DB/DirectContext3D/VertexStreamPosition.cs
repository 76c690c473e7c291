// Stand-in for the Revit API (Autodesk.Revit.DB.DirectContext3D.VertexStreamPosition): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB.DirectContext3D
{
    public class VertexStreamPosition : IDisposable
    {
        private readonly VertexBuffer _buffer;

        internal VertexStreamPosition(VertexBuffer buffer)
        {
            _buffer = buffer;
        }

        public void AddVertex(VertexPosition vertex)
        {
            _buffer.Write((float)vertex.Position.X, (float)vertex.Position.Y, (float)vertex.Position.Z);
        }

        public void Dispose()
        {
        }
    }
}
