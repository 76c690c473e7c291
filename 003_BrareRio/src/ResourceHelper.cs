using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BrareRio
{
  /// <summary>Cultures and embedded images of the add-ins.</summary>
  public static class ResourceHelper
  {
    public static CultureInfo getCurrentCulture()
    {
      return Thread.CurrentThread.CurrentUICulture;
    }

    /// <summary>True when child is the culture itself or one of its descendants ("de-AT" of "de").</summary>
    public static bool isCultureEqualOrChild(CultureInfo parent, CultureInfo child)
    {
      if (parent == null || child == null)
        return false;
      for (CultureInfo c = child; ; c = c.Parent)
      {
        if (c.Equals(parent))
          return true;
        if (c.Equals(CultureInfo.InvariantCulture))
          return false;
      }
    }

    /// <summary>The PNG embedded in the assembly under the name, or null when it has none.</summary>
    public static ImageSource GetEmbeddedPng(Assembly assembly, string resourceName)
    {
      Stream stream = assembly.GetManifestResourceStream(resourceName);
      if (stream == null)
      {
        Application.Instance.logWarning(string.Format("ResourceHelper.GetEmbeddedPng(): No resource {0} in {1}.", resourceName, assembly.GetName().Name));
        return null;
      }
      var decoder = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
      return decoder.Frames[0];
    }
  }
}
