/*
 * Builds support constraints for structural export, each holding two endpoints converted by pt2m,
 * a non-empty list of coupling-condition codes, a structural point number and a group number.
 * Rigid links get the single code "KF" and always take an arbitrary point number. Analytical links
 * get one code per free direction of their link type and take the point number found at their
 * start hub, falling back to an arbitrary one when that lookup gives 0. The group number stays 0
 * unless the PrimaryGroup parameter is read or setGroupNumber is called.
 */
using System;
using System.Collections.Generic;
using BrareRio.DBUtils;
using BrareRio.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Represents a structural point supporting a structural curve.
    /// </summary>
    internal class SPTConstraint : ExportableBase2
    {
        private XYZ m_startPt;
        private XYZ m_endPt;
        /// <summary>
        /// Holds the caller's list itself, not a copy; both constructors reject a null or empty
        /// list, so a built constraint always has at least one code.
        /// </summary>
        private readonly IList<string> m_couplingConditions;
        private int m_sptNumber;
        private bool m_isSptNumberArbitrary;
        /// <summary>
        /// Defaults to 0; only setGroupNumber changes it.
        /// </summary>
        private int m_groupNumber;

        private readonly Element m_element;



        /// <summary>
        /// Creates rigid link with one end hinged.
        /// </summary>
        public static SPTConstraint createRigidLink(Element host, XYZ startPt, XYZ endPt,
                                                  StructuralNumberProvider sIdProvider)
        {
            // One code is enough to pass the constructor's non-empty check.
            List<string> couplingConditions = new List<string>();
            couplingConditions.Add("KF"); // free connecting point

            return new SPTConstraint(host, startPt, endPt, couplingConditions, sIdProvider);
        }

        /// <summary>
        /// Creates a constraint from an analytical link, or null if the link has no free direction.
        /// </summary>
        public static SPTConstraint createFromAnalyticalLink(AnalyticalLink link,
                                                           StructuralNumberProvider sIdProvider)
        {
            if (link == null) throw new ArgumentNullException();

            // The link's type, not the link, carries the fixity states, so it is looked up by the
            // link's type id.
            AnalyticalLinkType linkType = link.Document.getElement<AnalyticalLinkType>(link.GetTypeId());
            if (linkType == null)
            {
                throw new ExportableException("Failed to open AnalyticalLinkType.", link.Id);
            }

            List<string> couplingConditions = new List<string>();

            // Codes are added in a fixed order, translations X, Y, Z and then rotations X, Y, Z;
            // for example, a type with only TranslationZ and RotationY free gives ["KPPZ", "KMY"].
            if (linkType.TranslationX == AnalyticalFixityState.Free) couplingConditions.Add("KPPX");
            if (linkType.TranslationY == AnalyticalFixityState.Free) couplingConditions.Add("KPPY");
            if (linkType.TranslationZ == AnalyticalFixityState.Free) couplingConditions.Add("KPPZ");
            if (linkType.RotationX == AnalyticalFixityState.Free) couplingConditions.Add("KMX");
            if (linkType.RotationY == AnalyticalFixityState.Free) couplingConditions.Add("KMY");
            if (linkType.RotationZ == AnalyticalFixityState.Free) couplingConditions.Add("KMZ");

            // A link with every direction fixed returns null here instead of reaching the
            // constructor, which would throw ArgumentException on the empty list; callers must
            // handle null.
            if (couplingConditions.Count <= 0) return null;

            SPTConstraint spt = new SPTConstraint(link, couplingConditions, sIdProvider);

            int group = 0;
            // The group is set only when the read succeeds; otherwise it keeps its default of 0.
            if (Parameters.readParameter(link, SharedParameter.Parameter.PrimaryGroup, out group))
                spt.setGroupNumber(group);

            return spt;
        }

        /// <summary>
        /// Start point in meters.
        /// </summary>
        public XYZ StartPoint
        {
            get { return m_startPt; }
        }

        /// <summary>
        /// End point in meters.
        /// </summary>
        public XYZ EndPoint
        {
            get { return m_endPt; }
        }

        /// <summary>
        /// Structural point number.
        /// </summary>
        public int SPTNumber
        {
            get { return m_sptNumber; }
        }

        /// <summary>
        /// Whether the structural point number was assigned arbitrarily.
        /// </summary>
        public bool IsSPTNumberArbitrary
        {
            get { return m_isSptNumberArbitrary; }
        }

        /// <summary>
        /// Group number.
        /// </summary>
        public int GroupNumber
        {
            get { return m_groupNumber; }
        }

        /// <summary>
        /// Coupling conditions.
        /// </summary>
        public IEnumerable<string> CouplingConditions
        {
            get { return m_couplingConditions; }
        }

        private SPTConstraint(AnalyticalLink link,
                            IList<string> couplingConditions,
                            StructuralNumberProvider sIdProvider)
        {
            // Start and End are dereferenced below for the point conversion, so they are checked
            // along with the link.
            if (link == null || link.Start == null || link.End == null || couplingConditions == null)
            {
                throw new ArgumentNullException();
            }
            if (couplingConditions.Count <= 0)
            {
                throw new ArgumentException("No coupling type specified.");
            }

            m_element = link;
            m_startPt = link.Start.pt2m();
            m_endPt = link.End.pt2m();
            m_couplingConditions = couplingConditions;
            // A result of 0 is treated as no number at the start hub: the flag becomes true and
            // the number is replaced by a fresh arbitrary one, so a returned 0 is never stored.
            m_sptNumber = sIdProvider.GetStructuralPointIdAtHub(link.StartHubId.IntegerValue);
            m_isSptNumberArbitrary = m_sptNumber == 0;
            if (m_isSptNumberArbitrary)
            {
                m_sptNumber = sIdProvider.GetArbitraryStructuralPointId();
            }
        }

        /// <summary>
        /// Unlike the link constructor, this one never asks for a hub number, so every constraint
        /// built here is marked arbitrary.
        /// </summary>
        private SPTConstraint(Element host, XYZ start, XYZ end,
                            IList<string> couplingConditions,
                            StructuralNumberProvider sIdProvider)
        {
            if (host == null || start == null || end == null || couplingConditions == null)
            {
                throw new ArgumentNullException();
            }
            if (couplingConditions.Count <= 0)
            {
                throw new ArgumentException("No coupling type specified.");
            }

            m_element = host;
            m_startPt = start.pt2m();
            m_endPt = end.pt2m();
            m_couplingConditions = couplingConditions;
            m_sptNumber = sIdProvider.GetArbitraryStructuralPointId();
            m_isSptNumberArbitrary = true;
        }

        public override Element Element
        {
            get { return m_element; }
        }

        /// <summary>
        /// This is the only way to change the group number after construction.
        /// </summary>
        public void setGroupNumber(int group)
        {
            m_groupNumber = group;
        }
    }
}
