/*
 * Holds a line load of one load case, with start and end forces along a curve. It prints one LINE
 * record for each global axis where either end has a nonzero component. Forces pass through
 * toCdbVec. The curve's end points pass through Units.fromInternal and then toCdbPos. In
 * slab-system export only the Z force and the planar position remain.
 */
using System;
using System.IO;
using System.Globalization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.DB;

namespace BrareRio.Analysis.Export
{
    class SubsystemActingLineLoad : ExportableBase, ILoadExportable
    {
        private Element _element;
        private LoadCase _load_case;
        private Curve _curve;

        public XYZ ForceStart { get; set; } = XYZ.Zero;

        public XYZ ForceEnd { get; set; } = XYZ.Zero;

        /// <summary>
        /// The load case is required; the element and curve may be null here, but subPrint reads
        /// the curve's end points.
        /// </summary>
        public SubsystemActingLineLoad(Element e, LoadCase lc, Curve curve)
        {
            if (lc == null)
            {
                throw new ArgumentNullException();
            }

            _element = e;
            _load_case = lc;
            _curve = curve;
        }

        public override Element Element
        {
            get { return _element; }
        }

        public LoadCase LoadCase { get { return _load_case; } }

        public Curve Curve { get { return _curve; } }

        protected override void subPrint(StreamWriter sr, NumberFormatInfo nfi)
        {
            ISystemConverter conv = getConverter();
            XYZ force0 = conv.toCdbVec(ForceStart);
            XYZ force1 = conv.toCdbVec(ForceEnd);
            XYZ pos0 = Utils.Units.fromInternal(_curve.GetEndPoint(0));
            XYZ pos1 = Utils.Units.fromInternal(_curve.GetEndPoint(1));
            pos0 = conv.toCdbPos(pos0);
            pos1 = conv.toCdbPos(pos1);

            // Only Z forces survive, so in this mode at most a PZZ line is written, lying in the
            // plane Z = 0.
            if (ExportToSlabSystem)
            {
                force0 = new XYZ(0, 0, force0.Z);
                force1 = new XYZ(0, 0, force1.Z);
                pos0 = new XYZ(pos0.X, pos0.Y, 0);
                pos1 = new XYZ(pos1.X, pos1.Y, 0);
            }

            string[] pformats = { "PXX", "PYY", "PZZ" };

            for (int i = 0; i < 3; ++i)
            {
                // An axis is written if either end reaches 1e-8. For example, a start of 0 and an
                // end of 2.5 in Z write one PZZ line with P1 0 and P2 2.5, in the decimal digits
                // given by nfi.
                if (Math.Abs(force0[i]) >= 1E-8 || Math.Abs(force1[i]) >= 1E-8)
                {
                    sr.Write(" LINE AUTO TYPE {0}", pformats[i]);
                    sr.Write(" P1 {0}", force0[i].ToString("F", nfi));
                    sr.Write(" X1 {0} {1} {2}", pos0.X.ToString("F", nfi), pos0.Y.ToString("F", nfi), pos0.Z.ToString("F", nfi));
                    sr.Write(" P2 {0}", force1[i].ToString("F", nfi));
                    sr.Write(" X2 {0} {1} {2}", pos1.X.ToString("F", nfi), pos1.Y.ToString("F", nfi), pos1.Z.ToString("F", nfi));

                    sr.WriteLine();
                }
            }
        }
    }
}
