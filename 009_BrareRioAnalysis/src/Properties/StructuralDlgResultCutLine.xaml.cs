/*
 * A WPF control that shows a result cut line through data binding. setData makes the view model
 * the DataContext, text edits set AnyPropertyChanged on it, and typed input must parse as an
 * integer. raiseLostFocusEvents has an empty body, so calling it has no effect.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrareRio.Analysis.Properties
{
	//###########################################################################
	/// <summary>
	/// Interaction logic for StructuralDlgResultCutLine.xaml
	/// </summary>
	public partial class StructuralDlgResultCutLine : UserControl
	{

		//######################################################################### -> ## define StructuralDlgResultCutLine ##
		#region `StructuralDlgResultCutLine`

		//=========================================================================
		public StructuralDlgResultCutLine()
		{
			WPF.OverrideCulture.InitializeComponent( this, this.InitializeComponent );
		}

		#endregion


		//######################################################################### -> ## set StructuralDlgResultCutLine ##
		#region `set StructuralDlgResultCutLine`

		//=========================================================================
		/// <summary>
		/// Set the data into view
		/// </summary>
		public void setData( StructuralResultCutLineViewModel view_model )
		{
			// onetime fix: Inform WPF about new ViewModel
			if ( this.DataContext?.Equals( view_model ) == true )
				this.DataContext = null;

			// When the same instance is passed again, DataContext was cleared just above, because
			// assigning an equal value raises no change and the bindings would keep their old
			// values.
			this.DataContext = view_model;
		}

		//=========================================================================
		public void raiseLostFocusEvents()
		{
		}

		#endregion


		//######################################################################### -> ## event handlers StructuralDlgResultCutLine ##
		#region `event handlers StructuralDlgResultCutLine`

		//=========================================================================
		private void OnAnyTextChanged( object sender, TextChangedEventArgs e )
		{
			// Edits are ignored while DataContext is null or is not a
			// StructuralElementViewModelBase, for example before setData has been called.
			StructuralElementViewModelBase vm = this.DataContext as StructuralElementViewModelBase;
			if ( vm != null )
				vm.AnyPropertyChanged = true;
		}

		//=========================================================================
		private void OnPreviewIntegerTextInput( object sender, TextCompositionEventArgs e )
		{
			// Rejects typed characters that int.TryParse cannot parse, such as "x" or ",", by
			// marking the event handled.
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
