/*
 * Exports point elements as text records. GPT2 writes an "SPT" line with a reference number,
 * coordinates, fixation and title, then a GUID line and one "SPTP" line per axis that has a
 * spring. SAR_Point replaces all of that with a single SPT line carrying coordinates and a
 * thickness. Coordinates pass through the shared converter, and Z is flattened to 0 for slab
 * export.
 */
using System;
using System.Globalization;
using Autodesk.Revit.DB;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Point record; its reference number, b and h values are set through accessor methods after
    /// construction, with reference number, b and h all starting at 0.
    /// </summary>
    public class GPT2 : StructuralElementExportableBase
    {
        public string Title   { get; private set; }

        protected XYZ   m_pt;
        private   int   m_nref;
        private   double m_b;
        private   double m_h;

        public GPT2( XYZ pt1, Element revitElement, string title = "" )
            : base( revitElement )
        {
            m_pt   =         pt1;
            m_nref =         0;
            m_b    =         0;
            m_h    =         0;
            Title  =         title;
        }

        protected override void subPrint( System.IO.StreamWriter sr, NumberFormatInfo nfi )
        {
            // The position is converted to the target system, and in slab export its Z is replaced
            // by 0.
            var ptGPT = getConverter().toCdbPos( m_pt );
            if ( ExportToSlabSystem )
            {
                // Z-coords of nodes is ignored, set to ZeroZero.
                ptGPT = new XYZ( ptGPT.X, ptGPT.Y, 0 );
            }
            string[] strSprukr = {
                "CXX",
                "CYY",
                "CZZ"
            };

            // Only a negative reference is printed, as its absolute value: for example, -5 writes
            // "SPT 5". A reference of 0 or any positive value writes just "-".
            sr.Write( "SPT " );

            // the reference number has to be negative!
            if ( m_nref < 0 )
            {
                sr.Write( "{0}", Math.Abs( m_nref ) );
            }
            else
            {
                sr.Write( "-" );
            }

            sr.Write( "{0,12} {1,12} {2,12}",
                      ptGPT.X.ToString( "F", nfi ),
                      ptGPT.Y.ToString( "F", nfi ),
                      ptGPT.Z.ToString( "F", nfi )
                );

            if ( getFix().Length > 0 )
                sr.Write( " FIX {0}", getFix() );

            // An empty or whitespace title falls back to the element name, and the result is made
            // file-compatible before it is written.
            String strTitl = Title;
            if ( string.IsNullOrWhiteSpace(strTitl) )
            {
                strTitl = m_revitElement.Name;
            }
            strTitl = makeStringDatCompatible(strTitl);

            sr.WriteLine( " TITL \"{0}\"", strTitl );

            if ( uniqueId().Length > 0 )
                sr.WriteLine( "GUID \"{0}\"", uniqueId() );

            // Each axis pairs translational spring i with rotational spring i+3: for example,
            // spring(1)=0 and spring(4)=2.5 writes "SPTP CYY" with VAL 0 and VALM 2.5, formatted
            // by nfi. An axis where both are zero writes nothing.
            for ( int i = 0; i < 3; i++ )
            {
                if ( spring(i) != 0 || spring(i + 3) != 0 )
                {
                    sr.WriteLine( "SPTP {0} VAL {1} VALM {2}", strSprukr[i], spring( i ).ToString( "F", nfi ),
                                  spring( i + 3 ).ToString( "F", nfi ) );
                }
            }

            sr.WriteLine();
        }

        /// <summary>
        /// True when the stored point is strictly closer than EPS to pt1; this is an overload and
        /// does not override object.Equals.
        /// </summary>
        public bool Equals( XYZ pt1, double EPS )
        {
            return m_pt.DistanceTo( pt1 ) < EPS;
        }

        public int nref()
        {
            return m_nref;
        }

        public void setNref( int nref )
        {
            m_nref = nref;
        }

        public double b()
        {
            return m_b;
        }

        public void setB( double b )
        {
            m_b = b;
        }

        public double h()
        {
            return m_h;
        }

        public void setH( double h )
        {
            m_h = h;
        }

        public XYZ getPt()
        {
            return m_pt;
        }
        
    }

    /// <summary>
    /// Thickness-carrying point; its output has no reference number, fixation, title, GUID, springs
    /// or trailing blank line.
    /// </summary>
    public class SAR_Point : GPT2
    {
        private double m_t;

        public double t()
        {
            return this.m_t;
        }

        public void setT(double t)
        {
            this.m_t = t;
        }

        /// <summary>
        /// Passes an empty title, which GPT2 would replace by the element name, but this subclass's
        /// output never writes a title.
        /// </summary>
        public SAR_Point(XYZ pt1, double thickness, Element revitElement)
            : base( pt1, revitElement, "" )
        {
            this.m_t = thickness;
        }


        protected override void subPrint( System.IO.StreamWriter sr, NumberFormatInfo nfi )
        {
            XYZ ptGPT = getConverter().toCdbPos( m_pt );
            if ( ExportToSlabSystem )
            {
                // Z-coords of nodes is ignored, set to ZeroZero.
                ptGPT = new XYZ( ptGPT.X, ptGPT.Y, 0 );
            }
            sr.WriteLine( "SPT X {0} {1} {2} T {3}",
                          ptGPT.X.ToString( "F", nfi ), ptGPT.Y.ToString( "F", nfi ), ptGPT.Z.ToString( "F", nfi ),
                          m_t.ToString( "F", nfi ) );
        }
    };

}
