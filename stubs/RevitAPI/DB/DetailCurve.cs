// Stand-in for the Revit API (Autodesk.Revit.DB.DetailCurve): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>A curve drawn in one view only.</summary>
    public class DetailCurve : CurveElement
    {
        public DetailCurve(View view, Curve curve) : base(curve, null)
        {
            OwnerViewId = view?.Id ?? ElementId.InvalidElementId;
        }

        public ElementId OwnerViewId { get; }
    }
}
