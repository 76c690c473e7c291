using System;
using System.Collections.Generic;
using System.Linq;

using BrareRio.WPF.Math.Geo;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// Bars along a boundary loop, on a path at the boundary distance inside it (outside it for a
    /// reversed boundary, such as a hole).
    /// </summary>
    public class CdbBoundaryReinforcementSpec : RebarLinePlacingSpec
    {
        /// <summary>Full: corner bars and bars between them; Ins: only the bars between the corners; Even: bars spread evenly over the whole path.</summary>
        public enum DistributionType
        {
            Full,
            Ins,
            Even
        }

        public struct BoundaryPoint
        {
            public Point2D Point { get; set; }

            /// <summary>Distance of the bar path from the edge that starts at this point.</summary>
            public double BoundaryDistance { get; set; }
        }

        private BoundaryPoint[] _boundaryPoints = new BoundaryPoint[0];
        private double _boundaryDistance;
        private bool _reverseBoundary;
        private bool _dropIntermediateRebars;
        private bool _isBoundaryDistancePerEdge;
        private DistributionType _distribution;

        public BoundaryPoint[] BoundaryPoints
        {
            get => _boundaryPoints;
            set { _boundaryPoints = value ?? new BoundaryPoint[0]; NotifyPropertyChanged(nameof(BoundaryPoints)); }
        }

        public IEnumerable<Point2D> Boundary => BoundaryPoints.Select(p => p.Point);

        public double BoundaryDistance
        {
            get => _boundaryDistance;
            set { if (_boundaryDistance != value) { _boundaryDistance = value; NotifyPropertyChanged(nameof(BoundaryDistance)); } }
        }

        public bool ReverseBoundary
        {
            get => _reverseBoundary;
            set { if (_reverseBoundary != value) { _reverseBoundary = value; NotifyPropertyChanged(nameof(ReverseBoundary)); } }
        }

        /// <summary>
        /// Each edge keeps the distance of the boundary point it starts at; otherwise every edge
        /// takes BoundaryDistance.
        /// </summary>
        public bool IsBoundaryDistancePerEdge
        {
            get => _isBoundaryDistancePerEdge;
            set { if (_isBoundaryDistancePerEdge != value) { _isBoundaryDistancePerEdge = value; NotifyPropertyChanged(nameof(IsBoundaryDistancePerEdge)); } }
        }

        /// <summary>Only the corner bars are placed.</summary>
        public bool DropIntermediateRebars
        {
            get => _dropIntermediateRebars;
            set { if (_dropIntermediateRebars != value) { _dropIntermediateRebars = value; NotifyPropertyChanged(nameof(DropIntermediateRebars)); } }
        }

        public DistributionType Distribution
        {
            get => _distribution;
            set { if (_distribution != value) { _distribution = value; NotifyPropertyChanged(nameof(Distribution)); } }
        }

        public override object Clone()
        {
            var clone = (CdbBoundaryReinforcementSpec)MemberwiseClone();
            clone._boundaryPoints = (BoundaryPoint[])_boundaryPoints.Clone();
            return clone;
        }

        public override void CopyFrom(RebarPlacingSpecification source)
        {
            if (source is CdbBoundaryReinforcementSpec s)
            {
                copyLineValues(s);
                BoundaryPoints = (BoundaryPoint[])s.BoundaryPoints.Clone();
                BoundaryDistance = s.BoundaryDistance;
                ReverseBoundary = s.ReverseBoundary;
                DropIntermediateRebars = s.DropIntermediateRebars;
                IsBoundaryDistancePerEdge = s.IsBoundaryDistancePerEdge;
                Distribution = s.Distribution;
            }
        }

        public override int GetValueHash()
        {
            int h = valueHash(Boundary);
            foreach (BoundaryPoint p in BoundaryPoints)
                h = h * 31 + Math.Round(p.BoundaryDistance, 7).GetHashCode();
            h = (h * 31 + Math.Round(BoundaryDistance, 7).GetHashCode()) * 31 + (IsBoundaryDistancePerEdge ? 1 : 0);
            return ((h * 31 + (int)Distribution) * 31 + (ReverseBoundary ? 1 : 0)) * 31 + (DropIntermediateRebars ? 1 : 0);
        }

        public override bool ValidateProperties(IReinforcementPolicies policies) => base.ValidateProperties(policies) && BoundaryPoints.Length >= 3;

        /// <summary>
        /// The corners of the bar path: each edge is shifted by its boundary distance toward the
        /// inside (the left of a counter-clockwise loop), and neighbouring shifted edges meet at a
        /// corner.
        /// </summary>
        public List<Point2D> GetBarPath()
        {
            int n = BoundaryPoints.Length;
            var corners = new List<Point2D>(n);
            if (n < 3)
                return corners;
            double area2 = 0.0;
            for (int i = 0; i < n; i++)
            {
                Point2D a = BoundaryPoints[i].Point, b = BoundaryPoints[(i + 1) % n].Point;
                area2 += a.X * b.Y - b.X * a.Y;
            }
            double side = (area2 >= 0.0 ? 1.0 : -1.0) * (ReverseBoundary ? -1.0 : 1.0);

            // Each shifted edge as a point and a unit direction.
            var starts = new Point2D[n];
            var dirs = new Vector2D[n];
            for (int i = 0; i < n; i++)
            {
                Point2D a = BoundaryPoints[i].Point, b = BoundaryPoints[(i + 1) % n].Point;
                Vector2D u = new Vector2D(a, b).Normalized();
                double off = side * (IsBoundaryDistancePerEdge ? BoundaryPoints[i].BoundaryDistance : BoundaryDistance);
                starts[i] = new Point2D(a.X - u.Y * off, a.Y + u.X * off);
                dirs[i] = u;
            }
            for (int i = 0; i < n; i++)
            {
                int prev = (i + n - 1) % n;
                Vector2D u = dirs[prev], v = dirs[i];
                double cross = u.X * v.Y - u.Y * v.X;
                if (Math.Abs(cross) < 1e-12)
                {
                    corners.Add(starts[i]);
                    continue;
                }
                double qx = starts[i].X - starts[prev].X, qy = starts[i].Y - starts[prev].Y;
                double t = (qx * v.Y - qy * v.X) / cross;
                corners.Add(new Point2D(starts[prev].X + u.X * t, starts[prev].Y + u.Y * t));
            }
            return corners;
        }

        /// <summary>The bars, and the edges of the path they lie on.</summary>
        public RebarSpot[] CalculateRebarSpots(IReinforcementPolicies policies, out IEnumerable<Line2D> edges)
        {
            List<Point2D> path = GetBarPath();
            edges = Enumerable.Range(0, path.Count).Select(i => new Line2D(path[i], path[(i + 1) % path.Count])).ToList();
            return CalculateRebarSpots(policies);
        }

        public override RebarSpot[] CalculateRebarSpots(IReinforcementPolicies policies)
        {
            List<Point2D> path = GetBarPath();
            var points = new List<Point2D>();
            int n = path.Count;
            if (n == 0)
                return new RebarSpot[0];
            var edges = Enumerable.Range(0, n).Select(i => new Line2D(path[i], path[(i + 1) % n])).ToList();
            if (Distribution == DistributionType.Even && !DropIntermediateRebars)
            {
                // Positions along the closed path, each converted back to the edge it falls on.
                double perimeter = edges.Sum(e => e.Length);
                foreach (double s in distribute(perimeter, Spacing, true, false, false))
                {
                    double rest = s;
                    int k = 0;
                    while (k < n - 1 && rest > edges[k].Length)
                        rest -= edges[k++].Length;
                    points.Add(edges[k].GetPoint(rest));
                }
            }
            else
            {
                foreach (Line2D e in edges)
                {
                    // The corner at the end of an edge is the start of the next one.
                    if (DropIntermediateRebars)
                    {
                        points.Add(e.Start);
                        continue;
                    }
                    bool corners = Distribution == DistributionType.Full;
                    points.AddRange(distribute(e.Length, Spacing, false, !corners, true).Select(s => e.GetPoint(s)));
                }
            }
            return points.Select(p => new RebarSpot { x = p.X, y = p.Y, d = Diameter }).ToArray();
        }

        private void transformPoints(Func<Point2D, Point2D> f)
            => BoundaryPoints = BoundaryPoints.Select(p => new BoundaryPoint { Point = f(p.Point), BoundaryDistance = p.BoundaryDistance }).ToArray();

        public override void Move(double dx, double dy) => transformPoints(p => moved(p, dx, dy));

        public override void Rotate(Point2D fixpoint, Angle angle) => transformPoints(p => rotated(p, fixpoint, angle));

        /// <summary>
        /// Mirroring turns the loop's sense, so the points are reversed to keep their inside; each
        /// edge keeps its boundary distance.
        /// </summary>
        public override void Mirror(Line2D axisOfReflection)
        {
            BoundaryPoint[] old = BoundaryPoints;
            int n = old.Length;
            BoundaryPoints = Enumerable.Range(0, n).Select(j => new BoundaryPoint
            {
                Point = mirrored(old[n - 1 - j].Point, axisOfReflection),
                BoundaryDistance = old[(2 * n - 2 - j) % n].BoundaryDistance
            }).ToArray();
        }
    }
}
