/*
 * A modal WPF window that asks for a design name and keeps it from clashing with existing designs.
 * The constructor reads the names of all designs in the given category from the design manager's
 * cabinet. It hands them to the name text box as conflict texts, together with the forbidden
 * characters and a validation criterion. The text is bound through a change-notifying LocalData
 * object, so setting DesignName updates the box. OK closes the dialog with a true result only when
 * the box reports no conflict.
 */
using BrareRio.Analysis.UI;
using BrareRio.WPF;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BrareRio.Analysis
{
	/// <summary>
	/// Interaction logic for DesignNameAssignmentDlg.xaml
	/// </summary>
	public partial class DesignNameAssignmentDlg : Window
	{
		/// <summary>
		/// The DataContext of the window: PropertyChanged lets the bound text box pick up values
		/// set in code.
		/// </summary>
		private sealed class LocalData : System.ComponentModel.INotifyPropertyChanged
		{
			private string
				_designName;

			#region INotifyPropertyChanged implementation

			public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

			private void OnPropertyChanged(string propertyName)
			{
				PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}

			#endregion

			public string DesignName
			{
				get { return _designName; }
				set
				{
					// Assigning the current value again raises no notification.
					if (value == _designName)
						return;

					_designName = value;
					OnPropertyChanged("DesignName");
				}
			}
		}

		private LocalData
			_data = new LocalData();

		public string DesignName
		{
			get { return _data.DesignName; }
			set
			{
				_data.DesignName = value;
				// The box is null until InitializeComponent runs, so an earlier assignment only
				// stores the text. The caret goes after the last character, for example index 5
				// for "Slab1".
				if (DesignNameTextBox != null)
				{
					DesignNameTextBox.CaretIndex = (_data.DesignName == null) ? 0 : _data.DesignName.Length;
				}
			}
		}

		private List<string> _knownDesignNames = new List<string>();

		public DesignNameAssignmentDlg(DesignCategory designcategory)
		{
			try
			{
				// With a null cabinet the comparison is false. Any exception is asserted and
				// swallowed, so the dialog still opens with an empty conflict list.
				if (AnalysisDesignManager.Instance.DesignCabinet?.Count > 0)
				{
					var topic = AnalysisDesignManager.Instance.DesignCabinet?.FirstOrDefault(d => (d.Category == designcategory));

					if (topic != null && topic.Members.Count > 0)
					{
						foreach (var member in topic.Members)
						{
							_knownDesignNames.Add(member.Name);
						}
					}

				}
			}
			catch (Exception ex)
			{
				Debug.rvt_assert(false, ex.Message);
			}

			// This is set before InitializeComponent so the bindings resolve against _data.
			DataContext = _data;

			OverrideCulture.InitializeComponent(this, InitializeComponent);

			DesignNameTextBox.ConflictTexts = _knownDesignNames.ToArray();
			DesignNameTextBox.ForbiddenChars = CommonConstants.InvalidDesignNameChars;
			DesignNameTextBox.ConflictCriteria = DesignNameUtils.NameValidation;

		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			DesignNameTextBox.SetFocus();

			DesignNameTextBox.CaretIndex = (_data.DesignName == null) ? 0 : _data.DesignName.Length;
			DesignNameTextBox.SelectAll();
		}

		private void BtnOk_Click(object sender, RoutedEventArgs e)
		{
			// A conflicting name closes the dialog with false, the same result as Cancel.
			DialogResult = !DesignNameTextBox.IsConflict;
			Close();
		}

		private void BtnCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}
	}
}
