/*
 * Makes the FEA commands available only when the application reports IsFeax, ignoring the
 * selection and categories passed in.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.Analysis
{
    public class BrarerioFeaCommandsAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return Application.Instance.IsFeax;
        }
    }
}
