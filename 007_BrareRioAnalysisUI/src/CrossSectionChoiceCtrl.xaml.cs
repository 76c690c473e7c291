using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BrareRio.Analysis.Data;

namespace BrareRio.Analysis.UI
{
  /// <summary>
  /// Data item for the cross section choice combobox control
  /// </summary>
  public class CrossSectionChoiceItem
  {
    /// <summary>
    /// Prepare a choice item from a cross section data.
    /// </summary>
    /// <param name="number">Cross section number</param>
    /// <param name="csData">cross secion data</param>
    public CrossSectionChoiceItem( int number, CrossSection csData)
    {
      // csData is read right away, so a null cross section throws NullReferenceException.
      _number = number;
      _name = csData.Designation;
      // The fixed text makes Info non-empty for every item, so HasInfo is always true. For
      // example, material 2 and reinforcement material 5 give "Material No. 2, Reinforcement
      // Material No. 5".
      _info = string.Format( "Material No. {0}, Reinforcement Material No. {1}", csData.IdMaterial, csData.IdReinforcementMaterial );
      if (csData is CrossSectionPolygonal) _info += ", ** Polygonal **";
      // The thumbnail brush is made once here, and Brush returns that same brush on every call.
      _brush = CrossSectionSketch.CreateCrossSectionBrush( number, csData );
    }

    /// <summary>
    /// The name/designation of the cross section
    /// </summary>
    public string Name
    { get { return _name; } }

    /// <summary>
    /// The number of the cross section
    /// </summary>
    public int Number
    { get { return _number; } }

    /// <summary>
    /// Some additional information about the cross section.
    /// </summary>
    public string Info
    { get { return _info; } }

    /// <summary>
    /// Test whether additional information exist.
    /// </summary>
    public bool HasInfo
    { get { return !string.IsNullOrWhiteSpace ( _info ); } }

    /// <summary>
    /// Get the brush with a thumbnail image of the cross section
    /// </summary>
    public DrawingBrush Brush
    { get { return _brush; } }

    string _name;
    int _number;
    string _info;
    DrawingBrush _brush;
  }
}
