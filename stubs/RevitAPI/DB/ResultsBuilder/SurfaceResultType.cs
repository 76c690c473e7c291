// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.SurfaceResultType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.ResultsBuilder
{
    /// <summary>Result kinds of surface elements (0 is none).</summary>
    public enum SurfaceResultType
    {
        TranslationX = 1,
        TranslationY,
        TranslationZ,
        RotationX,
        RotationY,
        RotationZ,
        NormalForceX,
        NormalForceY,
        NormalForceXY,
        TransverseShearX,
        TransverseShearY,
        BendingMomentX,
        BendingMomentY,
        BendingMomentXY,
        TopMajorAxisRebar,
        TopTransverseRebar,
        BottomMajorAxisRebar,
        BottomTransverseRebar
    }
}
