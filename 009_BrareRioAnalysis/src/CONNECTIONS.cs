/*
 * Supports picking hinge lines in Revit and editing their edge releases. A selection filter
 * accepts only model curves drawn in one of four line styles. A failures preprocessor deletes
 * inaccurate-line warnings and lets every other failure through. The dialog page takes six release
 * flags and six spring values in the order MX, MY, MZ, VX, VY, VZ. It copies them into
 * ReleaseValues and SpringCoefficientValues, whose property setters raise change notifications for
 * the page's bindings, and it maps the releases onto a preset choice. AsArray on each object
 * returns the values in that same order, and a converter turns an integer release value into a
 * Visibility.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Reference = Autodesk.Revit.DB.Reference;

using System.Globalization;

/******************************************************************************/
/* Export                                                                     */
/******************************************************************************/
namespace BrareRio.Analysis
{
  #region Structural Line Hinge Release Selection Filter

  /// <summary>
  /// Selection filter for the pick dialog that admits hinge line curves and rejects every
  /// reference-level pick.
  /// </summary>
  public sealed class HingeEdgeReleasesFilter : Autodesk.Revit.UI.Selection.ISelectionFilter

    {
  
      #region Constructor
        public HingeEdgeReleasesFilter()
        { }

      #endregion
              

      #region ISelectionFilter
        /// <summary>
        /// Nothing here assigns this field, so AllowReference keeps returning false and the picker
        /// can only take whole elements.
        /// </summary>
        private bool m_allowReferences = false;

        /// <summary>
        /// Accepts an element only when it is a ModelCurve whose line style name equals one of four
        /// style names from Resources. All other element types fall through to false.
        /// </summary>
        public bool AllowElement(Element elem)
        {
          if (elem is ModelCurve)
          {
            ModelCurve curve = elem as ModelCurve;
            // A curve with no line style is rejected here, before Name is read from a null style.
            if (curve.LineStyle == null)
              return false;

            if (curve.LineStyle.Name == Resources.AuxLineHingedStyleName)
              return true;

            if (curve.LineStyle.Name == Resources.AuxLineRegidStyleName)
              return true;

            if (curve.LineStyle.Name == Resources.AuxLineAllReleasedStyleName)
              return true;

            if (curve.LineStyle.Name == Resources.AuxLineCustomReleasesStyleName)
              return true;
          }

          return false;
        }
      

        /// <summary>
        /// Returns the field unchanged, so the click position is ignored.
        /// </summary>
        public bool AllowReference(Reference reference, XYZ position)
        {
          return m_allowReferences;
        }
      
      #endregion
    }

  #endregion

}




/******************************************************************************/
/* Export Failure                                                             */
/******************************************************************************/

namespace BrareRio.Analysis
{  
  // dismisses the inaccurate line warnings
  public class InaccuraciesWarningSwallower : Autodesk.Revit.DB.IFailuresPreprocessor
  {
    /// <summary>
    /// Walks every failure message in this pass and deletes only those whose definition id is the
    /// inaccurate-line warning. Returning Continue lets the transaction go on with any remaining
    /// failures left for normal handling.
    /// </summary>
    public FailureProcessingResult PreprocessFailures(FailuresAccessor a)
    {
      System.Collections.Generic.IList<FailureMessageAccessor> failures = a.GetFailureMessages();
      foreach (FailureMessageAccessor f in failures)
      {
        FailureDefinitionId id = f.GetFailureDefinitionId();

        if (BuiltInFailures.InaccurateFailures.InaccurateLine == id)
        {
          a.DeleteWarning(f);
        }
        
      }
      return FailureProcessingResult.Continue;
    }
  }
}



/******************************************************************************/
/* Hinge settings page                                                        */
/******************************************************************************/

// logics to structure the page
namespace BrareRio.Analysis
{  
  /// <summary>
  /// Binding source for the page. It tells the view whether a custom release set, rather than one
  /// of the three presets, is in use.
  /// </summary>
  public class ControlLogic : System.ComponentModel.INotifyPropertyChanged
  {
    private bool _nopresetoverrides = false;
    public bool NoPresetOverrides
    {
      get
      {
        return this._nopresetoverrides;
      }
      set
      {
        this._nopresetoverrides = value;
        // Raises the notification on every assignment, even when the value is unchanged, because
        // there is no equality check as in ReleaseValues.
        this.NotifyPropertyChanged("NoPresetOverrides");
      }
    }
  
    public event PropertyChangedEventHandler PropertyChanged;
    private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]String propertyName = "")
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
  }
}


namespace BrareRio.Analysis
{  
  /// <summary>
  /// Six integer release flags for an edge, three for forces (VX, VY, VZ) and three for moments
  /// (MX, MY, MZ). Each setter raises PropertyChanged only when the value actually changes.
  /// </summary>
  public class ReleaseValues : System.ComponentModel.INotifyPropertyChanged
  {         
    /// <summary>
    /// Shared presets compared against by the dialog. Fixed is all zeros, Hinged sets only the
    /// three moment flags to 1, and Free sets all six to 1. Treat them as read-only, because their
    /// setters are public.
    /// </summary>
    public static readonly ReleaseValues Fixed = new ReleaseValues().Set(0, 0, 0, 0, 0, 0);
    public static readonly ReleaseValues Hinged = new ReleaseValues().Set(0, 0, 0, 1, 1, 1);
    public static readonly ReleaseValues Free = new ReleaseValues().Set(1, 1, 1, 1, 1, 1);
  

    private int _vx = 0;
    public int VX
    {
      get
      {
        return this._vx;
      }
      set
      {
        if (value != this._vx)
        {
          this._vx = value;
          this.NotifyPropertyChanged("VX");
        }
      }
    }


    private int _vy = 0;
    public int VY
    {
      get
      {
        return this._vy;
      }
      set
      {
        if (value != this._vy)
        {
          this._vy = value;
          this.NotifyPropertyChanged("VY");
        }
      }
    }
        

    private int _vz = 0;
    public int VZ
    {
      get
      {
        return this._vz;
      }
      set
      {
        if (this._vz != value)
        {
          this._vz = value;
          this.NotifyPropertyChanged("VZ");
        }
      }
    }


    private int _mx = 0;
    public int MX
    {
      get
      {
        return this._mx;
      }
      set
      {
        if (value != this._mx)
        {
          this._mx = value;
          this.NotifyPropertyChanged("MX");
        }
      }
    }

    private int _my = 0;
    public int MY
    {
      get
      {
        return this._my;
      }
      set
      {
        if (value != this._my)
        {
          this._my = value;
          this.NotifyPropertyChanged("MY");
        }
      }
    }
        
    private int _mz = 0;
    public int MZ
    {
      get
      {
        return this._mz;
      }
      set
      {
        if (value != this._mz)
        {
          this._mz = value;
          this.NotifyPropertyChanged("MZ");
        }
      }
    }
        
    /// <summary>
    /// Private bulk setter used only to build the static presets. It returns this so that it can be
    /// chained after new in a field initializer.
    /// </summary>
    private ReleaseValues Set(int vx, int vy, int vz, int mx, int my, int mz)
    {
      if (vx != this._vx)
      {
        this._vx = vx;
        this.NotifyPropertyChanged("VX");
      }

      if (vy != this._vy)
      {
        this._vy = vy;
        this.NotifyPropertyChanged("VY");
      }

      if (vz != this._vz)
      { 
        this._vz = vz;
        this.NotifyPropertyChanged("VZ");
      }

      if (mx != this._mx)
      {
        this._mx = mx;
        this.NotifyPropertyChanged("MX");
      }

      if (my != this._my)
      {
        this._my = my;
        this.NotifyPropertyChanged("MY");
      }

      if (mz != this._mz)
      {
        this._mz = mz;
        this.NotifyPropertyChanged("MZ");
      }

      return this;
    }
  
    /// <summary>
    /// Copies all six flags from b, raising one notification per flag that differs. A null b leaves
    /// this object untouched, and the object is returned either way.
    /// </summary>
    public ReleaseValues Set(ReleaseValues b)
    {
      if (b != null)
      {

        if (b._vx != this._vx)
        {
          this._vx = b._vx;
          this.NotifyPropertyChanged("VX");
        }

        if (b._vy != this._vy)
        {
          this._vy = b._vy;
          this.NotifyPropertyChanged("VY");
        }

        if (b._vz != this._vz)
        {
          this._vz = b._vz;
          this.NotifyPropertyChanged("VZ");
        }

        if (b._mx != this._mx)
        {
          this._mx = b._mx;
          this.NotifyPropertyChanged("MX");
        }

        if (b._my != this._my)
        {
          this._my = b._my;
          this.NotifyPropertyChanged("MY");
        }

        if (b._mz != this._mz)
        {
          this._mz = b._mz;
          this.NotifyPropertyChanged("MZ");
        }
      }

      return this;
    }
    
    /// <summary>
    /// Packs the flags moments first, then forces: MX, MY, MZ, VX, VY, VZ. This matches the index
    /// order the dialog constructor reads from its releases array.
    /// </summary>
    public int[] AsArray()
    {
      int[] a = { this.MX, this.MY, this.MZ, this.VX, this.VY, this.VZ };
      return a;
    }

    // defines the equal sign ==
    public static bool operator == (ReleaseValues a, ReleaseValues b)
    {
      // check for both null cases
      if (System.Object.ReferenceEquals(a, b))
        return true;

      // The casts to object make these null tests use reference comparison rather than calling
      // this operator recursively. Past this point, equality means all six flags match. For
      // example, a value built from 0,0,0,1,1,1 equals Hinged.
      if ((((object)a) == null) || (((object)b) == null))
        return false;

      if (a._vx != b._vx)
        return false;

      if (a._vy != b._vy)
        return false;

      if (a._vz != b._vz)
        return false;

      if (a._mx != b._mx)
        return false;

      if (a._my != b._my)
        return false;

      if (a._mz != b._mz)
        return false;

      return true;
    }

    // defines the equal sign !=
    public static bool operator != (ReleaseValues a, ReleaseValues b)
    {
      // Defined as the exact negation of ==, so it follows the same field-by-field rule.
      return !(a == b);
    }

    // function override for advanced comparison between classes
    public override bool Equals(System.Object obj)
    {
      if (obj == null || this.GetType() != obj.GetType())
        return false;

      ReleaseValues o = obj as ReleaseValues;

      return base.Equals(obj) &&
        this._vx == o._vx &&
        this._vy == o._vy &&
        this._vz == o._vz &&
        this._mx == o._mx &&
        this._my == o._my &&
        this._mz == o._mz;
    }

    public override int GetHashCode()
    {
      // override ensuring that this function is using the base class GetHashCode
      return base.GetHashCode();
    }
 

    /* INotifyPropertyChanged Interface
     * NotifyPropertyChanged is called every time a property of
     * the element changes, with the name of that property.
     */
    public event PropertyChangedEventHandler PropertyChanged;
    private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
  }  
}


namespace BrareRio.Analysis
{
  /// <summary>
  /// Spring stiffness values for an edge: three force components and one moment component about x.
  /// A change smaller than 1e-7 in absolute value is treated as no change.
  /// </summary>
  public class SpringCoefficientValues : System.ComponentModel.INotifyPropertyChanged
  {
    private double _cvx = 0d;
    public double CVX
    {
      get
      {
        return this._cvx;
      }
      set
      {
        // The tolerance stops tiny rounding differences from two-way bindings from raising
        // notifications. Going from 0 to 5e-8 is ignored, while going from 0 to 2e-7 is stored.
        if (Math.Abs(value - this._cvx) < 1e-7d)
          return;
        this._cvx = value;
        this.NotifyPropertyChanged("CVX");
      }
    }
    
    private double _cvy = 0d;
    public double CVY
    {
      get
      {
        return this._cvy;
      }
      set
      {
        if (Math.Abs(value - this._cvy) < 1e-7d)
          return;
        // Setting CVY also overwrites CVZ with the same value and raises notifications for both. A
        // later CVZ assignment can still give it its own value.
        _cvy = value;
        _cvz = value;
        this.NotifyPropertyChanged("CVY");
        this.NotifyPropertyChanged("CVZ");
      }
    }
    
    private double _cvz = 0d;
    public double CVZ
    {
      get
      {
        return this._cvz;
      }
      set
      {
        if (Math.Abs(value - this._cvz) < 1e-7d)
          return;
        this._cvz = value;
      }
    }


    private double _cmx = 0d;
    public double CMX
    {
      get
      {
        return this._cmx;
      }
      set
      {
        if (Math.Abs(value - this._cmx) < 1e-7d)
          return;
        this._cmx = value;
        this.NotifyPropertyChanged("CMX");
      }
    }

    
    /* INotifyPropertyChanged Interface
     * NotifyPropertyChanged is called every time a property of
     * the element changes, with the name of that property.
     */

    public event PropertyChangedEventHandler PropertyChanged;
    private void NotifyPropertyChanged(String propertyName = "")
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    public double[] AsArray()
    {
      // Has the same six-slot layout as ReleaseValues.AsArray. Slots 1 and 2 (MY, MZ) are always
      // written as 0, because only CMX is kept for moments.
      double[] a = { this.CMX, 0d, 0d, this.CVX, this.CVY, this.CVZ };
      return a;
    }
  }
}


namespace BrareRio.Analysis
{  
  // Dialog for setting of hinge properties
  public partial class StructuralPropertiesEdgeReleaseDlg : System.Windows.Controls.Page
  {   
    #region Properties

    private ReleaseValues _releasevalues = null;
    public ReleaseValues PropertyValues
    {
      get
      {
        // Created lazily on first read, so callers never receive null from this property.
        return this._releasevalues ?? (this._releasevalues = new ReleaseValues());
      }
    }

    private SpringCoefficientValues _springCoefficients = null;
    public SpringCoefficientValues SpringCoefficients
    {
      get
      {
        return this._springCoefficients ?? (this._springCoefficients = new SpringCoefficientValues());
      }
    }


    private bool _again = false;
    public bool Again
    {
      get
      {
        return this._again;
      }
      private set
      {
        this._again = value;
      }
    }
    #endregion


    #region Constructor

    /// <summary>
    /// Throws ArgumentException when either array has fewer than six entries, and a null array
    /// fails on its Length access. Values are copied in before InitializeComponent, so the bindings
    /// see the incoming data at load time.
    /// </summary>
    public StructuralPropertiesEdgeReleaseDlg(int[] releases, double[] springs)
    {
      if (this._releasevalues == null)
        this._releasevalues = new ReleaseValues();

      if (this._springCoefficients == null)
        this._springCoefficients = new SpringCoefficientValues();

      if (releases.Length < 6 || springs.Length < 6)
        throw new ArgumentException();

      this._releasevalues.MX = releases[0];
      this._releasevalues.MY = releases[1];
      this._releasevalues.MZ = releases[2];
      this._releasevalues.VX = releases[3];
      this._releasevalues.VY = releases[4];
      this._releasevalues.VZ = releases[5];

      // springs[1] and springs[2] are never read. The order of these assignments matters. CVY
      // copies springs[4] into CVZ as well, and the next line then replaces CVZ with springs[5].
      // For example, springs 10, 0, 0, 20, 30, 40 give CVY 30 and CVZ 40.
      this._springCoefficients.CMX = springs[0];
      this._springCoefficients.CVX = springs[3];
      this._springCoefficients.CVY = springs[4];
      this._springCoefficients.CVZ = springs[5];

      WPF.OverrideCulture.InitializeComponent(this, this.InitializeComponent);

      // DataContext is set before PresetCombo is touched. If a selection handler runs when the
      // index changes, its cast to ControlLogic then finds an object.
      this.DataContext = new ControlLogic();
      this.PropertyTarget.SelectedIndex = 0; // edge

      // Picks the combo entry whose preset matches all six flags by value. For example, releases
      // 1, 1, 1, 0, 0, 0 match Hinged, giving index 0. Any mix matching no preset selects index 3.
      if (this._releasevalues == ReleaseValues.Hinged)
        this.PresetCombo.SelectedIndex = 0;
      else if (this._releasevalues == ReleaseValues.Fixed)
        this.PresetCombo.SelectedIndex = 1;
      else if (this._releasevalues == ReleaseValues.Free)
        this.PresetCombo.SelectedIndex = 2;
      else
        this.PresetCombo.SelectedIndex = 3;
    }

    #endregion


    #region Event Handler

    /// <summary>
    /// Applies the chosen preset to the shared ReleaseValues instance instead of replacing it, so
    /// existing bindings keep pointing at the same object. Index 3 and above keeps the current
    /// flags and switches NoPresetOverrides on.
    /// </summary>
    private void Preset_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      if (sender is System.Windows.Controls.ComboBox)
      {
        System.Windows.Controls.ComboBox comboBox = sender as System.Windows.Controls.ComboBox;

        if (e.AddedItems.Count > 0)
        {
          switch (comboBox.SelectedIndex)
          {
            case 0:
              (this.DataContext as ControlLogic).NoPresetOverrides = false;
              // Set copies the preset's flags into the edited instance. The static Hinged object
              // itself is not changed.
              this._releasevalues.Set(ReleaseValues.Hinged);
              break;

            case 1:
              (this.DataContext as ControlLogic).NoPresetOverrides = false;
              this._releasevalues.Set(ReleaseValues.Fixed);
              break;

            case 2:
              (this.DataContext as ControlLogic).NoPresetOverrides = false;
              this._releasevalues.Set(ReleaseValues.Free);
              break;

            // Any index other than 0, 1 or 2 is treated as the custom entry.
            default:
              (this.DataContext as ControlLogic).NoPresetOverrides = true;
              break;
          }
        }
      }
    }

    /// <summary>
    /// Handles both confirm buttons. It climbs the visual tree from the page to the first Window,
    /// sets DialogResult to true and closes it. If the page has no visual parent, or no Window is
    /// found above it, nothing happens.
    /// </summary>
    private void DoIt_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      System.Windows.DependencyObject parent = this.VisualParent;
      if (parent != null)
      { 
        // Again is recorded before the window search, so it stays true even if no Window is found.
        if (sender.Equals(Again_Btn))
          this.Again = true;

        // VisualTreeHelper.GetParent moves up one level per pass, and the loop stops when it
        // reaches the root, whose parent is null.
        do
        {
          if (parent is System.Windows.Window)
          {
            System.Windows.Window window = parent as System.Windows.Window;
            window.DialogResult = true;
            window.Close();
            return;
          }
          else
            parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
        }
        while (parent != null);
      }
    }

    private void PropertyExpander_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
      WPF.ControlHelper.ExpanderDisableShrinkage(sender as System.Windows.Controls.Expander);
    }
    #endregion

  }
}


namespace BrareRio.Analysis
{ 
  // a representation of value <-> visibility in case boolean notation would not apply
  [Localizability(LocalizationCategory.NeverLocalize)]
  public sealed class ReleaseValueToVisible : System.Windows.Data.IValueConverter
  {
    /// <summary>
    /// A boxed int of 2 returns Visible, and any other int returns Collapsed. A null or non-int
    /// value throws ArgumentException.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      var v = value as System.Nullable<int>;

      if (v != null)
      {
        if ((value as System.Nullable<int>).HasValue && (value as System.Nullable<int>).Value == 2)
          return System.Windows.Visibility.Visible;
        else
          return System.Windows.Visibility.Collapsed;
      }
      else
      {
        throw new ArgumentException();
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
