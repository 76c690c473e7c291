/*
 * Extends the exportable contract so each item also exposes a Revit load case.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BrareRio.Analysis.Export
{
    internal interface ILoadExportable : IExportable
    {
        LoadCase LoadCase { get; }
    }
}
