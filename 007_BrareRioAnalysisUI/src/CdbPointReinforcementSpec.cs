/*
 * Describes one bar by diameter, layer and location. Each setter raises a change notification only
 * when the value really changes. Move, Rotate and Mirror act on Location alone, and the bar's area
 * comes from the policies' entry for its diameter.
 */
using System;
using System.Collections.Generic;

using BrareRio.WPF.Math.Geo;

namespace BrareRio.Analysis.UI
{
    /// <summary>A single bar at a location.</summary>
    public class CdbPointReinforcementSpec : RebarPlacingSpecification
    {
        private double _diameter;
        private int _layerNumber;
        private Point2D _location;

        public override double Diameter
        {
            get => _diameter;
            set { if (_diameter != value) { _diameter = value; NotifyPropertyChanged(nameof(Diameter)); } }
        }

        public override int LayerNumber
        {
            get => _layerNumber;
            set { if (_layerNumber != value) { _layerNumber = value; NotifyPropertyChanged(nameof(LayerNumber)); } }
        }

        public Point2D Location
        {
            get => _location;
            set { if (_location != value) { _location = value; NotifyPropertyChanged(nameof(Location)); } }
        }

        public override object Clone() => MemberwiseClone();

        /// <summary>
        /// A source of any other type leaves this instance unchanged.
        /// </summary>
        public override void CopyFrom(RebarPlacingSpecification source)
        {
            if (source is CdbPointReinforcementSpec s)
            {
                Diameter = s.Diameter;
                LayerNumber = s.LayerNumber;
                Location = s.Location;
            }
        }

        /// <summary>
        /// Rounding to 7 decimals makes values that differ only beyond that hash alike.
        /// </summary>
        public override int GetValueHash()
            => ((GetType().GetHashCode() * 31 + Math.Round(Diameter, 7).GetHashCode()) * 31 + LayerNumber) * 31
               + Math.Round(Location.X, 7).GetHashCode() * 17 + Math.Round(Location.Y, 7).GetHashCode();

        /// <summary>
        /// Only the diameter is checked, so any location passes.
        /// </summary>
        public override bool ValidateProperties(IReinforcementPolicies policies) => policies.GetRebarSpecification(Diameter) != null;

        public override RebarSpot[] CalculateRebarSpots(IReinforcementPolicies policies)
            => new[] { new RebarSpot { x = Location.X, y = Location.Y, d = Diameter } };

        /// <summary>
        /// A diameter the policies do not know gives an area of 0.
        /// </summary>
        public override double GetRebarTotalArea(IReinforcementPolicies policies) => policies.GetRebarSpecification(Diameter)?.SectionalArea ?? 0.0;

        public override List<(int layerIndex, double area)> GetRebarTotalAreaByLayer(IReinforcementPolicies policies)
            => new List<(int layerIndex, double area)> { (LayerNumber, GetRebarTotalArea(policies)) };

        public override void Move(double dx, double dy) => Location = new Point2D(Location.X + dx, Location.Y + dy);

        /// <summary>
        /// Rotates the offset from fixpoint, e.g. (1,0) about the origin by 90° becomes (0,1).
        /// </summary>
        public override void Rotate(Point2D fixpoint, Angle angle)
        {
            double x = Location.X - fixpoint.X, y = Location.Y - fixpoint.Y;
            Location = new Point2D(fixpoint.X + x * angle.Cos - y * angle.Sin, fixpoint.Y + x * angle.Sin + y * angle.Cos);
        }

        /// <summary>
        /// Reflects by doubling the part of the offset along the axis and subtracting the offset.
        /// For the x-axis through the origin, (2,3) gives along 2, hence (4−2, 0−3) = (2,−3).
        /// </summary>
        public override void Mirror(Line2D axisOfReflection)
        {
            Vector2D u = axisOfReflection.Direction.Normalized();
            double vx = Location.X - axisOfReflection.Start.X, vy = Location.Y - axisOfReflection.Start.Y;
            double along = vx * u.X + vy * u.Y;
            Location = new Point2D(axisOfReflection.Start.X + 2.0 * along * u.X - vx, axisOfReflection.Start.Y + 2.0 * along * u.Y - vy);
        }
    }
}
