using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.DB.Structure.StructuralSections;
using BrareRio.Analysis.Setups.Accidentals;
using BrareRio.Analysis.Setups.Restraints;
using BrareRio.Analysis.Setups.Results;

namespace BrareRio.Analysis.Export
{
    /// <summary>
    /// Chooses the exporter that matches a given exportable.
    /// </summary>
    internal interface IExporterFactory
    {
        ExporterBase createExporter(IExportable exportable);
    }
}
