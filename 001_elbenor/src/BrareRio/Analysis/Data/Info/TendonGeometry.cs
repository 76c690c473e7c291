namespace BrareRio.Analysis.Data.Info
{
    /// <summary>The geometry of a tendon as the model reader returns it: a tendon spline.</summary>
    public class TendonGeometry : TendonSpline
    {
    }
}
