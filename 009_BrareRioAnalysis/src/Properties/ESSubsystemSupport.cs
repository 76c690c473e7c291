/*
 * Lists the support stiffness kinds, free, fixed or spring, as an enum nested in a static class.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.DB.Structure;
namespace BrareRio.Analysis.Properties
{
    public static class ESSubsystemSupport
    {
        public enum StiffnessType
        {
            Free,
            Fixed,
            Spring
        };
    }
}
