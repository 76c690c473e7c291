/*
 * Reads the sleeve heights, joints, wall thicknesses and hole sizes of a sleeve foundation from
 * named instance parameters of the family instance, and each getter returns 0.0 when its parameter
 * is missing. Unlike the block variant, the outer and interior sleeve heights come from separate
 * parameters ("Kh außen" and "Kh innen"). The vertical eccentricity override reuses the
 * outer-height getter, so it depends on "Kh außen" being present.
 */
using Autodesk.Revit.DB;

using BrareRio.Analysis.Properties;
using BrareRio.DB;
using BrareRio.DBUtils;


namespace BrareRio.Analysis.Exportables
{
    /// <summary>
    /// Sleeve foundation element - FSKE command
    /// </summary>
    class SleeveFoundation : IsolatedFoundation, ISleeveFoundationDimensions
    {
        public SleeveFoundation(FamilyInstance elem, XYZ loc, PropertyManager property_manager)
            : base(elem, loc, property_manager, FoundationExportManager.FoundationType.Sleeve)
        {
        }

        /// <summary>
        /// If the element has no "Kh außen" parameter, this returns 0.0, and so does the Z
        /// eccentricity built on it.
        /// </summary>
        public double getSleeveOuterHigh()
        {
            var value = 0.0;
            if (Parameters.hasParameter(m_element, "Kh außen"))
                Parameters.readParameter(m_element, "Kh außen", out value);
            return value;
        }

        public double getSleeveInteriorHigh()
        {
            var value = 0.0;
            if (Parameters.hasParameter(m_element, "Kh innen"))
                Parameters.readParameter(m_element, "Kh innen", out value);
            return value;
        }

        public double getUpperJoint()
        {
            var value = 0.0;
            if (Parameters.hasParameter(m_element, "Fuge oben"))
                Parameters.readParameter(m_element, "Fuge oben", out value);
            return value;
        }

        public double getLowerJoint()
        {
            var value = 0.0;
            if (Parameters.hasParameter(m_element, "Fuge unten"))
                Parameters.readParameter(m_element, "Fuge unten", out value);
            return value;
        }

        /// <summary>
        /// Sleeve wall thickness along X, taken from "wx". The Y counterpart below reads "wy" in
        /// the same way.
        /// </summary>
        public double getSleeveThicknessX()
        {
            var value = 0.0;
            if (Parameters.hasParameter(m_element, "wx"))
                Parameters.readParameter(m_element, "wx", out value);
            return value;
        }

        public double getSleeveThicknessY()
        {
            var value = 0.0;
            if (Parameters.hasParameter(m_element, "wy"))
                Parameters.readParameter(m_element, "wy", out value);
            return value;
        }

        /// <summary>
        /// This replaces the base eccentricity with the outer sleeve height. For example, if "Kh
        /// außen" holds 0.5, the Z eccentricity is 0.5, in the units readParameter returns. A
        /// missing parameter gives 0.0.
        /// </summary>
        public override double getEccentricityZ()
        {
            var value = getSleeveOuterHigh();
            return value;
        }

        public double getHoleX()
        {
            var value = 0.0;
            if (Parameters.hasParameter(m_element, "Stx"))
                Parameters.readParameter(m_element, "Stx", out value);
            return value;
        }

        public double getHoleY()
        {
            var value = 0.0;
            if (Parameters.hasParameter(m_element, "Sty"))
                Parameters.readParameter(m_element, "Sty", out value);
            return value;
        }
    } // SleeveFoundation
}
