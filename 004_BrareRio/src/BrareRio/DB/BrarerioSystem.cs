/*
 * Describes the analysis system of a model: its type, group divisor, gravity direction and name,
 * all exposed read-only. The parameterless constructor sets fallback values. The ICdb constructor
 * chains to it before UpdateFrom fills the fields from the database, and throws ArgumentException
 * if that returns false. Converters for Revit coordinate systems are created from the stored
 * gravity direction, so they use whatever value UpdateFrom read.
 */
using System;
using sbyte_type = System.SByte;
using ubyte_type = System.Byte;
using int32_type = System.Int32;
using uint32_type = System.UInt32;
using int64_type = System.Int64;
using uint64_type = System.UInt64;
using int16_type = System.Int16;
using uint16_type = System.UInt16;
using ptr_size_type = System.Int32;
using std;

using namespace_uint8 = System.Byte;

using int16 = System.Int16;
using int32 = System.Int32;
using int64 = System.Int64;
using uint32 = System.UInt32;
using uint64 = System.UInt64;
using int8 = System.SByte;
using ptr_size = System.Int32;
using uint8 = System.Byte;

using Autodesk.Revit.DB;

namespace BrareRio.DB
{
    //! /ingroup rvt_elbenor_base_brarerio_fea_brareriosystem

    public sealed partial class BrarerioSystem
    {
        #region Enums

        /// <summary>
        /// Values are explicit and not contiguous: 1 to 8, 21 to 28 and 31 to 33 are unused, and
        /// PrestressedPlaneGirder2D (29) sits below PlaneGirder2D (30). Code must not assume a
        /// dense range or declaration order.
        /// </summary>
        public enum SystemTypeEnum : int
        {
            #region 3D Systems
            General3D = 0,
            #endregion

            #region 2D Systems
            Sectional2D = 9,
            PlaneFrame = 10,
            PlaneStress2D = 11,
            PlaneStrain2D = 12,
            AxisSymmetric3D_A = 13,
            PlaneFrameWKS = 14,
            PlaneStress2DWKS = 15,
            PlaneStrain2DWKS = 16,
            AxisSymmetric3D_B = 17,
            SectionalYZ_POS = 18,
            SectionalYZ_NEG = 19,
            General2D       = 20,
            #endregion

            #region 2D Girder Systems
            PlaneGirder2D = 30,
            PrestressedPlaneGirder2D = 29,
            PlaneGirder2DWKS = 34,
            PrestressedPlaneGirder2DWKS = 35,
            #endregion

            /// <summary>
            /// Sentinel for a system that has not been read; SystemType returns it for an object
            /// built only with the parameterless constructor.
            /// </summary>
            Error = 0xFFF
        };
        #endregion

        #region Public members
        /// <summary>
        /// Construct using an Cdb. Will throw an exception if the system information could not
        /// be read and interpreted.
        /// </summary>
        public BrarerioSystem(ICdb cdb) : this()
        {
            // this() has already run, so defaults are in place before UpdateFrom. A false result
            // aborts construction instead of handing back a half-filled object.
            if (!UpdateFrom(cdb))
            {
                throw new ArgumentException();
            }
        }

        public BrarerioSystem()
        {
            m_initialized = false;
            // Gravity defaults to the positive Z basis vector until a database value replaces it.
            m_gravityDirection = XYZ.BasisZ;
            m_groupDivisor = -1000;
            m_typeOfSystem = SystemTypeEnum.Error;
        }

        /// <summary>
        /// Same as the two-argument overload, but also passes the right transform on to the
        /// converter factory.
        /// </summary>
        public ISystemConverter CreateSystemConverter(Document doc, CoordinateSystemType revitCs, Autodesk.Revit.DB.Transform right)
        {
            return SystemConverter.create(doc, m_gravityDirection, revitCs, right);
        }

        public ISystemConverter CreateSystemConverter(Document doc, CoordinateSystemType revitCs)
        {
            return SystemConverter.create(doc, m_gravityDirection, revitCs);
        }
        #endregion
        
        #region Properties
        public SystemTypeEnum SystemType { get { return m_typeOfSystem; } }
        public int GroupDivisor { get { return m_groupDivisor; } }
        public Autodesk.Revit.DB.XYZ GravityDirection { get { return m_gravityDirection; } }
        public string SystemName { get { return m_systemName; } }
        #endregion

        #region Member variables

        private bool m_initialized;
        private XYZ m_gravityDirection;
        private int m_groupDivisor;
        private SystemTypeEnum m_typeOfSystem;
        private string m_systemName;
        #endregion
    };
}
