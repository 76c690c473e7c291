// Stand-in for the Revit API (Autodesk.Revit.DB.DirectContext3D.VertexStreamPositionNormal): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB.DirectContext3D
{
    public class VertexStreamPositionNormal : IDisposable
    {
        private readonly VertexBuffer _buffer;

        internal VertexStreamPositionNormal(VertexBuffer buffer)
        {
            _buffer = buffer;
        }

        public void AddVertex(VertexPositionNormal vertex)
        {
            _buffer.Write((float)vertex.Position.X, (float)vertex.Position.Y, (float)vertex.Position.Z, (float)vertex.Normal.X, (float)vertex.Normal.Y, (float)vertex.Normal.Z);
        }

        public void Dispose()
        {
        }
    }
}
