using System.Windows.Controls;

namespace BrareRio.WPF
{
    /// <summary>
    /// Layout helpers for controls.
    /// </summary>
    public static class ControlHelper
    {
        /// <summary>
        /// Keeps an expander as wide as it ever was, so collapsing it or changing its content
        /// does not make the layout around it jump narrower.
        /// </summary>
        public static void ExpanderDisableShrinkage(Expander expander)
        {
            if (expander == null)
                return;
            if (expander.ActualWidth > expander.MinWidth)
                expander.MinWidth = expander.ActualWidth;
            expander.SizeChanged += (s, e) =>
            {
                if (e.NewSize.Width > expander.MinWidth)
                    expander.MinWidth = e.NewSize.Width;
            };
        }
    }
}
