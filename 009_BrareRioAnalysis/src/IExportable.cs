/*
 * Contract for every exported object: a source element, its identifier, a placement transform, and
 * a print method that writes it using the given number format.
 */
using System.IO;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using BrareRio.DBUtils;
using BrareRio.Analysis.Properties;
using Texts = BrareRio.Analysis.Texts.Properties.Resources;

namespace BrareRio.Analysis
{
    public interface IExportable
    {
        ElementIdentifier ElementIdentifier { get; set; }
        Element Element { get; }
        Transform Transform { get; set; }

        bool ExportToSlabSystem { get; set; }

        void print(StreamWriter sr, System.Globalization.NumberFormatInfo nfi);
    }
}
