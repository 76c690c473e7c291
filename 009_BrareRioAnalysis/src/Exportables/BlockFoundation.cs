/*
 * Reads the sleeve, joint and hole dimensions of a block foundation from named instance parameters
 * of the family instance, and each getter returns 0.0 when its parameter is missing. The
 * constructor passes the Block foundation type to the base class. Both sleeve heights come from
 * one private helper that reads "Kh innen", so a block foundation always reports equal interior
 * and outer heights.
 */
using Autodesk.Revit.DB;

using BrareRio.Analysis.Properties;
using BrareRio.DB;
using BrareRio.DBUtils;


namespace BrareRio.Analysis.Exportables
{
    /// <summary>
    /// Block foundation element - FABL command
    /// </summary>
    class BlockFoundation : IsolatedFoundation, ISleeveFoundationDimensions
    {
        public BlockFoundation(FamilyInstance elem, XYZ loc, PropertyManager property_manager)
            : base(elem, loc, property_manager, FoundationExportManager.FoundationType.Block)
        {
        }

        /// <summary>
        /// Shared by both sleeve-height getters. If the element has no "Kh innen" parameter, the
        /// result stays 0.0.
        /// </summary>
        private double getSleeveHigh()
        {
            var value = 0.0;
            if (Parameters.hasParameter(m_element, "Kh innen"))
                Parameters.readParameter(m_element, "Kh innen", out value);
            return value;
        }

        public double getSleeveInteriorHigh()
        {
            return getSleeveHigh();
        }

        /// <summary>
        /// This gives the same value as the interior height, because a block has only the one "Kh
        /// innen" parameter.
        /// </summary>
        public double getSleeveOuterHigh()
        {
            return getSleeveHigh();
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
        /// Hole size along X. It is 0.0 when "Stx" is absent.
        /// </summary>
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
    } // BlockFoundation
}
