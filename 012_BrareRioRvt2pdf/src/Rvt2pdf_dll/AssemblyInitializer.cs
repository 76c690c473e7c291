/*
 * Subclasses a base initializer and overrides its assembly-loaded callback, which receives Revit's
 * UIControlledApplication, with an empty body.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BrareRio.Rvt2pdf;


namespace BrareRio.Rvt2pdf.Rvt2pdf_dll
{
    public class AssemblyInitializer : AssemblyInitializerBase
    {
        protected override void subOnAssemblyLoaded(UIControlledApplication application)
        {
        }
    }
}
