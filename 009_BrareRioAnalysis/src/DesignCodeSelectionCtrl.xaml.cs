/*
 * Code-behind for two linked combo boxes: a primary design code group and the design codes inside
 * it. When the DataContext becomes a DesignCodeSelectionCtrlData, the group combo shows its group
 * keys and the code combo shows the list of the selected group; any other DataContext clears both.
 * Changing the group reloads the code list and selects its first entry, or clears it for an
 * unknown key.
 */
using System;
using System.Linq;

using System.Windows.Controls;
using System.Windows;
using BrareRio.DB;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Interaction logic for DesignCodeSelectionCtrl.xaml
    /// </summary>
    public partial class DesignCodeSelectionCtrl : UserControl
    {
        public DesignCodeSelectionCtrl()
        {
            InitializeComponent();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var dataCtrl = e.NewValue as DesignCodeSelectionCtrlData;
            if(dataCtrl == null)
            {
                // Clearing both sources keeps a previous data object's lists from staying visible.
                PrimaryGroupCombo.ItemsSource = null;
                DesignCodeCombo.ItemsSource = null;
                return;
            }

            // set primary design code groups
            PrimaryGroupCombo.ItemsSource = dataCtrl.DesignCodeGroups.Keys;
            
            // set design codes for the selected primary group
            if(dataCtrl.SelectedPrimaryGroupIndex > -1 && dataCtrl.SelectedPrimaryGroupIndex < dataCtrl.DesignCodeGroups.Count)
            {
                try
                {
                    // The group index is used as a position in the dictionary's enumeration, so it
                    // relies on that order matching the group indices.
                    var currentDesignCodes = dataCtrl.DesignCodeGroups.ElementAt(dataCtrl.SelectedPrimaryGroupIndex).Value;
                    DesignCodeCombo.ItemsSource = currentDesignCodes;
                    // An index past the end of the new list, e.g. 5 when the list has one entry,
                    // is reset to "no selection".
                    if (dataCtrl.SelectedCountryCodeIndex >= currentDesignCodes.Count)
                    {
                        dataCtrl.SelectedCountryCodeIndex = -1;
                    }
                }
                catch (Exception)
                {
                    // Any failure while loading leaves the control with no code list and no
                    // selected code.
                    dataCtrl.SelectedCountryCodeIndex = -1;
                    DesignCodeCombo.ItemsSource = null;
                }
            }
        }

        private void PrimaryGroup_SelectionChanged(object sender, SelectionChangedEventArgs eargs)
        {
            if (sender == PrimaryGroupCombo && this.DataContext != null)
            {
                // change design codes combo box
                var dataCtrl = this.DataContext as DesignCodeSelectionCtrlData;
                if (dataCtrl != null)
                {
                    // A null selection becomes the empty string, which is not a key, so it takes
                    // the clearing branch.
                    string selectedKey = PrimaryGroupCombo.SelectedItem as string ?? string.Empty;
                    if (dataCtrl.DesignCodeGroups.ContainsKey(selectedKey))
                    {
                        DesignCodeCombo.ItemsSource = dataCtrl.DesignCodeGroups[PrimaryGroupCombo.SelectedItem as string];
                        // The first code is always selected; for the "Other" group this is its
                        // single empty entry.
                        DesignCodeCombo.SelectedIndex = 0;
                    }
                    else
                    {
                        DesignCodeCombo.ItemsSource = null;
                        DesignCodeCombo.SelectedIndex = -1;
                    }
                }
            }
        }
    }
}
