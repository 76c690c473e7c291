using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Units = BrareRio.Utils.Units;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Geometry helpers of the result readers: result positions (metres, from the CDB) to Revit
    /// points (feet), and the analytical face or curve (with its reference) results are drawn on.
    /// </summary>
    public static class ResultsHelper
    {
        public static XYZ ToRvtPoint(BrareRio.Analysis.Data.Point point)
        {
            return new XYZ(point.X, point.Y, point.Z);
        }

        public static XYZ M2Feet(XYZ point)
        {
            return new XYZ(Units.m2ft(point.X), Units.m2ft(point.Y), Units.m2ft(point.Z));
        }

        public static XYZ Feet2Meter(XYZ point)
        {
            return new XYZ(Units.ft2m(point.X), Units.ft2m(point.Y), Units.ft2m(point.Z));
        }

        /// <summary>The first face of the element's analytical surface, or null.</summary>
        public static Face GetFace(Element element)
        {
            var geometry = element?.GetAnalyticalModel()?.get_Geometry(new Options { ComputeReferences = true });
            if (geometry == null)
                return null;
            foreach (var obj in geometry)
            {
                if (obj is Face face)
                    return face;
                if (obj is Solid solid)
                    foreach (Face solidFace in solid.Faces)
                        return solidFace;
            }
            return null;
        }

        /// <summary>The single curve of an analytical model and its reference; false when there is none.</summary>
        public static bool GetCurveWithReference(AnalyticalModel analyticalModel, out Curve curve, out Reference reference)
        {
            curve = null;
            reference = null;
            if (analyticalModel == null || !analyticalModel.IsSingleCurve())
                return false;
            curve = analyticalModel.GetCurve();
            reference = curve.Reference ?? new Reference(analyticalModel);
            return true;
        }
    }
}
