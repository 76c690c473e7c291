/*
 * Turns a Thumb into a handle that moves the control held in its DataContext across a Canvas while
 * dragged, and that reports a short press as a click. A single-click press stores its timestamp,
 * and a release less than 300 ms later raises OnClick and marks the event handled. Each drag step
 * saves the previous Canvas position in LastLeft and LastTop before applying the offset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace BrareRio.WPF.Sketch
{
    public class ThumbControl : Thumb
    {
        #region ctor
        private int _lBtnDownTimeStamp;

        public ThumbControl()
        {
            IsTabStop = false;
            DragDelta += this.OnDragDelta;
        }
        #endregion

        #region Events
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // Only single clicks reset the timestamp, so a double-click's release is measured from
            // its first press.
            if (e.ClickCount == 1)
                _lBtnDownTimeStamp = e.Timestamp;
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            // Timestamps are in milliseconds; a press at 1000 and release at 1250 give 250, which
            // counts as a click.
            int zeitBtnDown = e.Timestamp - _lBtnDownTimeStamp;
            if (zeitBtnDown < 300)
            {
                RaiseOnClickEvent(new RoutedEventArgs());
                e.Handled = true;
            }
        }

        public event EventHandler<RoutedEventArgs> OnClick;

        protected void RaiseOnClickEvent(RoutedEventArgs eventArgs)
        {
            var onClick = OnClick;
            if (onClick != null)
                onClick(this, eventArgs);
        }
        #endregion

        #region Properties
        public double LastLeft { get; private set; }
        public double LastTop { get; private set; }

        #endregion

        private void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Dragging moves nothing unless DataContext is a Control.
            if (DataContext is Control designer)
            {
                LastLeft = Canvas.GetLeft(designer);
                LastTop = Canvas.GetTop(designer);
                Canvas.SetLeft(designer, LastLeft + e.HorizontalChange);
                Canvas.SetTop(designer, LastTop + e.VerticalChange);
            }
        }
    }
}
