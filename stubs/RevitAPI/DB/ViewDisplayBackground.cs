// Stand-in for the Revit API (Autodesk.Revit.DB.ViewDisplayBackground): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
  /// <summary>A view background: a gradient of sky, horizon and ground colours.</summary>
  public class ViewDisplayBackground
  {
    public Color SkyColor { get; private set; }
    public Color HorizonColor { get; private set; }
    public Color GroundColor { get; private set; }
    public static ViewDisplayBackground CreateGradient(Color skyColor, Color horizonColor, Color groundColor) =>
      new ViewDisplayBackground { SkyColor = skyColor, HorizonColor = horizonColor, GroundColor = groundColor };
  }
}
