using Autodesk.Revit.DB;
using BrareRio.Revit.VisualizationFramework;
using System.Collections.Generic;
using Autodesk.Revit.DB.Analysis;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Shows result values along curves in an analysis view, using one value per measurement point.
    /// </summary>
    public class AvfSlabDisplayManager : AvfManager
    {
        public AvfSlabDisplayManager(Document doc)
            : base(doc, 1, false)
        { }

        public AvfSlabDisplayManager(Document doc, View view)
            : base(doc, 1, view, false)
        { }

        #region Display Styles

        /// <summary>
        /// Makes sure the curve style exists; the same name and 0 to 99 range are requested again
        /// when a curve is drawn.
        /// </summary>
        public void CreateDefaultDisplayStyles()
        {
            using (Transaction display_style_tr = new Transaction(m_revitDocument, "Create display styles"))
            {
                display_style_tr.Start();

                var current_display_style = GetDisplayStyle("ELBENOR_Curve_" + DisplayType.ColorFillByPoints_.ToString(),
                    DisplayType.ColorFillByPoints_, 0, 99);

                display_style_tr.Commit();
            }
        }

        #endregion

        #region SpacialField

        /// <summary>
        /// Draws one curve in the spatial field, with values rising from 0 at the start to 1 at the
        /// end; always returns true.
        /// </summary>
        public bool CreateInSpacialField(Curve curve)
        {
            // Collect information needed to create an AnalysisResultSchema schema
            XYZ x_axis = new XYZ(0, 1, 0);

            // Set the transform, which is the local-to-Project transform for constructing data
            // For this example we use the identity transform, which is the unit transform
            // The coordinates of the input data is aligned with the Project coordinates
            Transform transform = Transform.Identity;

            // The returned value is the primitive index that the update below must use.
            int valuesPerDomainPoint = m_sFieldManager.AddSpatialFieldPrimitive(curve, transform);

            // Specify domain points and field values at those points
            // Data and geometric coordinates are specified before constructing the mesh

            // Add domain points at curve


            double para_start = curve.GetEndParameter(0);
            // The curve is sampled at evenly spaced fractions of its parameter range, from its
            // start to its end.
            double para_end = curve.GetEndParameter(1);
            List<double> parameters = new List<double>();

            // The loop steps by 0.1 in floating point, so the sum can pass 1.0 just before the
            // end, and the last point may be 0.9 rather than 1.0.
            for (double dCoeff = 0; dCoeff <= 1.0; dCoeff += 0.1)
            {
                parameters.Add((1.0 - dCoeff) * para_start + dCoeff * para_end);
            }

            var domainPointsByParam = new FieldDomainPointsByParameter(parameters);

            // Add measured data
            List<ValueAtPoint> valueslist = new List<ValueAtPoint>();

            // This uses the same stepping as the parameter loop, so both lists have the same
            // length, as the field update requires.
            for (double dCoeff = 0; dCoeff <= 1.0; dCoeff += 0.1)
            {
                valueslist.Add(new ValueAtPoint(new List<double>() { dCoeff }));
            }

            FieldValues valuesAtParams = new FieldValues(valueslist, x_axis);

            // The style is looked up by the same name as the default, so it matches a style made
            // in advance.
            AnalysisDisplayStyle curveStyle = GetDisplayStyle("ELBENOR_Curve_" + DisplayType.ColorFillByPoints_.ToString(),
                DisplayType.ColorFillByPoints_, 0, 99);
            // The schema is looked up or created under the name "ELBENOR_Curve" and tied to this
            // style.
            int curveSchemaIndex = resultsSchemaIndex("ELBENOR_Curve", curveStyle.Id, true);

            // Update the field values
            m_sFieldManager.UpdateSpatialFieldPrimitive(valuesPerDomainPoint, domainPointsByParam, valuesAtParams, curveSchemaIndex);
            return true;
        }

        #endregion
    }
}
