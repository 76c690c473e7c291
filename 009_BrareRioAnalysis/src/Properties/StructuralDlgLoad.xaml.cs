/*
 * A WPF control that shows a load purely through data binding. setData makes the view model the
 * DataContext, and any text edit sets AnyPropertyChanged on it. Typed input is limited to text
 * that parses as an integer, and raiseLostFocusEvents pushes the group id text into its binding on
 * demand.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrareRio.Analysis.Properties
{
	//###########################################################################
	/// <summary>
	/// Interaction logic for StructuralDlgLoad.xaml
	/// </summary>
	public partial class StructuralDlgLoad : UserControl
	{

		//######################################################################### -> ## define StructuralDlgLoad ##
		#region `StructuralDlgLoad`

		//=========================================================================
		public StructuralDlgLoad()
		{
			WPF.OverrideCulture.InitializeComponent( this, this.InitializeComponent );
		}

		#endregion


		//######################################################################### -> ## set / get StructuralDlgLoad ##
		#region `set / get StructuralDlgLoad`

		//=========================================================================
		/// <summary>
		/// set the data into view
		/// </summary>
		public void setData( StructuralLoadViewModel view_model )
		{
			// onetime fix: Inform WPF about new ViewModel
			if ( this.DataContext?.Equals( view_model ) == true )
				this.DataContext = null;

			// Passing the same instance again first clears DataContext above; assigning an equal
			// value raises no change, so the bindings would not re-read it.
			this.DataContext = view_model;
		}

		//=========================================================================
		/// <summary>
		/// Raises the lost focus event, so the textbox binding is updated immediatly.
		/// </summary>
		public void raiseLostFocusEvents()
		{
			// A TextBox.Text binding normally writes its value back on LostFocus, so raising the
			// event commits the current text even though focus has not moved.
			TextBox_GroupId.RaiseEvent( new RoutedEventArgs( UIElement.LostFocusEvent ) );
		}

		#endregion


		//######################################################################### -> ## event handlers StructuralDlgLoad ##
		#region `event handlers StructuralDlgLoad`

		//=========================================================================
		private void OnAnyTextChanged( object sender, TextChangedEventArgs e )
		{
			// Edits made while DataContext is null or of another type, for example before setData,
			// are ignored.
			StructuralElementViewModelBase vm = this.DataContext as StructuralElementViewModelBase;
			if ( vm != null )
				vm.AnyPropertyChanged = true;
		}

		//=========================================================================
		private void OnPreviewIntegerTextInput( object sender, TextCompositionEventArgs e )
		{
			// Rejects any typed text that int.TryParse cannot parse, such as letters or
			// separators.
			if ( string.IsNullOrEmpty( e.Text ) == false )
			{
				int n;
				if ( int.TryParse( e.Text, out n ) == false )
					e.Handled = true;
			}
		}

		#endregion

	}
}
