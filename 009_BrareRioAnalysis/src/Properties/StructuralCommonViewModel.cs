using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Analysis.Common;
using BrareRio.Analysis.Loadcase;
using BrareRio.Structural.Reinforcement;
using BrareRio.Units;
using BrareRio.WPF;
using ItemObject = BrareRio.Analysis.Common.LoadObject;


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
