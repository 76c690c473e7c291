/*
 * Finds the nearest of a fixed set of 2D edges to a point or a line. It returns a connecting
 * segment together with that edge. One search drops a perpendicular from a point, another casts
 * rays both ways along a direction, and a third works from a line's midpoint perpendicular to each
 * edge and picks a side by sign. When no edge qualifies, each search returns a zero-length line at
 * the start point, and the edge slot holds a default Line2D. A static helper draws such a segment
 * as an arrow with a cross stroke, sized from the sketch area's pixel scale.
 */
using BrareRio.WPF;
using BrareRio.WPF.Math.Geo;
using BrareRio.WPF.Sketch;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Colors = System.Windows.Media.Colors;
using Math = System.Math;
using Point = System.Windows.Point;

namespace BrareRio.Analysis.UI
{
    public class EdgeDistanceAgent
    {
        /// <summary>
        /// Copied into a list at construction, so later changes to the caller's sequence do not
        /// affect the searches.
        /// </summary>
        List<Line2D> _edges;

        public EdgeDistanceAgent(IEnumerable<Line2D> edges)
        {
            if (edges == null)
                throw new ArgumentNullException(nameof(edges));

            _edges = edges.ToList();
        }

        public (Line2D, Line2D) GetClosestEdgePerpendicular(Point2D pnt)
        {
            Line2D closest_edge = new();
            Point2D closest_pnt = new();

            double closest_dist = Double.MaxValue;
            foreach(var edge in _edges)
            {
                // The result is used as a position along the edge. Only feet between 0 and the
                // edge length count, so an edge whose end the point lies beyond is skipped.
                double dist = pnt.DropPerpendicular(edge);
                if(dist >= 0.0 && dist <= edge.Length)
                {
                    var pdr = edge.GetPoint(dist);
                    var dd = Calculate.Distance(pdr.X, pdr.Y,
                        pnt.X, pnt.Y);
                    if (dd < closest_dist)
                    {
                        closest_dist = dd;
                        closest_pnt = pdr;
                        closest_edge = edge;
                    }
                }
            }

            // closest_dist stays at Double.MaxValue when no edge qualified, and the 1e14 threshold
            // detects that.
            if (closest_dist > 1e14)
            {
                // Return an empty line as indicator for a problem that doesn't stop 
                // all the rest to perform.
                return (
                    new Line2D(pnt, Vector2D.BasisX, 0.0),
                    closest_edge);
            }

            return (
                new Line2D(pnt, closest_pnt),
                closest_edge);
        }


        public (Line2D, Line2D) GetClosestEdge (Point2D pnt, Vector2D direction)
        {
            Line2D closest_edge = new();
            Point2D closest_pnt = new();

            double closest_dist = Double.MaxValue;

            // Compares by absolute UA but stores the signed UA, so later checks against
            // closest_dist see the sign of the last winning hit.
            void SetClosest(BrareRio.WPF.Math.Geo.Extensions.IntersectionResult res, Line2D closest)
            {
                if (res.Result && Math.Abs(res.UA) < Math.Abs(closest_dist))
                {
                    closest_dist = res.UA;
                    closest_pnt = res.IntersectionPoint;
                    closest_edge = closest;
                }
            }

            // Two 100000-unit rays, forward and backward, so edges on either side of the point are
            // found; intersections farther away are not.
            var line_test = new Line2D(pnt, direction, 100000.0);
            var line_test_rev = new Line2D(pnt, direction.Reversed(), 100000.0);
            
            foreach (var edge in _edges)
            {
                var ersc = line_test.Intersect(edge);
                SetClosest(ersc, edge);

                ersc = line_test_rev.Intersect(edge);
                SetClosest(ersc, edge);
            }

            if (closest_dist > 1e14)
            {
                // Return an empty line as an indicator for a problem that doesn't stop 
                // all the rest to work fine.
                return (
                    new Line2D(pnt, direction, 0.0),
                    closest_edge);
            }

            return (
                new Line2D(pnt, closest_pnt),
                closest_edge);
        }


        public (Line2D, Line2D) GetClosestEdgeToLine(Line2D line)
        {
            var ept = line.GetEndPoint(1);

            // The midpoint of the line is the start of every test line below.
            var ptCenter = new Point2D((line.Start.X + ept.X) * 0.5, (line.Start.Y + ept.Y) * 0.5);

            double closest_dist = Double.MaxValue;
            Line2D closest = new();
            foreach (var edge in _edges)
            {
                // The test line runs through the midpoint perpendicular to the edge. UB limits
                // hits to within the edge, and UA is the signed distance from the midpoint.
                var tstLine = new Line2D(ptCenter, edge.Direction.Orthogonal(), 100000.0);
                var ersc = tstLine.IntersectUnbound(edge);
                if (ersc.Result
                    && (ersc.UB >= 0.0 && ersc.UB <= edge.Length)
                    && Math.Abs(ersc.UA) < Math.Abs(closest_dist))
                {
                    closest_dist = ersc.UA;
                    closest = edge;
                }
            }

            if (closest_dist > 1e14)
            {
                // Return an empty line as an indicator for a problem that doesn't stop 
                // all the rest to work fine.
                return (
                    new Line2D(ptCenter, Vector2D.BasisX, 0.0),
                    closest);
            }

            // When the midpoint lies on the edge (|UA| below 1e-7), a point one unit along the
            // orthogonal is tested against a polygon built from the edge start points. If it lies
            // inside, the result points along the orthogonal; otherwise it points the reversed
            // way.
            if (Math.Abs(closest_dist) < 1e-7)
            {
                var pt =  (new Vector2D(ptCenter) + closest.Direction.Orthogonal()).ToPoint2D();

                var pgon = Polygon2D.Create(_edges.Select(e  => e.Start));
                if(BrareRio.WPF.Math.Geo.Extensions.Encloses(pgon, pt, false))
                    return (
                    new Line2D(ptCenter, closest.Direction.Orthogonal(), closest_dist),
                    closest);
                else
                    return (
                    new Line2D(ptCenter, closest.Direction.Orthogonal().Reversed(), closest_dist),
                    closest);
            }

            // A negative UA becomes a line along the reversed orthogonal with length |UA|, so UA =
            // -3 gives a 3-unit line pointing the other way.
            if(closest_dist < 0.0)
                return (
                    new Line2D(ptCenter, closest.Direction.Orthogonal().Reversed(), Math.Abs(closest_dist)),
                    closest);

            return (
                new Line2D(ptCenter, closest.Direction.Orthogonal(), closest_dist),
                closest);
        }


        public static void DrawDistanceSymbol(InteractiveSketchArea sketcharea, Line2D spacer, double dx = 0.0, double dy = 0.0)
        {
            // Model length of one UI pixel, scaled by the DPI factor. scale is twice that, so the
            // symbol keeps a fixed on-screen size at any zoom.
            var uiDX = sketcharea.UIToModelDeltaX(1.0) * ResolutionAdapter.Instance.DpiFactor;
            
            double scale = 2.0 * uiDX;
            
            sketcharea.CurrentDrawingStrokeThickness = 1.0 * ResolutionAdapter.Instance.DpiFactor;
            sketcharea.CurrentDrawingStroke = Brushes.Black;
            sketcharea.CurrentDrawingFill = Brushes.Transparent;


            var ps = spacer.GetEndPoint(0);
            var pe = spacer.GetEndPoint(1);
            sketcharea.DrawPreviewGeometry(new LineGeometry(new Point(ps.X - dx, ps.Y - dy), new Point(pe.X - dx, pe.Y - dy)), 0);


            // The arrowhead base lies 3*scale back from the end point, with barbs offset by scale
            // to each side. With scale 0.5, the barbs start 1.5 back and 0.5 to either side, and
            // both meet at the end.
            var gdir = spacer.Direction.Reversed().Scaled(3 * scale);
            var gc = pe.Moved(gdir);
            var g1 = gc.Moved(gdir.Orthogonal().Scaled(scale));
            var g2 = gc.Moved(gdir.Orthogonal().Scaled(-scale));

            sketcharea.DrawPreviewGeometry(new LineGeometry(new Point(g1.X - dx, g1.Y - dy), new Point(pe.X - dx, pe.Y - dy)), 0);
            sketcharea.DrawPreviewGeometry(new LineGeometry(new Point(g2.X - dx, g2.Y - dy), new Point(pe.X - dx, pe.Y - dy)), 0);

            // A cross stroke along the orthogonal through the start point marks where the distance
            // begins.
            var tl = new Line2D(ps, spacer.Direction.Orthogonal(), 2 * scale).TrimmedAtStart(-2*scale);

            ps = tl.GetEndPoint(0);
            pe = tl.GetEndPoint(1);

            sketcharea.DrawPreviewGeometry(new LineGeometry(new Point(ps.X - dx, ps.Y - dy), new Point(pe.X - dx, pe.Y - dy)), 0);

        }
    }
}
