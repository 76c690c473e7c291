// Stand-in for the Revit API (Autodesk.Revit.DB.DirectContext3D.IndexStreamTriangle): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB.DirectContext3D
{
    public class IndexStreamTriangle : IDisposable
    {
        private readonly IndexBuffer _buffer;

        internal IndexStreamTriangle(IndexBuffer buffer)
        {
            _buffer = buffer;
        }

        public void AddTriangle(IndexTriangle index)
        {
            _buffer.Write(index.Index0, index.Index1, index.Index2);
        }

        public void Dispose()
        {
        }
    }
}
