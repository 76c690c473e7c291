// Stand-in for the Revit API (Autodesk.Revit.DB.Outline): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB
{
    public class Outline
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint)
        {
            MinimumPoint = minimumPoint;
            MaximumPoint = maximumPoint;
        }

        public Outline(Outline outline)
        {
            MinimumPoint = outline.MinimumPoint;
            MaximumPoint = outline.MaximumPoint;
        }

        public XYZ MinimumPoint { get; set; }
        public XYZ MaximumPoint { get; set; }

        public bool IsEmpty => MinimumPoint.X > MaximumPoint.X || MinimumPoint.Y > MaximumPoint.Y || MinimumPoint.Z > MaximumPoint.Z;

        /// <summary>Grows the box so that it holds the point.</summary>
        public void AddPoint(XYZ point)
        {
            MinimumPoint = new XYZ(Math.Min(MinimumPoint.X, point.X), Math.Min(MinimumPoint.Y, point.Y), Math.Min(MinimumPoint.Z, point.Z));
            MaximumPoint = new XYZ(Math.Max(MaximumPoint.X, point.X), Math.Max(MaximumPoint.Y, point.Y), Math.Max(MaximumPoint.Z, point.Z));
        }

        /// <summary>Whether the boxes overlap or lie at most the tolerance apart on every axis.</summary>
        public bool Intersects(Outline outline, double tolerance) =>
            MinimumPoint.X <= outline.MaximumPoint.X + tolerance && outline.MinimumPoint.X <= MaximumPoint.X + tolerance
            && MinimumPoint.Y <= outline.MaximumPoint.Y + tolerance && outline.MinimumPoint.Y <= MaximumPoint.Y + tolerance
            && MinimumPoint.Z <= outline.MaximumPoint.Z + tolerance && outline.MinimumPoint.Z <= MaximumPoint.Z + tolerance;

        public double GetDiagonalLength() => IsEmpty ? 0.0 : MinimumPoint.DistanceTo(MaximumPoint);

        public bool IsScaleValid(double scale) => scale > 0.0 && !IsEmpty;

        /// <summary>Scales the box about its centre.</summary>
        public void Scale(double scale)
        {
            XYZ centre = (MinimumPoint + MaximumPoint) / 2.0;
            XYZ half = (MaximumPoint - MinimumPoint) / 2.0 * scale;
            MinimumPoint = centre - half;
            MaximumPoint = centre + half;
        }
    }
}
