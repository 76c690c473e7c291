// Stand-in for the Revit API (Autodesk.Revit.UI.IExternalCommandAvailability): not Revit's code, written from the add-ins' calls.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    /// <summary>Tells whether a ribbon button's command can run now.</summary>
    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }
}
