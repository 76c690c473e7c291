/*
 * Declares a per-bar record of two-dimensional reinforcement data: the bar's element id, its
 * curves, a normal and a direction vector, and a dictionary keyed by plate reinforcement type. It
 * also declares a static lookup that returns a new list of such records for an element, and that
 * list comes back empty for any element.
 */
using System.Collections.Generic;

using BrareRio.Revit;
using BrareRio.Revit.Reinforcement;
using Autodesk.Revit.DB;

namespace BrareRio.Analysis.Import
{
    public static class Common
    {
        public struct ReinforcementData2d
        {
            public ElementId barId;
            public List<Curve> aCurves;
            public XYZ normal;
            public XYZ direction;
            public Dictionary<PlateRfcType, ElbenorPair<double, XYZ>> As;
        }

        public static List<ReinforcementData2d> getReinforcementInElement(Element hElement, 
                                                                    double rfcScale=1d, 
                                                                    bool AsInfo = true)
        {
            List<ReinforcementData2d> retVal = new List<ReinforcementData2d>();

            return retVal;
        }
    }


}
