/*
 * Abstract base for a rebar placement, whose subclasses hold the bar diameter and layer number,
 * check themselves against reinforcement policies, compute bar spots and steel areas, and move,
 * rotate or mirror their geometry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using BrareRio.Analysis.UI;
using BrareRio.WPF.Math.Geo;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Abstrakte Klasse für die Verlegung von Bewehrung.
    /// </summary>
    public abstract class RebarPlacingSpecification : INotifyPropertyChanged, ICloneable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String propertyName)
        {
            // The null-conditional call means raising a change with no subscribers does nothing
            // instead of throwing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public abstract double Diameter { get; set; }

        public abstract object Clone();

        public abstract void CopyFrom(RebarPlacingSpecification source);

        public abstract int GetValueHash();

        public abstract int LayerNumber { get; set; }

        public abstract bool ValidateProperties(IReinforcementPolicies policies);

        /// <summary>
        /// The spot and area calculations below each take the same policies object that validation
        /// uses.
        /// </summary>
        public abstract RebarSpot[] CalculateRebarSpots(IReinforcementPolicies policies);

        public abstract double GetRebarTotalArea(IReinforcementPolicies policies);

        /// <summary>
        /// Gibt für die Lagen an, wieviel Bewehrungsfläche vorhanden ist.
        /// </summary>
        public abstract List<(int layerIndex, double area)> GetRebarTotalAreaByLayer(IReinforcementPolicies policies);

        /// <summary>
        /// Move shifts by the offsets dx and dy.
        /// </summary>
        public abstract void Move(double dx, double dy);
        public abstract void Rotate(Point2D fixpoint, Angle angle);
        public abstract void Mirror(Line2D axisOfReflection);
    }

}
