// Stand-in for the Revit API (Autodesk.Revit.DB.DesignOption): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>A design option of the model. The stand-in's models have none active.</summary>
    public class DesignOption : Element
    {
        public static ElementId GetActiveDesignOptionId(Document document) => ElementId.InvalidElementId;
    }
}
