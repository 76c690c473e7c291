using Autodesk.Revit.DB;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Web.UI;

namespace BrareRio.Analysis
{
	/// <summary>
	/// Interaction logic for SystemGenerateDlg.xaml
	/// </summary>
	public partial class SystemGenerateDlg : Window
	{
		/// <summary>A converter used in the deadload combo box.</summary>
		[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
		[Localizability( LocalizationCategory.NeverLocalize )]
		public sealed class DeadLoadCaseFormatter : System.Windows.Data.IValueConverter
		{
			#region IValueConverter Members

			public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
			{
				// Only a sequence of (number, name) tuples is formatted. Any other value,
				// including null, gives null and an empty combo box. For example, (3, "Self
				// weight") is shown as "Self weight (3)".
				IEnumerable<( int, string )> deadLoads = value as IEnumerable< (int, string) >;
				if( deadLoads != null )
				{
					List<string> converted = new List<string>();
					foreach( var load in deadLoads )
						converted.Add( string.Format( "{0} ({1})", load.Item2, load.Item1 ) );
					return converted;
				}
				return null;
			}

			public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
			{
				// The combo box shows formatted strings only; selection is written back through
				// the SelectionChanged handler instead.
				throw new NotSupportedException();
			}

		#endregion

		}

        /// <summary>
        /// Constructor for the <see cref="SystemGenerateDlg"/> that is used to generate BrareRio models in Revit
        /// </summary>
        /// <param name="doc">The Revit document that should be analysed</param>
        /// <param name="data">The data that configures the generation of the analysis model</param>
        public SystemGenerateDlg(Document doc, SystemGenerateData data)
		{
			if (data == null)
				// Only in the case of strange errors
				throw new ArgumentNullException();

            // Must at last be initialized before InitializeComponent
            WPF.UnitHelper.Instance.ValueStringProvider = (val, type) =>
            {
                // Without a document there are no project units, so every value is shown as an
                // empty string.
                if (doc == null) 
                    return string.Empty;
                var units = doc.GetUnits();
                var options = new FormatValueOptions() { AppendUnitSymbol = true };

                switch(type)
                {
                    case "L":
                        return UnitFormatUtils.Format(units, SpecTypeId.Length, val, false, options);
                    case "A":
                        return UnitFormatUtils.Format(units, SpecTypeId.Area, val, false, options);
                    case "N":
                        return UnitFormatUtils.Format(units, SpecTypeId.Number, val, false, options);
                    default:
                        return string.Empty;
                }
            };

            WPF.UnitHelper.Instance.ValueStringParser = (string valstring, string unittype, out double value) =>
            {
                // A parse without a document, or with an unknown unit type, fails and leaves the
                // value at 0.
                value = 0;
                if (doc == null)
                    return false;

                var units = doc.GetUnits();

                switch (unittype)
                {
                    case "L":
                        return UnitFormatUtils.TryParse(units, SpecTypeId.Length, valstring, out value);
                    case "A":
                        return UnitFormatUtils.TryParse(units, SpecTypeId.Area, valstring, out value);
                    case "N":
                        return UnitFormatUtils.TryParse(units, SpecTypeId.Number, valstring, out value);
                    default:
                        return false;
                }
            };

            // The unit provider and parser above are already set at this point, so unit-formatted
            // bindings can use them while the XAML loads.
            WPF.OverrideCulture.InitializeComponent(this, this.InitializeComponent);

			this.DataContext = data;
			this.m_data = data;

            // This must run after InitializeComponent, because CBxDeadLoad is created there. If no
            // case number matches the stored one, nothing is selected.
            int index = -1;
            foreach( var (lcnum, lcname) in data.DeadLoadCases )
            {
                index++;
                if (lcnum == data.ViewData.NumberDeadLoadCase)
                {
                     // Setting SelectedIndex raises SelectionChanged, which writes the same case
                     // number back into the view data.
                     CBxDeadLoad.SelectedIndex = index;
                     break;
                }
            }

        }

        #region Properties

        /// <exclude />
        public SystemGenerateData Data
        {
			get { return this.m_data; }
		}

		private SystemGenerateData m_data;

		#endregion Properties

		/// <summary>
		/// The handler for the ok button.
		/// </summary>
		/// <param name="sender">The object that raised the event.</param>
		/// <param name="e">An object containing the event's data.</param>
		private void okButton_Click( object sender, RoutedEventArgs e )
		{
			// Setting DialogResult on a modal window closes it. The caller then reads
			// IsProcessImmediately to decide whether to calculate.
			this.Data.ViewData.IsProcessImmediately = false;
			DialogResult = true;
		}

		/// <summary>
		/// The handler for the calculate button.
		/// </summary>
		/// <param name="sender">The object that raised the event.</param>
		/// <param name="e">An object containing the event's data.</param>
		private void calculateButton_Click( object sender, RoutedEventArgs e )
		{
			// This marks that the calculation should start right after the model is generated.
			this.Data.ViewData.IsProcessImmediately = true;
			DialogResult = true;
			Close();
		}

		private void helpButton_Click( object sender, RoutedEventArgs e )
		{
			BrareRio.HelpViewingUtil.ShowFEAX( "cmdref/analysis/start.html" );
		}


		private void BtnSelectPath_Click(object sender, RoutedEventArgs e)
		{
			// This code can operate only on Windows because WinForms includes COM interop which is only available on Windows
			// This code is solely used for interacting with the .NET Framework, which is also restricted to Windows
			// This code only used on Windows authoring environments
			// https://learn.microsoft.com/en-us/dotnet/core/compatibility/interop/5.0/com-interop-not-supported-on-non-windows
#pragma warning disable CA1416 // This call site is reachable on all platforms. '...' is unsupported on: 'ios', 'maccatalyst', 'tvos', 'android'
			var projectCdbPath = Path.GetDirectoryName(m_data.ProjectCdbPath);
            // If ProjectCdbPath is null or has no directory part, GetDirectoryName gives null and
            // Directory.Exists is false, so the dialog starts in the main system directory.
            if (!Directory.Exists(projectCdbPath))
            {
                projectCdbPath = m_data.MainSystemDirectory;
            }
			var dialog = new System.Windows.Forms.OpenFileDialog()
			{
				Title = "Select Filename",
				CheckFileExists = false,
				CheckPathExists = true,
				InitialDirectory = projectCdbPath,
				Multiselect = false
            };
			var result = dialog.ShowDialog();
			if (result == System.Windows.Forms.DialogResult.OK)
            {
				// CheckFileExists is false, so a database file that does not exist yet can be
				// named here. A blank name leaves the current path unchanged.
				if (!string.IsNullOrWhiteSpace(dialog.FileName))
                {
					m_data.ProjectCdbPath = dialog.FileName;
                }
            }
#pragma warning restore CA1416 // This call site is reachable on all platforms.
		}

		private static IValueConverter _deadLoadCaseConverter;

		/// <summary>
		/// Gets the <see cref="DeadLoadCaseFormatter"/>
		/// </summary>
		public static IValueConverter DeadLoadCaseConverter
		{
			get
			{
				// One formatter instance is created on first use and shared, because the XAML
				// reaches it through x:Static.
				return _deadLoadCaseConverter ?? (_deadLoadCaseConverter = new DeadLoadCaseFormatter());
			}
		}

		private void DeadLoadCaseComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var data = this.DataContext as SystemGenerateData;
			if (data is null)
			{
				return;
			}

			var comboBox = sender as ComboBox;
			if (comboBox is null)
			{
				return;
			}

			// The index maps straight into DeadLoadCases because the converter builds the combo
			// items in the same order. With no selection (-1), 0 is stored as the case number.
			data.ViewData.NumberDeadLoadCase = comboBox.SelectedIndex > -1 ? data.DeadLoadCases.ElementAt(comboBox.SelectedIndex).Item1 : 0;
		}
	}
}
