// Stand-in for the Revit API (Autodesk.Revit.DB.Line): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB
{
    /// <summary>Raw parameters are distances from Origin along the unit Direction.</summary>
    public class Line : Curve
    {
        private Line(XYZ origin, XYZ direction, double start, double end)
        {
            Origin = origin;
            Direction = direction;
            _start = start;
            _end = end;
        }

        public XYZ Origin { get; }

        public XYZ Direction { get; }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            double length = endpoint1.DistanceTo(endpoint2);
            if (length < 1.0e-9)
                throw new ArgumentException("The points are too close to each other to make a line.");
            return new Line(endpoint1, (endpoint2 - endpoint1) / length, 0.0, length);
        }

        protected override XYZ pointAt(double rawParameter) => Origin + Direction * rawParameter;

        public override Curve CreateReversed() => CreateBound(GetEndPoint(1), GetEndPoint(0));

        /// <summary>The line moved by offset along Direction x referenceVector (for a horizontal line and Z, to its right).</summary>
        public Curve CreateOffset(double offset, XYZ referenceVector)
        {
            XYZ shift = Direction.CrossProduct(referenceVector).Normalize() * offset;
            return CreateTransformed(Transform.CreateTranslation(shift));
        }

        public static Line CreateUnbound(XYZ origin, XYZ direction)
        {
            Line line = new Line(origin, direction.Normalize(), 0.0, 0.0);
            line.IsBound = false;
            return line;
        }

        internal double closestParameterUnbounded(XYZ point) => (point - Origin).DotProduct(Direction);

        protected override double closestParameter(XYZ point)
        {
            double u = closestParameterUnbounded(point);
            return IsBound ? Math.Max(Math.Min(_start, _end), Math.Min(Math.Max(_start, _end), u)) : u;
        }

        public override Curve CreateTransformed(Transform transform) =>
            IsBound ? CreateBound(transform.OfPoint(GetEndPoint(0)), transform.OfPoint(GetEndPoint(1))) : CreateUnbound(transform.OfPoint(Origin), transform.OfVector(Direction));
    }
}
