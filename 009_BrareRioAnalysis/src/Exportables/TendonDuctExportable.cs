using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;

namespace BrareRio.Analysis.Exportables
{
    /// <summary>
    /// Exportable for tendon duct system generated using predefined ModelCurves
    /// as a design reference. Creates auto-generated duct configuration (curvature,
    /// changes, intersections etc).
    /// </summary>
    public class TendonDuctExportable : ExportableBase
    {
        private ModelCurve _modelCurveElement;

        public TendonDuctExportable(ModelCurve modelCurveElement)
        {
            this._modelCurveElement = modelCurveElement;
        }

        #region properties
        
        public string Designation { get; set; } = string.Empty;

        public int PrestressingSystemId { get; set; }

        /// <summary>
        /// Unique number of tendon duct.
        /// </summary>
        public int IdNumber { get; set; }

        /// <summary>
        /// Name of the axis.
        /// </summary>
        public string AxisName { get; set; } = string.Empty;

        /// <summary>
        /// Construction stage when prestressing steel is applied.
        /// </summary>
        public int ConstructionStageApplication = 11;

        /// <summary>
        /// Construction stage when grouting is done.
        /// </summary>
        public int ConstructionStageGrouting = 999;

        /// <summary>
        /// Load case with prestressing.
        /// </summary>
        public int Loadcase { get; set; }

        /// <summary>
        /// Type of prestressing tendon geometry, only generic curves are supported by this exportable
        /// </summary>
        public int TendonGeometry { get; set; } = 1;

        /// <summary>
        /// Distance between the top edge of the slab and the center of the prestressing steel.
        /// </summary>
        public double CentreDistanceFromTopEdge { get; set; } = 0.05;

        /// <summary>
        /// Distance between the base edge of the slab and the center of the prestressing steel.
        /// </summary>
        public double CentreDistanceFromBaseEdge { get; set; } = 0.05;

        /// <summary>
        /// Length of the straight parts of the inclined prestressing tendons at the end points.
        /// </summary>
        public double StraigtPartLengthAtTop { get; set; } = 0.3;

        /// <summary>
        /// Minimum length of the straight sections which are increased automatically at the curvature points
        /// if the distance of the curvature points is too small.
        /// </summary>
        public double DisplacementSectionLength { get; set; } = 3.0;

        /// <summary>
        /// Procedure Step/How to prestress: tensioning, release, restressing, slip
        /// </summary>
        public PrestressingProcedureStep PrestressingProcedure = PrestressingProcedureStep.Tensioning | PrestressingProcedureStep.Slip;

        /// <summary>
        /// Maximum tension force in prestressing [kN]
        /// </summary>
        /// <remarks>
        /// If that value is supposed to be computed, the kind value has to be
        /// PrestressingKindValue.RILE. I'm not sure if that is currently supported.
        /// </remarks>
        public double MaxStressingForce = 1200.0;

        /// <summary>
        /// Mean prestress force after all losses [kN]
        /// </summary>
        public double MeanPrestressForce = 1000.0;


        /// <summary>
        /// Prestressing kinds
        /// </summary>
        public enum PrestressingKindValue { RI, LE, RILE, LERI };

        /// <summary>
        /// Prestressing kind
        /// </summary>
        public PrestressingKindValue PrestressingKind;


        /// <summary>
        /// Eine der Eigenschaften der Node-Klasse.
        /// </summary>
        public struct Station
        {
            public int WhatBit;

            /// <summary>
            /// Longitudinal coordinate along axis definition in [m]
            /// </summary>
            public double S;

            /// <summary>
            /// Vertical center position of tendon in [m]
            /// </summary>
            public double ZS;

            /// <summary>
            /// Configuration of center offset
            /// </summary>
            public double? DZS;

            /// <summary>
            /// Configuration of displacement of left edge position
            /// </summary>
            public double? DL;

            /// <summary>
            /// Configuration of displacement of right edge position
            /// </summary>
            public double? DR;
        }

        // node points defining the tendon duct
        public Station[] Stations;


        [Flags]
        public enum PrestressingProcedureStep
        {
            Tensioning = 1,
            Release = 2,
            Restressing = 4,
            Slip = 8
        }


        public enum PrestressingStressLimitsMode
        {
            AccordingToCode = 0,
            UserDefinedMaxAndMean = 1
        }

        /// <summary>
        /// Prestressing force is limited according to code rules.
        /// </summary>
        public PrestressingStressLimitsMode PrestressingStressLimits = PrestressingStressLimitsMode.AccordingToCode;


        #endregion // properties


        public override Element Element
        {
            get { return _modelCurveElement; }
        }


        /// <summary>
        /// Print exportable object to CADINP file
        /// </summary>
        protected override void subPrint(StreamWriter sr, NumberFormatInfo nf)
        {
            if (_modelCurveElement == null)
            {
                Debug.rvt_assert(false, "Exportable for Tendon Duct: Model Curve not defined!");
                return;
            }

            // Writes the duct header; ICS and TITL are appended on the same line.
            sr.Write("SLAB NOT {0} REFS \"{1}\" NOPS {2}", IdNumber, AxisName, PrestressingSystemId);

            // tendon geometry
            if (TendonGeometry == 1)
            {
                sr.Write(" TYPG PTFV");
                sr.Write(" ZSPT {0}", CentreDistanceFromTopEdge.ToString("F3", nf));
                sr.Write(" ZSPB {0}", CentreDistanceFromBaseEdge.ToString("F3", nf));
                sr.Write(" FRLT {0}", StraigtPartLengthAtTop.ToString("F3", nf));
                sr.Write(" FRLL {0}", DisplacementSectionLength.ToString("F3", nf));
            }
            else
            {
                sr.Write(" TYPG PTUV");
            }

            if (ConstructionStageApplication > 0)
            {
                sr.Write(" ICS1 {0}", ConstructionStageApplication);
                // Grouting at 999 or above writes NONE; otherwise it is never earlier than the
                // application stage, e.g. application 11 with grouting 5 gives ICS2 11.
                sr.Write(" ICS2 {0}", ConstructionStageGrouting < 999 ? Math.Max(ConstructionStageApplication, ConstructionStageGrouting).ToString() : "NONE");
            }

            // enter the title (max length?)
            if (!String.IsNullOrWhiteSpace(Designation))
            {
                sr.Write(" TITL \"{0}\"", Designation);
            }
            sr.WriteLine();


            // Definition prestressing
            sr.Write("PSIG");
            sr.Write(" KIND '{0}'", PrestressingKind.ToString());
            sr.Write(" ANWS {0}", PrestressingProcedure.ToShortString());

            // Forces are written only in user-defined mode; code mode leaves them to the analysis
            // program. They are formatted with nf.
            if (PrestressingStressLimits == PrestressingStressLimitsMode.UserDefinedMaxAndMean)
            {
                sr.Write(" K1 {0} ", MaxStressingForce.ToString(nf));
                sr.Write(" K3 {0} KAPA 0", MeanPrestressForce.ToString(nf));
            }
            sr.WriteLine();

            // Stations must be set before printing; Count() on a null array throws.
            if (Stations.Count() > 0)
            {
                if (TendonGeometry == 1)
                {
                    sr.WriteLine("SLBS    NOT     BIT     S        ZS      DZS        TYPE=REFX");
                }
                else
                {
                    // Geometry 2 adds left and right edge columns; the header must match the
                    // columns written per station.
                    sr.WriteLine("SLBS    NOT     BIT     S        ZS      DZS       DL        DR     TYPE=REFX");
                }

                double last_s = -1e30;
                foreach (var station in Stations)
                {
                    var st = station;
                    // Stations closer than 0.01 m to the previous written one are skipped, so
                    // duplicates do not reach the file.
                    if (Math.Abs(st.S - last_s) < 1E-2)
                        continue;

                    sr.Write("        {0,3:D}     {1,2:D}   {2}", IdNumber, st.WhatBit, string.Format(nf, "{0,6:F2}", st.S));

                    // Z value of SLBS only for BIT=0, 1, and 2
                    if (TendonGeometry == 1 || double.IsNaN(st.ZS))
                    {
                        sr.Write("       -");
                    }
                    else
                    {
                        sr.Write(string.Format(nf, "  {0,6:F3}", st.ZS));
                    }

                    if (st.DZS.HasValue)
                    {
                        // Z-Displacement
                        sr.Write(string.Format(nf, "    {0,6:F3}", st.DZS.Value));
                    }
                    else
                    {
                        sr.Write("       -  ");
                    }

                    if (TendonGeometry == 2)
                    {
                        if (st.DL.HasValue)
                        {
                            sr.Write(string.Format(nf, "    {0,6:F3}", st.DL.Value));
                        }
                        else
                        {
                            sr.Write("       -  ");
                        }

                        if (st.DR.HasValue)
                        {
                            sr.Write(string.Format(nf, "    {0,6:F3}", st.DR.Value));
                        }
                        else
                        {
                            sr.Write("       -  ");
                        }
                    }

                    sr.WriteLine();
                    // Only written stations update last_s, so several close stations collapse to
                    // the first.
                    last_s = st.S;
                }
                sr.WriteLine();
            }
        }
    }


    public static class Extensions
    {
        /// <summary>
        /// Builds a quoted letter code from the set flags in fixed order; the default Tensioning |
        /// Slip gives 'TS', and no flags gives ''.
        /// </summary>
        public static string ToShortString(this TendonDuctExportable.PrestressingProcedureStep ppstep)
        {
            StringBuilder sb = new StringBuilder(6);
            sb.Append('\'');
            if (ppstep.HasFlag(TendonDuctExportable.PrestressingProcedureStep.Tensioning))
                sb.Append('T');
            if (ppstep.HasFlag(TendonDuctExportable.PrestressingProcedureStep.Release))
                sb.Append('R');
            if (ppstep.HasFlag(TendonDuctExportable.PrestressingProcedureStep.Restressing))
                sb.Append('W');
            if (ppstep.HasFlag(TendonDuctExportable.PrestressingProcedureStep.Slip))
                sb.Append('S');
            sb.Append('\'');

            return sb.ToString();
        }
    }
}
