/*
 * Implements a numeric input control: a templated text box shows a double through a converter,
 * with increment and decrement buttons, mouse-wheel stepping and a popup with a slider in the
 * template. Every write ends up in the CurrentValue dependency property, whose coercion clamps it
 * between MinValue and MaxValue. Its change callback raises OnCurrentValueChanged and mirrors the
 * number into Value, which writes back through the CurrentValue setter so clamping and snapping
 * apply. OnApplyTemplate must run before any input works, because it looks up the named parts,
 * binds the text box to CurrentValue and hooks the handlers. Typed characters are filtered against
 * the UI culture's native digits and sign characters, cached once for all instances.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace BrareRio.WPF
{
    /// <summary>
    /// The template must supply ROOT_Grid, PART_TextBox, BTN_Increment and BTN_Decrement, because
    /// OnApplyTemplate dereferences them without null checks; PART_Popup is dereferenced whenever
    /// the hooked window moves.
    /// </summary>
    [TemplatePart(Name = ROOT_Grid, Type = typeof(Grid))]
    [TemplatePart(Name = PART_TextBox, Type = typeof(TextBox))]
    [TemplatePart(Name = PART_Popup, Type = typeof(Popup))]
    [TemplatePart(Name = PART_Slider, Type = typeof(Slider))]
    [TemplatePart(Name = BTN_Increment, Type = typeof(Button))]
    [TemplatePart(Name = BTN_Decrement, Type = typeof(Button))]
    public class SlidedNumBox : Control
    {
        /// <summary>
        /// Event data for OnCurrentValueChanged; both values are fixed by the constructor.
        /// </summary>
        public class CurrentValueChanged : EventArgs
        {
            public double OldValue
            {
                get;
                private set;
            }
            public double NewValue
            {
                get;
                private set;
            }
            public CurrentValueChanged(double oldValue, double newValue)
            {
                OldValue = oldValue;
                NewValue = newValue;
            }
        }

        private const string ROOT_Grid = "ROOT_Grid";
        private Grid _rootGrid;

        private const string PART_TextBox = "PART_TextBox";
        private TextBox _partTextBox;

        private const string PART_Popup = "PART_Popup";
        private Popup _partPopup;

        private const string PART_Slider = "PART_Slider";
        private Slider _partSlider;

        private const string BTN_Increment = "BTN_Increment";
        private Button _btnIncrement;

        private const string BTN_Decrement = "BTN_Decrement";
        private Button _btnDecrement;

        /// <summary>
        /// Shared by all instances and filled once, by the first OnApplyTemplate, from that
        /// thread's CurrentUICulture; later instances and later culture changes reuse that first
        /// result.
        /// </summary>
        private static char[] _digits = null;
        private static char[] _specialChars = null;

        /// <summary>
        /// Window whose LocationChanged is hooked while the control is loaded; null when no window
        /// ancestor was found.
        /// </summary>
        private Window _window;

        public event EventHandler<CurrentValueChanged> OnCurrentValueChanged;
        protected void RaiseOnCurrentValueChanged(CurrentValueChanged eventArgs)
        {
            // Copying the delegate to a local keeps a handler removed between the null check and
            // the call from causing a null invocation.
            EventHandler<CurrentValueChanged> handler = OnCurrentValueChanged;
            if (null != handler) handler(this, eventArgs);
        }

        /// <summary>
        /// Default 0. Coercion clamps into [MinValue, MaxValue] and maps NaN to MinValue; the
        /// change callback fires only when the coerced value differs from the stored one.
        /// </summary>
        public static readonly DependencyProperty CurrentValueProperty =
            DependencyProperty.Register("CurrentValue", typeof(double), typeof(SlidedNumBox),
            new FrameworkPropertyMetadata((double)0,
                new PropertyChangedCallback(OnCurrentValuePropertyChanged),
                new CoerceValueCallback(CurrentValuePropertyCoerceValue)),
            new ValidateValueCallback(ValidateCurrentValueProperty));
        /// <summary>
        /// Writes from the text box binding call SetValue directly and skip this setter, but the
        /// round trip through Value then calls this setter, so snapping still applies, raising a
        /// second change event.
        /// </summary>
        public double CurrentValue
        {
            get { return (double)this.GetValue(CurrentValueProperty); }
            set
            {
                double validatedVal = System.Math.Max(MinValue, System.Math.Min(MaxValue, (double)value));
                // Math.Round rounds halves to even. With SnapValue 0.5, 1.3 gives 2.6, then 3,
                // then 1.5; 1.25 gives 2.5, then 2, then 1.0. Snapping after clamping can leave
                // the bounds, which coercion then clamps again.
                if (SnapValue.HasValue) validatedVal = System.Math.Round(validatedVal / (double)SnapValue) * (double)SnapValue;

                // Records the stored value just before this write so the change callback can
                // report it; on the very first setter call the new value is recorded instead, so
                // that event reports old and new as equal.
                if (_oldCurrentValue.HasValue)
                  _oldCurrentValue = (double)this.GetValue(CurrentValueProperty);
                else
                  _oldCurrentValue = validatedVal;

                this.SetValue(CurrentValueProperty, validatedVal);
            }
        }
        /// <summary>
        /// Updated only by the CLR setter, so after a binding write it still holds the value from
        /// the last setter call.
        /// </summary>
        double? _oldCurrentValue = null;
        private static void OnCurrentValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            SlidedNumBox slidedNumBoxBox = obj as SlidedNumBox;
            // Falls back to the current value before any setter call, giving an event whose old
            // and new values match.
            double oldValue = slidedNumBoxBox._oldCurrentValue.HasValue ? (double)slidedNumBoxBox._oldCurrentValue : slidedNumBoxBox.CurrentValue;
            slidedNumBoxBox.RaiseOnCurrentValueChanged(new CurrentValueChanged(oldValue, slidedNumBoxBox.CurrentValue));
            // Value's callback writes this number back through the setter; once it is already
            // clamped and snapped, SetValue stores an equal value, no further change fires and the
            // loop stops.
            slidedNumBoxBox.Value = slidedNumBoxBox.CurrentValue;
        }

        /// <summary>
        /// The value under the name the dialogs bind to (two-way by default); it follows CurrentValue
        /// and sets it.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(SlidedNumBox),
            new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (obj, args) => ((SlidedNumBox)obj).CurrentValue = (double)args.NewValue));
        /// <summary>
        /// Setting Value from outside goes through the CurrentValue setter in its callback, so an
        /// out-of-range 150 with MaxValue 100 comes back into Value, and to a two-way source, as
        /// 100.
        /// </summary>
        public double Value
        {
            get { return (double)this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }
        private static object CurrentValuePropertyCoerceValue(DependencyObject obj, object value)
        {
            SlidedNumBox slidedNumBoxBox = obj as SlidedNumBox;
            if (null == slidedNumBoxBox)
                throw new ArgumentException();
            // Runs on every coercion: finds a writable local property named Text on the text box,
            // which holds the CurrentValue binding set in OnApplyTemplate, and invalidates it so
            // WPF re-evaluates the displayed text.
            if (null != slidedNumBoxBox._partTextBox)
            {
                LocalValueEnumerator localVals = slidedNumBoxBox._partTextBox.GetLocalValueEnumerator();
                while (localVals.MoveNext())
                {
                    DependencyProperty localProp = localVals.Current.Property;
                    if (!localProp.ReadOnly && localProp.Name == "Text")
                    {
                        slidedNumBoxBox._partTextBox.InvalidateProperty(localProp);
                        break;
                    }
                }
            }
            // A boxed double matches 'is double?'; any other object falls through to MinValue.
            // With Min 0 and Max 100: 150 gives 100, -3 gives 0, NaN gives 0.
            if (value is double?)
            {
                if ((value as double?).HasValue)
                {
                    double dataVal = (value as double?).Value;
                    if (double.IsNaN(dataVal))
                        return slidedNumBoxBox.MinValue;
                    else if (dataVal > slidedNumBoxBox.MaxValue)
                        return slidedNumBoxBox.MaxValue;
                    else if (dataVal < slidedNumBoxBox.MinValue)
                        return slidedNumBoxBox.MinValue;
                    else
                        return value;
                }
            }
            return slidedNumBoxBox.MinValue;
        }
        private static bool ValidateCurrentValueProperty(object data)
        {
            return data is double || data is int;
        }

        /// <summary>
        /// Defaults to double.MinValue; coercion keeps it no greater than MaxValue.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(double), typeof(SlidedNumBox),
            new FrameworkPropertyMetadata((double)double.MinValue,
                new PropertyChangedCallback(OnMinValuePropertyChanged),
                new CoerceValueCallback(MinValuePropertyCoerceValue)),
            new ValidateValueCallback(ValidateMinValueProperty));
        public double MinValue
        {
            get { return (double)this.GetValue(MinValueProperty); }
            set { this.SetValue(MinValueProperty, (double)value); }
        }
        /// <summary>
        /// Changing a bound does not re-coerce CurrentValue, StepValue or SnapValue; they meet the
        /// new bounds only when next set.
        /// </summary>
        private static void OnMinValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) { }
        private static object MinValuePropertyCoerceValue(DependencyObject obj, object value)
        {
            SlidedNumBox slidedNumBoxBox = obj as SlidedNumBox;
            // Order of setting matters: with MaxValue already 5, setting MinValue to 10 stores 5.
            return System.Math.Min((double)value, slidedNumBoxBox.MaxValue);
        }
        private static bool ValidateMinValueProperty(object data)
        {
            return data is double || data is int;
        }

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(double), typeof(SlidedNumBox),
            new FrameworkPropertyMetadata((double)double.MaxValue,
                new PropertyChangedCallback(OnMaxValuePropertyChanged),
                new CoerceValueCallback(MaxValuePropertyCoerceValue)),
            new ValidateValueCallback(ValidateMaxValueProperty));
        public double MaxValue
        {
            get { return (double)this.GetValue(MaxValueProperty); }
            set { this.SetValue(MaxValueProperty, (double)value); }
        }
        private static void OnMaxValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) { }
        private static object MaxValuePropertyCoerceValue(DependencyObject obj, object value)
        {
            SlidedNumBox slidedNumBoxBox = obj as SlidedNumBox;
            // Keeps MaxValue at least MinValue: with MinValue 10, setting MaxValue to 5 stores 10.
            return System.Math.Max((double)value, slidedNumBoxBox.MinValue);
        }
        private static bool ValidateMaxValueProperty(object data)
        {
            return data is double || data is int;
        }

        /// <summary>
        /// Default 10, the amount the buttons and mouse wheel move CurrentValue.
        /// </summary>
        public static readonly DependencyProperty StepValueProperty =
            DependencyProperty.Register("StepValue", typeof(double), typeof(SlidedNumBox),
            new FrameworkPropertyMetadata((double)10d,
                new PropertyChangedCallback(OnStepValuePropertyChanged),
                new CoerceValueCallback(StepValuePropertyCoerceValue)),
            new ValidateValueCallback(ValidateStepValueProperty));
        public double StepValue
        {
            get { return (double)this.GetValue(StepValueProperty); }
            set { this.SetValue(StepValueProperty, (double)value); }
        }
        private static void OnStepValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) { }
        private static object StepValuePropertyCoerceValue(DependencyObject obj, object value)
        {
            SlidedNumBox slidedNumBoxBox = obj as SlidedNumBox;
            if (null == value)
                return null;
            // Caps the step at half the range. With the default bounds, MaxValue minus MinValue
            // overflows to infinity, so 10 stays 10; with bounds 0 and 10, a step of 10 becomes 5.
            // Equal bounds give a step of 0.
            return System.Math.Min((double)value, (slidedNumBoxBox.MaxValue - slidedNumBoxBox.MinValue) * 0.5);
        }
        private static bool ValidateStepValueProperty(object data)
        {
            return data is double || data is int;
        }

        /// <summary>
        /// Null means no snapping.
        /// </summary>
        public static readonly DependencyProperty SnapValueProperty =
            DependencyProperty.Register("SnapValue", typeof(double?), typeof(SlidedNumBox),
            new FrameworkPropertyMetadata((double?)null,
                new PropertyChangedCallback(OnSnapValuePropertyChanged),
                new CoerceValueCallback(SnapValuePropertyCoerceValue)),
            new ValidateValueCallback(ValidateSnapValueProperty));
        public double? SnapValue
        {
            get { return (double?)this.GetValue(SnapValueProperty); }
            set { this.SetValue(SnapValueProperty, value.HasValue ? (double?)value : null); }
        }
        private static void OnSnapValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) { }
        private static object SnapValuePropertyCoerceValue(DependencyObject obj, object value)
        {
            SlidedNumBox slidedNumBoxBox = obj as SlidedNumBox;
            if (null == value)
                return null;
            // A snap of 0 is coerced to null, turning snapping off.
            if ((value as double?).Value == 0)
                return null;
            // Negative snaps become positive and are capped at the range: -0.25 gives 0.25; with
            // bounds 0 and 1, a snap of 5 gives 1.
            return System.Math.Min(System.Math.Abs((value as double?).Value), slidedNumBoxBox.MaxValue - slidedNumBoxBox.MinValue);
        }
        private static bool ValidateSnapValueProperty(object data)
        {
            return data == null || data is double?;
        }

        /// <summary>
        /// The default converter instance lives in the property metadata, so it is shared by every
        /// control that does not set its own. It is read only in OnApplyTemplate when the text
        /// binding is built.
        /// </summary>
        public static readonly DependencyProperty ValueConverterProperty =
            DependencyProperty.Register("ValueConverter", typeof(IValueConverter), typeof(SlidedNumBox),
                new FrameworkPropertyMetadata(new ValueToFormattedStringConverter(),
                    FrameworkPropertyMetadataOptions.AffectsRender),
                new ValidateValueCallback(ValidateValueConverterProperty));
        public IValueConverter ValueConverter
        {
            get { return (IValueConverter)GetValue(ValueConverterProperty); }
            set { SetValue(ValueConverterProperty, value); }
        }
        private static bool ValidateValueConverterProperty(object data)
        {
            return data is IValueConverter;
        }

        public static readonly DependencyProperty ValueFormatProperty =
            DependencyProperty.Register("ValueFormat", typeof(string), typeof(SlidedNumBox),
            new FrameworkPropertyMetadata("F",
                new PropertyChangedCallback(OnValueFormatPropertyChanged),
                new CoerceValueCallback(ValueFormatPropertyCoerceValue)),
            new ValidateValueCallback(ValidateValueFormatProperty));
        public string ValueFormat
        {
            get { return (string)this.GetValue(ValueFormatProperty); }
            set { this.SetValue(ValueFormatProperty, value); }
        }
        private static void OnValueFormatPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) { }
        private static object ValueFormatPropertyCoerceValue(DependencyObject obj, object value)
        {
            SlidedNumBox slidedNumBoxBox = obj as SlidedNumBox;
            // Only the first character decides the branch; the whole string is kept. The check is
            // case-sensitive.
            string format = string.IsNullOrEmpty(value as string) ? string.Empty : (value as string).Substring(0, 1);
            if (string.IsNullOrWhiteSpace(format))
            {
                // Null, empty or a leading whitespace character all fall back to "F".
                return "F";
            }
            else if (format == "D" || format == "F" || format == "E" || format == "P")
            {
                return value as string;
            }
            else if (slidedNumBoxBox.ValueConverter is ValueToFormattedStringConverter)
            {
                // With the default converter, a format such as "N2" or "f2" is replaced by "F"; a
                // custom converter receives it unchanged as ConverterParameter.
                return "F";
            }
            else
                return value as string;
        }
        private static bool ValidateValueFormatProperty(object data)
        {
            return data is string;
        }

        /// <summary>
        /// AffectsRender makes a change redraw the control.
        /// </summary>
        public static readonly DependencyProperty StepperProperty =
            DependencyProperty.Register("Stepper", typeof(bool), typeof(SlidedNumBox),
            new FrameworkPropertyMetadata((bool)true, FrameworkPropertyMetadataOptions.AffectsRender),
            new ValidateValueCallback(ValidateBoolProperty));
        public bool Stepper
        {
            get { return (bool)GetValue(StepperProperty); }
            set { SetValue(StepperProperty, value); }
        }
        /// <summary>
        /// Besides redrawing, a false value makes SlidedNumBox_MouseWheel ignore the wheel.
        /// </summary>
        public static readonly DependencyProperty SliderProperty =
            DependencyProperty.Register("Slider", typeof(bool), typeof(SlidedNumBox),
            new FrameworkPropertyMetadata((bool)true, FrameworkPropertyMetadataOptions.AffectsRender),
            new ValidateValueCallback(ValidateBoolProperty));
        public bool Slider
        {
            get { return (bool)GetValue(SliderProperty); }
            set { SetValue(SliderProperty, value); }
        }
        private static bool ValidateBoolProperty(object data)
        {
            return data is bool;
        }

        public static readonly DependencyProperty TextBoxStyleProperty =
            DependencyProperty.Register("TextBoxStyle", typeof(Style), typeof(SlidedNumBox),
                new FrameworkPropertyMetadata(new Style(typeof(TextBox)),
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(OnTextBoxStylePropertyChanged),
                    new CoerceValueCallback(TextBoxStylePropertyCoerceValue)),
                new ValidateValueCallback(ValidateTextBoxStyleProperty));
        public Style TextBoxStyle
        {
            get { return (Style)GetValue(TextBoxStyleProperty); }
            set { SetValue(TextBoxStyleProperty, value); }
        }
        private static void OnTextBoxStylePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) { }
        private static object TextBoxStylePropertyCoerceValue(DependencyObject obj, object value)
        {
            SlidedNumBox slidedNumBoxBox = obj as SlidedNumBox;
            Style style = value as Style;
            if (style == null)
                style = new Style(typeof(TextBox));
            return style;
        }
        /// <summary>
        /// Only a Style whose TargetType is exactly TextBox passes; a style for a TextBox subclass
        /// is rejected.
        /// </summary>
        private static bool ValidateTextBoxStyleProperty(object data)
        {
            return data is Style && (data as Style).TargetType.Equals(typeof(TextBox));
        }

        static SlidedNumBox()
        {
            // Makes WPF look up the theme style keyed by this type, which supplies the template
            // with the named parts.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SlidedNumBox), new FrameworkPropertyMetadata(typeof(SlidedNumBox)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this._rootGrid = this.GetTemplateChild(ROOT_Grid) as Grid;
            this._partTextBox = this.GetTemplateChild(PART_TextBox) as TextBox;
            this._partPopup = this.GetTemplateChild(PART_Popup) as Popup;
            this._partSlider = this.GetTemplateChild(PART_Slider) as Slider;
            this._btnIncrement = this.GetTemplateChild(BTN_Increment) as Button;
            this._btnDecrement = this.GetTemplateChild(BTN_Decrement) as Button;

            // Builds the cache from NativeDigits, the ten digit strings of the culture; the
            // special characters are the negative sign, decimal separator and percent symbol.
            if (_digits == null)
            {
                CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
                StringBuilder builder = new StringBuilder(10);
                foreach (string digit in culture.NumberFormat.NativeDigits)
                    builder.Append(digit);
                _digits = builder.ToString().ToCharArray();
                _specialChars = (culture.NumberFormat.NegativeSign + culture.NumberFormat.NumberDecimalSeparator + culture.NumberFormat.PercentSymbol).ToCharArray();
            }

            // Bindings inside the template resolve against the control itself through this
            // DataContext.
            _rootGrid.DataContext = this;
            Binding binding = new Binding("CurrentValue");
            binding.Mode = BindingMode.TwoWay;
            // Converter and format are captured now; later changes to ValueConverter or
            // ValueFormat reach the text only when the template is applied again.
            binding.Converter = this.ValueConverter;
            binding.ConverterParameter = this.ValueFormat;
            _partTextBox.SetBinding(TextBox.TextProperty, binding);

            // The window lookup is repeated on Loaded, since it walks the visual tree from the
            // root grid and finds a window only while the control sits inside one.
            AttachWindow();
            // Removing before adding keeps one subscription each even when the template is applied
            // more than once.
            this.Loaded -= SlidedNumBox_Loaded;
            this.Loaded += SlidedNumBox_Loaded;
            this.Unloaded -= SlidedNumBox_Unloaded;
            this.Unloaded += SlidedNumBox_Unloaded;

            _partTextBox.GotKeyboardFocus += Textbox_SelectAll;
            _partTextBox.MouseDoubleClick += Textbox_SelectAll;
            _partTextBox.PreviewMouseLeftButtonDown += Textbox_PreviewMouseLeftButtonDown;
            _partTextBox.PreviewTextInput += Textbox_PreviewText;

            _btnIncrement.Click += IncrementBtn_Click;
            _btnDecrement.Click += DecrementBtn_Click;

            this.MouseWheel += SlidedNumBox_MouseWheel;
        }

        private void AttachWindow()
        {
            // Unhooks any earlier window first, so at most one window holds this handler.
            DetachWindow();
            _window = null == _rootGrid ? null : VisualHelper.GetVisualParent<Window>(_rootGrid);
            if (null != _window)
                _window.LocationChanged += Window_LocationChanged;
        }
        private void DetachWindow()
        {
            if (null != _window)
                _window.LocationChanged -= Window_LocationChanged;
            _window = null;
        }
        private void SlidedNumBox_Loaded(object sender, RoutedEventArgs e)
        {
            AttachWindow();
        }
        private void SlidedNumBox_Unloaded(object sender, RoutedEventArgs e)
        {
            DetachWindow();
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // Setting the offset away and back leaves it unchanged but makes the open popup
            // recompute its screen position after the window moves.
            if (_partPopup.IsOpen)
            {
                // workaround, force sync popup location
                double offset = _partPopup.HorizontalOffset;
                _partPopup.HorizontalOffset = offset + 1;
                _partPopup.HorizontalOffset = offset;
            }
        }
        private void Textbox_SelectAll(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox))
                return;
            (sender as TextBox).SelectAll();
        }
        /// <summary>
        /// A click on an unfocused text box is swallowed and turned into focus, so the click does
        /// not place the caret and undo the select-all done by GotKeyboardFocus.
        /// </summary>
        private void Textbox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (null == textBox)
                return;
            if (!textBox.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                textBox.Focus();
            }
        }
        private void Textbox_PreviewText(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (null == textBox)
                return;
            // FirstOrDefault returns '\0' when no character fails, so input passes when it is all
            // native digits or all special characters. With native digits 0-9, "7" and "-" pass,
            // while "a", "+" and a mixed "5-" are rejected; cultures with other native digits
            // reject ASCII digits. Empty text passes.
            bool valid = e.Text.FirstOrDefault(c => !_digits.Contains(c)) == '\x0000';
            if (!valid)
                valid = e.Text.FirstOrDefault(c => !_specialChars.Contains(c)) == '\x0000';
            e.Handled = !valid;
        }

        private void IncrementBtn_Click(object sender, RoutedEventArgs e)
        {
            // Rounds to the nearest step, half to even, then adds one step. With step 10: 23 gives
            // 20+10=30; 25 gives 2.5, then 2, so 30; 35 gives 3.5, then 4, so 50. A step of 0
            // yields NaN, which coercion turns into MinValue.
            CurrentValue = System.Math.Round(CurrentValue / StepValue) * StepValue + StepValue;
            // Returning focus to the text box selects its text through the GotKeyboardFocus
            // handler.
            Keyboard.Focus(_partTextBox);
        }
        private void DecrementBtn_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the increment: with step 10, 23 gives 20-10=10, before clamping and snapping
            // in the setter.
            CurrentValue = System.Math.Round(CurrentValue / StepValue) * StepValue - StepValue;
            Keyboard.Focus(_partTextBox);
        }

        private void SlidedNumBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.Slider == false)
                return;

            // Moves by exactly one step without rounding to the step grid, once per wheel event
            // whatever the size of Delta. The event is left unhandled, so it keeps bubbling.
            if (e.Delta > 0)
                this.CurrentValue += this.StepValue;
            else if (e.Delta < 0)
                this.CurrentValue -= this.StepValue;
        }

        public void FocusTextBox()
        {
            // Does nothing before the template is applied or while the text box is not visible.
            if (this._partTextBox != null && this._partTextBox.IsVisible)
            {
                Keyboard.Focus(this._partTextBox);
            }
        }
    }
}
