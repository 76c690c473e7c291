/*
 * The point counterpart of the line load: a single Force at a Location in one load case. It prints
 * one POIN record for each global axis whose converted component reaches 1e-8. Slab-system export
 * keeps only the Z force and sets the Z coordinate to 0.
 */
using System;
using System.IO;
using System.Globalization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.DB;

namespace BrareRio.Analysis.Export
{    
    class SubsystemActingPointLoad : ExportableBase, ILoadExportable
    {
        private Element _element;
        private LoadCase _load_case;

        public XYZ Location { get; set; } = XYZ.Zero; 

        public XYZ Force { get; set; } = XYZ.Zero;

        /// <summary>
        /// The load case is required; the element may be null.
        /// </summary>
        public SubsystemActingPointLoad(Element e, LoadCase lc)
        {
            if (lc == null)
            {
                throw new ArgumentNullException();
            }

            _element = e;
            _load_case = lc;
        }

        public override Element Element
        {
            get { return _element; }
        }

        public LoadCase LoadCase { get { return _load_case; } }

        protected override void subPrint(StreamWriter sr, NumberFormatInfo nfi)
        {
            ISystemConverter conv = getConverter();
            XYZ force   = conv.toCdbVec(Force);
            XYZ pos = Utils.Units.fromInternal(Location);
            pos = conv.toCdbPos(pos);

            if (ExportToSlabSystem)
            {
                force = new XYZ(0, 0, force.Z);
                pos = new XYZ(pos.X, pos.Y, 0);
            }

            string[] pformats = { "PXX", "PYY", "PZZ" };

            for (int i = 0; i < 3; ++i)
            {
                // For example, a converted force of (0, 0, -5) writes only a PZZ line.
                if (Math.Abs(force[i]) >= 1E-8)
                {
                    sr.Write(" POIN AUTO TYPE {0}", pformats[i]);
                    sr.Write(" P {0}", force[i].ToString("F", nfi));
                    sr.Write(" X {0} {1} {2}", pos.X.ToString("F", nfi), pos.Y.ToString("F", nfi), pos.Z.ToString("F", nfi));
                    sr.WriteLine();
                }
            }
        }
    }
}
