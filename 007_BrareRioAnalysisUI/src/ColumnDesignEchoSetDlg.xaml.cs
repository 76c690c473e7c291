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
  public partial class ColumnDesignEchoSetDlg : Window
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
        // A null, empty or whitespace-only name is rejected. Afterwards Name can only be set here,
        // since its setter is private, so it is never blank.
        if ( string.IsNullOrWhiteSpace( name ) )
        {
          throw new ArgumentException( "Name may not be empty!" );
        }

        // This replaces the string.Empty initializer. No PropertyChanged is raised for Name,
        // neither here nor later.
        Name = name;
      }

      /// <summary>
      /// Name of the settings
      /// </summary>
      public string Name { get; private set; } = string.Empty;

      /// <summary>
      /// Only considering selected columns option
      /// </summary>
      public bool DesignColumnOnly
      {
        get { return _designColumnOnly; }
        set
        {
          // An unchanged value raises no PropertyChanged, and all setters in this set follow this
          // rule.
          if (value == _designColumnOnly)
            return;
          _designColumnOnly = value;
          NotifyPropertyChanged();
        }
      }

      /// <summary>
      /// Actions content
      /// </summary>
      public int Actions
      {
        get { return _actions; }
        set
        {
          if ( value == _actions )
            return;
          _actions = value;
          NotifyPropertyChanged();
        }
      }

      /// <summary>
      /// Effects of actions in load cases content
      /// </summary>
      public int CharacteristicLoads
      {
        get { return _characteristicLoads; }
        set
        {
          if ( value == _characteristicLoads )
            return;
          _characteristicLoads = value;
          NotifyPropertyChanged();
        }
      }

      /// <summary>
      /// Load Case Combinations content
      /// </summary>
      public int Combinations
      {
        get { return _combinations; }
        set
        {
          if ( value == _combinations )
            return;
          _combinations = value;
          NotifyPropertyChanged();
        }
      }

      /// <summary>
      /// Supporting Forces (Reactions) content
      /// </summary>
      public int SupportingForces
      {
        get { return _supportingForces; }
        set
        {
          if ( value == _supportingForces )
            return;
          _supportingForces = value;
          NotifyPropertyChanged();
        }
      }

      /// <summary>
      /// Reduced Internal Forces content
      /// </summary>
      public int InternalForces
      {
        get { return _internalForces; }
        set
        {
          if ( value == _internalForces )
            return;
          _internalForces = value;
          NotifyPropertyChanged();
        }
      }

      /// <summary>
      /// Relevant Deformations content
      /// </summary>
      public int Deformations
      {
        get { return _deformations; }
        set
        {
          if ( value == _deformations )
            return;
          _deformations = value;
          NotifyPropertyChanged();
        }
      }

      /// <summary>
      /// Required Reinforcement content
      /// </summary>
      public int Reinforcement
      {
        get { return _reinforcement; }
        set
        {
          if ( value == _reinforcement )
            return;
          _reinforcement = value;
          NotifyPropertyChanged();
        }
      }

      /// <summary>
      /// Structural Draft content
      /// </summary>
      public int ReinforcementDraft
      {
        get { return _reinforcementDraft; }
        set
        {
          if ( value == _reinforcementDraft )
            return;
          _reinforcementDraft = value;
          NotifyPropertyChanged();
        }
      }

      /// <summary>
      /// Event for NotifyProperty
      /// </summary>
      public event PropertyChangedEventHandler? PropertyChanged;

      // This method is called by the Set accessor of each property.
      // Use CallerMemberName attribute to use name of calling code member
      // as property name. It means that you don't have to pass name of the property
      // as parameter.
      private void NotifyPropertyChanged( [CallerMemberName] string propertyName = "" )
      {
        // With no subscribers nothing is raised. The property name comes from CallerMemberName.
        PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
      }

      /// <summary>
      /// These initial values apply to every new set until Set copies from another one.
      /// </summary>
      private bool _designColumnOnly = true;
      private int _actions = 1;
      private int _characteristicLoads = 1;
      private int _combinations = 1;
      private int _supportingForces = 0;
      private int _internalForces = 1;
      private int _deformations = 0;
      private int _reinforcement =1;
      private int _reinforcementDraft = 2;
      /// <summary>
      /// The settings from where this settings is derived.
      /// </summary>
      public EchoSet? BasedOn { get; set; }

      /// <summary>
      /// Sets the settings of this from another settings.
      /// </summary>
      /// <param name="other">other settings to copy from</param>
      public void Set( EchoSet other)
      {
        // A null source or the set itself changes nothing. Name and BasedOn are not copied, so a
        // reset keeps the set's own name and base, and only values that differ raise
        // PropertyChanged.
        if ( other == null || (object)other == this )
        {
          return;
        }

        DesignColumnOnly = other.DesignColumnOnly;
        Actions = other.Actions;
        CharacteristicLoads = other.CharacteristicLoads;
        Combinations = other.Combinations;
        SupportingForces = other.SupportingForces;
        InternalForces = other.InternalForces;
        Deformations = other.Deformations;
        Reinforcement = other.Reinforcement;
        ReinforcementDraft = other.ReinforcementDraft;
      }
    };

    #endregion //EchoSet

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="preset">settings for the dialog</param>
    public ColumnDesignEchoSetDlg( EchoSet? preset )
    {
      // Although the parameter is nullable, a null preset throws ArgumentException before any
      // window content is created.
      if ( preset == null )
      {
        throw new ArgumentException( "Invalid parameters! Empty data not allowed!" );
      }
      // This must run before ResetButton and the option controls are used, because their x:Name
      // fields are assigned by InitializeComponent.
      WPF.OverrideCulture.InitializeComponent( this, InitializeComponent );

      // prepare for the reset button: Show it only, if we have a base
      if ( preset.BasedOn == null ) ResetButton.Visibility = Visibility.Collapsed; // no reset: we would have no data then


      // set the profile/selection
      string noOut = " - ";
      // Unlike the other options, this one has no " - " entry and offers exactly two entries, in
      // this order.
      DesignColumnOnlyOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "CD_ECHOSET_DLG_DECISIVE_COLUMN" ) );
      DesignColumnOnlyOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "CD_ECHOSET_DLG_ALL_COLUMNS" ) );

      // Each remaining option starts with the " - " entry, followed by the localized entries in
      // the order added here. Reordering these calls reorders the choices shown.
      ActionsOption.OutputLevelContent.Add( noOut );
      ActionsOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "CD_ECHO_NORMAL_OUTPUT" ) );

      CharacteristicLoadsOption.OutputLevelContent.Add( noOut );
      CharacteristicLoadsOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "CD_ECHO_LOADS_TABLE" ) );
      CharacteristicLoadsOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "CD_ECHO_LOADS_GRAPHIC" ) );
      CharacteristicLoadsOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "CD_ECHO_LOADS_TABLE_AND_GRAPHIC" ) );

      CombinationOption.OutputLevelContent.Add( noOut );
      CombinationOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "CD_ECHO_DECISIVE_COMBINATIONS" ) );
      CombinationOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "CD_ECHO_ALL_COMBINATIONS" ) );

      SupportingForcesOption.OutputLevelContent.Add( noOut );
      SupportingForcesOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "CD_ECHO_CHARACTERISTIC_REACTIONS" ) );
      SupportingForcesOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "CD_ECHO_COMBINED_REACTIONS" ) );
      SupportingForcesOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "CD_ECHO_CHARACTERISTIC_AND_COMBINED_REACTIONS" ) );

      InternalForcesOption.OutputLevelContent.Add( noOut );
      InternalForcesOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "CD_ECHO_DECISIVE_INTERNAL_FORCES" ) );
      InternalForcesOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "CD_ECHO_ALL_INTERNAL_FORCES" ) );

      DeformationsOption.OutputLevelContent.Add( noOut );
      DeformationsOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "CD_ECHO_DECISIVE_DEFORMATIONS" ) );
      DeformationsOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "CD_ECHO_ALL_DEFORMATIONS" ) );

      ReinforcementOption.OutputLevelContent.Add( noOut );
      ReinforcementOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "CD_ECHO_REQUIRED_REINFORCEMENT" ) );
      ReinforcementOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "CD_ECHO_DECISIVE_REINFORCEMENT" ) );
      ReinforcementOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "CD_ECHO_ALL_REINFORCEMENT" ) );

      StructuralDrawingOption.OutputLevelContent.Add( noOut );
      StructuralDrawingOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "CD_ECHO_DEFINED_REINFORCEMENT" ) );
      StructuralDrawingOption.OutputLevelContent.Add( LocalResources.Instance.GetString( "CD_ECHO_OPTIMIZED_REINFORCEMENT_PROPOSAL" ) );

      // prepare for data exchange
      this.DataContext = preset;
    }

    #region event handler

    /// <summary>
    ///  Event handle for Window Loaded
    /// </summary>
    /// <param name="sender">object which raised the event</param>
    /// <param name="e">arguments of the event</param>
    private void Window_Loaded( object sender, RoutedEventArgs e )
    {
      // The window is sized to its content once on opening. Switching to Manual afterwards keeps
      // that size when the content changes.
      SizeToContent = SizeToContent.Manual; // don't allow a change on opening
    }


    /// <summary>
    /// Event handler for the Reset button click event.
    /// </summary>
    /// <param name="sender">object which raised the event</param>
    /// <param name="e">arguments of the event</param>
    private void ResetPropertiesButton_Click( object sender, RoutedEventArgs e )
    {
      // Reset is only offered when the preset has a base, but the checks here still guard against
      // a missing base or data context.
      EchoSet? preset = this.DataContext as EchoSet;
      // Set writes into the caller's preset object itself, so pressing Cancel afterwards does not
      // restore the values from before the reset.
      if ( preset != null && preset.BasedOn != null ) preset.Set( preset.BasedOn );
    }
    /// <summary>
    ///  Event handle for OK button
    /// </summary>
    /// <param name="sender">object which raised the event</param>
    /// <param name="e">arguments of the event</param>
    private void BtnOk_Click( object sender, RoutedEventArgs e )
    {
      // Setting DialogResult needs a window shown with ShowDialog; otherwise WPF throws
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
      // Nothing happens if no help viewer is registered.
      LocalResources.Instance.HelpPageViewer?.Invoke( "cmdref/manage/data_management.html#design-results-contents" );
    }
    #endregion //event handler
  }
}
