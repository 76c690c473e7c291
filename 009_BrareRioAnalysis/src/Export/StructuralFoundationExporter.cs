/*
 * Writes foundation records to a dat stream. The shared export writes a blank line and the POS
 * line, then calls the subclass's exportFoundationProperties. After that it writes the SPT
 * placement line from the footing transform and location, followed by the GUID. The generic
 * exporter writes fixed dimensions. The isolated exporter writes material, geometry and
 * eccentricity, then calls exportComplementaryProperties. By default that writes the host column's
 * size; the block and sleeve exporters override it to write hole and sleeve data instead.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.DB;
using BrareRio.DBUtils;
using BrareRio.Utils;
using Units = BrareRio.Utils.Units;

namespace BrareRio.Analysis.Export
{
    /// <summary>
    /// The typed field lets each subclass read its own foundation type. The block and sleeve
    /// exporters still cast, because they inherit with TFoot fixed to IsolatedFoundation.
    /// </summary>
    abstract internal class StructuralFoundationExporter<TFoot> : DatExporterBase
    where TFoot : Exportables.StructuralFoundation
    {
        protected readonly TFoot m_Footing;

        abstract protected bool exportFoundationProperties();

        public StructuralFoundationExporter(DatStreamWriter writer, TFoot foot)
            : base(writer)
        {
            m_Footing = foot;
        }

        public override bool export()
        {
            if (m_Footing == null)
            {
                return false;
            }

            Writer.WriteLine();
            Writer.WriteLine("POS \"{0}\"", m_Footing.Position);

            // The result is ignored; export returns true whenever the footing is not null.
            exportFoundationProperties();

            Writer.WriteLine();

            ISystemConverter conv = m_Footing.getConverter();
            Transform t = m_Footing.getFootingXform();
            // The basis vectors are written straight from the transform; only the origin goes
            // through the converter.
            var zaxis = t.BasisZ;
            var xaxis = t.BasisX;

            var origin = conv.toCdbPos(m_Footing.Location);

            Writer.Write("SPT X {0} Y {1} Z {2} NX {3} NY {4} NZ {5} ", 
                origin.X, origin.Y, origin.Z, zaxis.X, zaxis.Y, zaxis.Z);
            Writer.Write("SX {0} SY {1} SZ {2} ", xaxis.X, xaxis.Y, xaxis.Z);
            Writer.Write("GUID \"{0}\" ",m_Footing.Title);
            Writer.WriteLine("");

            return true;
        }

        /// <summary>
        /// Types not listed fall back to EINZ, the same label as Isolated.
        /// </summary>
        protected string getTypeFoundationLabel(FoundationExportManager.FoundationType tp)
        {
            switch (tp)
            {
                case FoundationExportManager.FoundationType.Isolated: return "EINZ";
                case FoundationExportManager.FoundationType.Sleeve:   return "KOE";
                case FoundationExportManager.FoundationType.Block:    return "BLOC";
                case FoundationExportManager.FoundationType.Strip:    return "STRE";
                case FoundationExportManager.FoundationType.LShaped:  return "STIF";
                default:                                          return "EINZ";
            }
        }
    }

    class GenericFoundationExporter : StructuralFoundationExporter<Exportables.StructuralFoundation>
    {
        public GenericFoundationExporter(DatStreamWriter writer, Exportables.StructuralFoundation foot)
            : base(writer, foot)
        { }

        protected override bool exportFoundationProperties()
        {
            double X = -100;
            double Y = -100;
            double H = 50;
            double d = 5;

            // Y goes to BX and X to BY, H fills both HI and HA, and d fills both D1X and D1Y,
            // matching the isolated exporter's line.
            Writer.WriteLine("GEOM TYPE {0} BX {1} BY {2} HI {3} HA {3} D1X {4} D1Y {4}", getTypeFoundationLabel(m_Footing.TypeOfFoundation), Y, X, H, d);

            return true;
        }
    }

    class IsolatedFoundationExporter : StructuralFoundationExporter<Exportables.IsolatedFoundation>
    {
        public IsolatedFoundationExporter(DatStreamWriter writer, Exportables.IsolatedFoundation foot)
            : base(writer, foot)
        { }

        protected override bool exportFoundationProperties()
        {
            // A null material writes no MATF line; a material that is not concrete only logs a
            // message.
            if (m_Footing.Material != null)
            {
                StructuralMaterialType mat_type = MaterialHelper.getMaterialType(m_Footing.Material);

                if (mat_type == StructuralMaterialType.Concrete)
                {
                    int formula_e = 0;
                    int formula_acc = 0;
                    int profId = m_Footing.SoilProfileId;

                    // PROF is appended only for a positive soil profile id.
                    if (profId > 0)
                    {
                        Writer.WriteLine("MATF FOOT {0} STEE {1} PROF {2}", formula_e, formula_acc, profId);
                    }
                    else
                    {
                        Writer.WriteLine("MATF FOOT {0} STEE {1}", formula_e, formula_acc);
                    }
                }
                else
                {
                    Application.Instance.logMessage("The Foundation Material is not of type Concrete");
                }
            }

            // Width and length are negated after conversion to centimetres. Length then lands in
            // BX and width in BY, as in the generic line.
            double X = -Units.ft2cm(m_Footing.getFoundationWidth());
            double Y = -Units.ft2cm(m_Footing.getFoundationLength());
            double H = Units.ft2cm(m_Footing.getFoundationOuterHigh());
            double d = Units.ft2cm(m_Footing.getBottomCover());
            Writer.WriteLine("GEOM TYPE {0} BX {1} BY {2} HI {3} HA {3} D1X {4} D1Y {4}", getTypeFoundationLabel(m_Footing.TypeOfFoundation), Y, X, H, d);

            double eX = Units.ft2cm(m_Footing.getEccentricityX());
            double eY = Units.ft2cm(m_Footing.getEccentricityY());
            double eZ = Units.ft2cm(m_Footing.getEccentricityZ());
            XYZ ecc = new XYZ(eX, eY, eZ);
            // The eccentricity is converted to centimetres first and then rotated by the shared
            // FootingSystem transform; OfVector ignores translation.
            ecc = FoundationExportManager.FootingSystem.OfVector(ecc);

            Writer.WriteLine("COLU QA q4 EX {0} EY {1} EZ {2} EOPT SP", ecc.X, ecc.Y, ecc.Z);

            // A hook for subclasses; its return value is ignored.
            exportComplementaryProperties();

            return true;
        }

        protected virtual bool exportComplementaryProperties()
        {
            double cx, cy;

            m_Footing.getHostColumnBoundingBoxDimensions(out cx, out cy);
            cx = Units.ft2cm(cx);
            cy = Units.ft2cm(cy);

            Writer.WriteLine("COLU CX {0} CY {1}", cx, cy);

            return true;
        }
    }

    class BlockFoundationExporter : IsolatedFoundationExporter
    {
        public BlockFoundationExporter(DatStreamWriter writer, Exportables.BlockFoundation foot)
            : base(writer, foot)
        { }

        /// <summary>
        /// The cast holds because this exporter's constructor only accepts a BlockFoundation.
        /// </summary>
        Exportables.BlockFoundation BlockFooting
        {
            get
            {
                return (Exportables.BlockFoundation)m_Footing;
            }
        }

        /// <summary>
        /// Replaces the column bounding-box size with the hole size and adds the SLEE line.
        /// </summary>
        protected override bool exportComplementaryProperties()
        {
            double cx = Units.ft2cm(BlockFooting.getHoleX());
            double cy = Units.ft2cm(BlockFooting.getHoleY());

            Writer.WriteLine("COLU CX {0} CY {1}", cx, cy);

            double Hi = Units.ft2cm(BlockFooting.getSleeveInteriorHigh());
            double WXGU = Units.ft2cm(BlockFooting.getUpperJoint());
            double WXWL = Units.ft2cm(BlockFooting.getLowerJoint());

            Writer.WriteLine("SLEE HSWI {0} WXGU {1} WXWL {2}", Hi, WXGU, WXWL);

            return true;
        }
    }

    class SleeveFoundationExporter : IsolatedFoundationExporter
    {
        public SleeveFoundationExporter(DatStreamWriter writer, Exportables.SleeveFoundation foot)
            : base(writer, foot)
        { }

        /// <summary>
        /// The cast holds because this exporter's constructor only accepts a SleeveFoundation.
        /// </summary>
        Exportables.SleeveFoundation SleeveFooting
        {
            get
            {
                return (Exportables.SleeveFoundation)m_Footing;
            }
        }

        protected override bool exportComplementaryProperties()
        {
            double cx = Units.ft2cm(SleeveFooting.getHoleX());
            double cy = Units.ft2cm(SleeveFooting.getHoleY());

            Writer.WriteLine("COLU CX {0} CY {1}", cx, cy);

            double Hi = Units.ft2cm(SleeveFooting.getSleeveInteriorHigh());
            double Ho = Units.ft2cm(SleeveFooting.getSleeveOuterHigh());
            // Thickness X is written as WXWU and thickness Y as WYWU.
            double tray = Units.ft2cm(SleeveFooting.getSleeveThicknessX());
            double trax = Units.ft2cm(SleeveFooting.getSleeveThicknessY());
            double WXGU = Units.ft2cm(SleeveFooting.getUpperJoint());
            double WXWL = Units.ft2cm(SleeveFooting.getLowerJoint());

            Writer.WriteLine("SLEE HSWO {0} HSWI {1} WXWU {2} WYWU {3} WXGU {4} WXWL {5}", Ho, Hi, tray, trax, WXGU, WXWL);

            return true;
        }
    }
}
