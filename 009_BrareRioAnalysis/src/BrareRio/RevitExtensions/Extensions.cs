/*
 * Extension methods that grow an Outline, turn an Outline into a box-shaped Solid, and merge two
 * bounding boxes. Extend and Merge change the instance they are called on and return that same
 * instance, so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BrareRio.RevitExtensions {
	
	/// <summary>
	/// Provides type extensions for various Revit classes.
	/// </summary>
	public static class Extensions {

        /// <summary>
        /// Adds one point beyond each corner, offset by extension on all three axes. Example: a
        /// 1x1x1 outline extended by 0.5 spans 2x2x2.
        /// </summary>
        public static Outline Extend(this Outline outline, double extension) {
            outline.AddPoint(outline.MaximumPoint.Add(new XYZ(extension, extension, extension)));
            outline.AddPoint(outline.MinimumPoint.Subtract(new XYZ(extension, extension, extension)));
            return outline;
        }

        /// <summary>
        /// Draws the outline's footprint as a rectangle at its minimum Z and extrudes it upward by
        /// the Z extent. The outline needs a nonzero size on each axis for the edge lines and the
        /// extrusion to be valid.
        /// </summary>
        public static Solid ToSolid(this Outline outline) {
            double min_X = outline.MinimumPoint.X;
            double min_Y = outline.MinimumPoint.Y;
            double max_X = outline.MaximumPoint.X;
            double max_Y = outline.MaximumPoint.Y;
            double lowBound = outline.MinimumPoint.Z;
            double depth_Z = outline.MaximumPoint.Z - outline.MinimumPoint.Z;

            XYZ p1 = new XYZ(min_X, min_Y, lowBound);
            XYZ p2 = new XYZ(max_X, min_Y, lowBound);
            XYZ p3 = new XYZ(max_X, max_Y, lowBound);
            XYZ p4 = new XYZ(min_X, max_Y, lowBound);

            CurveLoop curveLoop = new CurveLoop();
            curveLoop.Append(Line.CreateBound(p1, p2));
            curveLoop.Append(Line.CreateBound(p2, p3));
            curveLoop.Append(Line.CreateBound(p3, p4));
            curveLoop.Append(Line.CreateBound(p4, p1));

            List<CurveLoop> curveLoopList = new List<CurveLoop>() { curveLoop };

            return GeometryCreationUtilities.CreateExtrusionGeometry(curveLoopList, XYZ.BasisZ, depth_Z);
        }

        /// <summary>
        /// Takes the smallest minimum and the largest maximum on each axis and writes them into
        /// bBox with set_Bounds, where 0 is the minimum and 1 the maximum. other is left unchanged.
        /// Example: X ranges [0,2] and [1,5] merge to [0,5].
        /// </summary>
        public static BoundingBoxXYZ Merge(this BoundingBoxXYZ bBox, BoundingBoxXYZ other) {
            double min_x = Math.Min(bBox.Min.X, other.Min.X);
            double min_y = Math.Min(bBox.Min.Y, other.Min.Y);
            double min_z = Math.Min(bBox.Min.Z, other.Min.Z);
            double max_x = Math.Max(bBox.Max.X, other.Max.X);
            double max_y = Math.Max(bBox.Max.Y, other.Max.Y);
            double max_z = Math.Max(bBox.Max.Z, other.Max.Z);

            bBox.set_Bounds(0, new XYZ(min_x, min_y, min_z));
            bBox.set_Bounds(1, new XYZ(max_x, max_y, max_z));

            return bBox;
        }
    }
};
