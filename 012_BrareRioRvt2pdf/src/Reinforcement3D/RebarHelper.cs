using Autodesk.Revit.DB;

namespace BrareRio.Reinforcement3D
{
    /// <summary>
    /// Reinforcement in the model: the category its bars are in.
    /// </summary>
    public static class RebarHelper
    {
        public static BuiltInCategory RebarBuiltInCategory
        {
            get { return BuiltInCategory.OST_Rebar; }
        }
    }
}
