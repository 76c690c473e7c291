using BrareRio.Analysis.Data;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace BrareRio.Analysis.UI
{
  /// <summary>
  /// Dialog for the Design Results Contents
  /// </summary>
  public partial class BeamDesignEchoSetDlg : Window
  {
    #region EchoSet

    /// <summary>
    /// Data for an Design Echo Dialog
    /// </summary>
    public class EchoSet : INotifyPropertyChanged
    {
      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="name">name of the settings</param>
      public EchoSet( string name )
      {
        // A null, empty or whitespace-only name is rejected here, and the Name setter ignores such
        // values, so Name is never blank.
        if ( string.IsNullOrWhiteSpace( name ) )
        {
          throw new ArgumentException( "Name may not be empty!" );
        }

        // The name is assigned to the field directly, so no PropertyChanged is raised while the
        // set is being constructed.
        _name = name;
      }

      /// <summary>
      /// Name of the settings
      /// </summary>
      public string Name
      {
        get { return _name; }
        set
        {
          // Assigning the current value again raises no PropertyChanged, so a binding that writes
          // back the same value starts no further round of notifications. Every setter below
          // follows this rule.
          if ( value == _name )
          {
            return;
          }
          // A blank value is dropped without an exception and without a notification, and the old
          // name stays.
          if ( !string.IsNullOrWhiteSpace( value ) )
          {
            _name = value;
            NotifyPropertyChanged();
          }
        }
      }

      /// <summary>
      /// FULL option
      /// Controls whether the FULL option is used with "Design by Constuction" beams.
      /// This option changes the default settings of the other echo contents settings.
      /// </summary>
      public bool FULL
      {
        get { return _full; }
        set
        {
          if ( value == _full )
          {
            return;
          }
          _full = value;
          NotifyPropertyChanged();
        }
      }

      /// <summary>
      /// Material content
      /// </summary>
      public int Material
      {
        get { return _material; }
        set
        {
          if ( value == _material )
          {
            return;
          }
          _material = value;
          NotifyPropertyChanged();
        }
      }

      /// <summary>
      /// Cross Section content
      /// </summary>
      public int CrossSection
      {
        get { return _crossSection; }
        set
        {
          if ( value == _crossSection )
          {
            return;
          }
          _crossSection = value;
          NotifyPropertyChanged();
        }
      }

      /// <summary>
      /// System content
      /// </summary>
      public int System
      {
        get { return _system; }
        set
        {
          if ( value == _system )
          {
            return;
          }
          _system = value;
          NotifyPropertyChanged();
        }
      }


      /// <summary>
      /// Ultimate Limit State content
      /// </summary>
      public int UltimateLimitState
      {
        get { return _ultimateLimitState; }
        set
        {
          if ( value == _ultimateLimitState )
          {
            return;
          }
          _ultimateLimitState = value;
          NotifyPropertyChanged();
        }
      }

      /// <summary>
      /// Serviceability Limit State content
      /// </summary>
      public int ServiceabilityLimitState
      {
        get { return _serviceabilityLimitState; }
        set
        {
          if ( value == _serviceabilityLimitState )
          {
            return;
          }
          _serviceabilityLimitState = value;
          NotifyPropertyChanged();
        }
      }

      /// <summary>
      /// Action Factors content
      /// </summary>
      public int ActionFactors
      {
        get { return _actionFactors; }
        set
        {
          if ( value == _actionFactors )
          {
            return;
          }
          _actionFactors = value;
          NotifyPropertyChanged();
        }
      }

      /// <summary>
      /// Load Case Combinations content
      /// </summary>
      public int LoadCaseCombinations
      {
        get { return _loadCaseCombinations; }
        set
        {
          if ( value == _loadCaseCombinations )
          {
            return;
          }
          _loadCaseCombinations = value;
          NotifyPropertyChanged();
        }
      }

      /// <summary>
      /// Forces content
      /// </summary>
      public int InternalForces
      {
        get { return _internalForces; }
        set
        {
          if ( value == _internalForces )
          {
            return;
          }
          _internalForces = value;
          NotifyPropertyChanged();
        }
      }

      /// <summary>
      /// Required Reinforcement content
      /// </summary>
      public int RequiredReinforcement
      {
        get { return _requiredReinforcement; }
        set
        {
          if ( value == _requiredReinforcement )
          {
            return;
          }
          _requiredReinforcement = value;
          NotifyPropertyChanged();
        }
      }

      /// <summary>
      /// Crack Control content
      /// </summary>
      public int CrackControl
      {
        get { return _crackControl; }
        set
        {
          if ( value == _crackControl )
          {
            return;
          }
          _crackControl = value;
          NotifyPropertyChanged();
        }
      }

      /// <summary>
      /// Deflection Control content
      /// </summary>
      public int DeflectionControl
      {
        get { return _deflectionControl; }
        set
        {
          if ( value == _deflectionControl )
          {
            return;
          }
          _deflectionControl = value;
          NotifyPropertyChanged();
        }
      }
      public event PropertyChangedEventHandler? PropertyChanged;

      // This method is called by the Set accessor of each property.
      // Use CallerMemberName attribute to use name of calling code member
      // as property name. It means that you don't have to pass name of the property
      // as parameter.
      protected void NotifyPropertyChanged( [CallerMemberName] string propertyName = "" )
      {
        // With no subscribers the event is null and nothing is raised. The property name comes
        // from CallerMemberName, so renaming a property also renames its notification.
        PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
      }

      /// <summary>
      /// These initial values apply to every set made by the constructor until Set copies from
      /// another set.
      /// </summary>
      private string _name;
      private bool _full = false;
      private int _material = 1;
      private int _crossSection = 1;
      private int _system = 1;
      private int _ultimateLimitState = 1;
      private int _serviceabilityLimitState = 0;
      private int _actionFactors = 0;
      private int _loadCaseCombinations = 0;
      private int _internalForces = 0;
      private int _requiredReinforcement = 1;
      private int _crackControl = 1;
      private int _deflectionControl = 1;

      /// <summary>
      /// The settings from where this settings is derived.
      /// </summary>
      public EchoSet? BasedOn { get; set; }

      /// <summary>
      /// Sets the settings of this from another settings.
      /// </summary>
      /// <param name="other">other settings to copy from</param>
      public void Set( EchoSet other )
      {
        // A null source or the set itself leaves everything unchanged. Name and BasedOn are not
        // copied, so after a reset the set keeps its own name and its base. Each assignment goes
        // through the property setter, so only values that actually differ raise PropertyChanged.
        if ( other == null || (object)other == this )
        {
          return;
        }
        FULL = other.FULL;
        Material = other.Material;
        CrossSection = other.CrossSection;
        System = other.System;
        UltimateLimitState = other.UltimateLimitState;
        ServiceabilityLimitState = other.ServiceabilityLimitState;
        ActionFactors = other.ActionFactors;
        LoadCaseCombinations = other.LoadCaseCombinations;
        InternalForces = other.InternalForces;
        RequiredReinforcement = other.RequiredReinforcement;
        CrackControl = other.CrackControl;
        DeflectionControl = other.DeflectionControl;
      }
    };

    #endregion //EchoSet

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="preset">settings for the dialog</param>
    public BeamDesignEchoSetDlg( EchoSet preset )
    {
      // A null preset is rejected before InitializeComponent, so no window content is created for
      // it.
      if ( preset == null )
      {
        throw new ArgumentException( "Invalid parameters! Empty list not allowed!" );
      }
      // This must run before any named control is used, because the x:Name fields such as
      // ResetButton and the option controls are only assigned by InitializeComponent.
      WPF.OverrideCulture.InitializeComponent( this, InitializeComponent );

      // Reset copies from BasedOn, so without a base there is nothing to reset to. This is checked
      // only once here, and giving the preset a base later does not show the button.
      if ( preset.BasedOn == null ) ResetButton.Visibility = Visibility.Collapsed; // no reset: we would have no data then

      // set the profile/selection
      string noOut = " - ";
      // Every content option starts with the same " - " entry, followed by the localized entries
      // in the order they are added. Reordering these calls reorders what the user sees.
      MaterialOption.OutputLevelContent.Add( noOut );
      MaterialOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "BD_ECHO_TABLE_MATERIAL" ) );

      CrossSectionOption.OutputLevelContent.Add( noOut );
      CrossSectionOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "BD_ECHO_GRAPHIC" ) );
      CrossSectionOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "BD_ECHO_CS_DRAFT_AND_TABLE" ) );
      CrossSectionOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "BD_ECHO_CS_DRAFT_DETAILED_TABLE" ) );

      SystemOption.OutputLevelContent.Add( noOut );
      // The note is appended in parentheses to the entry text, so both parts appear as a single
      // entry.
      SystemOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "BD_ECHO_GRAPHIC" ) + " (" + LocalResources.Instance.GetString( "BD_ECHO_ONLY_IF_LC_FOR_ULS" ) + ")" );

      ULSOption.OutputLevelContent.Add( noOut );
      ULSOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "BD_ECHO_TABLE_AND_GRAPHICAL_OUTPUT" ) );

      FactorsOption.OutputLevelContent.Add( noOut );
      FactorsOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "BD_ECHO_TABLE_ACTION_FACTORS" ) + " (" + LocalResources.Instance.GetString( "BD_ECHO_ONLY_WITH_ULS_TT" ) + ")" );

      CombinationOption.OutputLevelContent.Add( noOut );
      CombinationOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "BD_ECHO_DECISIVE_LC_LIST" ) + " (" + LocalResources.Instance.GetString( "BD_ECHO_ONLY_WITH_ULS_TT" ) + ")" );
      CombinationOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "BD_ECHO_ALL_LC" ) + " (" + LocalResources.Instance.GetString( "BD_ECHO_ONLY_WITH_ULS_TT" ) + ")" );
      CombinationOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "BD_ECHO_DECISIVE_LC_PLUS_SECTIONS" ) + " (" + LocalResources.Instance.GetString( "BD_ECHO_ONLY_WITH_ULS_TT" ) + ")" );

      ForcesOption.OutputLevelContent.Add( noOut );
      ForcesOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "BD_ECHO_FORC_PLOT" ) );
      ForcesOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "BD_ECHO_FORC_PLUS_DECISIVE_SECTIONS" ) );
      ForcesOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "BD_ECHO_FORC_PLUS_ALL_SECTIONS" ) );

      ReinforcementOption.OutputLevelContent.Add( noOut );
      ReinforcementOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "BD_ECHO_RFC_DECISIVE_SECTIONS" ) );
      ReinforcementOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "BD_ECHO_RFC_ALL_SECTIONS" ) );

      CrackControlOption.OutputLevelContent.Add( noOut );
      CrackControlOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "STR_TABLE" ) );
      CrackControlOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "BD_ECHO_DETAILED_TABLE" ) );

      DeflectionOption.OutputLevelContent.Add( noOut );
      DeflectionOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "BD_ECHO_CW_DECISIVE_SECTIONS" ) );
      DeflectionOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "BD_ECHO_CW_ALL_SECTIONS" ) );

      // prepare for data exchange
      this.DataContext = preset;
    }

    #region event handler

    /// <summary>
    /// Event handler for change Loaded event.
    /// </summary>
    /// <param name="sender">object which raised the event</param>
    /// <param name="e">arguments of the event</param>
    private void Window_Loaded( object sender, RoutedEventArgs e )
    {
      // The XAML sizes the window to its content once on opening. Switching to Manual after
      // loading keeps that size fixed, so later content changes do not resize the window.
      SizeToContent = SizeToContent.Manual; // don't allow a change on opening
    }


    /// <summary>
    /// Event handler for the Reset button click event.
    /// </summary>
    /// <param name="sender">object which raised the event</param>
    /// <param name="e">arguments of the event</param>
    private void ResetPropertiesButton_Click( object sender, RoutedEventArgs e )
    {
      // reset ist just the window - so reset to the data beforehand!!!
      EchoSet? preset = this.DataContext as EchoSet;
      // Set writes into the preset object the caller passed in, not into a copy, and raises
      // PropertyChanged for each changed value. Cancel only sets DialogResult and does not undo a
      // reset made on that object.
      if ( preset != null && preset.BasedOn != null ) preset.Set( preset.BasedOn );
    }
    /// <summary>
    ///  Event handle for OK button
    /// </summary>
    /// <param name="sender">object which raised the event</param>
    /// <param name="e">arguments of the event</param>
    private void BtnOk_Click( object sender, RoutedEventArgs e )
    {
      // DialogResult can only be set on a window shown with ShowDialog; otherwise WPF throws
      // InvalidOperationException.
      DialogResult = true;
      Close();
    }

    /// <summary>
    ///  Event handle for Cancel button
    /// </summary>
    /// <param name="sender">object which raised the event</param>
    /// <param name="e">arguments of the event</param>
    private void BtnCancel_Click( object sender, RoutedEventArgs e )
    {
      DialogResult = false;
      Close();
    }

    /// <summary>
    ///  Event handle for Help button.
    /// </summary>
    /// <param name="sender">object which raised the event</param>
    /// <param name="e">arguments of the event</param>
    private void HelpBtn_Click( object sender, RoutedEventArgs e )
    {
      // If no help viewer is registered, the null-conditional call does nothing.
      LocalResources.Instance.HelpPageViewer?.Invoke( "cmdref/manage/data_management.html#design-results-contents" );
    }
    #endregion //event handler
  }
}
