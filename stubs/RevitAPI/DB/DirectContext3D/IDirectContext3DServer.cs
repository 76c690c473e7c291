// Stand-in for the Revit API (Autodesk.Revit.DB.DirectContext3D.IDirectContext3DServer): not Revit's code, written from the add-ins' calls.
using Autodesk.Revit.DB.ExternalService;

namespace Autodesk.Revit.DB.DirectContext3D
{
    public interface IDirectContext3DServer : IExternalServer
    {
        string GetApplicationId();
        string GetSourceId();
        bool UsesHandles();
        bool CanExecute(View dBView);
        Outline GetBoundingBox(View dBView);
        void RenderScene(View dBView, DisplayStyle displayStyle);
        bool UseInTransparentPass(View dBView);
    }
}
