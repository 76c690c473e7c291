// Stand-in for the Revit API (Autodesk.Revit.DB.Wall): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public class Wall : Element
    {
        /// <summary>The wall's normal: its location line's direction turned to the right, unless set.</summary>
        public XYZ Orientation
        {
            get => _orientation ?? ((Location as LocationCurve)?.Curve is Line line ? line.Direction.CrossProduct(XYZ.BasisZ).Normalize() : XYZ.BasisY);
            set => _orientation = value;
        }
        private XYZ _orientation;

        /// <summary>The wall's thickness.</summary>
        public double Width { get; set; }

        /// <summary>The wall's type: the document's element of its type id.</summary>
        public WallType WallType => Document?.GetElement(GetTypeId()) as WallType;
    }
}
