// Stand-in for the maker's native geometry library (a point with a value): not the maker's code, written from the callers.
namespace BrareRio.Geometry.Native
{
  internal sealed class NPoint3dValue
  {
    public V3 first = new V3();
    public double second;
    public NPoint3dValue Copy() => new NPoint3dValue { first = first.Copy(), second = second };
  }
}
