/*
 * A WPF control for editing one line release. The combo box offers presets at indices 0–3, a free
 * condition at 4 and a work law at 5, and -1 stands for differing values. setData maps the view
 * model's WorkLaw and ReleaseCondition to a combo index and check-box states. initialize_Selection
 * then shows, hides, enables and fills the seven check boxes to match that index. getData turns
 * the selection back into WorkLaw or a bit mask. User edits raise the change flag in the nested
 * notifier, and setData and getData both clear it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using System.ComponentModel;


namespace BrareRio.Analysis.Properties
{
	//###########################################################################
	/// <summary>
	/// Interaction logic for StructuralDlgLineReleases.xaml
	/// </summary>
	public partial class StructuralDlgLineReleases : UserControl
	{

		//######################################################################### -> ## define StructuralDlgLineReleases ##
		#region `StructuralDlgLineReleases`

		//=========================================================================
		public _PropertyChangedNotifier PropertyChangedNotifier = new _PropertyChangedNotifier();

		//=========================================================================
		public StructuralDlgLineReleases()
		{
			WPF.OverrideCulture.InitializeComponent( this, this.InitializeComponent );
		}

		//=========================================================================
		public string labelContent
		{
			// Yields an empty string when Content is null or is not a string.
			get { return ( label_Release.Content as string ) ?? string.Empty; }
			set { label_Release.Content = value; }
		}

		/// <summary>
		/// Write-only: false removes the combo item at index 5 when it is a ComboBoxItem, and true
		/// leaves the items unchanged.
		/// </summary>
		public bool displayWorkLaw
		{
			set
			{
				if ( ( comboBox_Release.Items.GetItemAt( 5 ) as ComboBoxItem ) != null && !value )
				{ comboBox_Release.Items.Remove( comboBox_Release.Items.GetItemAt( 5 ) as ComboBoxItem ); }
			}
		}

		#endregion


		//######################################################################### -> ## set / get StructuralDlgLineReleases ##
		#region `set / get StructuralDlgLineReleases`

		//=========================================================================
		public void setData( StructuralLineReleaseViewModel data )
		{
			// hier werden die angezeigten Felder berechnet
			int index = 0;

			// A positive WorkLaw takes precedence over ReleaseCondition, and the check boxes are
			// left as they were because initialize_Selection hides them for index 5.
			if ( data.WorkLaw > 0 )
			{ 
				index = 5;
				textBox_workLaw.Text = VariousValue.ToString( data.WorkLaw );
			}
			else switch ( data.ReleaseCondition )
				{
					// -1 leaves the combo box without a selection, which initialize_Selection
					// shows as indeterminate check boxes.
					case -1: index = -1; break;
					case 0: index = 0; break;
					// These codes match the masks that initialize_Selection assigns to indices
					// 1–3. For example, 120 = 8+16+32+64 (bits 3–6), so the presets survive a
					// setData/getData round trip.
					case 120: index = 1; break;
					case 112: index = 2; break;
					case 127: index = 3; break;

					// 511 sets bits 0–8, so all seven boxes are checked; this branch does exactly
					// what the default branch does.
					case 511:
						index = 4;
						checkBox_N.IsChecked = ( data.ReleaseCondition & ( 1 << 0 ) ) > 0;
						checkBox_VY.IsChecked = ( data.ReleaseCondition & ( 1 << 1 ) ) > 0;
						checkBox_VZ.IsChecked = ( data.ReleaseCondition & ( 1 << 2 ) ) > 0;
						checkBox_MT.IsChecked = ( data.ReleaseCondition & ( 1 << 3 ) ) > 0;
						checkBox_MY.IsChecked = ( data.ReleaseCondition & ( 1 << 4 ) ) > 0;
						checkBox_MZ.IsChecked = ( data.ReleaseCondition & ( 1 << 5 ) ) > 0;
						checkBox_MB.IsChecked = ( data.ReleaseCondition & ( 1 << 6 ) ) > 0;
						break;

					// Any other code is treated as a free condition, and each of bits 0–6 drives
					// one box. For example, 17 (bits 0 and 4) checks only N and MY; bits above 6
					// are ignored.
					default:
						index = 4;
						checkBox_N.IsChecked = ( data.ReleaseCondition & ( 1 << 0 ) ) > 0;
						checkBox_VY.IsChecked = ( data.ReleaseCondition & ( 1 << 1 ) ) > 0;
						checkBox_VZ.IsChecked = ( data.ReleaseCondition & ( 1 << 2 ) ) > 0;
						checkBox_MT.IsChecked = ( data.ReleaseCondition & ( 1 << 3 ) ) > 0;
						checkBox_MY.IsChecked = ( data.ReleaseCondition & ( 1 << 4 ) ) > 0;
						checkBox_MZ.IsChecked = ( data.ReleaseCondition & ( 1 << 5 ) ) > 0;
						checkBox_MB.IsChecked = ( data.ReleaseCondition & ( 1 << 6 ) ) > 0;
						break;
				}

			// Assigning the same index raises no SelectionChanged, so initialize_Selection is
			// called directly to make sure the controls match the loaded data.
			comboBox_Release.SelectedIndex = index;
			initialize_Selection();

			// reset PropertyChangedNotifier
			PropertyChangedNotifier.is_any_property_changed = false;
		}

		//=========================================================================
		public void getData( ref StructuralLineReleaseViewModel data )
		{
			// Reset first, so that only the work-law index produces a nonzero WorkLaw; in that
			// branch ReleaseCondition keeps its previous value.
			data.WorkLaw = 0;

			if ( comboBox_Release.SelectedIndex == 5 )
			{
				VariousValue.TryParse( textBox_workLaw.Text, out data.WorkLaw );
			}
			else if ( comboBox_Release.SelectedIndex == -1 )
			{    // comboBox == <varies>: do nothing
				data.ReleaseCondition = VariousValue.ComboVaries;
			}
			else
			{
				// Only boxes that are exactly true add their bit, and null or false add nothing.
				// Presets read back as their codes (index 2 fills bits 4–6 → 112), and a free
				// condition with N and MY checked gives 1 + 16 = 17.
				data.ReleaseCondition = 0;
				data.ReleaseCondition += ( checkBox_N.IsChecked == true ) ? ( 1 << 0 ) : 0;
				data.ReleaseCondition += ( checkBox_VY.IsChecked == true ) ? ( 1 << 1 ) : 0;
				data.ReleaseCondition += ( checkBox_VZ.IsChecked == true ) ? ( 1 << 2 ) : 0;
				data.ReleaseCondition += ( checkBox_MT.IsChecked == true ) ? ( 1 << 3 ) : 0;
				data.ReleaseCondition += ( checkBox_MY.IsChecked == true ) ? ( 1 << 4 ) : 0;
				data.ReleaseCondition += ( checkBox_MZ.IsChecked == true ) ? ( 1 << 5 ) : 0;
				data.ReleaseCondition += ( checkBox_MB.IsChecked == true ) ? ( 1 << 6 ) : 0;
			}

			// reset PropertyChangedNotifier
			PropertyChangedNotifier.is_any_property_changed = false;
		}

		//=========================================================================
		private void initialize_Selection()
		{
			// For indices 0–3 this holds the preset bit mask; bit 9 marks the free condition, bit
			// 10 the work law, and -1 differing values.
			int releaseType = 0;

			switch ( comboBox_Release.SelectedIndex )
			{
				case -1: releaseType = -1; break;
				case 0: releaseType = 0; break;
				case 1: releaseType = ( 1 << 3 ) | ( 1 << 4 ) | ( 1 << 5 ) | ( 1 << 6 ); break;
				case 2: releaseType = ( 1 << 4 ) | ( 1 << 5 ) | ( 1 << 6 ); break;
				case 3: releaseType = ( 1 << 0 ) | ( 1 << 1 ) | ( 1 << 2 ) | ( 1 << 3 ) | ( 1 << 4 ) | ( 1 << 5 ) | ( 1 << 6 ); break;
				case 4: releaseType = ( 1 << 9 ); break;
				case 5: releaseType = ( 1 << 10 ); break;

				// Any index outside -1..5 leaves releaseType at 0, so it behaves like preset 0:
				// all boxes are unchecked and disabled.
				default: break;
			}

			// Everything is first reset to visible and two-state, so each branch below only
			// changes what differs from this default.
			label_N.Visibility = Visibility.Visible;
			label_VY.Visibility = Visibility.Visible;
			label_VZ.Visibility = Visibility.Visible;
			label_MT.Visibility = Visibility.Visible;
			label_MY.Visibility = Visibility.Visible;
			label_MZ.Visibility = Visibility.Visible;
			label_MB.Visibility = Visibility.Visible;
			checkBox_N.Visibility = Visibility.Visible;
			checkBox_VY.Visibility = Visibility.Visible;
			checkBox_VZ.Visibility = Visibility.Visible;
			checkBox_MT.Visibility = Visibility.Visible;
			checkBox_MY.Visibility = Visibility.Visible;
			checkBox_MZ.Visibility = Visibility.Visible;
			checkBox_MB.Visibility = Visibility.Visible;
			label_workLaw.Visibility = Visibility.Collapsed;
			textBox_workLaw.Visibility = Visibility.Collapsed;

			checkBox_N.IsThreeState = false;
			checkBox_VY.IsThreeState = false;
			checkBox_VZ.IsThreeState = false;
			checkBox_MT.IsThreeState = false;
			checkBox_MY.IsThreeState = false;
			checkBox_MZ.IsThreeState = false;
			checkBox_MB.IsThreeState = false;

			// Only visibility changes here, so the hidden boxes keep their IsEnabled and IsChecked
			// states.
			if ( releaseType == ( 1 << 10 ) ) // work law -> enable workLabCode__textBox
			{
				label_N.Visibility = Visibility.Collapsed;
				label_VY.Visibility = Visibility.Collapsed;
				label_VZ.Visibility = Visibility.Collapsed;
				label_MT.Visibility = Visibility.Collapsed;
				label_MY.Visibility = Visibility.Collapsed;
				label_MZ.Visibility = Visibility.Collapsed;
				label_MB.Visibility = Visibility.Collapsed;
				checkBox_N.Visibility = Visibility.Collapsed;
				checkBox_VY.Visibility = Visibility.Collapsed;
				checkBox_VZ.Visibility = Visibility.Collapsed;
				checkBox_MT.Visibility = Visibility.Collapsed;
				checkBox_MY.Visibility = Visibility.Collapsed;
				checkBox_MZ.Visibility = Visibility.Collapsed;
				checkBox_MB.Visibility = Visibility.Collapsed;
				label_workLaw.Visibility = Visibility.Visible;
				textBox_workLaw.Visibility = Visibility.Visible;
			}
			else if ( releaseType == ( 1 << 9 ) ) // free condition -> enable all Checkboxes
			{
				label_N.IsEnabled = true;
				label_VY.IsEnabled = true;
				label_VZ.IsEnabled = true;
				label_MT.IsEnabled = true;
				label_MY.IsEnabled = true;
				label_MZ.IsEnabled = true;
				label_MB.IsEnabled = true;
				checkBox_N.IsEnabled = true;
				checkBox_VY.IsEnabled = true;
				checkBox_VZ.IsEnabled = true;
				checkBox_MT.IsEnabled = true;
				checkBox_MY.IsEnabled = true;
				checkBox_MZ.IsEnabled = true;
				checkBox_MB.IsEnabled = true;
			}
			else  // predefined condition -> disable all Checkboxes
			{ 
				label_N.IsEnabled = false;
				label_VY.IsEnabled = false;
				label_VZ.IsEnabled = false;
				label_MT.IsEnabled = false;
				label_MY.IsEnabled = false;
				label_MZ.IsEnabled = false;
				label_MB.IsEnabled = false;
				checkBox_N.IsEnabled = false;
				checkBox_VY.IsEnabled = false;
				checkBox_VZ.IsEnabled = false;
				checkBox_MT.IsEnabled = false;
				checkBox_MY.IsEnabled = false;
				checkBox_MZ.IsEnabled = false;
				checkBox_MB.IsEnabled = false;

				// Differing values: three-state mode lets each box show null, and getData ignores
				// the boxes because the index is -1.
				if ( releaseType == -1 )
				{
					checkBox_N.IsThreeState = true;
					checkBox_VY.IsThreeState = true;
					checkBox_VZ.IsThreeState = true;
					checkBox_MT.IsThreeState = true;
					checkBox_MY.IsThreeState = true;
					checkBox_MZ.IsThreeState = true;
					checkBox_MB.IsThreeState = true;
					checkBox_N.IsChecked = null;
					checkBox_VY.IsChecked = null;
					checkBox_VZ.IsChecked = null;
					checkBox_MT.IsChecked = null;
					checkBox_MY.IsChecked = null;
					checkBox_MZ.IsChecked = null;
					checkBox_MB.IsChecked = null;

				}
				else
				{
					// Preset: the boxes display the mask but are disabled, and getData reads these
					// states back as the release code.
					checkBox_N.IsChecked = ( releaseType & ( 1 << 0 ) ) > 0;
					checkBox_VY.IsChecked = ( releaseType & ( 1 << 1 ) ) > 0;
					checkBox_VZ.IsChecked = ( releaseType & ( 1 << 2 ) ) > 0;
					checkBox_MT.IsChecked = ( releaseType & ( 1 << 3 ) ) > 0;
					checkBox_MY.IsChecked = ( releaseType & ( 1 << 4 ) ) > 0;
					checkBox_MZ.IsChecked = ( releaseType & ( 1 << 5 ) ) > 0;
					checkBox_MB.IsChecked = ( releaseType & ( 1 << 6 ) ) > 0;
				}
			}
		}

		#endregion


		//######################################################################### -> ## events StructuralDlgLineReleases ##
		#region `events StructuralDlgLineReleases`

		//=========================================================================
		private void releaseComboBox_SelectionChanged( object sender, System.Windows.Controls.SelectionChangedEventArgs e )
		{
			// SelectionChanged can fire while InitializeComponent is still running, before the
			// named controls are assigned.
			if ( this.IsInitialized == false )
				return;

			initialize_Selection();
		}

		//=========================================================================
		private void OnPreviewIntegerTextInput( object sender, TextCompositionEventArgs e )
		{
			// Any typed text that int.TryParse rejects, such as "a", "." or a lone "-", is marked
			// handled so it never reaches the text box.
			if ( string.IsNullOrEmpty( e.Text ) == false )
			{
				int n;
				if ( int.TryParse( e.Text, out n ) == false )
					e.Handled = true;
			}
		}

		//=========================================================================
		private void OnCheckBoxReleaseModified( object sender, RoutedEventArgs e )
		{
			// Only the first change raises PropertyChanged, because the setter ignores repeated
			// true values.
			PropertyChangedNotifier.IsAnyPropertyChanged = true;
		}

		//=========================================================================
		private void OnWorkLawModified( object sender, TextChangedEventArgs e )
		{
			PropertyChangedNotifier.IsAnyPropertyChanged = true;
		}

		#endregion


		//######################################################################### -> ## define _PropertyChangedNotifier ##
		#region `_PropertyChangedNotifier`

		///<summary>Notifier for property changed information </summary>
		public class _PropertyChangedNotifier : INotifyPropertyChanged
		{
			/// <summary>
			/// Internal so that setData and getData can reset it directly; the public setter cannot
			/// set it back to false.
			/// </summary>
			internal bool is_any_property_changed = false;

			public bool IsAnyPropertyChanged
			{
				get { return is_any_property_changed; }

				internal set
				{
					// Only a false-to-true transition stores the value and notifies, while
					// assigning false is ignored.
					if ( value && ( value != is_any_property_changed ) )
					{
						is_any_property_changed = true;
						NotifyPropertyChanged( "IsAnyPropertyChanged" );
					}
				}
			}
			public event PropertyChangedEventHandler PropertyChanged;

			private void NotifyPropertyChanged( [CallerMemberName] string propertyName = "" )
			{
				// The event is null when there are no subscribers.
				if ( PropertyChanged != null )
				{
					PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
				}
			}

		}
		#endregion

	}
}
