/*
 * Finds the grid location mark at a distance along a beam built from chained members. The
 * distance, given in metres, is converted with Units.m2ft and walked through the member lengths in
 * node order. This locates a point on one member's analytical line, a small square is built around
 * that point, and the mark lookup is left to BeamDesignBusiness. Any failure yields an empty
 * string.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using static BrareRio.Analysis.BuildingGraph;
using BrareRio.DBUtils;
using BrareRio.Analysis.UI;
using BrareRio.Utils;
using Units = BrareRio.Utils.Units;

namespace BrareRio.Analysis {
    public class BeamDesignDataModelBusiness : IBeamDesignDataModelBusiness {
        private Document _doc;
        private IEnumerable<Node> _beamNodes;

        public BeamDesignDataModelBusiness(Document doc, IEnumerable<Node> nodes) {
            if (null == doc || null == nodes) {
                throw new ArgumentNullException();
            }

            _doc = doc;
            _beamNodes = nodes;
        }

        public string GetGridLocationMark(double s, double snapwidth) {
            try {
                double trav = Units.m2ft(s);
                double snw = Units.m2ft(snapwidth);
                double j = 0;
                XYZ pos = null;

                // Nodes whose member is not a StructuralLineMember add no length and are passed
                // over.
                foreach (Node nd in _beamNodes) {
                    var st = nd.StructuralMember as StructuralLineMember;
                    if (null != st) {
                        j += st.Length;
                        if (trav <= j) {
                            var elem = _doc.GetElement(nd.Member);
                            var anamodel = (elem as FamilyInstance)?.GetAnalyticalModel();
                            var line = anamodel?.GetCurve() as Line;
                            if (null != line) {
                                // Example: member lengths 10 and 6 with trav 13 pass the first (j
                                // = 10) and stop at the second (j = 16), giving 6 - 16 + 13 = 3
                                // from that line's start point. A distance past the total length,
                                // or a curve that is not a Line, leaves pos null and the method
                                // returns empty.
                                pos = line.GetEndPoint(0) + line.Direction * (st.Length - j + trav);
                            }
                            break;
                        }
                    }
                }

                if (null != pos) {
                    // The box reaches snapwidth to each side in X and Y but has zero height at the
                    // point's Z.
                    BoundingBox bbox = new BoundingBox();
                    bbox.Min = new XYZ(pos.X - snw, pos.Y - snw, pos.Z);
                    bbox.Max = new XYZ(pos.X + snw, pos.Y + snw, pos.Z);

                    return BeamDesignBusiness.GetGridLocationMark(_doc, bbox);
                }
            }
            catch (Exception) {
            }
            return string.Empty;
        }
    }
}
