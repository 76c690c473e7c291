/*
 * Holds three check options for a model-check dialog as a chain of dependencies: stability needs
 * geometrical consistency, which in turn needs property consistency. The setters cascade to keep
 * that chain valid and raise change notifications for WPF bindings. The window takes the data as
 * its DataContext and closes with true or false from its OK and Cancel buttons.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace BrareRio.Analysis
{
  public class BuildingManagerCheckModelCtrlData : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    bool _consistencyOfPropertiesCheck = true;

    public bool ConsistencyOfPropertiesCheck
    {
      get { return _consistencyOfPropertiesCheck; }
      set
      {
        // Returning on an unchanged value suppresses duplicate notifications and keeps the cascade
        // from running again.
        if (value == _consistencyOfPropertiesCheck)
          return;

        _consistencyOfPropertiesCheck = value;
        OnPropertyChanged("ConsistencyOfPropertiesCheck");
        // Turning this off clears GeometricalConsistencyCheck, whose setter in turn clears
        // DoStabilityCheck.
        if (!value)
        {
          GeometricalConsistencyCheck = false;
        }
      }
    }

    bool _geometricalConsistencyCheck = true;

    public bool GeometricalConsistencyCheck
    {
      get { return _geometricalConsistencyCheck; }
      set
      {
        if (value == _geometricalConsistencyCheck)
          return;

        // The prerequisite is set before this field, so setting DoStabilityCheck to true on
        // all-false data notifies ConsistencyOfPropertiesCheck, then GeometricalConsistencyCheck,
        // then DoStabilityCheck.
        if (value)
        {
          ConsistencyOfPropertiesCheck = true;
        }

        _geometricalConsistencyCheck = value;
        OnPropertyChanged("GeometricalConsistencyCheck");
        if (!value)
        {
          DoStabilityCheck = false;
        }
      }
    }

    bool _doStabilityCheck;

    public bool DoStabilityCheck
    {
      get { return _doStabilityCheck; }
      set
      {
        if (value == _doStabilityCheck)
          return;

        if (value)
        {
          GeometricalConsistencyCheck = true;
        }

        _doStabilityCheck = value;
        OnPropertyChanged("DoStabilityCheck");
      }
    }

    public double ColumnsInSequenceMaxDistance { get { return 5.0; } }
  }

  public partial class BuildingManagerCheckModelDlg: Window
  {
    public BuildingManagerCheckModelDlg(BuildingManagerCheckModelCtrlData data)
    {
      // Assigned before InitializeComponent so that bindings created while loading see the data
      // object.
      DataContext = data;
      WPF.OverrideCulture.InitializeComponent(this, InitializeComponent);
    }

    void BtnOk_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
      Close();
    }

    void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
      Close();
    }

    void ConsistencyCheckCtrl_UnChecked(object sender, RoutedEventArgs e)
    {
      // Clears only the stability option; the cast gives null if DataContext holds another type.
      var origData = DataContext as BuildingManagerCheckModelCtrlData;
      if (origData != null)
        origData.DoStabilityCheck = false;
    }

    void GeometricConsistencyCheckCtrl_Checked(object sender, RoutedEventArgs e)
    {
    }

    void AnalyticalStabilityCheckCtrl_Checked(object sender, RoutedEventArgs e)
    {
    }
  }
}
