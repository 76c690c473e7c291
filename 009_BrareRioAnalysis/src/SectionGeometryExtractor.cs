using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using BrareRio.Analysis.Data;

namespace BrareRio.Analysis
{
    // Extracts section data from Revit element using its section geometry (profile or swept profile)
    public static class SectionGeometryExtractor
    {
        public enum ExtractionResultState
        {
            Ok,
            NoAnalyticalModelPresent,
            NoLocationPresent,
            UnableToFindSectionalFace
        }

        public class ExtractionResult
        {
            public ExtractionResultState State;
            public SectionGeometry SectionStart;
            public SectionGeometry SectionEnd;

            public bool IsValid
            {
                get { return State == ExtractionResultState.Ok; }
            }
        }

        /// <summary>
        /// Finds the two planar end faces of the largest solid and turns them into outlines in the
        /// local section system. SectionEnd is set only when a beam's two ends differ.
        /// </summary>
        static public ExtractionResult ExtractSectionGeometry(FamilyInstance fi)
        {
            // test if analytical model exists
            AnalyticalModelStick analyticalModel = fi?.GetAnalyticalModel() as AnalyticalModelStick;
            if (analyticalModel == null)
            {
                return new ExtractionResult { State = ExtractionResultState.NoAnalyticalModelPresent };
            }

            Transform xt_line_1 = null;
            Transform xt_line_2 = null;

            // In this code, elements without a swept profile are handled as columns, and their second
            // end face is never compared.
            bool is_column = !fi.HasSweptProfile();

            // get position on analytical linear curve - in middle for swept profile, at start for prismatics
            if (fi.Location is LocationCurve location_curve)
            {
                if (location_curve?.Curve == null)
                {
                    return new ExtractionResult { State = ExtractionResultState.NoLocationPresent };
                }

                // The section's up direction is taken from the analytical system at mid-length and
                // then re-orthogonalised at each end against the curve tangent.
                Transform loc_xt = analyticalModel.GetLocalCoordinateSystem(0.5);
                if (loc_xt == null)
                {
                    throw new ArgumentNullException();
                }
                // determine local system transformation
                xt_line_1 = location_curve.Curve.ComputeDerivatives(0.0, true);
                // After these steps, X is the curve tangent and Y and Z form a right-handed pair
                // with Z as close to the analytical Z as X allows.
                xt_line_1.BasisX = xt_line_1.BasisX.Normalize();
                xt_line_1.BasisZ = loc_xt.BasisZ;
                xt_line_1.BasisY = xt_line_1.BasisZ.CrossProduct(xt_line_1.BasisX).Normalize();
                xt_line_1.BasisZ = xt_line_1.BasisX.CrossProduct(xt_line_1.BasisY).Normalize();

                xt_line_2 = location_curve.Curve.ComputeDerivatives(1.0, true);
                xt_line_2.BasisX = xt_line_2.BasisX.Normalize();
                xt_line_2.BasisZ = loc_xt.BasisZ;
                xt_line_2.BasisY = xt_line_2.BasisZ.CrossProduct(xt_line_2.BasisX).Normalize();
                xt_line_2.BasisZ = xt_line_2.BasisX.CrossProduct(xt_line_2.BasisY).Normalize();
            }
            // Position on point column (in pointed design direction)
            else if (fi.Location is LocationPoint location_point)
            {
                if (location_point?.Point == null)
                {
                    return new ExtractionResult { State = ExtractionResultState.NoLocationPresent };
                }

                // If structural column/family is designed pointed, it has to be aligned in design direction. - needs to regard local coordinate system first 
                Transform loc_xt = analyticalModel.GetLocalCoordinateSystem(0.0); // local ucs is translated by x/y relative to element origin (pointed in Z) ..
                if (loc_xt == null)
                {
                    throw new ArgumentNullException();
                }

                xt_line_1 = new Transform(loc_xt);
                // Keeps the analytical height but uses the element's own plan position.
                xt_line_1.Origin = new XYZ(location_point.Point.X, location_point.Point.Y, xt_line_1.Origin.Z);  // .. with adjusted location
                // For a point-based column the section normal is always global Z.
                xt_line_1.BasisX = XYZ.BasisZ;
                xt_line_1.BasisY = xt_line_1.BasisZ.CrossProduct(xt_line_1.BasisX).Normalize();
                xt_line_1.BasisZ = xt_line_1.BasisX.CrossProduct(xt_line_1.BasisY).Normalize();

                loc_xt = analyticalModel.GetLocalCoordinateSystem(1.0); // local ucs is translated by x/y relative to element origin (pointed in Z) .. 
                if (loc_xt == null)
                {
                    throw new ArgumentNullException();
                }

                xt_line_2 = new Transform(loc_xt);
                xt_line_2.Origin = new XYZ(location_point.Point.X, location_point.Point.Y, xt_line_2.Origin.Z);  // .. with adjusted location
                xt_line_2.BasisX = XYZ.BasisZ;
                xt_line_2.BasisY = xt_line_2.BasisZ.CrossProduct(xt_line_2.BasisX).Normalize();
                xt_line_2.BasisZ = xt_line_2.BasisX.CrossProduct(xt_line_2.BasisY).Normalize();
            }
            else
            {
                return new ExtractionResult { State = ExtractionResultState.NoLocationPresent };
            }

            // Construct (flattended) UCS for profile// // independent section on fi rotation
            bool b = true;
            // Flips Y and Z together, a turn of 180° about X. Handedness is kept and the section
            // appears upside down, which is why the reinforcement code treats +Z as down.
            if (b)
            {
                xt_line_1.BasisY = xt_line_1.BasisY.Negate();
                xt_line_1.BasisZ = xt_line_1.BasisZ.Negate();
                xt_line_2.BasisY = xt_line_2.BasisY.Negate();
                xt_line_2.BasisZ = xt_line_2.BasisZ.Negate();
            }

            // undo fi rotation to get section shape design always up - section form is independently determined by analytical model only
            Transform xt_inst = fi.GetTransform();
            // Geometry from GetOriginalGeometry is in family coordinates, so the section systems
            // are moved into that space as well.
            Transform inv_xt_inst = xt_inst.Inverse;

            xt_line_1 = inv_xt_inst.Multiply(xt_line_1);
            xt_line_2 = inv_xt_inst.Multiply(xt_line_2);

            Options options = new Options();
            options.ComputeReferences = false; // HACK: otherwise get(Original)Geometry might crash
            options.DetailLevel = ViewDetailLevel.Fine;

            GeometryElement elem_geom = fi.GetOriginalGeometry(options);

            PlanarFace faceL = null;
            PlanarFace faceR = null;
            Solid solidLargest = null;
            // Starts slightly above zero so that solids of negligible or zero volume are never
            // chosen.
            double volumeLargest = 0.000001;

            foreach (GeometryObject geom_obj in elem_geom)
            {
                // test if obj is solid
                if (geom_obj is Solid solid)
                {
                    double solidSurfaceArea = solid.SurfaceArea;
                    double solidVolume = solid.Volume;
                    if (solidSurfaceArea > 0.000001 && solidVolume > volumeLargest)
                    {
                        solidLargest = solid;
                        volumeLargest = solidVolume;
                    }
                }
            }

            // determine existance of solid
            Debug.rvt_assert(solidLargest != null);

            if (solidLargest == null)
            {
                return new ExtractionResult { State = ExtractionResultState.UnableToFindSectionalFace };
            }

            int errorCode = 0;

            // get faces for both ends
            foreach (Face face in solidLargest.Faces)
            {
                // test if face is flat
                if (face is PlanarFace plnFace)
                {
                    // A cosine of 0.94 means a face normal within about 20° of the start direction
                    // counts as the start face; the same applies at the end.
                    if (plnFace.FaceNormal.DotProduct(xt_line_1.BasisX) < -0.94)
                    {
                        if (faceL != null)
                        {
                            // Bit 1 means several start faces were found and bit 2 several end
                            // faces. In each case the largest face is kept.
                            errorCode |= 1;
                            if (plnFace.Area > faceL.Area)
                                faceL = plnFace;
                        }
                        else
                            faceL = plnFace;
                    }
                    else if (plnFace.FaceNormal.DotProduct(xt_line_2.BasisX) > 0.94)
                    {
                        if (faceR != null)
                        {
                            errorCode |= 2;
                            if (plnFace.Area > faceR.Area)
                                faceR = plnFace;
                        }
                        else
                            faceR = plnFace;
                    }
                }
            }
            Debug.rvt_assert(errorCode == 0, "Multiple profile faces encountered in solid");

            ExtractionResult res = new ExtractionResult { State = ExtractionResultState.UnableToFindSectionalFace };
            if (faceL != null)
            {
                res.SectionStart = GetSectionGeometry(faceL, xt_line_1, true);

                if (res.SectionStart != null)
                {
                    res.State = ExtractionResultState.Ok;

                    if ((!is_column) && faceR != null)
                    {
                        SectionGeometry secR = GetSectionGeometry(faceR, xt_line_2, false);

                        // Outlines are compared by their millimetre string, so differences smaller
                        // than rounding are ignored.
                        if (secR.ToString() != res.SectionStart.ToString())
                        {
                            if ((secR.OuterBoundary.Count == res.SectionStart.OuterBoundary.Count) && (errorCode == 0))
                                res.SectionEnd = secR;
                            else if (errorCode == 1)
                                res.SectionStart = secR;
                        }
                    }
                }
            }
            return res;
        }

        private static SectionGeometry GetSectionGeometry(Face fc, Transform xt_sect, bool reverse)
        {
            List<List<CrossSectionPolygonPoint>> facLoops = new List<List<CrossSectionPolygonPoint>>();
            // Reading each edge's end point for the start face and its start point otherwise takes
            // one vertex per edge along the loop direction.
            int ip = reverse ? 1 : 0;

            // extract coordinates from boundary edge curves, for circular arcs store radius instead of shape point
            Transform xt = xt_sect.Inverse;
            foreach (EdgeArray loopEdges in fc.EdgeLoops)
            {
                List<CrossSectionPolygonPoint> currLoop = new List<CrossSectionPolygonPoint>();

                foreach (Edge edge in loopEdges)
                {
                    Curve curve = edge.AsCurveFollowingFace(fc);
                    XYZ p = curve.GetEndPoint(ip);
                    p = xt.OfPoint(p); // convert to local UCS to keep y/z order

                    double r = 0.0; // edge radius around x (correspond. to circular coordinate of cad interand)
                    if (curve is Arc arc)
                    {
                        Transform tr = arc.ComputeDerivatives(ip, true);
                        XYZ dir = xt.OfVector(tr.BasisX);
                        XYZ hip = p - xt.OfPoint(arc.Center);

                        XYZ cp = hip.CrossProduct(dir);
                        // The radius sign follows the side of the travel direction on which the
                        // centre lies: positive if the centre is on one side and negative if it is
                        // on the other.
                        r = Math.Abs(arc.Radius) * Math.Sign(cp.X);
                    }
                    // External boundary is defined CCW (yz), internal loops would be CW.. follow later (reverse)
                    p = Utils.Units.fromInternal(p);
                    r = Utils.Units.ft2m(r);
                    currLoop.Add(new CrossSectionPolygonPoint(p.Y, p.Z, r));
                }
                facLoops.Add(currLoop);
            }

            if (facLoops.Count == 0)
                return null;    // 0 is not sufficient according to resource library

            // unify ccw direction on exterior/interior
            if (reverse)
            {
                foreach (List<CrossSectionPolygonPoint> currLoop in facLoops)
                {
                    currLoop.Reverse();
                }
            }
            double currArea = 0;
            int currBoundaryId = 0;

            // make closed loops explicit, simplify close loops
            for (int li = 0; li < facLoops.Count; li++)
            {
                // The loop is closed explicitly because CalculateSignedArea and SimplifySequence
                // both look at the pair (i, i+1).
                facLoops[li].Add(facLoops[li].First()); // duplicate first coordinate at end of loop for simplified analysis
                double signedArea = CalculateSignedArea(facLoops[li]);
                // The loop with the largest absolute area is taken as the outer boundary. Inner
                // loops are not kept.
                if (Math.Abs(signedArea) > currArea)
                {
                    currArea = Math.Abs(signedArea);
                    currBoundaryId = li;
                }
                facLoops[li] = SimplifySequence(facLoops[li]);
            }

            // save external boundary
            SectionGeometry sg = new SectionGeometry();
            sg.OuterBoundary = ShiftLoopSequence(facLoops[currBoundaryId]);

            return sg;
        }

        // signed area of a closed polygon, see:
        // http://en.wikipedia.org/wiki/Polygon
        private static double CalculateSignedArea(List<CrossSectionPolygonPoint> loop)
        {
            double area = 0.0;

            for (int i = 0; i < loop.Count - 1; i++)
            {
                CrossSectionPolygonPoint p0 = loop[i];
                CrossSectionPolygonPoint p1 = loop[i + 1];

                // Trapezoid form of the shoelace formula. The arc segment correction below uses
                // the radius stored on the starting point.
                area += 0.5 * (p0.Y - p1.Y) * (p0.Z + p1.Z);

                // consider partial circular segments
                if (Math.Abs(p0.Radius) > 1e-6)
                {
                    double chordLength = Math.Sqrt((p1.Y - p0.Y) * (p1.Y - p0.Y) + (p1.Z - p0.Z) * (p1.Z - p0.Z));
                    // Asin will give NaN if the chord is longer than twice the radius.
                    double alpha = Math.Asin(0.5 * chordLength / p0.Radius);
                    // compose truncated pie with negative signed area toward cord:
                    // = r^2 * alpha
                    // - r cos (alpha) s/2
                    double truncPieArea = p0.Radius * p0.Radius * alpha;
                    truncPieArea -= 0.5 * chordLength * p0.Radius * Math.Cos(alpha);

                    area += truncPieArea;
                }
            }
            return area;
        }

        // try to cut loop at left-hand most y axis vertex
        private static List<CrossSectionPolygonPoint> ShiftLoopSequence(List<CrossSectionPolygonPoint> loop)
        {
            int bestid = 0;
            double bestz = 1e30;
            for (int i = 0; i < loop.Count - 1; i++)
            {
                // Only edges whose ends are on opposite sides of Y = 0, or touch it, are
                // considered. Among these the lowest Z wins, so the start point does not depend on
                // where the face loop happened to begin.
                if ((loop[i].Y * loop[i + 1].Y < 1e-8) && (loop[i].Z < bestz - 1e-8))
                {
                    bestid = i;
                    bestz = loop[i].Z;
                }
            }
            // The closing duplicate point is dropped, so the result is an open ring again.
            List<CrossSectionPolygonPoint> ret = new List<CrossSectionPolygonPoint>(loop.Count - 1);
            for (int i = bestid; i < loop.Count - 1; i++)
            {
                ret.Add(loop[i]);
            }
            for (int i = 0; i < bestid; i++)
            {
                ret.Add(loop[i]);
            }
            return ret;
        }

        // filter out unnecessary vertices - splitted into two functions to avoid reiteration
        private static List<CrossSectionPolygonPoint> SimplifySequence(List<CrossSectionPolygonPoint> loop)
        {
            // determine redundant indices
            List<int> rv = new List<int>();
            // The first and last points are always kept, and the loop's start point is never
            // removed.
            for (int i = 1; i < loop.Count - 1; i++)
            {
                // just bother doing this for circular boundary indicator (zero point)
                if (loop[i - 1].Radius == 0 && loop[i].Radius == 0)
                {
                    UV v0 = new UV(loop[i].Y - loop[i - 1].Y, loop[i].Z - loop[i - 1].Z);
                    UV v1 = new UV(loop[i + 1].Y - loop[i].Y, loop[i + 1].Z - loop[i].Z);
                    double len0 = v0.GetLength();
                    double len1 = v1.GetLength();

                    // A zero-length edge makes the point a duplicate.
                    if (len0 < 0.0001)
                    {
                        rv.Add(i);
                        continue;
                    }

                    if (len1 > 0.0001)
                    {
                        double a = v0.CrossProduct(v1) / (len0 * len1);

                        // Points are removed when the normalised cross product is below 0.25, that
                        // is when the turn is less than about 14.5°, even though straight edges
                        // may be of uneven length.
                        if (Math.Abs(a) < 0.25)
                        {
                            rv.Add(i);
                        }
                    }
                }
            }

            // reiterate if indices are found to be ignored
            if (rv.Count > 0)
            {
                List<CrossSectionPolygonPoint> ret = new List<CrossSectionPolygonPoint>();
                {
                    for (int i = 0; i < loop.Count; i++)
                    {
                        if (rv.Contains(i) == false)
                        {
                            ret.Add(loop[i]);
                        }
                    }
                }
                return ret;
            }
            return loop;
        }
    }
}
