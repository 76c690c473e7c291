using BrareRio.WPF.Math;
using BrareRio.WPF.Math.Geo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;

namespace BrareRio.WPF.Sketch
{
    /// <summary>
    /// sketch of selecting a closed polyline in a sketch area using the mouse
    /// </summary>
    public class SketchPathSelection
    {
        /// <summary>
        /// Handler signaling finish of selection
        /// </summary>
        public event EventHandler<FinishedSelectionEventArgs> OnFinishedSelection;
        public class FinishedSelectionEventArgs : EventArgs
        {
            /// <summary>
            /// Index of selected path or -1 if nothing was selected
            /// </summary>
            public int SelectedPolylineIndex = -1;
        }
        /// <summary>
        /// raise OnFinishedSelection event, pass event arguments
        /// </summary>
        /// <param name="eventArgs"></param>
        protected void RaiseFinishedSelectionEvent(FinishedSelectionEventArgs eventArgs)
        {
            // Copied to a local so a handler removed on another thread between the null check and
            // the call cannot cause a null dereference.
            var ev = OnFinishedSelection;
            if (ev != null)
                ev(this, eventArgs);
        }

        #region fields
        /// <summary>
        /// provides access to sketch area
        /// </summary>
        private InteractiveSketchArea _sketchArea = null;

        /// <summary>
        /// OK/Cancel thumb for ending the selection process
        /// </summary>
        private EditPlacementThumb _editPlacementThumb = null;

        /// <summary>
        /// graphic entities to which the selection process applies
        /// </summary>
        private List<Line2D>[] _polylines = null;

        /// <summary>
        /// backup of current selectable entities
        /// </summary>
        private List<SketchArea.ISketchAreaDrawable> _currentSelectables;
        /// <summary>
        /// Holds the last index passed through MarkAsSelected's clamp, so it stays in range of
        /// _polylines once a selection has started.
        /// </summary>
        private int _selectedPolylineIndex = -1;
        #endregion

        /// <summary>
        /// set up a SketchPathSelection instance controlling building up a selection environment in the passed interactive sketch area
        /// </summary>
        /// <param name="sketchArea"></param>
        public SketchPathSelection(InteractiveSketchArea sketchArea)
        {
            _sketchArea = sketchArea ?? throw new ArgumentNullException("sketchArea");
            // Snapshot taken once at construction; OnEndSelection puts exactly these entries back,
            // so selectables added to the area later are dropped when a selection ends.
            _currentSelectables = new List<SketchArea.ISketchAreaDrawable>(_sketchArea.SelectableScene);
        }

        /// <summary>
        /// launch a selection environment for choosing a single polyline from a set of polylines
        /// </summary>
        /// <param name="polylines"></param>
        public void SelectOneFrom(IEnumerable<List<Line2D>> polylines)
        {
            // An empty or null set returns without touching the scene, creating a thumb or ever
            // raising OnFinishedSelection.
            if (polylines == null || polylines.Count() == 0)
                return;
            _polylines = polylines.ToArray();

            _sketchArea.SelectableScene.Clear();
            for (int i = 0, iend = _polylines.Length; i < iend; i++)
            {
                var polyGeometryGroup = new GeometryGroup();
                foreach (var line in _polylines[i])
                {
                    polyGeometryGroup.Children.Add(new LineGeometry(line.GetEndPoint(0).ToPoint(), line.GetEndPoint(1).ToPoint()));
                }
                var polygonPath = new System.Windows.Shapes.Path()
                {
                    Style = InteractiveSketchArea.SelectableShapeStyle,
                    Data = polyGeometryGroup,
                };
                // The index travels as a string because buttonUpHandler reads it back with Tag as
                // string and int.TryParse; a non-string tag would make clicks do nothing.
                polygonPath.Tag = i.ToString();
                polygonPath.MouseLeftButtonUp += buttonUpHandler;
                _sketchArea.SelectableScene.Add(new InteractiveSketchArea.InteractiveScenePath(polygonPath));
            }
            // The first polyline starts highlighted, so pressing OK without clicking reports index
            // 0, never -1.
            MarkAsSelected(0);

            _editPlacementThumb = new EditPlacementThumb(_sketchArea, null, null);
            _editPlacementThumb.OnClose += OnEndSelection;

            _sketchArea.DrawPreview(null);
        }

        /// <summary>
        /// markup selection of i-th polyline in set of given polylines
        /// </summary>
        /// <param name="i"></param>
        private void MarkAsSelected(int i)
        {
            _sketchArea.PreviewScene.Clear();
            // Clamps out-of-range input to the nearest valid index, so with 3 polylines, 7 becomes
            // 2 and -4 becomes 0.
            i = System.Math.Max(0, System.Math.Min(i, _polylines.Length - 1));
            var polyGeometryGroup = new GeometryGroup();
            foreach (var line in _polylines[i])
            {
                polyGeometryGroup.Children.Add(new LineGeometry(line.GetEndPoint(0).ToPoint(), line.GetEndPoint(1).ToPoint()));
            }
            // very ugly, because SketchArea API for styling geometries for preview/selection is clumsy
            var currentStyle = SketchArea.SceneStyle.CreateFromCurrent(_sketchArea);
            var selectionStyle = new SketchArea.SceneStyle().Stroke(System.Windows.Media.Brushes.Magenta).StrokeThickness(3 * ResolutionAdapter.Instance.DpiFactor);
            _sketchArea.PreviewScene.Add(selectionStyle);
            var polyGeometry = new SketchArea.SceneGeometry(polyGeometryGroup);
            _sketchArea.PreviewScene.Add(polyGeometry);
            _sketchArea.PreviewScene.Add(currentStyle);
            _selectedPolylineIndex = i;
        }

        /// <summary>
        /// handle mouse button up event on one path - by using the path's tag index-property
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void buttonUpHandler(object sender, MouseButtonEventArgs e)
        {
            int i;
            if (sender is System.Windows.Shapes.Path && int.TryParse((sender as System.Windows.Shapes.Path).Tag as string, out i))
            {
                // The parsed tag is passed to MarkAsSelected, which clamps it, so a bad number
                // still highlights a valid polyline.
                MarkAsSelected(i);
                // Redraw is needed here because MarkAsSelected only rebuilds PreviewScene and does
                // not draw it.
                _sketchArea.Redraw();
            }
        }


        /// <summary>
        /// OK/Cancel handler - finish selection accordingly
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eargs"></param>
        void OnEndSelection(object sender, EditPlacementThumb.CloseEventArgs eargs)
        {
            // Clearing the thumb, preview and selectable scenes before raising the event means
            // listeners see the sketch area as it was before SelectOneFrom.
            _sketchArea.ThumbScene.Clear();
            _sketchArea.PreviewScene.Clear();
            _sketchArea.SelectableScene.Clear();
            _sketchArea.SelectableScene.AddRange(_currentSelectables);

            // Cancel always reports -1, even when a polyline was highlighted.
            var i = eargs.OK ? _selectedPolylineIndex : -1;
            RaiseFinishedSelectionEvent(new FinishedSelectionEventArgs() { SelectedPolylineIndex = i });
        }
    }
}
