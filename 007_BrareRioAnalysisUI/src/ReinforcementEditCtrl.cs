/*
 * Draws rebar spots as a preview on a sketch area. Each spot becomes a circle of diameter spot.d
 * centred at (x, y), and all circles go into one GeometryGroup drawn with a dark blue stroke and
 * blue fill.
 */
using BrareRio.WPF.Sketch;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// Generalized drawing utilities for reinforcement editing
    /// </summary>
    public static class ReinforcementEditCtrl
    {
        #region Methods

        public static void DrawPreviewRebarSpots(InteractiveSketchArea sketchArea, IEnumerable<RebarSpot> rebarSpots)
        {
            if (sketchArea == null) { throw new ArgumentNullException(); }

            // A null or empty spot list draws nothing and leaves the area's stroke and fill
            // settings untouched.
            if (rebarSpots == null || rebarSpots.Count() == 0) { return; }

            var group = new GeometryGroup();
            foreach (var spot in rebarSpots)
            {
                group.Children.Add(new EllipseGeometry
                {
                    Center = new System.Windows.Point(spot.x, spot.y),
                    RadiusX = 0.5 * spot.d,
                    RadiusY = 0.5 * spot.d
                });
            }

            sketchArea.CurrentDrawingStrokeThickness = 1 * WPF.ResolutionAdapter.Instance.DpiFactor;
            sketchArea.CurrentDrawingStroke = Brushes.DarkBlue;
            sketchArea.CurrentDrawingFill = Brushes.Blue;
            sketchArea.DrawPreviewGeometry(group);
        }

        #endregion
    }
}
