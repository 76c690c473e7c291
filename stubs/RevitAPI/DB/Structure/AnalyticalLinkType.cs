// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.AnalyticalLinkType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>The type of an analytical link: the fixity of each translation and rotation.</summary>
    public class AnalyticalLinkType : ElementType
    {
        public AnalyticalFixityState TranslationX { get; set; }
        public AnalyticalFixityState TranslationY { get; set; }
        public AnalyticalFixityState TranslationZ { get; set; }
        public AnalyticalFixityState RotationX { get; set; }
        public AnalyticalFixityState RotationY { get; set; }
        public AnalyticalFixityState RotationZ { get; set; }
    }
}
