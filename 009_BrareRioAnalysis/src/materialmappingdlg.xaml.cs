/*
 * WPF dialog for editing mappings from Revit materials to analysis material numbers. Each grid row
 * binds to a MaterialMappingDlgDataItem, and the combo boxes choose from BrarerioMaterialPool,
 * whose strings are built from the database's material list. A selection is turned back into a
 * number by parsing the text before the first space, and MaterialNumberToListIndexConverter maps
 * numbers to pool positions the same way. The dialog itself changes only the shared data object;
 * the calling command reads that object after OK and writes it to storage.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using BrareRio.Analysis.Data;
using WPF = BrareRio.WPF;

namespace BrareRio.Analysis
{
  /// <summary>
  /// One dialog row. Only BrarerioMaterialNumber raises change notifications, so the other
  /// properties must be set before the row is displayed.
  /// </summary>
  public class MaterialMappingDlgDataItem:
    INotifyPropertyChanged
  {
    private int _brarerioMaterialNumber;
    public string MaterialKey { get; set; } = String.Empty;
    public string RevitDocumentName { get; set; } = String.Empty;
    public string RevitMaterialName { get; set; } = String.Empty;

    public int BrarerioMaterialNumber
    {
      get => _brarerioMaterialNumber;
      set
      {
        // Setting the same number again raises no event, so bindings are not refreshed without
        // need.
        if (value == _brarerioMaterialNumber)
        {
          return;
        }

        _brarerioMaterialNumber = value;
        NotifyPropertyChanged();
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }

  public class MaterialMappingDlgData
  {
    /// <summary>
    /// Must be the index of an open database; the dialog constructor rejects 0.
    /// </summary>
    public int cdbIndex;
    public bool ResetMapping { get; set; } = false;
    /// <summary>
    /// The dialog copies the inverse into IsModifiable once, at construction time; later changes
    /// are not picked up.
    /// </summary>
    public bool IsLocked { get; set; }= false;
  
    public System.Collections.Generic.List<MaterialMappingDlgDataItem> Materials { get; set; }
      = new System.Collections.Generic.List<MaterialMappingDlgDataItem>();
  }

  /// <summary>
  ///  Class that provides a dialog for material mapping.
  /// </summary>
  public partial class MaterialMappingDlg
      : Window
  {
    /// <summary>
    /// Every entry starts with the material number and a space, which both the selection parsing
    /// and the converter depend on.
    /// </summary>
    public ObservableCollection<string> BrarerioMaterialPool { get; } = new ObservableCollection<string>();
    public bool IsModifiable { get; private set; } = true;
    string MaterialListItemFormat = "{0}  {1}";

    public MaterialMappingDlg(MaterialMappingDlgData data)
    {
      if (data.cdbIndex == 0)
      {
        throw new System.ArgumentException("Material Mapping Dialog requires an open cdb for work!");
      }
      
      // The pool is filled before InitializeComponent, so the bindings find their items when they
      // are first evaluated.
      var materials = MaterialDictionary.CreateFromCdb(data.cdbIndex);

      materials.ForEach(mid =>
      {
        BrarerioMaterialPool.Add(string.Format(MaterialListItemFormat, mid.Key, mid.Value.Designation)); 
        
      });

      // Only allow changing the mapping if document is new
      IsModifiable = !data.IsLocked;
      DataContext = data;

      // DataContext is assigned before the XAML is loaded, so bindings resolve against the passed
      // data from the start.
      WPF.OverrideCulture.InitializeComponent(this, InitializeComponent);
    }

    /// <summary>
    /// Applies only once the window is no longer sized to its content, so that the initial size
    /// still follows the content.
    /// </summary>
    private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // fill remaining available space with Brarerio material column
      if (SizeToContent != SizeToContent.WidthAndHeight)
      {
        // Column 2 is the BrareRio material column. Reordering the XAML columns breaks this.
        MaterialMappingGrid.Columns[2].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
      }
    }

    //////////////////////////////////////////////////////////////////////////
    // dialog buttons
    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = true;
      Close();
    }

    void CancelButton_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false;
      Close();
    }

    void HelpButton_Click(object sender, RoutedEventArgs e)
    {
      // Opens the help page for material mapping in the help viewer.
      HelpViewingUtil.ShowFEAX("cmdref/mapping/materials.html");
    }

    //////////////////////////////////////////////////////////////////////////
    // elements in mapping rows

    private void Material_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (sender is ComboBox cb && cb.DataContext is MaterialMappingDlgDataItem datactx)
      {
        if (e.AddedItems.Count == 1)
        {
          int index = 0;
          // For an entry such as "12  name", splitting at the first space gives "12" and " name".
          var pieces = (e.AddedItems[0] as string).Split(new Char[] { ' '}, 2, StringSplitOptions.RemoveEmptyEntries);
          if (pieces.Length > 0)
          {
            // If parsing fails, TryParse leaves 0, so an unreadable entry clears the mapping for
            // this row.
            Int32.TryParse(pieces[0], out index);
            datactx.BrarerioMaterialNumber = index;
          }
        }
      }
    }

    private void EditMaterialButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Both edit buttons need a selected row and the dialog data; without them, a click does
        // nothing.
        if (MaterialMappingGrid.SelectedItem is MaterialMappingDlgDataItem datactx
            && DataContext is MaterialMappingDlgData data)
        {
          var mid = datactx.BrarerioMaterialNumber;
          var parent_handle = new System.Windows.Interop.WindowInteropHelper(this).EnsureHandle();
          // The native editor gets this window's handle so that it opens as its child; a number of
          // 0 is passed unchanged.
          NativeMaterialDialogs.EditMaterial(parent_handle, data.cdbIndex, mid);
        }
      }
      catch (Exception ex)
      {
        // Errors from the native dialog are reported through an assertion and do not close the
        // window.
        Debug.rvt_assert(false, ex.Message);
      }
    }

    private void NewMaterialButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (MaterialMappingGrid.SelectedItem is MaterialMappingDlgDataItem datactx
            && DataContext is MaterialMappingDlgData data)
        {
          var mid = datactx.BrarerioMaterialNumber;
          var parent_handle = new System.Windows.Interop.WindowInteropHelper(this).EnsureHandle();

          // The new number is used only when it is positive and differs from the row's current
          // number.
          var new_mid = NativeMaterialDialogs.CreateNewMaterial(parent_handle, data.cdbIndex);

          if (new_mid > 0 && new_mid != mid)
          {
            // update the selected material, let the ux logic do the rest (updating list, controls).
            using (var reader = new MaterialReader(data.cdbIndex))
            {
              Material mat = reader.ReadMaterial(new_mid);
              // The pool entry and the row update happen only when the new material can be read
              // back, so no half entry is added.
              if (mat != null)
              {
                BrarerioMaterialPool.Add(string.Format(MaterialListItemFormat, new_mid, mat.Designation));
                datactx.BrarerioMaterialNumber = new_mid;
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
      }
    }

    private void InvalidateMaterialMappingButton_Click(object sender, RoutedEventArgs e)
    {
      if (MaterialMappingGrid.SelectedItem is MaterialMappingDlgDataItem dataitem)
      {
        // Sets 0, which no pool entry matches unless a material numbered 0 exists, so the combo
        // shows no selection; on OK it is stored as unmapped.
        dataitem.BrarerioMaterialNumber = 0;
      }
    }

    private void InvalidateAllMaterialMappingsButton_Click(object sender, RoutedEventArgs e)
    {
      if (DataContext is MaterialMappingDlgData data)
      {
        data.Materials.ForEach(m => { m.BrarerioMaterialNumber = 0; });
      }
    }

  }
}
