// Stand-in for the maker's native geometry library (the native scalar function base): not the maker's code, written from the callers.
using System.Collections.Generic;

namespace BrareRio.Geometry.Native
{
  internal abstract class NScalarFunction
  {
    public string name = "";
    public abstract NInterval XRange { get; }
    public abstract double Eval(double x);
    /// <summary>Points (x, f(x)); ns points per piece of the function.</summary>
    public abstract List<V2> Polygon(int ns);
  }
}
