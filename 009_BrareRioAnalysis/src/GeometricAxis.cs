/*
 * Describes one geometric axis of a Revit element as a straight segment, an arc or a full circle,
 * and writes it as a text record. The static factories check their arguments, convert the Revit
 * points and radius to meters with Units, and store only the fields their shape needs, leaving the
 * rest at zero. subPrint moves the points into cdb coordinates through the converter from
 * ExportableBase and can flatten them for a slab system. It then writes a GAX header line, a GAXB
 * geometry line and a blank line.
 */
using Autodesk.Revit.DB;

using System;
using System.Globalization;
using System.IO;

using BrareRio.Analysis;
using BrareRio.DB;
using BrareRio.Utils;
using Units = BrareRio.Utils.Units;

namespace BrareRio.Analysis
{
    public class GeometricAxis : ExportableBase
    {
        #region Class Members
        /// <summary>
        /// Positions and radius are kept in meters, converted once in the factories; fields a shape
        /// does not use stay XYZ.Zero or 0.
        /// </summary>
        private string      _identifier;
        private Element     _element;
        private XYZ         _start = XYZ.Zero;
        private XYZ         _end   = XYZ.Zero;

        private XYZ         _center = XYZ.Zero;
        private XYZ         _normal = XYZ.Zero;
        private double      _radius;

        enum AxisGeometryType
        {
            /// <summary>
            /// Invalid is never produced here: the constructor is private, and the three factories
            /// pass only the other values.
            /// </summary>
            Invalid,
            Straight,
            Arc,
            Circle
        }
        private AxisGeometryType _geometryType;

        // enumerate according to manual, 16.03
        public enum AxisTypeValue
        {
            /// <summary>
            /// The member name, not the number, is written after TYPE, so DEL would appear as the
            /// text DEL.
            /// </summary>
            DEL  = -1,  //internal for delete
            NONE =  0,
            AXIS =  1,
            BEAM =  2,
            LANE =  3,
            TEND =  4,
            POST =  5
        };
        public AxisTypeValue    AxisType = AxisTypeValue.AXIS;
        public string           Title { get; set; } = string.Empty;
        /// <summary>
        /// Written as ID2 only when it has a value.
        /// </summary>
        public int? Id2{ get; set;} 

        #endregion

        #region Class Creation
        public static GeometricAxis FromStraight( Element e, string id, XYZ startPt, XYZ endPt )
        {
            // Any null argument throws ArgumentNullException before an object is made.
            if (startPt == null || endPt == null || id == null || e == null) {
                throw new System.ArgumentNullException();
            }

            GeometricAxis result = new GeometricAxis(AxisGeometryType.Straight);
            result._element      = e;
            result._start        = Units.pt2m(startPt);
            result._end          = Units.pt2m(endPt);
            result._identifier   = id;

            return result;
        }

        public static GeometricAxis FromArc( Element e, string id, XYZ startPt, XYZ endPt, XYZ center )
        {
            if (startPt == null || endPt == null || center == null || id == null || e == null) {
                throw new System.ArgumentNullException();
            }

            GeometricAxis result = new GeometricAxis(AxisGeometryType.Arc);
            result._element      = e;
            result._start        = Units.pt2m(startPt);
            result._end          = Units.pt2m(endPt);
            result._center       = Units.pt2m(center);
            result._identifier   = id;

            return result;
        }

        public static GeometricAxis FromCircle( Element e, string id, XYZ center, XYZ normal, double radius )
        {
            if (center == null || normal == null || id == null || e == null) {
                throw new System.ArgumentNullException();
            }

            // A radius of zero or below, as judged by isLessOrEqual, is rejected with
            // ArgumentException.
            if (Utils.Math.isLessOrEqual(radius, 0.0) ) {
                throw new System.ArgumentException();
            }
            
            GeometricAxis result = new GeometricAxis(AxisGeometryType.Circle);
            result._element      = e;
            result._center       = Units.pt2m(center);
            // The normal goes through the same pt2m conversion as the positions, and the radius
            // goes through ft2m.
            result._normal       = Units.pt2m(normal);
            result._radius       = Units.ft2m(radius);
            result._identifier   = id;

            return result;
        }

        /// <summary>
        /// Private, so that every instance comes from a factory with a set geometry type.
        /// </summary>
        private GeometricAxis( AxisGeometryType type )
        {   
            _geometryType = type;
        }
        #endregion

        override protected void subPrint( StreamWriter sr, NumberFormatInfo nfi )
        {
            var conv  = this.getConverter();
            var start = conv.toCdbPos( this._start );
            var end   = conv.toCdbPos( this._end );
            var cen   = conv.toCdbPos( this._center );
            // The normal is turned with toCdbVec as a direction rather than a position; the radius
            // gets no frame conversion.
            var nrm   = conv.toCdbVec( this._normal );

            // Z is zeroed after the switch to cdb coordinates, so the flattening happens in the
            // output frame. For example, (3.50, 2.00, 7.10) becomes (3.50, 2.00, 0.00). The normal
            // is flattened the same way unless that leaves it zero, and the radius is left as it is.
            if (this.ExportToSlabSystem)
            {
                start = new XYZ(start.X, start.Y, 0.0);
                end   = new XYZ(end.X, end.Y, 0.0);
                cen   = new XYZ(cen.X, cen.Y, 0.0);
                var flatNrm = new XYZ(nrm.X, nrm.Y, 0.0);
                if (!flatNrm.IsZeroLength())
                {
                    nrm = flatNrm;
                }
            }

            string idStr = ExportableBase.makeStringDatCompatible(_identifier);
            // The converted identifier is cut to its first four characters, so AXIS12 is written
            // as AXIS.
            if (idStr.Length > 4)
            {
                idStr = idStr.Substring(0,4);
            }

            // The header line carries the quoted id and the axis type name, followed by optional
            // ID2 and TITL parts.
            sr.Write("GAX \"{0}\" TYPE {1} TYPC ARC", idStr, AxisType.ToString());
            if (this.Id2 != null)
            {
                sr.Write(" ID2 {0}", this.Id2);
            }
            if (!string.IsNullOrWhiteSpace(this.Title))
            {
                sr.Write(" TITL \"{0}\"", this.Title);
            }
            sr.WriteLine();

            sr.Write("GAXB");

            switch (_geometryType)
            {
                case AxisGeometryType.Straight:
                {
                    // Each value uses fixed-point format with the decimal count of nfi,
                    // right-aligned in 12 characters; with two decimals, 3.5 becomes 3.50 with
                    // eight leading spaces.
                    sr.Write(" X1 {0,12} Y1 {1,12} Z1 {2,12}",
                        start.X.ToString("F", nfi),
                        start.Y.ToString("F", nfi),
                        start.Z.ToString("F", nfi));
                    sr.Write(" X2 {0,12} Y2 {1,12} Z2 {2,12}",
                        end.X.ToString("F", nfi),
                        end.Y.ToString("F", nfi),
                        end.Z.ToString("F", nfi));
                    break;
                }

                // An arc adds its center as XM YM ZM after the two end points.
                case AxisGeometryType.Arc:
                {
                    sr.Write(" X1 {0,12} Y1 {1,12} Z1 {2,12}",
                        start.X.ToString("F", nfi),
                        start.Y.ToString("F", nfi),
                        start.Z.ToString("F", nfi));
                    sr.Write(" X2 {0,12} Y2 {1,12} Z2 {2,12}",
                        end.X.ToString("F", nfi),
                        end.Y.ToString("F", nfi),
                        end.Z.ToString("F", nfi));
                    sr.Write(" XM {0,12} YM {1,12} ZM {2,12}",
                        cen.X.ToString("F", nfi),
                        cen.Y.ToString("F", nfi),
                        cen.Z.ToString("F", nfi));
                    break;
                }

                // A circle has no end points; it is written as center, normal and radius.
                case AxisGeometryType.Circle:
                {
                    sr.Write(" XM {0,12} YM {1,12} ZM {2,12}",
                        cen.X.ToString("F", nfi),
                        cen.Y.ToString("F", nfi),
                        cen.Z.ToString("F", nfi));
                    sr.Write(" NX {0,12} NY {1,12} NZ {2,12}",
                        nrm.X.ToString("F", nfi),
                        nrm.Y.ToString("F", nfi),
                        nrm.Z.ToString("F", nfi));
                    sr.Write(" R {0,12}",
                        _radius.ToString("F", nfi));
                    break;
                }
            }

            // The first call ends the GAXB line, and the second leaves a blank line after the
            // record.
            sr.WriteLine();
            sr.WriteLine();
        }

        #region Accessors
        /// <summary>
        /// Returns the Revit element the axis was built from.
        /// </summary>
        public override Autodesk.Revit.DB.Element Element
        {
            get
            {
                return _element;
            }
        }
        #endregion
    }
}
