/*
 * Provides the data model for the project resources dialog: project scalars that notify on change,
 * observable collections of materials, prestressing systems, cross sections and actions, and a
 * plain purge list. The list rows are thin subclasses of NumberNameListItem, adding a tooltip for
 * cross sections and a purge flag. A multi-value converter turns a cross-section number plus a
 * cross-section manager into a brush for display.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Microsoft.Win32;
using BrareRio.Analysis.Properties;
using BrareRio.DB;
using Color = System.Drawing.Color;
using DataGridCell = System.Windows.Controls.DataGridCell;
using MessageBox = System.Windows.MessageBox;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using Point = System.Drawing.Point;
using ListView = System.Windows.Controls.ListView;
using Visibility = System.Windows.Visibility;

namespace BrareRio.Analysis
{
  public class ProjectResourcesDlgData : INotifyPropertyChanged
  {
    private string _projectTitle = string.Empty;
    private int _directionOfZAxis = -1;
    /// <summary>
    /// A plain field: it raises no PropertyChanged and WPF bindings can't target it.
    /// </summary>
    public bool DoPurgeJob = false;
    private int _groupDivisor = -1000;
    private string _mainSystemDefaultPath = null;
    /// <summary>
    /// An auto-property without notification, so replacing the instance is not seen by bindings.
    /// </summary>
    public DesignCodeSelectionCtrlData DesignCodeSetting { get; set; }

    public string MainSystemDefaultPath
    {
      get { return _mainSystemDefaultPath; }
      set
      {
        if (value == _mainSystemDefaultPath) return;
        _mainSystemDefaultPath = value;
        NotifyPropertyChanged("MainSystemDefaultPath");
      }
    }

    public string ProjectTitle
    {
      get { return _projectTitle; }
      set
      {
        if (value == _projectTitle) return;
        _projectTitle = value;
        NotifyPropertyChanged("ProjectTitle");
      }
    }

    public int DirectionOfZAxis
    {
      get { return _directionOfZAxis; }
      set
      {
        if (value == _directionOfZAxis) return;
        _directionOfZAxis = value;
        NotifyPropertyChanged("DirectionOfZAxis");
      }
    }

    public int GroupDivisor
    {
      get { return _groupDivisor; }
      set
      {
        if (value == _groupDivisor) return;
        _groupDivisor = value;
        NotifyPropertyChanged("GroupDivisor");
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged(string propertyName)
    {
      // The handler is copied to a local, so an unsubscribe between the null check and the call
      // cannot leave it null.
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Get-only, so the collection instance is fixed and bound views follow its adds and removes
    /// through ObservableCollection.
    /// </summary>
    public ObservableCollection<MaterialListItem> Materials { get; } =
      new ObservableCollection<MaterialListItem>();

    public ObservableCollection<PrestressingSystemListItem> PrestressingSystems { get; } =
      new ObservableCollection<PrestressingSystemListItem>();

    public ObservableCollection<CrossSectionListItem> CrossSections { get; } =
      new ObservableCollection<CrossSectionListItem>();

    public ObservableCollection<ActionListItem> Actions { get; } =
      new ObservableCollection<ActionListItem>();

    /// <summary>
    /// A List, so adding or removing rows is not signalled to bindings; only each row's DoIt
    /// changes notify.
    /// </summary>
    public List<PurgeListItem> PurgeList { get; } = new List<PurgeListItem>();
  }

  public sealed class PrestressingSystemListItem : NumberNameListItem
  {
  }

  public sealed class MaterialListItem : NumberNameListItem
  {
  }

  public sealed class CrossSectionListItem : NumberNameListItem
  {
    public string ToolTip
    {
      // Returns null instead of blank text, so WPF shows no tooltip when Info is empty or
      // whitespace.
      get { return string.IsNullOrWhiteSpace(Info) ? null : Info; }
    }
  }

  public sealed class PurgeListItem : NumberNameListItem
  {
    /// <summary>
    /// Rows start unselected for purging.
    /// </summary>
    private bool _doIt = false;

    public bool DoIt
    {
      get { return _doIt; }
      set
      {
        if (value == _doIt) return;
        _doIt = value;
        NotifyPropertyChanged("DoIt");
      }
    }
  }

  [System.Windows.Localizability(System.Windows.LocalizationCategory.NeverLocalize)]
  [System.Windows.Data.ValueConversion(typeof(Int32), typeof(System.Windows.Media.Brush))]
  public sealed class CrossSectionNumberToBrushConverter : System.Windows.Data.IMultiValueConverter
  {
    #region Implementation of IMultiValueConverter

    /// <summary>
    /// Expects exactly two values, a boxed int and an ICrossSectionsManagment; e.g. {5, mgr}
    /// returns mgr.GetBrush(5), while {0, mgr}, a null number, a missing manager or a different
    /// length returns null.
    /// </summary>
    public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value.Length == 2 &&
          value[0] is int? &&
          (value[0] as int?).HasValue &&
          value[1] is ICrossSectionsManagment)
      {
        int number = (value[0] as int?).Value;
        ICrossSectionsManagment csManaged = value[1] as ICrossSectionsManagment;
        if (number > 0 &&
            csManaged != null)
          return csManaged.GetBrush(number);
      }
      return null;
    }

    /// <summary>
    /// One-way only: converting back always throws NotSupportedException.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture) { throw new System.NotSupportedException(); }

    #endregion
  }
}
