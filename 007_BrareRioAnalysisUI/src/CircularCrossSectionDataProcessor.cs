/*
 * Turns a circular cross-section into drawable WPF shapes: a plain circle, or a ring when an inner
 * diameter is present. The constructor fixes the center, both radii and the boundary offset once,
 * and grows the inherited bounding box by the circle's extent. Both GetGeometry overloads then
 * rebuild ellipses from that state. One overload shifts the center by dx, dy; the other maps the
 * center and radii through a Transform2D. The outline is approximated by eight points, and a rebar
 * processor is created only when reinforcement points exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BrareRio.Analysis.Data;
using BrareRio.WPF.Math.Geo;
using Point = System.Windows.Point;

namespace BrareRio.Analysis.UI;

public class CircularCrossSectionDataProcessor : ReinforcedCrossSectionDataProcessor
{
    private double _x0;
    private double _y0;
    private double _radius;
    private double _innerRadius;
    private double _boundaryOffset;

    public double X0 => _x0;
    public double Y0 => _y0;
    public double Radius => _radius;
    public double InnerRadius => _innerRadius;
    public double BoundaryOffset => _boundaryOffset;

    public CircularCrossSectionDataProcessor() { }

    public CircularCrossSectionDataProcessor(int crossSectionId, CrossSectionCircular csData, IReinforcementPolicies policies)
        : base(crossSectionId, csData, policies)
    {
        // The center stays at the origin when the outer boundary list is null or empty.
        _x0 = _y0 = 0.0;
        List<CrossSectionPolygonPoint> pList = csData.GetOuterBoundaryPoints();
        if ((pList?.Count ?? 0) > 0)
        {
            // The center is the negated mean of the boundary points, rounded to five decimals.
            // Points averaging Y = 1.2 and Z = 0.5 put it at (-1.2, -0.5).
            _x0 = -System.Math.Round(pList.Average(p => p.Y), 5);
            _y0 = -System.Math.Round(pList.Average(p => p.Z), 5);
        }
        _boundaryOffset = System.Math.Round(csData.BoundaryOffset, 5);

        // Diameters are rounded before halving, so an outer diameter of 0.300004 becomes 0.3 and
        // gives a radius of 0.15.
        _radius      = 0.5 * System.Math.Round(csData.OuterDiameter, 5);
        _innerRadius = 0.5 * System.Math.Round(csData.InnerDiameter, 5);

        // Two opposite corners of the square around the circle are enough to span its extent.
        _boundingBox.Add(_x0 - _radius, _y0 - _radius);
        _boundingBox.Add(_x0 + _radius, _y0 + _radius);
    }

    public override System.Windows.Media.Geometry GetGeometry(double dx = 0.0, double dy = 0.0)
    {
        // The offsets are subtracted, so a positive dx moves the shape toward negative X.
        Point center = new Point(X0 - dx, Y0 - dy);
        EllipseGeometry outerEllipse = new EllipseGeometry()
        {
            Center = center,
            RadiusX = Radius,
            RadiusY = Radius,
        };

        // An inner radius of 1e-5 or less counts as solid. Otherwise, Xor of the two concentric
        // ellipses leaves only the ring between them.
        if (InnerRadius > 0.00001)
        {
            EllipseGeometry innerEllipse = new EllipseGeometry()
            {
                Center = center,
                RadiusX = InnerRadius,
                RadiusY = InnerRadius,
            };
            return new CombinedGeometry(GeometryCombineMode.Xor, outerEllipse, innerEllipse);
        }
        return outerEllipse;
    }

    public override System.Windows.Media.Geometry GetGeometry(Transform2D tf2D)
    {
        Point2D center = new Point2D(X0, Y0);
        // The center is transformed in place. Each radius goes through the scalar overload, and
        // that single value is used for both axes, so the result stays a circle.
        tf2D.Transform(ref center);

        double outerRadiusX = tf2D.Transform(Radius);

        EllipseGeometry outerEllipse = new EllipseGeometry()
        {
            Center = new Point(center.X, center.Y),
            RadiusX = outerRadiusX,
            RadiusY = outerRadiusX
        };

        if (InnerRadius > 0.00001)
        {
            double innerRadiusX = tf2D.Transform(InnerRadius);

            EllipseGeometry innerEllipse = new EllipseGeometry()
            {
                Center = new Point(center.X, center.Y),
                RadiusX = innerRadiusX,
                RadiusY = innerRadiusX
            };

            return new CombinedGeometry(GeometryCombineMode.Xor, outerEllipse, innerEllipse);
        }

        return outerEllipse;
    }

    public override List<Point2D> GetOutlinePoints(double dx = 0.0, double dy = 0.0)
    {
        double x0 = X0 - dx;
        double y0 = Y0 - dy;
        double r  = Radius;
        // Eight points start half a step off the axis. With 45° steps they fall at 22.5°, 67.5°,
        // …, 337.5°, so for r = 0.15 about the origin the first point is about (0.1386, 0.0574).
        int N = 8;

        Angle angleStep = Angle.Angle_2PI / N;
        Angle cumAngle  = angleStep * 0.5;

        var pList = new List<Point2D>(N);
        for (int iP=0; iP<N; iP++)
        {
            Angle angle = cumAngle + angleStep * iP;
            pList.Add(new Point2D(r * angle.Cos + x0, r * angle.Sin + y0));
        }

        return pList;
    }

    /// <summary>
    /// A circle has no straight edges, so this list is always empty.
    /// </summary>
    public override List<Line2D> GetOutlineEdges()
    {
        return new List<Line2D>();
    }

    public override List<CrossSectionRebarDataProcessor> InitializeRebarDataProcessors(CrossSection csData)
    {
        List<CrossSectionRebarDataProcessor> rebarDataProcessors = new List<CrossSectionRebarDataProcessor>();
        // The argument is only checked for reinforcement points. The new processor is built from
        // the inherited _csData.
        if ((csData.GetAllReinforcementPoints()?.Count ?? 0) > 0)
        {
            rebarDataProcessors.Add(new CrossSectionRebarDataProcessor(ElbenorId, _csData));
        }

        return rebarDataProcessors;
    }
}
