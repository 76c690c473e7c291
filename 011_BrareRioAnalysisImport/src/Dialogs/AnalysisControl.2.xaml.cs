/*
 * Holds the bindable items and WPF code-behind for choosing what to import and which elements it
 * applies to. ImportItem carries a name, target package name, base path and an ImportCode bit
 * mask, and checks the target through IDataErrorInfo against the package names it was given.
 * ReinforcementControl binds to an ImportItem, fills its design-case list from a
 * CdbSelectionManager, and reports check changes through setImageEvent. SelectionControl binds to
 * a SelectionItem and raises events when elements are to be picked or when the selection-mode
 * radio buttons change. ImportCode combines single-bit result kinds into named groups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using System.Windows.Controls;

namespace BrareRio.Analysis.Import.Dialogs
{
	public class ImportItem : System.ComponentModel.IDataErrorInfo
	{
		/// <summary>
		/// The package-name sequence is stored as given and enumerated again on each Target
		/// validation, so the uniqueness check sees whatever the sequence yields at that moment.
		/// </summary>
		public ImportItem(IEnumerable<string> packNames)
		{
			Name = string.Empty;
			IsEnable = false;
			Target = string.Empty;
			BasePath = string.Empty;
			Code = ImportCode.None;

			m_resPacksNames = packNames;
		}
		public string Name { get; set; }
		public bool IsEnable { get; set; }
		public string Target { get; set; }
		public string BasePath { get; set; }
		public ImportCode Code { get; set; }

		public bool CreateForces
		{
			// True only when every bit of SectionForcesWithReactions (51) is set. Setting false
			// clears all of those bits, so with Code = AnalysisResults (63) the result is 63 & ~51
			// = 12, which is DispRot.
			get { return (Code & ImportCode.SectionForcesWithReactions) == ImportCode.SectionForcesWithReactions; }
			set { 
				if (value)
				{
					Code |= ImportCode.SectionForcesWithReactions;
				}
				else
				{
					Code &= ~ImportCode.SectionForcesWithReactions;
				}
			}
		}

		public bool CreateDisplacements
		{
			// Same pattern over DispRot (12): true needs both Displacements and Rotations, and
			// clearing removes both while keeping the other bits, e.g. 63 becomes 51.
			get { return (Code & ImportCode.DispRot) == ImportCode.DispRot; }
			set { 
				if (value)
				{
					Code |= ImportCode.DispRot;
				}
				else
				{
					Code &= ~ImportCode.DispRot;
				}
			}
		}

		public string Error
		{
			// Returning null means the object as a whole reports no error; only the indexer below
			// does validation.
			get { return null; }
		}

		/// <summary>
		/// WPF binding calls this once per property name, and only "Target" is checked. A null or
		/// empty target gives the "not valid" message, one equal to a known package name gives "not
		/// unique", and any other property gets null, meaning no error.
		/// </summary>
		public string this[string name]
		{
			get 
			{
				String error = null;

				if (name == "Target")
					if (!path_Validating(Target))
						error = "The Results package name is not valid.";
					else
						if (packageNameExists(Target))
					error = "The Results package name is not unique.";

				return error;
			}
		}

		static bool path_Validating(string path)
		{
			return string.IsNullOrEmpty(path) ? false : true;
		}

		IEnumerable<string> m_resPacksNames;

		bool packageNameExists(string name)
		{
			// Exact, case-sensitive comparison against every stored package name.
			bool flag = m_resPacksNames.Any<string>(pack => pack == name);

			return flag;
		}
	}

	
	public partial class ReinforcementControl : System.Windows.Controls.UserControl
	{
		public delegate void setImageImport(string name, bool isChecked);
		public event setImageImport setImageEvent;

		public ImportItem ImportItem { get; private set; }

		public ReinforcementControl(ImportItem item)
		{
			this.InitializeComponent();

			this.ImportItem = item;
			this.DataContext = ImportItem;
		}

		/// <summary>
		/// Items built here start with Code set to Reinforcement (256), and a null or empty
		/// basePath is stored as string.Empty.
		/// </summary>
		public ReinforcementControl(string name, string target, bool isEnable, IEnumerable<string> packNames, string basePath = "")
		{
			this.InitializeComponent();
			this.ImportItem = new ImportItem(packNames) { Name = name, 
														  Target = target, 
														  IsEnable = isEnable,
														  Code = ImportCode.Reinforcement,
														  BasePath = string.IsNullOrEmpty(basePath) ? string.Empty : basePath };
			this.DataContext = ImportItem;
		}

		public ReinforcementControl(IEnumerable<string> packNames)
		{
			this.InitializeComponent();
			this.ImportItem = new ImportItem(packNames);
			this.DataContext = ImportItem;
		}

		/// <summary>
		/// Rebuilds ComboBox_02 from the design cases of the given cdb, which are requested only
		/// after the manager is pointed at cdbPath. The entry numbered selectedDC is selected. If
		/// no entry matches, the first one is selected, and an empty list leaves nothing selected.
		/// E.g. cases 1, 2, 3 with selectedDC 0 select case 1.
		/// </summary>
		public void setDesignCasesCDB(string cdbPath, BrareRio.Revit.Reinforcement.CdbSelectionManager cdbManager, int selectedDC = 0 )
		{
			ComboBox_02.Items.Clear();
			cdbManager.setSelectedCdb(cdbPath);

			var dcs = cdbManager.getDesignCases();
			bool flagSelection = false;
			foreach (var dc in dcs)
			{
				System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem();
				item.Content = dc.Item1;
				item.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
				item.VerticalAlignment = System.Windows.VerticalAlignment.Center;
				item.Margin = new System.Windows.Thickness(10, 0, 10, 0);
				if (dc.Item1 == selectedDC)
				{
					item.IsSelected = true;
					flagSelection = true;
				}

				ComboBox_02.Items.Add(item);
			}
			if (!flagSelection && dcs.Count > 0)
				ComboBox_02.SelectedIndex = 0;
		}

		public void setDesignCasesCDB(string cdbPath, int selectedDC = 0 )
		{
			// A new manager is built on the application's current Revit document for each call.
			var mgr = new BrareRio.Revit.Reinforcement.CdbSelectionManager(BrareRio.Application.Instance.RevitDocument);
			this.setDesignCasesCDB(cdbPath, mgr, selectedDC);
		}

		protected  void OnSelectionChange_cdb(object sender, SelectionChangedEventArgs args)
		{
			ComboBox cmb = (sender as ComboBox);
			// The selected entry's content is used as the cdb path. Passing 0 selects the first
			// design case unless one is numbered 0.
			setDesignCasesCDB((cmb.SelectedItem as System.Windows.Controls.ComboBoxItem).Content.ToString(), 0);
		}

		void OnCheck_Import(object sender, System.Windows.RoutedEventArgs e)
		{
			// The event is raised only when a handler is subscribed, and it passes the item name
			// with the new checked state.
			if (this.ImportItem != null && setImageEvent != null)
				setImageEvent(this.ImportItem.Name, true);
		}

		void OnUncheck_Import(object sender, System.Windows.RoutedEventArgs e)
		{
			if (this.ImportItem != null && setImageEvent != null)
				setImageEvent(this.ImportItem.Name, false);
		}

		protected void OnClick_addCdb(object sender, EventArgs e)
		{
			if (ComboBox_01 == null || ComboBox_01.Items == null)
				return;

			// The dialog starts in the folder of the first listed cdb path, or in the item's
			// BasePath folder when the list is empty.
			var dirCdb = System.IO.Path.GetDirectoryName(
									ComboBox_01.HasItems ? 
									(ComboBox_01.Items.GetItemAt(0) as System.Windows.Controls.ComboBoxItem).Content as string
									: this.ImportItem.BasePath);

			string pathCdbSelected;
			// A cancelled dialog leaves the list unchanged. Otherwise the chosen path is appended
			// as a new entry.
			if (!AnalysisControl.openCDBDialog(dirCdb, out pathCdbSelected))
				return;

			var item = ImportResultsWindow.generateComboBoxItemForString(pathCdbSelected, true);

			ComboBox_01.Items.Add(item);
		}
	}

	public class SelectionItem
	{
		public SelectionItem()
		{
			Name = string.Empty;
		}
		public string Name { get; set; }
	}

	public partial class SelectionControl : System.Windows.Controls.UserControl
	{
		public delegate void setSelectionOnClick();
		public delegate void setSelectionModeChanged(ImportResultsWindow.SelectionMode mode);
		public event setSelectionOnClick setSelectionEvent;
		public event setSelectionModeChanged setSelectionModeEvent;
		public SelectionItem SelectionItem { get; private set; }

		public SelectionControl(SelectionItem item)
		{
			this.InitializeComponent();

			this.SelectionItem = item;
			this.DataContext = SelectionItem;
		}

		public SelectionControl(string name)
		{
			this.InitializeComponent();
			this.SelectionItem = new SelectionItem { Name = name };
			this.DataContext = SelectionItem;
		}

		public SelectionControl()
		{
			this.InitializeComponent();
			this.SelectionItem = new SelectionItem();
			this.DataContext = SelectionItem;
		}

		protected void OnClick_pickElements(object sender, EventArgs e)
		{
			if (setSelectionEvent != null)
			{
				// Only when a listener exists, the buttons are switched to the picking mode before
				// the event is raised.
				RadioButton3.IsChecked = true;
				RadioButton4.IsChecked = false;
				setSelectionEvent();
			}
		}

		protected void OnSelectionModeChange(object sender, EventArgs e)
		{
			// A null IsChecked raises nothing. RadioButton3 checked maps to SelectionMode value 1,
			// and unchecked maps to 0.
			if (RadioButton3.IsChecked != null)
			{
				ImportResultsWindow.SelectionMode mode = (ImportResultsWindow.SelectionMode)(RadioButton3.IsChecked.Value ? 1 : 0);

				if(setSelectionModeEvent != null)
					setSelectionModeEvent(mode);
			}

		}
	}

	public enum ImportCode
	{
		/// <summary>
		/// Forces and Moments take the implicit values 1 and 2, so SectionForces is 3, both bits
		/// together.
		/// </summary>
		None = 0,
		Forces,
		Moments,
		SectionForces,
		Displacements = 4,
		Rotations = 8,
		DispRot = Displacements | Rotations,
		/// <summary>
		/// SupportRotations is used before its declaration. DispAll is 12 | 64 = 76.
		/// </summary>
		DispAll = DispRot | SupportRotations,
		ElementResults = SectionForces | DispRot,
		SupportForces = 16,
		SupportMoments = 32,
		SupportRotations = 64,
		SupportResults = SupportForces | SupportMoments | SupportRotations,
		SectionForcesWithReactions = SectionForces | SupportForces | SupportMoments,
		SectionForcesAll = SectionForces | SupportResults,
		ElementResultsWithReactions = ElementResults | SupportForces | SupportMoments,
		/// <summary>
		/// This works out to 51 | 12 = 63, the same value as ElementResultsWithReactions (15 | 48).
		/// </summary>
		AnalysisResults = SectionForcesWithReactions | DispRot,
		Reinforcement = 256,
		SteelRatio = 512,
		DesignResults = Reinforcement | SteelRatio,
		/// <summary>
		/// 63 | 768 = 831, which does not include the SupportRotations bit (64).
		/// </summary>
		AllResults = AnalysisResults | DesignResults
	};
}
