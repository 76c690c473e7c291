/*
 * A templated WPF control that wraps a TextBox and watches what is typed into it. It blocks input
 * beyond a length limit or input containing forbidden characters. It flags the value as a conflict
 * when it matches a listed text, contains a forbidden character, satisfies a caller-supplied
 * predicate, or is empty while that is disallowed. OnApplyTemplate looks up the named template
 * parts, hooks the inner TextBox's input and change events, and runs the change handler once so
 * the prompt and conflict marker match the starting text. From then on OnTextChanged is the only
 * place that updates PreviewText, IsConflict, the visibility of the prompt and conflict marker,
 * and the tooltip. The part fields stay null until the template is applied.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BrareRio.WPF {
	public class SupervisedTextBox : Control {
		#region Constants

		/// <summary>
		/// Names the control template must give its parts; OnApplyTemplate looks each one up by
		/// name and casts it to the type of the field below it.
		/// </summary>
		const string PART_TextGrid = "PART_TextGrid";
		private Grid _partTextGrid;
		const string PART_Text = "PART_Text";
		private TextBox _partText;
		const string PART_Prompt = "PART_Prompt";
		private TextBlock _partPrompt;
		const string PART_Conflict = "PART_Conflict";
		private TextBlock _partConflict;

		public static readonly DependencyProperty TextProperty;
		public static readonly DependencyProperty PreviewTextProperty;
		public static readonly DependencyProperty PromptProperty;
		public static readonly DependencyProperty IsReadOnlyProperty;
		public static readonly DependencyProperty MaxTextLengthProperty;
		public static readonly DependencyProperty TextAlignmentProperty;
		public static readonly DependencyProperty ForbiddenCharsProperty;
		public static readonly DependencyProperty ConflictTextsProperty;
		public static readonly DependencyProperty ConflictMessageProperty;
		public static readonly DependencyProperty ConflictForegroundProperty;
		public static readonly DependencyProperty ConflictIfEmptyProperty;
		public static readonly DependencyProperty ConflictCriteriaProperty;
		public static readonly DependencyProperty ConflictCriteriaViolationMessageProperty;
		public static readonly DependencyProperty IsConflictProperty;

		#endregion Constants

		/// <summary>
		/// Registers every dependency property and points DefaultStyleKey at this type, so the
		/// control takes its default style, and with it the template holding the PART_ elements,
		/// from the theme style keyed by SupervisedTextBox.
		/// </summary>
		static SupervisedTextBox() {
			TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(SupervisedTextBox),
				new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender)
			);

			PreviewTextProperty = DependencyProperty.Register("PreviewText", typeof(string), typeof(SupervisedTextBox),
				new FrameworkPropertyMetadata(string.Empty)
			);

			PromptProperty = DependencyProperty.Register("Prompt", typeof(string), typeof(SupervisedTextBox),
				new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender)
			);

			IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(SupervisedTextBox),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender)
			);

			// Sets the max text length
			MaxTextLengthProperty = DependencyProperty.Register("MaxTextLength", typeof(int), typeof(SupervisedTextBox),
				new FrameworkPropertyMetadata(int.MaxValue, FrameworkPropertyMetadataOptions.AffectsRender)
			);

			TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(SupervisedTextBox),
				new FrameworkPropertyMetadata(TextAlignment.Left, FrameworkPropertyMetadataOptions.AffectsRender)
			);

			// A null array, the default, switches off both the input filter and the
			// forbidden-character conflict check.
			ForbiddenCharsProperty = DependencyProperty.Register("ForbiddenChars", typeof(char[]), typeof(SupervisedTextBox),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender)
			);

			ConflictTextsProperty = DependencyProperty.Register("ConflictTexts", typeof(string[]),
				typeof(SupervisedTextBox), new FrameworkPropertyMetadata(null,
											FrameworkPropertyMetadataOptions.AffectsRender)
			);

			ConflictMessageProperty = DependencyProperty.Register("ConflictMessage", typeof(string),
				typeof(SupervisedTextBox), new FrameworkPropertyMetadata("!",
											FrameworkPropertyMetadataOptions.AffectsRender)
			);

			ConflictForegroundProperty = DependencyProperty.Register("ConflictForeground", typeof(System.Windows.Media.Brush),
				typeof(SupervisedTextBox), new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Red,
										   FrameworkPropertyMetadataOptions.AffectsRender)
			);

			ConflictIfEmptyProperty = DependencyProperty.Register("ConflictIfEmpty", typeof(bool),
				typeof(SupervisedTextBox), new FrameworkPropertyMetadata(false,
										   FrameworkPropertyMetadataOptions.AffectsRender)
			);

			// Registered without AffectsRender or a change callback, so assigning a new predicate
			// does not re-check the current text; it is first evaluated on the next text change.
			ConflictCriteriaProperty = DependencyProperty.Register("ConflictCriteria", typeof(Predicate<string>),
				typeof(SupervisedTextBox), new FrameworkPropertyMetadata(null,
											FrameworkPropertyMetadataOptions.None),
				ValidateConflictCriteriaProperty
			);

			ConflictCriteriaViolationMessageProperty = DependencyProperty.Register("ConflictCriteriaViolationMessage", typeof(string),
				typeof(SupervisedTextBox), new FrameworkPropertyMetadata("!",
											FrameworkPropertyMetadataOptions.AffectsRender)
			);

			IsConflictProperty = DependencyProperty.Register("IsConflict", typeof(bool),
				typeof(SupervisedTextBox), new FrameworkPropertyMetadata(false,
											FrameworkPropertyMetadataOptions.AffectsRender)
			);

			DefaultStyleKeyProperty.OverrideMetadata(typeof(SupervisedTextBox),
				new FrameworkPropertyMetadata(typeof(SupervisedTextBox)));
		}

		public override void OnApplyTemplate() {
			base.OnApplyTemplate();

			// Giving the grid this control as DataContext lets bindings inside the template reach
			// the control's properties.
			_partTextGrid = this.GetTemplateChild(PART_TextGrid) as Grid;
			_partTextGrid.DataContext = this;
			_partText = this.GetTemplateChild(PART_Text) as TextBox;
			_partPrompt = this.GetTemplateChild(PART_Prompt) as TextBlock;
			_partConflict = this.GetTemplateChild(PART_Conflict) as TextBlock;

			_partText.PreviewTextInput += OnPreviewText;
			_partText.TextChanged += OnTextChanged;

			// Called by hand with null event args, which the handler never reads, so text already
			// in the inner box gets the same prompt and conflict state as typed text.
			OnTextChanged(_partText, null);
		}

		#region public Properties

		public string Text {
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		/// <summary>
		/// Mirrors the inner TextBox text after every change, or an empty string when that text is
		/// null; outside code can read it but not set it.
		/// </summary>
		public string PreviewText {
			get { return (string)GetValue(PreviewTextProperty); }
			private set { SetValue(PreviewTextProperty, value); } // internal nur über OnTextChanged setzen!
		}

		public string Prompt {
			get { return (string)GetValue(PromptProperty); }
			set { SetValue(PromptProperty, value); }
		}

		public bool IsReadOnly {
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}

		/// <summary>
		/// Forwards to the inner TextBox; before the template is applied it reads as 0 and writes
		/// are dropped.
		/// </summary>
		public int CaretIndex {
			get { return _partText?.CaretIndex ?? 0; }
			set { if (_partText is not null) _partText.CaretIndex = value; }
		}

		public int MaxTextLength {
			get { return (int)GetValue(MaxTextLengthProperty); }
			set { SetValue(MaxTextLengthProperty, value); }
		}

		public TextAlignment TextAlignment {
			get { return (TextAlignment)GetValue(TextAlignmentProperty); }
			set { SetValue(TextAlignmentProperty, value); }
		}

		public char[] ForbiddenChars {
			get { return (char[])GetValue(ForbiddenCharsProperty); }
			set { SetValue(ForbiddenCharsProperty, value); }
		}

		public string[] ConflictTexts {
			get { return (string[])GetValue(ConflictTextsProperty); }
			set { SetValue(ConflictTextsProperty, value); }
		}

		public string ConflictMessage {
			get { return (string)GetValue(ConflictMessageProperty); }
			set { SetValue(ConflictMessageProperty, value); }
		}

		public System.Windows.Media.Brush ConflictForeground {
			get { return (System.Windows.Media.Brush)GetValue(ConflictForegroundProperty); }
			set { SetValue(ConflictForegroundProperty, value); }
		}

		public bool ConflictIfEmpty {
			get { return (bool)GetValue(ConflictIfEmptyProperty); }
			set { SetValue(ConflictIfEmptyProperty, value); }
		}

		public Predicate<string> ConflictCriteria {
			get { return (Predicate<string>)GetValue(ConflictCriteriaProperty); }
			set { SetValue(ConflictCriteriaProperty, value); }
		}

		/// <summary>
		/// Validation callback for ConflictCriteria: accepts null or a Predicate&lt;string&gt; and
		/// rejects any other value.
		/// </summary>
		private static bool ValidateConflictCriteriaProperty(object data) {
			return data == null || data is Predicate<string>;
		}

		public string ConflictCriteriaViolationMessage {
			get { return (string)GetValue(ConflictCriteriaViolationMessageProperty); }
			set { SetValue(ConflictCriteriaViolationMessageProperty, value); }
		}

		/// <summary>
		/// True when the last change handling found a conflict; it is also true while the box is
		/// empty and ConflictIfEmpty is set.
		/// </summary>
		public bool IsConflict {
			get { return (bool)GetValue(IsConflictProperty); }
			private set { SetValue(IsConflictProperty, value); } // internal nur über OnTextChanged setzen!
		}

		#endregion public Properties

		#region public methods

		/// <summary>
		/// Both methods do nothing until the template has supplied the inner TextBox.
		/// </summary>
		public void SetFocus() {
			_partText?.Focus();
		}

		public void SelectAll() {
			_partText?.SelectAll();
		}

		#endregion public methods

		#region event handling

		private void OnPreviewText(object sender, System.Windows.Input.TextCompositionEventArgs e) {
			var tbox = sender as TextBox;
			// Measured against the current text, not the selection, so once the box holds
			// MaxTextLength characters even typing over a selected part is refused; with a limit
			// of 5 and "abcde" present, any typed character is dropped.
			if (tbox.Text.Length >= MaxTextLength) {
				e.Handled = true;
				return;
			}

			// A typed composition is rejected as a whole if any one of its characters is in
			// ForbiddenChars.
			if (ForbiddenChars is not null && !String.IsNullOrEmpty(e.Text))
				e.Handled = e.Text.IndexOfAny(this.ForbiddenChars) >= 0;
		}

		/// <summary>
		/// Built on first need from a string ToolTip and reused afterwards, so its content stays
		/// the string found at that moment.
		/// </summary>
		private ToolTip _tooltip;
		private void OnTextChanged(object sender, TextChangedEventArgs e) {
			var tbox = sender as TextBox;
			// Any criteria tooltip from the previous text is closed first and only reopened if the
			// new text still violates the criteria.
			if (tbox is not null) {
				if (_tooltip is not null && _tooltip.IsOpen)
					_tooltip.IsOpen = false;

				// Set before truncation; if the text is cut below, the assignment raises
				// TextChanged again and the nested call overwrites this with the shortened text.
				PreviewText = tbox.Text ?? String.Empty;

				var hasData = !String.IsNullOrEmpty(tbox.Text);
				if (hasData) {
					// Länge überwachen
					if (tbox.Text.Length > MaxTextLength)
						tbox.Text = tbox.Text.Substring(0, MaxTextLength);

					// Prompt verstecken
					if (_partPrompt.Visibility == Visibility.Visible)
						_partPrompt.Visibility = Visibility.Hidden;

					// Widerspruch zu den eingegebenen Werten überprüfen
					var conflict = ConflictTexts?.Length > 0;
					// The trimmed input is compared case-sensitively and culture-aware against
					// each entry, which is not trimmed: with {"Admin"}, " Admin " is a conflict
					// but "admin" is not.
					if (conflict)
						conflict = ConflictTexts.Any(t => String.Compare(tbox.Text.Trim(), t) == 0);

					// Catches forbidden characters that arrive without typing, such as text
					// assigned in code, which the input filter never sees.
					if (!conflict && ForbiddenChars is not null)
						conflict = tbox.Text.IndexOfAny(this.ForbiddenChars) >= 0;

					IsConflict = conflict;
					// A read-only box keeps IsConflict true but shows no marker, and it falls
					// through to the criteria check below.
					if (IsConflict && !IsReadOnly) {
						if (_partConflict.Visibility != Visibility.Visible)
							_partConflict.Visibility = Visibility.Visible;
						return;
					}

					// Widerspruch zur eingegebenen Kriteriengleichung
					if (_partConflict.Visibility == Visibility.Visible)
						_partConflict.Visibility = Visibility.Hidden;
					// The predicate gets the trimmed text and returns true for a violation;
					// IsConflict then becomes true and the ToolTip is shown.
					if (ConflictCriteria is not null && ConflictCriteria(tbox.Text.Trim())) {
						IsConflict = true;
						// A string ToolTip is wrapped in a popup placed under the inner TextBox
						// that stays open until the next text change closes it; a ToolTip object
						// is opened directly; any other ToolTip value is left alone.
						if (this.ToolTip is string) {
							if (_tooltip is null) {
								_tooltip = new ToolTip();
								_tooltip.PlacementTarget = _partText;
								_tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
								_tooltip.Content = this.ToolTip;
								_tooltip.StaysOpen = true;
							}
							_tooltip.IsOpen = true;
						} else if (this.ToolTip is ToolTip) {
							(this.ToolTip as ToolTip).IsOpen = true;
						}
						return;
					}
				} else { // !hasData
					// With no text the marker is shown only when ConflictIfEmpty is set and the
					// prompt text is blank, so a prompt takes the marker's place; IsConflict below
					// follows ConflictIfEmpty whether or not a prompt exists.
					_partConflict.Visibility = this.ConflictIfEmpty && String.IsNullOrWhiteSpace(_partPrompt.Text)
								   ? Visibility.Visible : Visibility.Hidden;

					// A read-only box leaves the prompt as it was.
					if (_partPrompt.Visibility != Visibility.Visible && !IsReadOnly)
						_partPrompt.Visibility = Visibility.Visible;

					IsConflict = this.ConflictIfEmpty;
				}
			}
		}

		#endregion event handling
	}
}
