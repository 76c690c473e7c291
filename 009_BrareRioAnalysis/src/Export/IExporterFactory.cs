/*
 * Declares a factory contract that maps one exportable item to its exporter.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;

namespace BrareRio.Analysis.Export
{
    internal interface IExporterFactory
    {
        ExporterBase createExporter(IExportable exportable);
    }
}
