// Stand-in for the Revit API (Autodesk.Revit.DB.DirectContext3D.VertexFormat): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB.DirectContext3D
{
    public class VertexFormat : IDisposable
    {
        public VertexFormat(VertexFormatBits bits)
        {
            Bits = bits;
        }

        public VertexFormatBits Bits { get; }

        public void Dispose()
        {
        }
    }
}
