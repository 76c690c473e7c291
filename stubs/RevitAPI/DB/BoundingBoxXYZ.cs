// Stand-in for the Revit API (Autodesk.Revit.DB.BoundingBoxXYZ): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>A box given by its corners in the coordinates of its transform.</summary>
    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;

        public XYZ Max { get; set; } = XYZ.Zero;

        private Transform m_transform = Transform.Identity;

        /// <summary>A copy each way, as in Revit: changing the transform read does not move the box.</summary>
        public Transform Transform { get => new Transform(m_transform); set => m_transform = new Transform(value); }

        public bool Enabled { get; set; } = true;

        internal BoundingBoxXYZ Copy() => new BoundingBoxXYZ { Min = Min, Max = Max, Transform = m_transform, Enabled = Enabled };

        /// <summary>Sets the corner of the given index: 0 is Min, 1 is Max.</summary>
        public void set_Bounds(int bound, XYZ xyz)
        {
            if (bound == 0) Min = xyz;
            else if (bound == 1) Max = xyz;
            else throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("bound");
        }
    }
}
