using System;
using System.IO;
using System.Globalization;
using Autodesk.Revit.DB;
using BrareRio.ExtensionMethods;
using Debug = BrareRio.Debug;

namespace BrareRio.Analysis.Exportables
{
    /// <summary>
    /// Structural point used in different Brarerio components.
    /// </summary>
    class StructuralPoint : ExportableBase
    {
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }


        /// <summary>
        /// Id of the structural point.
        /// </summary>
        public int Id
        {
            get { return (int)_sptId; }
        }
        private int _sptId;


        private readonly Element _element;


        /// <summary>
        /// The position is taken from the reference point itself, in feet, and converted on
        /// construction.
        /// </summary>
        public static StructuralPoint Create(ReferencePoint element, int sptId)
        {
            return new StructuralPoint(element, element.Position, sptId);
        }


        private StructuralPoint(Element element, XYZ point, int sptId)
        {
            // The null check covers only the element; point is used unchecked.
            if (null == element)
            {
                throw new ArgumentNullException("element", "Revit Element may not be null!");
            }

            this.X = point.X.FeetToMeter();
            this.Y = point.Y.FeetToMeter();
            this.Z = point.Z.FeetToMeter();
            this._sptId = sptId;
            this._element = element;
        }


        public override Element Element
        {
            get { return _element; }
        }


        /// <summary>
        /// Print exportable object to CADINP file
        /// </summary>
        /// <param name="sr">File being printed to</param>
        /// <param name="nfi">Number Formatter Information</param>
        protected override void subPrint(StreamWriter sr, NumberFormatInfo nfi)
        {
            var trafo = getConverter();
            XYZ pos = trafo.toCdbPos(new XYZ(this.X, this.Y, this.Z));
            // Slab systems are planar, so the height is dropped after the coordinate transform.
            if (ExportToSlabSystem)
                pos = new XYZ(pos.X, pos.Y, 0.0);

            sr.WriteLine("SPT {0} X {1} Y {2} Z {3}", this.Id, pos.X.ToString("F", nfi), pos.Y.ToString("F", nfi),
                         pos.Z.ToString("F", nfi));

            // write revit element guid for identification purpose
            sr.WriteLine("GUID \"{0}\"", _element.UniqueId);

            // empty line
            sr.WriteLine();
        }
    }
}
