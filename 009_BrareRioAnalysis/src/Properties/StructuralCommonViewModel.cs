using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.WPF;


namespace BrareRio.Analysis.Properties
{
    ///<summary>
    /// View model for Analytical Properties structural controls within Element Properties dialog.
    ///</summary>
    public class StructuralCommonViewModel<T> : StructuralElementViewModelBase where T : Element
    {
        private string _whatamI;

        public StructuralCommonViewModel()
        {
            // Holds the simple name of T. For example, StructuralCommonViewModel<Wall> gives
            // "Wall".
            _whatamI = GetType().GetGenericArguments()[0].Name;
        }
    }
}
