/*
 * Lets the user assign loaded sections to each Revit section row, separately for the start and the
 * end of the row. The constructor loads every section of the open cdb into
 * BrarerioSectionsDictionary. It also builds BrarerioCrossSectionPool, a list of "number
 * designation" strings that the combo boxes show. Selection, edit, new and invalidate handlers
 * write section numbers into the SectionMappingItem rows of the SectionMappingDialogData
 * DataContext. When a section is edited or created through the native or interactive dialogs, the
 * dictionary and pool are re-read from the cdb. The caller reads the outcome through DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using BrareRio.Analysis.Data;
using BrareRio.Analysis.UI;
using BrareRio.WPF;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Dialog to map the section objects in Brarerio to cross section 
    /// elements in Revit.
    /// </summary>
    public partial class CrossSectionMappingDlg : Window
    {
        /// <summary>
        /// Keyed by section number. The edit and new handlers replace its entries, so it always
        /// holds the latest data read from the cdb.
        /// </summary>
        public Data.CrossSectionDictionary BrarerioSectionsDictionary { get; private set; }
        /// <summary>
        /// Each entry starts with the section number, which the selection handler parses back out
        /// and the new-section handler matches by prefix.
        /// </summary>
        public ObservableCollection<string> BrarerioCrossSectionPool { get; } = new ObservableCollection<string>();
        /// <summary>
        /// Set once in the constructor to the opposite of data.IsLocked.
        /// </summary>
        public bool IsModifiable { get; private set; } = true;

        /// <summary>
        /// Number + Designation
        /// </summary>
        private string ComboListItemFormat = "{0}   {1}";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data"></param>
        public CrossSectionMappingDlg( SectionMappingDialogData data )
        {
            // Both a null Cdb and an index of 0 are rejected before anything is read from the cdb.
            if ( ( data.Cdb?.Index ?? 0 ) == 0 )
            {
                throw new ArgumentException( "Material Mapping Dialog requires an open cdb for work!" );
            }
            BrarerioSectionsDictionary = Data.CrossSectionDictionary.CreateFromCdb( data.Cdb.Index );
            // One pool entry is added per dictionary entry, in dictionary order. For example, key
            // 5 with designation "R30" becomes "5   R30".
            BrarerioSectionsDictionary.ForEach( cs => BrarerioCrossSectionPool.Add( string.Format( ComboListItemFormat, cs.Key, cs.Value.Designation ) ) );
            IsModifiable = !data.IsLocked;

            DataContext = data;
            // The named controls used below only exist after this call, so the design-element
            // setup has to follow it.
            OverrideCulture.InitializeComponent( this, InitializeComponent );

            // Enable expander for section designations of subsections
            if ( data.DesignElementSections.Count > 0 )
            {
                DesignElementsSplitter.IsEnabled = true;
                PART_DesignElements.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Arrange the dialog nicely
        /// </summary>
        private void Window_SizeChanged( object sender, SizeChangedEventArgs e )
        {
            // Once the window is no longer sized to its content, the third column of both grids
            // takes all the remaining width.
            if ( SizeToContent != SizeToContent.WidthAndHeight )
            {
                CrossSectionMappingDataGrid.Columns[2].Width = new DataGridLength( 1, DataGridLengthUnitType.Star );
                DesignElementsDataGrid.Columns[2].Width = new DataGridLength( 1, DataGridLengthUnitType.Star );
            }
        }

        /// <summary>
        /// Disables the shrinkage of any expander when the content of the expanded area
        /// has been shown.
        /// - executed on each expander loaded event
        /// </summary>
        private void PropertyExpander_Loaded( object sender, RoutedEventArgs e )
        {
            ControlHelper.ExpanderDisableShrinkage( sender as Expander );
        }

        private void OkButton_Click( object sender, RoutedEventArgs e )
        {
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click( object sender, RoutedEventArgs e )
        {
            DialogResult = false;
            Close();
        }

        private void HelpButton_Click( object sender, RoutedEventArgs e )
        {
            HelpViewingUtil.ShowFEAX( "cmdref/mapping/sections.html" );
        }

        /// <summary>
        /// Applies the selection from the combo lists to the underlying data.
        /// </summary>
        private void CrossSection_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // Acts only when exactly one entry was added and the combo sits in a
            // SectionMappingItem row. A cleared selection changes nothing.
            if ( ( sender as ComboBox ) is ComboBox combo
                && combo.DataContext is SectionMappingItem item
                && e.AddedItems.Count == 1 )
            {
                string tag = combo.Tag as string;
                // The combo's Tag picks the side. No Tag means the start, "Start" means the start,
                // "End" means the end, and any other Tag means neither side.
                bool isStartCs = !string.IsNullOrEmpty( tag ) ? tag == "Start" : true;
                bool isEndCs = !string.IsNullOrEmpty( tag ) ? tag == "End" : false;
                int designatedCS = 0;
                // Splits at the first run of spaces into at most two parts, so "12   IPE 200"
                // gives parts[0] = "12". A non-numeric first part leaves designatedCS at 0, the
                // value the invalidate handlers use for "no section".
                var parts = ( e.AddedItems[0] as string ).Split( new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries );
                if ( parts.Length > 0 )
                {
                    int.TryParse( parts[0], out designatedCS );
                    if ( isStartCs )
                    {
                        item.BrarerioSectionNumberStart = designatedCS;
                    }

                    if ( isEndCs )
                    {
                        item.BrarerioSectionNumberEnd = designatedCS;
                    }
                }
            }
        }

        private void EditCrossSectionButton_Click( object sender, RoutedEventArgs e )
        {
            Button btn = sender as Button;
            if ( btn != null )
            {
                string tag = btn.Tag as string;
                // Tag "End" edits the end section; any other Tag, or no Tag, edits the start
                // section.
                bool isEndCs = !string.IsNullOrEmpty( tag ) ? tag == "End" : false;

                // The row comes from the grid's selected item, and the DataContext supplies the
                // cdb index.
                SectionMappingItem item = CrossSectionMappingDataGrid.SelectedItem as SectionMappingItem;
                SectionMappingDialogData data = DataContext as SectionMappingDialogData;

                if ( item != null && data != null )
                {
                    int csNo = isEndCs ? item.BrarerioSectionNumberEnd : item.BrarerioSectionNumberStart;

                    // update the cross section data record with the updated section:

                    void updateCSData()
                    {
                        // Re-reads the edited section from the cdb, so the dictionary holds its
                        // new data rather than the object loaded at startup.
                        using ( CrossSectionReader dataReader = new CrossSectionReader( data.Cdb.Index ) )
                        {
                            BrarerioSectionsDictionary[csNo] = dataReader.ReadSection( csNo );
                            // update the view:
                            foreach ( var subItem in data.Sections )
                            {
                                // Setting the number to 0 and then back gives two real changes of
                                // value. Anything that reacts to a change of the number, such as
                                // the symbol brush, then re-evaluates against the new dictionary
                                // entry, even though the final number is the same.
                                if ( subItem.BrarerioSectionNumberStart == csNo )
                                {
                                    subItem.BrarerioSectionNumberStart = 0;
                                    subItem.BrarerioSectionNumberStart = csNo;
                                }
                                if ( subItem.BrarerioSectionNumberEnd == csNo )
                                {
                                    subItem.BrarerioSectionNumberEnd = 0;
                                    subItem.BrarerioSectionNumberEnd = csNo;
                                }
                            }
                        }
                    }

                    // Only the polygonal case below clears this flag. Every other case, including
                    // a number missing from the dictionary, opens the native dialog.
                    bool didOpenWizard = true;

                    // polygonal sections are edited in the interactive dialog instead of the wizard
                    if ( BrarerioSectionsDictionary.ContainsKey( csNo ) )
                    {
                        // The type is compared exactly, so only CrossSectionPolygonal itself goes
                        // to the interactive editor.
                        Type csType = BrarerioSectionsDictionary[csNo]?.GetType();
                        if ( csType == typeof( CrossSectionPolygonal ) )
                        {
                            didOpenWizard = false;
                            // The data is only re-read when the interactive editor returns true.
                            if ( InteractiveCrossSectionDataManagement.StartCrossSectionEditDialog( csNo, BrarerioSectionsDictionary[csNo], data.Cdb ) )
                            {
                                updateCSData();
                            }
                        }
                    }

                    if ( didOpenWizard )
                    {
                        // EnsureHandle provides a window handle that the native dialog can use as
                        // its owner.
                        IntPtr ownerHandle = new System.Windows.Interop.WindowInteropHelper( this ).EnsureHandle();
                        int res = NativeSectionDialogs.EditSection( ownerHandle, data.Cdb.Index, csNo );

                        // The section is re-read whatever the native dialog returns.
                        updateCSData();
                    }
                }
            }
        }

        private void NewCrossSectionButton_Click( object sender, RoutedEventArgs e )
        {
            Button btn = sender as Button;
            if ( btn != null )
            {
                string tag = btn.Tag as string;
                bool isEndCs = !string.IsNullOrEmpty( tag ) ? tag == "End" : false;
                SectionMappingItem item = CrossSectionMappingDataGrid.SelectedItem as SectionMappingItem;
                SectionMappingDialogData data = DataContext as SectionMappingDialogData;

                if ( item != null && data != null )
                {
                    IntPtr ownerHandle = new System.Windows.Interop.WindowInteropHelper( this ).EnsureHandle();
                    // A result above 0 is taken as the number of the new section. Zero or a
                    // negative result changes nothing.
                    int res = NativeSectionDialogs.CreateNewSection( ownerHandle, data.Cdb.Index );
                    if ( res > 0 )
                    {
                        using ( CrossSectionReader dataReader = new CrossSectionReader( data.Cdb.Index ) )
                        {
                            var csData = dataReader.ReadSection( res );
                            if ( csData != null )
                            {
                                // A number not seen before is added to both the dictionary and the
                                // pool, which keeps the two in step.
                                if ( !BrarerioSectionsDictionary.ContainsKey( res ) )
                                {
                                    BrarerioSectionsDictionary.Add( res, csData );
                                    BrarerioCrossSectionPool.Add( string.Format( ComboListItemFormat, res, csData.Designation ) );
                                }
                                else
                                {
                                    // the section exists already - so mapping won't be updated...
                                    // reset the actual dataitem!
                                    if ( isEndCs )
                                    {
                                        // Setting -1 first means the later assignment of res is a
                                        // real change, even if the row already held res.
                                        item.BrarerioSectionNumberEnd = -1;
                                    }
                                    else
                                    {
                                        item.BrarerioSectionNumberStart = -1;
                                    }

                                    // update the dictionary
                                    BrarerioSectionsDictionary[res] = csData;

                                    // seek the corresponding index in the pool and replace it with the new designation
                                    string fmtOrigin = res.ToString() + " ";
                                    // Matches on "res " after trimming, so for res 7 the prefix "7
                                    // " finds "7   R30" but not "17   R30" or "70   R30". The
                                    // replacement entry is appended at the end of the pool, so
                                    // that number moves to the end of the combo list.
                                    var entry = BrarerioCrossSectionPool.FirstOrDefault( s => s.TrimStart().StartsWith( fmtOrigin ) );
                                    if ( !string.IsNullOrEmpty( entry ) )
                                    {
                                        BrarerioCrossSectionPool.Remove( entry );
                                        BrarerioCrossSectionPool.Add( string.Format( ComboListItemFormat, res, csData.Designation ) );
                                    }

                                }

                                // The side chosen by the button's Tag gets the new or replaced
                                // section number.
                                if ( isEndCs )
                                {
                                    item.BrarerioSectionNumberEnd = res;
                                }
                                else
                                {
                                    item.BrarerioSectionNumberStart = res;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets one side of the selected row to 0. That is the value PartCrossSectionVisibility
        /// collapses and SectionIsEditableConverter treats as not editable unless 0 is a dictionary
        /// key.
        /// </summary>
        private void InvalidateCrossSectionButton_Click( object sender, RoutedEventArgs e )
        {
            Button btn = sender as Button;
            if ( btn == null )
                return;

            string tag = btn.Tag as string;
            bool isEndCs = !string.IsNullOrEmpty( tag ) ? tag == "End" : false;
            SectionMappingItem item = CrossSectionMappingDataGrid.SelectedItem as SectionMappingItem;
            SectionMappingDialogData data = DataContext as SectionMappingDialogData;
            if ( item != null && data != null )
            {
                if ( isEndCs )
                {
                    item.BrarerioSectionNumberEnd = 0;
                }
                else
                {
                    item.BrarerioSectionNumberStart = 0;
                }
            }
        }

        /// <summary>
        /// Resets both ends of every row, not just the selected one.
        /// </summary>
        private void InvalidateAllCrossSectionsButton_Click( object sender, RoutedEventArgs e )
        {
            SectionMappingDialogData data = DataContext as SectionMappingDialogData;
            if ( data != null )
            {
                foreach ( var item in data.Sections )
                {
                    item.BrarerioSectionNumberEnd = 0;
                    item.BrarerioSectionNumberStart = 0;
                }
            }
        }

        /// <summary>
        /// A fault message stored for the row's Revit element id comes first. Without one, the
        /// tooltip shows the localized type name of the start section. CrossSectionUnspecified,
        /// unmatched types and unknown numbers leave it empty.
        /// </summary>
        private void CrossSectionSymbol_ToolTipOpening( object sender, ToolTipEventArgs e )
        {
            string msg = string.Empty;
            // handle error message as tooltip:
            Rectangle symbol = sender as Rectangle;
            if ( symbol != null )
            {
                if ( ( symbol.DataContext ) is SectionMappingItem item
                    && DataContext is SectionMappingDialogData data )
                {
                    if ( data.FaultySections != null
                        && item.RevitSectionId != null
                        && data.FaultySections.ContainsKey( item.RevitSectionId.IntegerValue ) )
                    {
                        msg = data.FaultySections[item.RevitSectionId.IntegerValue];
                    }

                    if ( string.IsNullOrEmpty( msg ) && BrarerioSectionsDictionary.ContainsKey( item.BrarerioSectionNumberStart ) )
                    {
                        switch ( BrarerioSectionsDictionary[item.BrarerioSectionNumberStart] )
                        {
                            case CrossSectionRectangularTBeam _:
                                msg = LocalResources.Instance.GetString( "STR_T_BEAM" );
                                break;
                            case CrossSectionRectangularBeam _:
                                msg = LocalResources.Instance.GetString( "STR_RECTANGULAR_BEAM" );
                                break;
                            case CrossSectionRectangularColumn _:
                                msg = LocalResources.Instance.GetString( "STR_RECTANGULAR_COLUMN" );
                                break;
                            case CrossSectionCircular _:
                                msg = LocalResources.Instance.GetString( "STR_CIRCULAR_CS" );
                                break;
                            case CrossSectionPolygonal _:
                                msg = LocalResources.Instance.GetString( "STR_POLYGONAL_CS" );
                                break;
                            case CrossSectionSteelProfile _:
                                msg = LocalResources.Instance.GetString( "STR_STEEL_PROFILE" );
                                break;
                        }
                    }
                }
            }

            // The tooltip is set on every opening, so a row's tooltip follows the current data.
            symbol.ToolTip = msg;
        }
    }
}
