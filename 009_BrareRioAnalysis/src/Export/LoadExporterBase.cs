/*
 * Shared helpers for load exporters: a fixed local system, plus selection of a vector component
 * and of force versus moment by LoadType flags.
 */
using System;
using Autodesk.Revit.DB;

namespace BrareRio.Analysis.Export
{
	internal abstract class LoadExporterBase : DatExporterBase
	{
        /* -------- members -------- */
        private Transform m_localSystem = Transform.Identity;

		public Transform LocalSystem { get { return m_localSystem; } }

        /* -------- methods -------- */
        public LoadExporterBase(DatStreamWriter writer)
			: base(writer)
		{
            // Negating BasisY and BasisZ turns the identity into a half turn about X; for example,
            // local vector (1, 2, 3) maps to (1, -2, -3).
            bool bCompatible15 = true; // Load rotation states
            if(bCompatible15)
            {
                m_localSystem.BasisY = m_localSystem.BasisY.Negate();
                m_localSystem.BasisZ = m_localSystem.BasisZ.Negate();
            }
        }

        /// <summary>
        /// Flags are tested X, then Y, then Z, so the first set flag wins; a type with none of them
        /// throws.
        /// </summary>
        protected static double getLoadComponent(LoadType type, XYZ vector)
        {
            if ((type & LoadType.X) == LoadType.X) { return vector.X; }
            if ((type & LoadType.Y) == LoadType.Y) { return vector.Y; }
            if ((type & LoadType.Z) == LoadType.Z) { return vector.Z; }

            throw new InvalidOperationException("Invalid load type");
        }

        protected static bool isForceType(LoadType type)
        {
            return (type & LoadType.Force) == LoadType.Force;
        }
    }
}
