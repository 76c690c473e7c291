using System;
using System.Text;

namespace BrareRio.Analysis.Export
{
    class StructuralAreaBoundaryCurveExporter : DatExporterBase
    {
        private readonly Exportables.StructuralAreaBoundaryCurve m_curve;

        public StructuralAreaBoundaryCurveExporter(DatStreamWriter writer, Exportables.StructuralAreaBoundaryCurve curve) 
            : base(writer)
        {
            m_curve = curve;
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// writes the area boundary and it's properties to the dat stream
        /// </summary>
        /// <returns>True on success, false otherwise</returns>
        public override bool export()
        {
            if (m_curve == null)
            {
                return false;
            }

            // Every boundary line begins with its kind, outer or inner, before any fixity.
            Writer.Write(m_curve.IsOuter ? "SARB OUT " : "SARB IN ");

            if (m_curve.EdgeProperties != null)
            {
                // write pin condition and link conditions:
                int[] pinStates = m_curve.EdgeProperties.HingeConditionToArray();

                StringBuilder builder = new StringBuilder("FIX ", 64);

                // State 1 means fixed. Only state 1 adds a fixity code, so spring state 2
                // writes no fixity here.
                if (pinStates[0] == 1) builder.Append("MX");
                if (pinStates[1] == 1) builder.Append("MY");
                if (pinStates[2] == 1) builder.Append("MZ");
                if (pinStates[3] == 1) builder.Append("PX");
                if (pinStates[4] == 1) builder.Append("PY");
                if (pinStates[5] == 1) builder.Append("PZ");

                // well formatting enterpreter error given with: "SARB OUT FIX MXMYPZPX"
                if (builder.Length > 4)
                {
                    // Full translation or rotation groups are shortened to PP or MM. A partial set
                    // keeps its order, MX MY MZ PX PY PZ.
                    builder.Replace("PXPYPZ", "PP");
                    builder.Replace("MXMYMZ", "MM");

                    Writer.Write(builder.ToString());
                }
                Writer.Write(" ");
                // write spring parameters for first, second (both angular x and y degree freedoms) and third degree freedoms
                double[] springParams = m_curve.EdgeProperties.SpringCoefficientToArray();
                // State 2 adds a spring value. CD uses index 0; CA uses index 3; CL uses index 2
                // although its state is read from index 4.
                if (pinStates[0] == 2)
                {
                    Writer.Write("CD {0} ", springParams[0]);
                }
                if (pinStates[3] == 2)
                {
                    Writer.Write("CA {0} ", springParams[3]);
                }
                if (pinStates[4] == 2)
                {
                    Writer.Write("CL {0} ", springParams[2]);
                }
            }
            Writer.WriteLine();

            exportChild(m_curve, m_curve.Geometry);

            Writer.WriteLine();

            return true;
        }
    }
}
