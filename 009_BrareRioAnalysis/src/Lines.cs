/*
 * Exports line elements as text records. GLN2 writes an "SLNB" line with two end points, extra arc
 * clauses when a radius is set, a GUID line and "SLNS" spring lines. GLN_Structural first writes
 * an "SLN" line with mesh division, group, fixation, direction, rotation, eccentricities, hinges
 * and title, and then calls GLN2's output so the SLNB record follows. A line whose end points
 * differ by at most 1e-6 on every axis is not written and triggers an assertion.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Autodesk.Revit.DB;
using BrareRio.DB;
using BrareRio.DBUtils;
using BrareRio.Utils;
using static BrareRio.SharedParameter;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Line record with end points, an optional arc centre and normal, a rotation angle, end
    /// eccentricities and hinge codes; positions are in model units until subPrint converts them.
    /// </summary>
    public class GLN2 : StructuralElementExportableBase
    {
        public int m_npa;
        public int m_npe;
        public double m_radius;
        public double m_angle;
        public XYZ m_ptCenter;
        public XYZ m_vecNormal;
        public XYZ m_pta;
        public XYZ m_pte;
        public XYZ m_exa;
        public XYZ m_exe;
        public string m_strHingeStart;
        public string m_strHingeEnd;

        /// <summary>
        /// Radius and angle start at 0, which means a straight line, and both eccentricities start
        /// as zero vectors; centre and normal stay unset until assigned.
        /// </summary>
        public GLN2( XYZ pta, XYZ pte, Element revitElement )
            : base( revitElement )
        {
            m_radius       =  0;
            m_angle        =  0;
            m_pta          =  pta;
            m_pte          =  pte;
            m_exa          =  new XYZ();
            m_exe          =  new XYZ();
        }

        protected override void subPrint( System.IO.StreamWriter sr, NumberFormatInfo nfi )
        {
            ISystemConverter converter = getConverter();

            XYZ pt1 = converter.toCdbPos( m_pta );
            XYZ pt2 = converter.toCdbPos( m_pte );
            XYZ ptc = converter.toCdbPos( m_ptCenter );
            XYZ vecNormalCdb = converter.toCdbVec( m_vecNormal );

            // The degeneracy test uses converted coordinates: for example, ends (1,2,3) and
            // (1,2,3.0000005) differ by at most 1e-6 on every axis, so the method returns without
            // writing anything.
            double dX = System.Math.Abs( pt2.X - pt1.X );
            double dY = System.Math.Abs( pt2.Y - pt1.Y );
            double dZ = System.Math.Abs( pt2.Z - pt1.Z );
            bool   isOk = dX > 1e-06 || dY > 1e-06 || dZ > 1e-06;
            if ( ! isOk )
            {
                Debug.rvt_assert( false );
                return;
            }
            // In slab export all three points are flattened, so the Z values written are 0.
            if ( ExportToSlabSystem )
            {
                // Z-coords of nodes is ignored, set to ZeroZero.
                pt1  = new XYZ( pt1.X, pt1.Y, 0 );
                pt2  = new XYZ( pt2.X, pt2.Y, 0 );
                ptc  = new XYZ( ptc.X, ptc.Y, 0 );
            }

            sr.Write( "SLNB X1 {0,12} {1,12} {2,12}",
                      pt1.X.ToString( "F", nfi ),
                      pt1.Y.ToString( "F", nfi ),
                      pt1.Z.ToString( "F", nfi ) );

            sr.Write( " X2 {0,12} {1,12} {2,12}",
                      pt2.X.ToString( "F", nfi ),
                      pt2.Y.ToString( "F", nfi ),
                      pt2.Z.ToString( "F", nfi ) );

            // A nonzero radius makes this an arc: " $$" ends the first line, and R, the normal as
            // NX and the centre as XM are written on the next line.
            if ( m_radius != 0 )
            {
                sr.WriteLine( " $$" );
                sr.Write( " R {0}", m_radius.ToString( "F", nfi ) );
                sr.Write( " NX {0} {1} {2}",
                          vecNormalCdb.X.ToString( "F", nfi ),
                          vecNormalCdb.Y.ToString( "F", nfi ),
                          vecNormalCdb.Z.ToString( "F", nfi ) );
                sr.Write( " XM {0} {1} {2}",
                          ptc.X.ToString( "F", nfi ),
                          ptc.Y.ToString( "F", nfi ),
                          ptc.Z.ToString( "F", nfi ) );
            }
            sr.WriteLine();

            if ( uniqueId().Length > 0 ) sr.WriteLine( "GUID \"{0}\"", uniqueId() );

            // Springs 0 and 3 are combined into one line as CA and CD; springs 1 and 2 each get
            // their own line with a fixed direction, (0 1 0) and (0 0 1). Zero springs write
            // nothing.
            if ( spring( 0 ) != 0 || spring( 3 ) != 0 )
            {
                sr.WriteLine( "SLNS CA {0} CD {1}", spring( 0 ).ToString( "F", nfi ), spring( 3 ).ToString( "F", nfi ) );
            }
            if ( spring( 1 ) != 0 )
            {
                sr.WriteLine( "SLNS CA {0} DRX 0 1 0", spring( 1 ).ToString( "F", nfi ) );
            }
            if ( spring( 2 ) != 0 )
            {
                sr.WriteLine( "SLNS CA {0} DRX 0 0 1", spring( 2 ).ToString( "F", nfi ) );
            }
            // A blank line closes the record.
            sr.WriteLine();
        }
    }

    /// <summary>
    /// extends GLN2. It takes into account structural columns/beams
    /// with an additional 2D rotation DROT.
    /// </summary>
    public class GLN_Structural : GLN2
    {
        /// <summary>
        /// A FamilyInstance element only triggers an assertion; construction still finishes with
        /// the base initialisation.
        /// </summary>
        public GLN_Structural(XYZ pta, XYZ pte, Element revitElement ) : base(pta, pte, revitElement )
        {
            var family = m_revitElement as FamilyInstance;
            if ( family != null )
            {
                Debug.rvt_assert(false,"obsolete routine called");
            }
        }

        /// <summary>
        /// The degeneracy test here uses the unconverted ends. Output happens only when fixation
        /// text exists; without it an assertion fires and nothing is written. GLN2's SLNB output is
        /// appended after the SLN line.
        /// </summary>
        protected override void subPrint( System.IO.StreamWriter sr, NumberFormatInfo nfi )
        {
            double dX = System.Math.Abs( m_pte.X - m_pta.X );
            double dY = System.Math.Abs( m_pte.Y - m_pta.Y );
            double dZ = System.Math.Abs( m_pte.Z - m_pta.Z );
            bool   isOk = dX > 1e-06 || dY > 1e-06 || dZ > 1e-06;
            if ( ! isOk )
            {
                Debug.rvt_assert( false );
                return;
            }
            ISystemConverter converter = getConverter();

            XYZ exaCdb = converter.toCdbVec( m_exa );
            XYZ exeCdb = converter.toCdbVec( m_exe );
            XYZ vecNormalCdb = converter.toCdbVec( m_vecNormal );

            bool allowExcentricity = AllowExcentricity;

            if ( getFix().Length > 0 )
            {
                string strSLN = "SLN";
                sr.Write( strSLN );

                double dSdiv;
                // SDIV is read from a shared parameter in feet and written in metres; a missing or
                // non-positive value writes nothing.
                if ( Parameters.readParameter( m_revitElement, SharedParameter.Parameter.BrareRio_MeshDensity, out dSdiv ) &&
                     Utils.Math.isGreater( dSdiv, 0 ) )
                {
                    dSdiv = Utils.Units.ft2m( dSdiv );
                    sr.Write( " SDIV {0}[m]", dSdiv.ToString( "F", nfi ) );
                }
                if ( grp() > 0 )
                    sr.Write( " GRP {0}", grp() );

                if ( getFix().Length > 0 )
                    sr.Write( " FIX {0}", getFix() );

                // The arc normal field is also used here as the DRX direction. DROT is the stored
                // angle, written without conversion.
                sr.Write( " DRX {0} {1} {2}",
                          vecNormalCdb.X.ToString( "F", nfi ),
                          vecNormalCdb.Y.ToString( "F", nfi ),
                          vecNormalCdb.Z.ToString( "F", nfi ) );

                sr.Write( " DROT {0}", m_angle.ToString( "F", nfi ) );

                // Each eccentricity needs the global switch and a nonzero vector, so the two ends
                // can appear independently.
                if ( allowExcentricity && ! exaCdb.IsZeroLength() )
                {
                    sr.Write( " EXA {0} {1} {2}",
                              exaCdb.X.ToString( "F", nfi ),
                              exaCdb.Y.ToString( "F", nfi ),
                              exaCdb.Z.ToString( "F", nfi ) );
                }

                if ( allowExcentricity && ! exeCdb.IsZeroLength() )
                {
                    sr.Write( " EXE {0} {1} {2}",
                              exeCdb.X.ToString( "F", nfi ),
                              exeCdb.Y.ToString( "F", nfi ),
                              exeCdb.Z.ToString( "F", nfi ) );
                }

                if ( ! string.IsNullOrEmpty( m_strHingeStart ) )
                    sr.Write( " FIXA {0}", m_strHingeStart );

                if ( ! string.IsNullOrEmpty( m_strHingeEnd ) )
                    sr.Write( " FIXE {0}", m_strHingeEnd );

                string strTitle;
                // Without an ElementName parameter the title falls back to the element's integer
                // id, and it is then made file-compatible.
                if ( ! Parameters.readParameter( m_revitElement, SharedParameter.Parameter.ElementName, out strTitle ) )
                {
                    strTitle = m_revitElement.Id.IntegerValue.ToString();
                }
                strTitle = makeStringDatCompatible( strTitle );
                sr.WriteLine( " TITL \"{0}\"", strTitle );

                // The base output follows the SLN line, and the extra WriteLine leaves a further
                // blank line after the SLNB record.
                base.subPrint( sr, nfi );

                sr.WriteLine();
            }
            else
            {
                Debug.rvt_assert( false );
            }

        }
    };

}
