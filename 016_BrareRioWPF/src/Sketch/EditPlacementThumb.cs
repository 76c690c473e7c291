/*
 * Builds a small floating edit panel and places it on an InteractiveSketchArea as a scene thumb.
 * The panel has a 12-pixel dark strip on top, and below it the supplied edit control next to a
 * narrow column holding a cancel button and an OK button. It is placed horizontally centred and
 * 80% of the way from RegionMinY to RegionMaxY, and it counts as active once the constructor
 * returns. Closing it through either button, or through Cancel or Confirm, clears the active flag
 * and raises OnClose with the OK result, the edit control and the payload, so subscribers can act
 * on the outcome.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BrareRio.WPF.Sketch
{
    public class EditPlacementThumb
    {
        protected readonly InteractiveSketchArea _sketchArea;
        protected readonly object _editControl;
        protected readonly object _payload;
        /// <summary>
        /// Shared by every instance and built on first access through RectangleStyle.
        /// </summary>
        private static Style _rectStyle;
        private bool _isActive;

        /// <summary>
        /// Creates one cached style for the icon rectangles inside the buttons: 16x16, a 3-pixel
        /// margin, centred both ways. Because the cache is static, all panels reuse the same Style
        /// instance.
        /// </summary>
        private static Style RectangleStyle
        {
            get
            {
                if (_rectStyle is null)
                {
                    Style style = new Style();
                    style.TargetType = typeof(Rectangle);
                    _rectStyle = style;
                    _rectStyle.Setters.Add(new Setter(FrameworkElement.WidthProperty, 16.0));
                    _rectStyle.Setters.Add(new Setter(FrameworkElement.HeightProperty, 16.0));
                    _rectStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(3)));
                    _rectStyle.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center));
                    _rectStyle.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
                }
                return _rectStyle;
            }
        }
        public bool IsActive { get { return _isActive; } }

        public event EventHandler<CloseEventArgs> OnClose;
        private void RaiseOnCloseEvent(CloseEventArgs e)
        {
            OnClose?.Invoke(this, e);
        }
        /// <summary>
        /// A null sketchArea throws ArgumentNullException before any UI is built. editCtrl may be
        /// null, in which case only the two buttons appear. payload is never inspected here and is
        /// handed on unchanged in CloseEventArgs.
        /// </summary>
        public EditPlacementThumb(InteractiveSketchArea sketchArea, UserControl editCtrl, object payload = null)
        {
            _sketchArea = sketchArea ?? throw new ArgumentNullException(nameof(sketchArea));
            _editControl = editCtrl;
            _payload = payload;
            Border border = new Border() { BorderThickness = new Thickness(1), BorderBrush = Brushes.DarkGray };
            Grid basisGrid = new Grid();
            basisGrid.Cursor = Cursors.Arrow;
            basisGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(12) });
            basisGrid.RowDefinitions.Add(new RowDefinition());
            // Entering the panel sets IsLeftMouseButtonCaptured on the sketch area and leaving
            // clears it, so the flag is true exactly while the pointer is over the panel.
            basisGrid.MouseEnter += BasisGrid_MouseEnter;
            basisGrid.MouseLeave += BasisGrid_MouseLeave;
            // The top bar ignores hit testing, so mouse input over it goes to basisGrid instead.
            Rectangle r0 = new Rectangle() { Height = 12, Fill = Brushes.DarkGray, IsHitTestVisible = false };
            basisGrid.Children.Add(r0);
            Grid g1 = new Grid() { Background = Brushes.DarkGray };
            g1.ColumnDefinitions.Add(new ColumnDefinition());
            // Column 1 is fixed at 26 pixels to hold the 24-pixel-wide buttons, and column 0 takes
            // the remaining width for the edit control. The two star rows split the height
            // equally, with cancel in row 0 and OK in row 1.
            g1.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(26, GridUnitType.Pixel) });
            g1.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            g1.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            Grid.SetRow(g1, 1);
            Style buttonStyle = PublicResources.ResDictionary["MediumButtonFillRectangle"] as Style;
            Rectangle r1 = new Rectangle() { Style= RectangleStyle, Fill = PublicResources.GetBrush("DeleteCrossBrush"), Stretch = Stretch.Uniform };
            Button b1 = new Button() { Width= 24, Content = r1 };
            b1.Click += CancelButton_Click;
            Grid.SetColumn(b1, 1);
            Rectangle r2 = new Rectangle() { Style= RectangleStyle, Fill = PublicResources.GetBrush("OkHookBrush"), Stretch = Stretch.Uniform };
            Button b2 = new Button() { Width = 24, Content = r2 };
            b2.Click += OkButton_Click;
            Grid.SetRow(b2, 1);
            Grid.SetColumn(b2, 1);
            if (editCtrl != null)
            {
                // Spanning both rows lets the edit control fill the full height beside the button
                // column.
                Grid.SetRowSpan(editCtrl, 2);
                g1.Children.Add(editCtrl);
            }
            g1.Children.Add(b2);
            g1.Children.Add(b1);
            basisGrid.Children.Add(g1);
            // Example: RegionMinY 0 and RegionMaxY 100 give y = 80, and RegionMinX -50 with
            // RegionMaxX 50 give x = 0. The position is computed once here, so later region
            // changes do not move the panel.
            double min_ordinate = _sketchArea.RegionMinY + (_sketchArea.RegionMaxY - _sketchArea.RegionMinY) * 0.8;
            double middle_abscissa = (_sketchArea.RegionMinX + _sketchArea.RegionMaxX) * 0.5;
            var thumb = new InteractiveSketchArea.SceneThumb(basisGrid, middle_abscissa, min_ordinate, true, true);
            thumb.SetCursor(Cursors.Arrow);
            // Ignoring snap points keeps the panel where it is put instead of jumping to nearby
            // geometry.
            thumb.IgnoreSnapPoints = true;
            _sketchArea.AddSceneThumb(thumb);
            _isActive = true;
        }
        private void BasisGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_sketchArea != null) _sketchArea.IsLeftMouseButtonCaptured = true;
        }
        private void BasisGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_sketchArea != null) _sketchArea.IsLeftMouseButtonCaptured = false;
        }
        /// <summary>
        /// Cancel and Confirm do the same as the two buttons from code. Each call raises OnClose
        /// again, even if the panel is already inactive.
        /// </summary>
        public void Cancel()
        {
            _isActive = false;
            RaiseOnCloseEvent(new CloseEventArgs(false, _editControl, _payload));
        }
        public void Confirm()
        {
            _isActive = false;
            RaiseOnCloseEvent(new CloseEventArgs(true, _editControl, _payload));
        }
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            _isActive = false;
            RaiseOnCloseEvent(new CloseEventArgs(true, _editControl, _payload));
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _isActive = false;
            RaiseOnCloseEvent(new CloseEventArgs(false, _editControl, _payload));
        }

        /// <summary>
        /// OK is true for the OK button and for Confirm, and false for both cancel paths. Payload
        /// keeps a public setter, so handlers can replace it.
        /// </summary>
        public class CloseEventArgs : EventArgs
        {
            public bool OK { get; private set; }
            public object EditControl { get; private set; }
            public object Payload { get; set; }
            public CloseEventArgs(bool ok, object editControl, object payload)
            {
                OK = ok;
                EditControl = editControl;
                Payload = payload;
            }
        }
    }
}
