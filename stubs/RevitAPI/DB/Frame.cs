// Stand-in for the Revit API (Autodesk.Revit.DB.Frame): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public class Frame
    {
        public Frame()
        {
        }

        public Frame(XYZ origin, XYZ basisX, XYZ basisY, XYZ basisZ)
        {
            Origin = origin;
            BasisX = basisX;
            BasisY = basisY;
            BasisZ = basisZ;
        }

        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;
    }
}
