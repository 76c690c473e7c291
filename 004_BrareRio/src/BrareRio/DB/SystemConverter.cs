// Conversion between Revit model coordinates and the coordinates of a CDB system (BrarerioSystem.CreateSystemConverter): written from the callers.
using Autodesk.Revit.DB;

namespace BrareRio.DB
{
    /// <summary>Which Revit coordinates the CDB coordinates are taken from.</summary>
    public enum CoordinateSystemType
    {
        /// <summary>Revit's internal coordinates.</summary>
        Internal = 0,
    }

    /// <summary>Converts positions, directions and frames between Revit and a CDB system.</summary>
    public interface ISystemConverter
    {
        XYZ toCdbPos(XYZ pos);
        XYZ toCdbVec(XYZ vec);
        XYZ fromCdbPos(XYZ pos);
        XYZ fromCdbVec(XYZ vec);
        Transform toCdbMatrix(Transform revit);
        Transform fromCdbMatrix(Transform cdb);

        /// <summary>CDB to Revit; null when the two coordinates are the same.</summary>
        Transform TransformFromCdb { get; }
    }

    /// <summary>
    /// The CDB system's gravity points along its own axis where Revit's points down (-Z): the
    /// conversion turns about X so that Revit's down becomes the system's gravity direction. A
    /// frame given on the right (an element's own transform) is applied first.
    /// </summary>
    public class SystemConverter : ISystemConverter
    {
        private readonly Transform m_toCdb;
        private readonly Transform m_fromCdb;

        private SystemConverter(Transform toCdb)
        {
            m_toCdb = toCdb;
            m_fromCdb = toCdb.Inverse;
        }

        /// <summary>gravity: the system's gravity direction in its own coordinates (Y or Z axis).</summary>
        public static ISystemConverter create(Document doc, XYZ gravity, CoordinateSystemType revitCs, Transform right)
        {
            // A rotation about X by t maps (0, 0, -1) to (0, sin t, -cos t).
            double s = gravity.Y, c = -gravity.Z;
            double length = System.Math.Sqrt(s * s + c * c);
            Transform turn = Transform.Identity;
            turn.BasisY = new XYZ(0, c / length, s / length);
            turn.BasisZ = new XYZ(0, -s / length, c / length);
            return new SystemConverter(right == null ? turn : turn.Multiply(right));
        }

        public static ISystemConverter create(Document doc, XYZ gravity, CoordinateSystemType revitCs)
        {
            return create(doc, gravity, revitCs, Transform.Identity);
        }

        /// <summary>The converter for positions given in the frame transform (an element's own coordinates).</summary>
        public static ISystemConverter create(ISystemConverter converter, Transform transform)
        {
            return new SystemConverter(converter.toCdbMatrix(transform ?? Transform.Identity));
        }

        public XYZ toCdbPos(XYZ pos) { return m_toCdb.OfPoint(pos); }
        public XYZ toCdbVec(XYZ vec) { return m_toCdb.OfVector(vec); }
        public XYZ fromCdbPos(XYZ pos) { return m_fromCdb.OfPoint(pos); }
        public XYZ fromCdbVec(XYZ vec) { return m_fromCdb.OfVector(vec); }
        public Transform toCdbMatrix(Transform revit) { return m_toCdb.Multiply(revit); }
        public Transform fromCdbMatrix(Transform cdb) { return m_fromCdb.Multiply(cdb); }

        public Transform TransformFromCdb
        {
            get { return m_fromCdb.IsIdentity ? null : m_fromCdb; }
        }
    }
}
