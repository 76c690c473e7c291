/*
 * Backs a WPF dialog that lists tendon station view models in a data grid and binds to its own
 * properties. The constructor stores the caller's collection and sets the layout mode before the
 * markup loads. On load, the mode hides either the manual geometry columns or the high-point
 * column. A later switch to manual sizing shows a filler column that takes the spare width.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using Autodesk.Revit.UI;

namespace BrareRio.Analysis.Properties
{
	/// <summary>
	/// Despite its name, maps a double equal to 0.0 to 0 and any other double to 1; null or a
	/// non-double gives -1. Only this direction is supported.
	/// </summary>
	[Localizability(LocalizationCategory.NeverLocalize)]
	[ValueConversion(typeof(double), typeof(int))]
	public sealed class BooleanToHidden : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is double?)
			{
				return ((double?)value).Value == 0.0 ? 0 : 1;
			}
			return -1;
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Interaction logic for TendonEditStationsDlg.xaml
	/// </summary>
    public partial class TendonEditStationsDlg : Window
    {
		public TendonEditStationsDlg(ObservableCollection<StructuralTendonStationViewModel> data, bool isAutomaticLayout)
		{
			if (data == null)
				throw new System.ArgumentNullException();

			_sections = data;
			IsAutomaticLayout = isAutomaticLayout;

			// The dialog is its own DataContext, so Sections and IsAutomaticLayout are set before
			// the markup loads and binds.
			this.DataContext = this;
			BrareRio.WPF.OverrideCulture.InitializeComponent(this, InitializeComponent);
		}

		public bool IsAutomaticLayout { get; private set; } = true;

		public ObservableCollection<StructuralTendonStationViewModel> Sections
		{
            get { return _sections; }
        }
		private ObservableCollection<StructuralTendonStationViewModel> _sections;

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (IsAutomaticLayout)
			{
				InclinationColumn.Visibility = Visibility.Collapsed;
				StraightRightColumn.Visibility = Visibility.Collapsed;
				StraightLeftColumn.Visibility = Visibility.Collapsed;
				AxisDistanceColumn.Visibility = Visibility.Collapsed;
				AxisReferenceColumn.Visibility = Visibility.Collapsed;
			}
			else
			{
				FixHighPointColumn.Visibility = Visibility.Collapsed;
			}

			// Hidden at first; Window_SizeChanged shows it.
			FillInColumn.Visibility = Visibility.Collapsed;
		}

		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Once sizing turns manual, for instance after a user resize, the last grid column
			// gets star width and absorbs the spare space.
			if (SizeToContent == System.Windows.SizeToContent.Manual)
			{
				FillInColumn.Visibility = Visibility.Visible;
				TendonSectionsGrid.Columns.Last().Width = new DataGridLength(1.0, DataGridLengthUnitType.Star);
			}
		}

		private void AxisReference_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			
		}

		private void OnDialogOKBtn_Click(object sender, RoutedEventArgs e)
		{
			// For a dialog shown with ShowDialog, this closes it and makes ShowDialog return true.
			this.DialogResult = true;
		}

		private void OnHelpBtn_Click(object sender, RoutedEventArgs e)
		{
			BrareRio.HelpViewingUtil.ShowFEAX("cmdref/utilities/create_tendon.html");
		}
	}
}
