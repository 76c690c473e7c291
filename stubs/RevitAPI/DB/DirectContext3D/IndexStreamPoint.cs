// Stand-in for the Revit API (Autodesk.Revit.DB.DirectContext3D.IndexStreamPoint): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB.DirectContext3D
{
    public class IndexStreamPoint : IDisposable
    {
        private readonly IndexBuffer _buffer;

        internal IndexStreamPoint(IndexBuffer buffer)
        {
            _buffer = buffer;
        }

        public void AddPoint(IndexPoint index)
        {
            _buffer.Write(index.Index);
        }

        public void Dispose()
        {
        }
    }
}
