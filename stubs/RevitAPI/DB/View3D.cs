// Stand-in for the Revit API (Autodesk.Revit.DB.View3D): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public class View3D : View
    {
        public bool IsLocked { get; set; }

        private BoundingBoxXYZ m_sectionBox;

        /// <summary>The section box; a box around nothing until one is set.</summary>
        public BoundingBoxXYZ GetSectionBox() => m_sectionBox ?? new BoundingBoxXYZ();

        public void SetSectionBox(BoundingBoxXYZ boundingBox) => m_sectionBox = boundingBox;

        public bool IsSectionBoxActive { get; set; }

        /// <summary>The camera: from the view direction (towards the viewer) unless one was set.</summary>
        public ViewOrientation3D GetOrientation() => m_orientation ?? new ViewOrientation3D(Origin, XYZ.BasisZ, ViewDirection.Negate());

        public void SetOrientation(ViewOrientation3D newViewOrientation3D)
        {
            m_orientation = newViewOrientation3D;
            ViewDirection = newViewOrientation3D.ForwardDirection.Negate();
        }

        private ViewOrientation3D m_orientation;

        /// <summary>A new isometric 3D view of the given 3D view family type, added to the document.</summary>
        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            if (!(document.GetElement(viewFamilyTypeId) is ViewFamilyType type) || type.ViewFamily != ViewFamily.ThreeDimensional)
                throw new Autodesk.Revit.Exceptions.ArgumentException("viewFamilyTypeId is not a 3D view family type.");
            document.CheckModifiable();
            var view = new View3D { TypeId = viewFamilyTypeId, Name = "{3D}", ViewDirection = new XYZ(1, 1, 1).Normalize() };
            document.AddElement(view);
            return view;
        }
    }
}
