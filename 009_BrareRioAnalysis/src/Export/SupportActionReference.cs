/*
 * Prints one COPY record that links a load case to supports of another subsystem. The record holds
 * the load case number, a load factor, the type PSPT or PEDG chosen by the sign of the connector
 * ids, the connector pair, and optionally the referenced subsystem's project file.
 */
using System;
using System.IO;
using System.Globalization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.DB;

namespace BrareRio.Analysis.Export
{
    /// <summary>
    /// BrareRio Support Action Reference to reference supports of other systems
    /// </summary>
    class SupportActionReference : ExportableBase, ILoadExportable
    {
        readonly private Element m_hosting_element;
        readonly private LoadCase m_loadCase;

        public enum InterpolationMethodType { Constant = 0, Trapezoidal = 1, MomentConserving = 2 };

        /// <summary>
        /// Both connector ids default to 0, which prints as an edge reference.
        /// </summary>
        public int HostConnectorId = 0;
        public int ReferenceConnectorId = 0;
        public string ReferenceSubsystemName = "";
        public double LoadFactor = 1.0;
        public InterpolationMethodType InterpolationMethod = InterpolationMethodType.Constant;
        
        /// <summary>
        /// Create instance
        /// </summary>
        public SupportActionReference(Element hosting_element, LoadCase lc)
        {
            m_hosting_element = hosting_element;
            // The load case is stored without a check; subPrint reads its Number, so it must be
            // set before printing.
            m_loadCase = lc;
        }
        
        public override Element Element
        {
            get { return m_hosting_element; }
        }

        public LoadCase LoadCase
        {
            get { return m_loadCase; }
        }

        protected override void subPrint(StreamWriter sr, NumberFormatInfo nfi)
        {
            // The reference connector is the source and the host connector the target of the copy.
            int fromId = ReferenceConnectorId;
            int toId = HostConnectorId;
            
            // negative connector IDs refer to point supports
            if (fromId < 0 && toId < 0)
            {
                // send to BrareRio - needs to be positiv
                fromId = Math.Abs(fromId);
                // Only when both ids are negative is the pair treated as point supports. For
                // example, -3 and -7 print TYPE PSPT FROM 3 TO 7. If only one id is negative, the
                // record goes to PEDG with its sign kept.
                toId = Math.Abs(toId);

                sr.Write(" COPY {0} FACT {1} ", m_loadCase.Number, LoadFactor.ToString("F", nfi));
                sr.Write(" TYPE {0} ", "PSPT");
                sr.Write(" FROM {0} TO {1} ", fromId, toId);

                if (ReferenceSubsystemName.Length > 0)
                {
                    // The name is written with .cdb appended; an empty name omits PROJ, so the
                    // reference stays within the current project.
                    sr.Write(" PROJ \"{0}.cdb\"", ReferenceSubsystemName);
                }
            }
            else
            {
                sr.Write(" COPY {0} FACT {1} ", m_loadCase.Number, LoadFactor.ToString("F", nfi));
                sr.Write(" TYPE {0} ", "PEDG");
                sr.Write(" FROM {0} TO {1} ", fromId, toId);

                if (ReferenceSubsystemName.Length > 0)
                {
                    sr.Write(" PROJ \"{0}.cdb\"", ReferenceSubsystemName);
                }
            }
            sr.WriteLine();
        }
    }
}
