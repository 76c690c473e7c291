// Stand-in for the maker's native geometry library (a native parameter interval): not the maker's code, written from the callers.
namespace BrareRio.Geometry.Native
{
  internal sealed class NInterval
  {
    public double t0, t1;
    public NInterval() { }
    public NInterval(double t0, double t1) { this.t0 = t0; this.t1 = t1; }
    public double Length => t1 - t0;
  }
}
