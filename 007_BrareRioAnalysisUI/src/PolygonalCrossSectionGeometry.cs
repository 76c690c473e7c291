using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BrareRio.WPF.Math.Geo;

namespace BrareRio.Analysis.UI;

/// <summary>
/// Builds one polygon point by point. Each coordinate is rounded to four decimals, and the point
/// list, a WPF PathFigure and a bounding box are kept in step. The first point becomes the figure's
/// start, each later point appends a line segment, and Close marks the figure closed. The figure
/// can be read back unchanged, shifted or transformed, and the points as offset Point2D values.
/// </summary>
public class PolygonalCrossSectionGeometry
{
    private PathFigure _pathFigure = new PathFigure();
    private List<Point> _points    = new List<Point>(8);
    private bool _isStroked        = true;
    private BoundingBox2D _boundingBox = new BoundingBox2D();
    /// <summary>
    /// Holds the last added point, which AddStep uses as its base. Before any Add, both are 0.
    /// </summary>
    private double _xN, _yN;

    public BoundingBox2D BoundingBox => _boundingBox;

    public PolygonalCrossSectionGeometry Add(double pX, double pY)
    {
        _xN = System.Math.Round(pX, 4); 
        _yN = System.Math.Round(pY, 4);

        _points.Add(new Point(_xN, _yN));
        _boundingBox.Add(_xN, _yN);

        if (_points.Count == 1)
        {
            _pathFigure.StartPoint = _points.Last();
        }
        else
        {
            // Each line segment runs from the previous point to this one and uses the stroke flag.
            _pathFigure.Segments.Add(new LineSegment(_points.Last(), _isStroked));
        }

        return this;
    }

    public PolygonalCrossSectionGeometry AddStep(double dX, double dY)
    {
        // After Add(1.0, 2.0), calling AddStep(0.5, -0.25) adds the point (1.5, 1.75).
        return Add(_xN + System.Math.Round(dX, 4), _yN + System.Math.Round(dY, 4));
    }

    public void Close()
    {
        // No closing segment is appended. The figure's IsClosed flag draws the final edge back to
        // the start.
        _pathFigure.IsClosed = true;
    }

    public PathGeometry GetPathGeometry()
    {
        PathGeometry pg = new PathGeometry();
        // The stored figure itself goes into each new PathGeometry, while the offset overloads add
        // fresh copies.
        pg.Figures.Add(_pathFigure);
        return pg;
    }

    public PathGeometry GetPathGeometry(double dx, double dy)
    {
        PathGeometry pg = new PathGeometry();

        pg.Figures.Add(_pathFigure.Moved(dx, dy));
        return pg;
    }

    public System.Windows.Media.Geometry GetPathGeometry(Transform2D tf2D)
    {
        PathGeometry pg = new PathGeometry();

        pg.Figures.Add(_pathFigure.Transformed(tf2D));
        return pg;
    }

    public List<Point2D> GetPoints(double dx = 0.0, double dy = 0.0)
    {
        var pnts = new List<Point2D>(_points.Count);
        // The offsets are subtracted, matching the shifted path geometry.
        _points.ForEach(p => pnts.Add(new Point2D(p.X - dx, p.Y - dy)));
        return pnts;
    }
}
