namespace BrareRio.Analysis.Texts
{
  /// <summary>
  /// This class encapsulates the resource manager and provides methods for
  /// accessing the typed resource.
  /// </summary>
  public class TextResources
  {
    private static TextResources _instance;
    public static TextResources Instance => _instance ?? (_instance = new TextResources());

    System.Resources.ResourceManager _rm;
    System.Globalization.CultureInfo _culture;
    private TextResources()
    {
      _rm = global::BrareRio.Analysis.Texts.Properties.Resources.ResourceManager;
      // Read once; later changes to Resources.Culture are ignored, and null means the current UI
      // culture.
      _culture = global::BrareRio.Analysis.Texts.Properties.Resources.Culture;
    }

    public string GetString(string resname)
    {
      try
      {
        // Missing texts return the key itself.
        return _rm?.GetString(resname, _culture) ?? resname;
      }
      catch (System.Exception e)
      {
        return e.Message;
      }
    }
  }
}
