// Stand-in for the Revit API (Autodesk.Revit.DB.Arc): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB
{
    /// <summary>Raw parameters are angles in radians from XDirection toward YDirection.</summary>
    public class Arc : Curve
    {
        /// <summary>
        /// Holds an arc as centre, radius, unit axes and start and end angles. The three-point
        /// Create throws System.ArgumentException on collinear points, where Revit throws its own
        /// Autodesk.Revit.Exceptions.ArgumentException, so a catch for one does not catch the
        /// other.
        /// </summary>
        private Arc(XYZ center, double radius, XYZ xDirection, XYZ yDirection, double start, double end)
        {
            Center = center;
            Radius = radius;
            XDirection = xDirection;
            YDirection = yDirection;
            _start = start;
            _end = end;
        }

        public XYZ Center { get; }
        public double Radius { get; }
        public XYZ XDirection { get; }
        public XYZ YDirection { get; }
        public XYZ Normal => XDirection.CrossProduct(YDirection);

        public override double Length => Radius * Math.Abs(_end - _start);

        public override double Period => 2.0 * Math.PI;

        public override bool IsCyclic => true;

        /// <summary>The arc from end0 to end1 that passes through pointOnArc.</summary>
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            XYZ a = end0 - pointOnArc;
            XYZ b = end1 - pointOnArc;
            XYZ axb = a.CrossProduct(b);
            double d = 2.0 * axb.DotProduct(axb);
            if (d < 1.0e-18)
                throw new ArgumentException("The points lie on one line.");
            XYZ center = pointOnArc + (b * a.DotProduct(a) - a * b.DotProduct(b)).CrossProduct(axb) / d;
            // Going counter-clockwise about this normal, end0 reaches pointOnArc before end1.
            XYZ normal = (pointOnArc - end0).CrossProduct(end1 - end0).Normalize();
            XYZ x = (end0 - center).Normalize();
            XYZ y = normal.CrossProduct(x);
            Arc arc = new Arc(center, end0.DistanceTo(center), x, y, 0.0, 0.0);
            arc._end = arc.angleOf(end1);
            return arc;
        }

        public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
            => new Arc(center, radius, xAxis.Normalize(), yAxis.Normalize(), startAngle, endAngle);

        private double angleOf(XYZ point)
        {
            XYZ v = point - Center;
            double angle = Math.Atan2(v.DotProduct(YDirection), v.DotProduct(XDirection));
            return angle <= 0.0 ? angle + 2.0 * Math.PI : angle;
        }

        protected override XYZ pointAt(double rawParameter)
            => Center + XDirection * (Radius * Math.Cos(rawParameter)) + YDirection * (Radius * Math.Sin(rawParameter));

        /// <summary>One chord per 7.5 degrees.</summary>
        protected override int segmentCount() => Math.Max(2, (int)Math.Ceiling(Math.Abs(_end - _start) / (Math.PI / 24.0)));

        public override Curve CreateReversed() => Create(GetEndPoint(1), GetEndPoint(0), Evaluate(0.5, true));

        public override Curve CreateTransformed(Transform transform) =>
            Create(transform.OfPoint(Center), Radius * transform.Scale, _start, _end, transform.OfVector(XDirection), transform.OfVector(YDirection));
    }
}
