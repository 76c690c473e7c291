/*
 * Provides a WPF list control for editing a collection of IDesignEchoSet objects, plus a command
 * that renames the selected set. The control shows ListItems in PART_NameList and offers copy,
 * edit and delete on the selected item; double-click behaves like edit. Editing itself is
 * delegated to the EditAction callback supplied by the owner. The rename command takes the ListBox
 * as its parameter and works on its ItemsSource and SelectedItem.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


using BrareRio.WPF;
using WPF=BrareRio.WPF;


namespace BrareRio.Analysis
{
  #region Delegates, Events, Args
  #endregion


  #region Commands
  public class RenameEchoSetCtrlCommand : ICommand
  {
    public void Execute ( object parameter )
    { 
      ListBox commandTarget = parameter as ListBox;

      ObservableCollection<IDesignEchoSet> echoSets = commandTarget.ItemsSource as ObservableCollection<IDesignEchoSet>;
      IDesignEchoSet activeEchoSet = commandTarget.SelectedItem as IDesignEchoSet;

      // Does nothing unless the ItemsSource is an ObservableCollection of IDesignEchoSet and an
      // item is selected.
      if ( echoSets == null || activeEchoSet == null ) return;

      string currentName = activeEchoSet.Name;

      // The other sets' names go to the dialog as KnownNames; the current name is excluded, so
      // keeping it is not treated as a clash.
      BrareRio.Analysis.UI.NewNameDlg dlg = new Analysis.UI.NewNameDlg ( currentName, LocalResources.Instance.GetString("CD_DLG_STR_PROMPT_NAME") ) {
        KnownNames = echoSets.Where(s => s.Name != currentName).Select(s => s.Name).ToArray()
      };
      dlg.Owner = commandTarget.GetVisualParent <Window>();

      // Only a confirmed name that differs from the current one is applied.
      if ( dlg.ShowDialog() == true && dlg.NewName != currentName )
      {
        // Removing and reinserting at the same index keeps the item's position and makes the
        // collection raise change notifications, so views bound to it refresh the entry.
        int index = echoSets.IndexOf ( activeEchoSet );
        echoSets.RemoveAt ( index );
        activeEchoSet.Name = dlg.NewName;
        echoSets.Insert ( index, activeEchoSet );
      }
    }

    public bool CanExecute ( object parameter )
    {
      return ( parameter is ListBox );
    }

    /// <summary>
    /// Forwarding to RequerySuggested lets WPF re-query CanExecute whenever its command manager
    /// decides input state changed.
    /// </summary>
    public event EventHandler CanExecuteChanged
    {
      add { CommandManager.RequerySuggested += value; }
      remove { CommandManager.RequerySuggested -= value; }
    }

  }
  #endregion


  #region Elements
  public partial class EchoSetCollectionEditCtrl : UserControl
  {


    #region Construction
    public EchoSetCollectionEditCtrl ( )
    {
      WPF.OverrideCulture.InitializeComponent ( this, InitializeComponent );
    }
    #endregion 




    #region DependencyProperties
    /// <summary>
    /// EditAction holds the callback run on the selected set by the Edit button and by
    /// double-click; null is allowed and disables editing.
    /// </summary>
    public static readonly DependencyProperty EditActionProperty =
      DependencyProperty.Register  ( "EditAction", typeof ( EditDesignEchoSet ), typeof(EchoSetCollectionEditCtrl),
      new FrameworkPropertyMetadata (  null, FrameworkPropertyMetadataOptions.None ),
      new ValidateValueCallback ( ValidateEditActionProperty ) );

    public EditDesignEchoSet EditAction
    { 
      get { return ( EditDesignEchoSet ) GetValue ( EditActionProperty ); }
      set { SetValue ( EditActionProperty, value ); }
    }
    static bool ValidateEditActionProperty ( object data )
    {
      if ( data == null ) return true;

      return ( data is EditDesignEchoSet );
    }



    /// <summary>
    /// The default collection is created once inside the metadata, so every control that never gets
    /// ListItems set reads that same instance.
    /// </summary>
    public static readonly DependencyProperty ListItemsProperty =
      DependencyProperty.Register ( "ListItems", typeof ( ObservableCollection<IDesignEchoSet> ), typeof ( EchoSetCollectionEditCtrl ),
      new FrameworkPropertyMetadata ( new ObservableCollection<IDesignEchoSet>(), FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback ( OnListItemsPropertyChanged ), new CoerceValueCallback ( ListItemsPropertyCoerceValue ) ),
      new ValidateValueCallback ( ValidateListItemsProperty ) );

    public ObservableCollection<IDesignEchoSet> ListItems
    { 
      get { return ( ObservableCollection<IDesignEchoSet> ) GetValue ( ListItemsProperty ); }
      set 
      {
        SetValue ( ListItemsProperty, value ); 
        // The change callback also binds the list, so setting ListItems through SetValue or a
        // binding updates PART_NameList too.
        PART_NameList.ItemsSource = ListItems as System.Collections.IEnumerable;
      }
    }
    static void OnListItemsPropertyChanged ( DependencyObject obj, DependencyPropertyChangedEventArgs args )
    {
      EchoSetCollectionEditCtrl me = obj as EchoSetCollectionEditCtrl;
      // The callback can run before InitializeComponent has created PART_NameList; in that case it
      // is skipped.
      if ( me != null && me.PART_NameList != null )
        me.PART_NameList.ItemsSource = args.NewValue as System.Collections.IEnumerable;
    }
    /// <summary>
    /// Null or wrongly typed values become a new empty collection, so the ListItems getter never
    /// returns null. Validation accepts null so that coercion can replace it.
    /// </summary>
    static object ListItemsPropertyCoerceValue ( DependencyObject obj, object value )
    {
      ObservableCollection<IDesignEchoSet> finalValue = value as ObservableCollection<IDesignEchoSet>;

      return finalValue != null ? finalValue : new ObservableCollection<IDesignEchoSet>();
    }
    static bool ValidateListItemsProperty ( object data )
    {
      return data == null || data is ObservableCollection<IDesignEchoSet>;
    }
    #endregion



    private void CopyBtn_Click ( object sender, RoutedEventArgs e )
    {
      // Does nothing without a selection; otherwise the copy is appended at the end of the list
      // and becomes the selection.
      IDesignEchoSet pCurrentEchoSet = PART_NameList.SelectedItem as IDesignEchoSet;

      if ( pCurrentEchoSet != null )
      {
        // The copy gets a name not used by any set in the list.
        string name = Glossary.BuildUniqueName (
          pCurrentEchoSet.Name,
          ListItems.Select ( s => s.Name ).ToList()
        );

        IDesignEchoSet copy = pCurrentEchoSet.DeepCopy ( name );

        ListItems.Add ( copy );

        // update selection
        PART_NameList.SelectedItem = copy;
      }
    }

    private void EditBtn_Click ( object sender, RoutedEventArgs e )
    {
      IDesignEchoSet pCurrentEchoSet = PART_NameList.SelectedItem as IDesignEchoSet;

      // Needs both a selected set and an EditAction; otherwise the click is ignored.
      if ( pCurrentEchoSet != null && EditAction != null )
        EditAction ( pCurrentEchoSet );
    }

    private void DelBtn_Click ( object sender, RoutedEventArgs e )
    {
      IDesignEchoSet pCurrentEchoSet = PART_NameList.SelectedItem as IDesignEchoSet;

      if ( pCurrentEchoSet != null )
      {
          // At least one set always remains. Deleting the last one shows a warning owned by the
          // containing Window instead.
          if ( ListItems.Count > 1 )
            ListItems.Remove(pCurrentEchoSet);
          else
            InfoBox.ShowDialog(
              LocalResources.Instance.GetString("STR_WARNING"),
              LocalResources.Instance.GetString("CD_ECHOSET_DLG_LAST_ENTRY_INDELIBLE"),
              WPF.VisualHelper.GetVisualParent<Window>(this)
            );
      }
    }




    /// <summary>
    /// Double-clicking an item runs the same path as the Edit button.
    /// </summary>
    private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      IDesignEchoSet pCurrentEchoSet = PART_NameList.SelectedItem as IDesignEchoSet;

      if (pCurrentEchoSet != null && EditAction != null)
        EditAction(pCurrentEchoSet);
    }
  }


  #endregion

}
