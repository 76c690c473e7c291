// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.LinearResultType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.ResultsBuilder
{
    /// <summary>Result kinds of bar elements.</summary>
    public enum LinearResultType
    {
        UX = 1,
        UY,
        UZ,
        RX,
        RY,
        RZ,
        NormalForceAtEnd,
        TransverseShearYAtEnd,
        TransverseShearZAtEnd,
        TorsionalMomentAtEnd,
        BendingMomentYAtEnd,
        BendingMomentZAtEnd,
        SupportForceXAtEnd,
        SupportForceYAtEnd,
        SupportForceZAtEnd,
        SupportMomentXAtEnd,
        SupportMomentYAtEnd,
        SupportMomentZAtEnd,
        Main,
        AsMax,
        LongiC,
        ReqTransv,
        MinLongiSurface,
        TopCoverLongitudinal,
        TopCoverTransverse,
        BottomCoverLongitudinal,
        BottomCoverTransverse,
        TransverseDensity
    }
}
