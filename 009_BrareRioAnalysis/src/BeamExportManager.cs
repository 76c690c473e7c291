using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis.Exportables;
using BrareRio.Analysis.Properties;
using System;
using System.Collections.Generic;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Turns a structural family instance (beam, column, brace) into its structural line: the
    /// analytical curve, the line properties and the section geometry at both ends.
    /// </summary>
    internal static class BeamExportManager
    {
        /// <summary>
        /// Returns the structural line of the instance, or an empty list when it is not a frame
        /// member, has no single analytical curve or no line properties. Without a section
        /// geometry the line is still returned; it is then written without section.
        /// </summary>
        public static IList<IExportable> createExportables(FamilyInstance instance,
                                                            PropertyManager property_manager,
                                                            StructuralNumberProvider sIdProvider)
        {
            List<IExportable> ex = new List<IExportable>();
            if (instance.StructuralType != StructuralType.Beam &&
                instance.StructuralType != StructuralType.Column &&
                instance.StructuralType != StructuralType.Brace)
            {
                return ex;
            }

            AnalyticalModel am = instance.GetAnalyticalModel();
            if (am == null || !am.IsSingleCurve())
            {
                return ex;
            }

            ESLineProperties props = property_manager.getProperties(instance) as ESLineProperties;
            if (props == null)
            {
                return ex;
            }

            // Id 0 marks properties without a structural line number yet.
            if (props.Id == 0)
            {
                props.Id = sIdProvider.GetStructuralLineId(am.Id);
            }

            StructuralLine line = new StructuralLine(instance, am.GetCurve(), props);

            SectionGeometryExtractor.ExtractionResult sections = SectionGeometryExtractor.ExtractSectionGeometry(instance);
            if (sections.IsValid)
            {
                // No T-beam plate: thickness and width 0.
                line.SetSectionProperties(sections.SectionStart, sections.SectionEnd, new double[] { 0.0, 0.0 });
            }
            else
            {
                Application.Instance.logWarning("No section geometry of structural line: " + sections.State, instance);
            }

            ex.Add(line);
            return ex;
        }
    }
}
