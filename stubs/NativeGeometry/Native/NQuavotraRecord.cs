// Stand-in for the maker's native geometry library (a horizontal alignment element record, CDB_GAXD_QUAVOTRA): not the maker's code, written from the callers.
namespace BrareRio.Geometry.Native
{
  /// <summary>
  /// One element of the plan layout: kind (id1: 0 line, 1 arc, 2 clothoid, 3 Bloss, 4 sine,
  /// 5 cosine transition), number (id2), start station, length, start and end radius (0 = straight,
  /// positive turns left), start point and start direction.
  /// </summary>
  internal sealed class NQuavotraRecord
  {
    public const int Line = 0, Arc = 1, Clothoid = 2, Bloss = 3, Sinus = 4, Cosinus = 5;

    public int id1, id2;
    public double station;
    public double[] length = new double[1];
    public double[] radius = new double[2];
    public double[] xyz = new double[3];
    public double[] dir = new double[3];

    public double Length => length.Length > 0 ? length[0] : 0;
    public double R1 => radius.Length > 0 ? radius[0] : 0;
    public double R2 => radius.Length > 1 ? radius[1] : R1;
  }
}
