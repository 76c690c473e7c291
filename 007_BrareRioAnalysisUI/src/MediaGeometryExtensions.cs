/*
 * Makes copies of WPF path figures, either shifted by a fixed offset or mapped through a
 * Transform2D, and leaves the source figure unchanged. Both methods rebuild the start point and
 * each segment into a new PathFigure, then copy the IsClosed flag. Only LineSegment and ArcSegment
 * are carried over, and any other segment type is left out of the copy.
 */
using BrareRio.Analysis.Data;
using BrareRio.WPF.Math.Geo;
using System.Windows.Media;

namespace BrareRio.Analysis.UI;

public static class MediaGeometryExtensions
{
    public static System.Windows.Media.PathFigure Moved(this PathFigure pathFigure, double dx = 0.0, double dy = 0.0)
    {
        var pathFigure2 = new System.Windows.Media.PathFigure();

        // The offsets are subtracted, so a start point of (2, 3) with dx = dy = 1 becomes (1, 2).
        pathFigure2.StartPoint = new System.Windows.Point(pathFigure.StartPoint.X - dx, pathFigure.StartPoint.Y - dy);

        foreach(var segment in pathFigure.Segments)
        {
            if (segment is LineSegment)
            {
                var segment2 = segment as LineSegment;
                pathFigure2.Segments.Add(new LineSegment(new System.Windows.Point(segment2.Point.X - dx, segment2.Point.Y - dy), segment.IsStroked));
                // continue skips the arc test for segments already handled as lines.
                continue;
            }

            if (segment is ArcSegment)
            {
                // A pure shift changes no arc shape, so size, rotation, large-arc flag and sweep
                // direction are copied and only the end point moves.
                var segment2 = segment as ArcSegment;
                pathFigure2.Segments.Add(
                    new ArcSegment(
                    new System.Windows.Point(segment2.Point.X - dx, segment2.Point.Y - dy),
                    segment2.Size,
                    segment2.RotationAngle,
                    segment2.IsLargeArc,
                    segment2.SweepDirection,
                    segment2.IsStroked
                ));
            }
        }

        pathFigure2.IsClosed = pathFigure.IsClosed;

        return pathFigure2;
    }


    public static System.Windows.Media.PathFigure Transformed(this System.Windows.Media.PathFigure pathFigure, BrareRio.WPF.Math.Geo.Transform2D tf2D)
    {
        // pt is shared by every call of the local function and overwritten each time, which avoids
        // allocating a new Point2D per point.
        Point2D pt = new Point2D();

        System.Windows.Point Transform (System.Windows.Point p)
        {
            pt.X = p.X; pt.Y = p.Y; tf2D.Transform(ref pt);
            return new System.Windows.Point(pt.X, pt.Y);
        }

        var pathFigure2 = new System.Windows.Media.PathFigure();

        pathFigure2.StartPoint = Transform(pathFigure.StartPoint);

        foreach(var segment in pathFigure.Segments)
        {
            if (segment is LineSegment)
            {
                var segment2 = segment as LineSegment;
                pathFigure2.Segments.Add(new LineSegment(Transform(segment2.Point), segment.IsStroked));
                continue;
            }

            if (segment is ArcSegment)
            {
                var segment2 = segment as ArcSegment;
                // Arc radii are measured as transformed axis vectors relative to the transformed origin,
                // so translation and rotation do not affect the size values.
                var origin = Transform(new System.Windows.Point(0.0, 0.0));
                // For a transform that scales by 2 and translates by (5, 0), the origin maps to
                // (5, 0) and (w, 0) maps to (2w + 5, 0). The new width is therefore 2w.
                var size = new System.Windows.Size(
                    (Transform(new System.Windows.Point(segment2.Size.Width, 0.0)) - origin).Length,
                    (Transform(new System.Windows.Point(0.0, segment2.Size.Height)) - origin).Length);
                pathFigure2.Segments.Add(
                    new ArcSegment(
                    Transform(segment2.Point),
                    size,
                    segment2.RotationAngle,
                    segment2.IsLargeArc,
                    segment2.SweepDirection,
                    segment2.IsStroked
                ));
            }
        }

        pathFigure2.IsClosed = pathFigure.IsClosed;

        return pathFigure2;
    }
}
