// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.AnalyticalModelColumn): not Revit's code, written from the add-ins' calls.

namespace Autodesk.Revit.DB.Structure
{
  public class AnalyticalModelColumn : AnalyticalModelStick
  {
    public AnalyticalModelColumn(ElementId elementId) : base(elementId) { }

    /// <summary>Set when the analytical model was moved by hand.</summary>
    public bool ManuallyAdjusted { get; set; }

    public bool IsManuallyAdjusted() => ManuallyAdjusted;

    /// <summary>Clears the manual adjustment; true when done.</summary>
    public bool ResetManualAdjustment()
    {
      ManuallyAdjusted = false;
      return true;
    }

    public StickElementExtension TopExtension { get; set; }

    public AnalyticalAlignmentMethod TopExtensionMethod { get; set; }

    private XYZ m_topOffset = XYZ.Zero;

    public XYZ GetOffset(AnalyticalElementSelector selector) => m_topOffset;

    /// <summary>Moves the top end of the (single, straight) analytical curve by the change of the offset.</summary>
    public void SetOffset(AnalyticalElementSelector selector, XYZ offset)
    {
      XYZ delta = offset - m_topOffset;
      m_topOffset = offset;
      if (Curves.Count == 1 && Curves[0] is Line line)
        Curves[0] = Line.CreateBound(line.GetEndPoint(0), line.GetEndPoint(1) + delta);
    }
  }
}
