// Stand-in for the Revit API (Autodesk.Revit.DB.DirectContext3D.IndexStreamLine): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB.DirectContext3D
{
    public class IndexStreamLine : IDisposable
    {
        private readonly IndexBuffer _buffer;

        internal IndexStreamLine(IndexBuffer buffer)
        {
            _buffer = buffer;
        }

        public void AddLine(IndexLine index)
        {
            _buffer.Write(index.Index0, index.Index1);
        }

        public void Dispose()
        {
        }
    }
}
