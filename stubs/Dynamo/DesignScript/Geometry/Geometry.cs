// Stand-in for Dynamo (Autodesk.DesignScript.Geometry.Geometry): not Dynamo's code, written from the nodes' use.
using System;

namespace Autodesk.DesignScript.Geometry
{
    /// <summary>Base of the geometry the nodes hand back; holds no native resource.</summary>
    public abstract class Geometry : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
