using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;

namespace BrareRio
{
  abstract public partial class ExternalCommandBase
  {
    /// <summary>
    /// Returns the ribbon push button that runs the given command type, looking through the
    /// panels of all ribbon tabs and the push buttons of their pulldown buttons.
    /// </summary>
    /// <param name="app">Revit UIApplication.</param>
    /// <param name="commandType">External command type.</param>
    /// <returns>The first push button found for the command type, or null if there is none.</returns>
    public static RibbonItem getCommandRibbonItem(UIApplication app, Type commandType)
    {
      if ((app == null) || (commandType == null))
      {
        throw new ArgumentNullException();
      }

      foreach (String tabName in app.RibbonTabNames)
      {
        foreach (RibbonPanel panel in app.GetRibbonPanels(tabName))
        {
          foreach (RibbonItem item in panel.GetItems())
          {
            List<RibbonItem> candidates = new List<RibbonItem> { item };
            if (item is PulldownButton pulldown)
            {
              candidates.AddRange(pulldown.GetItems());
            }

            foreach (RibbonItem candidate in candidates)
            {
              if (getTypeFromCommandRibbonItem(app, candidate) == commandType)
              {
                return candidate;
              }
            }
          }
        }
      }

      return null;
    }
  }
}
