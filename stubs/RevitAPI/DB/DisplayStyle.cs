// Stand-in for the Revit API (Autodesk.Revit.DB.DisplayStyle): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public enum DisplayStyle
    {
        Undefined = -1,
        Wireframe = 0,
        HLR = 1,
        Shading = 2,
        ShadingWithEdges = 3,
        Rendering = 4,
        Realistic = 5,
        FlatColors = 6,
        RealisticWithEdges = 7
    }
}
