/*
 * A WPF templated control that shows a pill-shaped track with a knob that sits at one of several
 * positions, from 0 to Steps. The mouse handler changes SwitchSetting, and the property callbacks
 * clamp it, update the stepping direction and raise SwitchSettingChanged. ArrangeOverride then
 * draws the knob, the filled border and the tick marks from the current values. The direction flag
 * _stepReverse is shared by the property callback and the mouse handler, so repeated clicks bounce
 * the knob between the two ends. ArrangeOverride uses the parts fetched in OnApplyTemplate, so the
 * template is expected to supply all four.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
namespace BrareRio.WPF
{
    //This interaction logic code will make the sliding switch work like one, for any number of steps.
    [TemplatePart(Name = PART_Border, Type = typeof(System.Windows.Controls.Border))]
    [TemplatePart(Name = PART_SlidingBorder, Type = typeof(System.Windows.Controls.Border))]
    [TemplatePart(Name = PART_Knob, Type = typeof(System.Windows.Shapes.Ellipse))]
    [TemplatePart(Name = PART_Canvas, Type = typeof(System.Windows.Controls.Canvas))]
    [System.Windows.Markup.ContentProperty("Content")]
    public class SlidingSwitch : System.Windows.Controls.Control
    {
        /// <summary>
        /// These strings must match the x:Name values in the control template, because
        /// GetTemplateChild looks the parts up by them.
        /// </summary>
        private const string PART_Border = "PART_Border";
        private const string PART_SlidingBorder = "PART_SlidingBorder";
        private const string PART_Knob = "PART_Knob";
        private const string PART_Canvas = "PART_Canvas";
        /// <summary>
        /// These stay null until OnApplyTemplate runs, and the "as" casts leave them null if a part
        /// is absent or has a different type.
        /// </summary>
        Border _border;
        Border _slidingborder;
        Ellipse _knob;
        Canvas _canvas;

        /// <summary>
        /// Runs once per type; the DefaultStyleKey override makes WPF look up the default template
        /// keyed by SlidingSwitch.
        /// </summary>
        static SlidingSwitch()
        {
            //Define the custom properties "Steps", "SwitchSetting" and "Content".
            //Each registration includes the callback method for when the property is changed.
            StepsProperty = DependencyProperty.Register("Steps",
                typeof(int), typeof(SlidingSwitch),
                new FrameworkPropertyMetadata((int)1,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(OnStepsPropertyChanged),
                    new CoerceValueCallback(StepsPropertyCoerceValue)),
                    new ValidateValueCallback(ValidateStepsProperty));
            // Defaults to 0, the left end; its coercion reads the current Steps, so the range
            // moves whenever Steps changes.
            SwitchSettingProperty = DependencyProperty.Register("SwitchSetting",
                typeof(int), typeof(SlidingSwitch),
                new FrameworkPropertyMetadata((int)0,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(OnSwitchSettingPropertyChanged),
                    new CoerceValueCallback(SwitchSettingPropertyCoerceValue)),
                    new ValidateValueCallback(ValidateSwitchSettingProperty));

            // Content has no coercion or validation; a change only triggers a new arrange pass.
            ContentProperty = DependencyProperty.Register("Content",
                typeof(object), typeof(SlidingSwitch),
                new FrameworkPropertyMetadata((object)null,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(OnContentPropertyChanged)
                    ));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(SlidingSwitch), new FrameworkPropertyMetadata(typeof(SlidingSwitch)));
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _border = this.GetTemplateChild(PART_Border) as Border;
            _slidingborder = this.GetTemplateChild(PART_SlidingBorder) as Border;
            _knob = this.GetTemplateChild(PART_Knob) as Ellipse;
            _canvas = this.GetTemplateChild(PART_Canvas) as Canvas;
        }
        //Define a DependencyProperty named "Steps".
        public static readonly DependencyProperty StepsProperty;
        public int Steps
        {
            get { return (int)GetValue(StepsProperty); }
            set { SetValue(StepsProperty, value); }
        }
        /// <summary>
        /// When the steps in the Slider gets changed
        /// </summary>
        private static void OnStepsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Re-coercing SwitchSetting keeps it within the new range, for example a setting of 5
            // becomes 3 when Steps drops to 3; the arrange pass then redraws the ticks.
            SlidingSwitch ucCounter = obj as SlidingSwitch;
            ucCounter.CoerceValue(SwitchSettingProperty);
            ucCounter.InvalidateArrange();
        }
        private static object StepsPropertyCoerceValue(DependencyObject obj, object value)
        {
            // Validation checks only the type, so the range is enforced here: 0 becomes 1 and 25
            // becomes 20.
            return System.Math.Max(1, System.Math.Min(20, (int)value));
        }
        private static bool ValidateStepsProperty(object data)
        {
            //It should be an integer
            return data is int;
        }

        public static readonly DependencyProperty SwitchSettingProperty;
        public int SwitchSetting
        {
            get { return (int)GetValue(SwitchSettingProperty); }
            set { SetValue(SwitchSettingProperty, value); }
        }
        /// <summary>
        /// When the SwitchSetting in the Slider gets changed
        /// </summary>
        private static void OnSwitchSettingPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            SlidingSwitch ssw = obj as SlidingSwitch;
            // Reaching either end flips the direction, so with Steps 2 successive clicks give 0,
            // 1, 2, 1, 0, 1.
            int newValue = (int)args.NewValue;
            // Old and new values travel in routed-style args, but they are delivered through a
            // plain CLR event and not routed through the tree.
            RoutedPropertyChangedEventArgs<int> rp_eargs = new RoutedPropertyChangedEventArgs<int>((int)args.OldValue, newValue);
            if (newValue == 0)  //Back at the start, step forward again
                ssw._stepReverse = false;
            else if (newValue == ssw.Steps) //Going backwards once we hit the end
                ssw._stepReverse = true;
            //Raise the SwitchSettingChanged event.
            ssw.OnSwitchSettingChanged(rp_eargs);
        }
        private static object SwitchSettingPropertyCoerceValue(DependencyObject obj, object value)
        {
            SlidingSwitch ssw = obj as SlidingSwitch;
            // Clamps to 0..Steps: with Steps 4, 7 becomes 4 and -1 becomes 0.
            return System.Math.Max(0, System.Math.Min(ssw.Steps, (int)value));
        }
        private static bool ValidateSwitchSettingProperty(object data)
        {
            //It should be an integer
            return data is int;
        }


        public event EventHandler<RoutedPropertyChangedEventArgs<int>> SwitchSettingChanged;
        protected void OnSwitchSettingChanged(RoutedPropertyChangedEventArgs<int> args)
        {
            // Copying the delegate first means a handler removed after the null check cannot cause
            // a null invocation.
            EventHandler<RoutedPropertyChangedEventArgs<int>> eventHandler = this.SwitchSettingChanged;
            if (eventHandler != null)
            {
                eventHandler(this, args);
            }
        }

        //Define a DependencyProperty named "Content".
        public static readonly DependencyProperty ContentProperty;
        public object Content
        {
            get { return (object)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, (object)value); }
        }
        /// <summary>
        /// When the Contents in the Slider gets changed
        /// </summary>
        private static void OnContentPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            SlidingSwitch ucCounter = obj as SlidingSwitch;
            ucCounter.InvalidateArrange();
        }


        /// <summary>
        /// Starts at 0x0, so the first arrange with a nonzero width sizes the knob; only the width
        /// is compared, so a height-only change skips that resizing.
        /// </summary>
        Size oldArrangeBounds = new Size();
        /// <summary>
        /// Arrange the children in the control by measure; this will run whenever the control finishes arranging its control
        /// </summary>
        /// <param name="bounds"></param>
        /// <returns></returns>
        protected override Size ArrangeOverride(Size bounds)
        {
            Size bnds = base.ArrangeOverride(bounds);
            if (oldArrangeBounds.Width != bnds.Width)
            {
                // The knob is a circle 3 units shorter than the control, the half-height corner
                // radius gives the pill shape, and the canvas margin shifts tick positions by half
                // a knob.
                _knob.Height = bnds.Height - 3;
                _knob.Width = _knob.Height;
                _knob.HorizontalAlignment = HorizontalAlignment.Left;
                _border.CornerRadius = new CornerRadius(bnds.Height * 0.5);
                _canvas.Margin = new Thickness(_knob.Height * 0.5,0,_knob.Height * 0.5,0);
                oldArrangeBounds = bnds;
            }
            // The knob travels the width minus one height; for example, width 200, height 40 and
            // Steps 4 give 40 per step.
            double deltaX = (bnds.Width - bnds.Height) / Steps;
            double knobDim = _knob.Height - 3d;
            double knobOffsetY = 2d;

            // Ticks are drawn only for positions beyond the current one: with setting 1 and Steps
            // 4 they go at 2, 3 and 4. Clearing first stops ticks from piling up across arrange
            // passes.
            int steps_init = SwitchSetting + 1;
            _canvas.Children.Clear();
            for (int i = steps_init; i < Steps + 1; i++)
            {
                // Centres each tick on i*deltaX: with deltaX 40 and knobDim 34, i=2 gives
                // 80-17=63.
                double tick_x = i * deltaX - knobDim * 0.5;
                _canvas.Children.Add(new Ellipse
                {
                    Height = knobDim,
                    Width = knobDim,
                    StrokeThickness = 1,
                    Stroke = SystemColors.ControlLightBrush,
                    RenderTransform = new TranslateTransform(tick_x, knobOffsetY),
                    SnapsToDevicePixels = true
                });
            }

            double currentsteploc = (bnds.Width - bnds.Height) / Steps;
            double xVal = SwitchSetting * currentsteploc;
            // Reuses the knob's existing TranslateTransform and only creates one when none is
            // there.
            if (_knob.RenderTransform is System.Windows.Media.TranslateTransform transform)
            {
                transform.X = xVal;
            }else
            {
                _knob.RenderTransform = new TranslateTransform(xVal,0);
            }

            //translate the border to the knob
            if(SwitchSetting>0)
            {
                // The filled border reaches the knob's right edge, for example setting 2 gives
                // 80+40=120. At 0 it is Hidden, which keeps its layout slot, instead of Collapsed.
                _slidingborder.Width = xVal + bnds.Height;
                _slidingborder.Visibility = Visibility.Visible;
            }else
            {
                _slidingborder.Visibility = Visibility.Hidden;
            }

            return bnds;
        }

        /// <summary>
        /// This and the mouse-move override only pass through to the base class.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
        }
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            // With more than one step, a release to the right of the knob steps forward and one to
            // its left steps back. Over the knob, the current direction is kept; with one step,
            // the control just toggles.
            if (Steps > 1)
            {
                if (_knob.RenderTransform is System.Windows.Media.TranslateTransform transform)
                {
                    Point p = e.GetPosition(this);
                    if (p.X > transform.X + _knob.ActualWidth)
                        _stepReverse = false;
                    else if (p.X < transform.X)
                        _stepReverse = true;
                }
            }

            // Backward clamps at 0, while forward wraps by modulo: with Steps 3, setting 3 gives 4
            // % 4 = 0.
            if (_stepReverse)
                SwitchSetting = System.Math.Max(SwitchSetting - 1, 0); //just so you notice it slide
            else
                SwitchSetting = (SwitchSetting + 1) % (Steps + 1);
        }
        /// <summary>
        /// The property-changed callback sets this at the ends and the mouse handler sets it from
        /// the click position.
        /// </summary>
        private bool _stepReverse = false;
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
        }
    }
}
