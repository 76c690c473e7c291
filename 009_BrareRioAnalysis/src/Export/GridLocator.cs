using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Text;
using BrareRio.Utils;
using Units = BrareRio.Utils.Units;

namespace BrareRio.Analysis.Export
{
    /// <summary>
    /// Utility class for locating the nearest Grid in a Revit document for a given XYZ location.
    /// Useful for locating elements in the BrareRio export.
    /// </summary>
    public class GridLocator
    {
        /// <summary>
        /// Grids are split once at construction; grids added to the document later are not seen by
        /// this instance.
        /// </summary>
        private Document _document;
        private List<Grid> _xGrids;
        private List<Grid> _yGrids;
        public GridLocator(Document document)
        {
            _xGrids = new List<Grid>();
            _yGrids = new List<Grid>();
            _document = document;
            var gridCollector = new FilteredElementCollector(_document).OfClass(typeof(Grid));
            foreach (var gridObject in gridCollector)
            {
                var gridCurve = (Grid)gridObject;
                // The tangent is taken at the curve's mid parameter (normalized 0.5), so for arcs
                // the split depends on the direction at the middle of the grid.
                var derivatives = gridCurve.Curve.ComputeDerivatives(0.5, true);
                var gridDirection = new UV(derivatives.BasisX.X, derivatives.BasisX.Y).Normalize();
                // A grid counts as an X grid when its direction is within 45 degrees of the X axis
                // (|U| > cos 45° ≈ 0.707); exactly 45 degrees falls to the Y list.
                if (System.Math.Abs(gridDirection.U) > System.Math.Cos(System.Math.PI / 4d))
                {
                    _xGrids.Add(gridCurve);
                }
                else
                {
                    _yGrids.Add(gridCurve);
                }
            }
        }
        /// <summary>
        /// Given an X-Y-Z location, finds the nearest grid in X direction and the nearest grid in Y direction.
        /// </summary>
        /// <param name="location">The location (the coordinates Z will be ignored)</param>
        /// <returns>
        /// A tuple consisting of:
        /// - The grid in X direction (null, if not existing)
        /// - The grid in Y direction (null, if not existing)
        /// - The distance of the given location from the X grid, positive in outward X direction of the grid
        /// - The distance of the given location from the Y grid, positive in outward Y direction of the grid
        /// </returns>
        public (Grid, Grid, double, double) FindNearestGrids(XYZ location)
        {
            // Z is dropped so grids at any elevation are compared in plan only.
            var location2D = new XYZ(location.X, location.Y, 0d);
            // Sentinel larger than any real distance; with no grids in a list the grid stays null
            // and the distance becomes zero.
            double minDistanceX = 1.0e+30;
            XYZ nearestPointOnXGrids = location2D;
            Grid xGrid = null;
            foreach (var grid in _xGrids)
            {
                var projectionResult = grid.Curve.Project(location2D);
                if (projectionResult.Distance < minDistanceX)
                {
                    minDistanceX = projectionResult.Distance;
                    nearestPointOnXGrids = projectionResult.XYZPoint;
                    xGrid = grid;
                }
            }
            double minDistanceY = 1.0e+30;
            XYZ nearestPointOnYGrids = location2D;
            Grid yGrid = null;
            foreach (var grid in _yGrids)
            {
                var projectionResult = grid.Curve.Project(location2D);
                if (projectionResult.Distance < minDistanceY)
                {
                    minDistanceY = projectionResult.Distance;
                    nearestPointOnYGrids = projectionResult.XYZPoint;
                    yGrid = grid;
                }
            }
            // An X grid runs along X, so the offset from it is measured in Y, and an offset from a
            // Y grid is measured in X.
            double horizontalDistance = (location2D - nearestPointOnXGrids).Y;
            double verticalDistance = (location2D - nearestPointOnYGrids).X;
            return (xGrid, yGrid, horizontalDistance, verticalDistance);
        }

        /// <summary>
        /// Builds a label such as "A(1.25)-3": X grid name, optional offset in metres, then a dash
        /// and the Y grid name with its offset.
        /// </summary>
        public string FindNearestGridFormatted(XYZ location)
        {
            var result = FindNearestGrids(location);
            var builder = new StringBuilder();
            if (result.Item1 != null)
            {
                builder.Append(result.Item1.Name);
                // 0.328084 ft is 0.1 m, so offsets of 10 cm or less are left out of the label.
                if (System.Math.Abs(result.Item3) > 0.328084)
                {
                    builder.AppendFormat("({0:F2})", Units.ft2m(result.Item3));
                }
            }
            if (result.Item2 != null)
            {
                builder.AppendFormat("-{0}", result.Item2.Name);
                if (System.Math.Abs(result.Item4) > 0.328084)
                {
                    builder.AppendFormat("({0:F2})", Units.ft2m(result.Item4));
                }
            }
            return builder.ToString();
        }
    }
}
