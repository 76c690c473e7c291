/*
 * Writes the text input for the DECREATOR program through the inherited writer _sw. A standalone
 * constructor emits the brand mark and an optional project define, while a joined constructor
 * emits only the optional project define. Both then write an optional chapter line for the
 * position and the PROG header. Each command method then writes one line, with numbers formatted
 * through the inherited NF provider.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using BrareRio.Analysis.Decreator;
using BrareRio.Utils;

namespace BrareRio.Analysis {
    public class DecreatorDatWriter : DatWriter, System.IDisposable {
        public DecreatorDatWriter(string position, string datfilename, string project = null)
            : base(datfilename) {
            WriteRawLine(AnalysisAndDesignVersionAgent.Instance.BrandMark);
            WriteLine();

            if (!string.IsNullOrWhiteSpace(project)) {
                WriteRawLine("#Define Project =\"" + project + "\""); 
                WriteLine();
            }

            if (!string.IsNullOrWhiteSpace(position)) {
                WriteChapterLine(position);
            }
            WritePROG("DECREATOR", true);
        }

        /// <summary>
        /// Unlike the standalone constructor, no brand mark or blank separator lines are written
        /// before the optional project define.
        /// </summary>
        public DecreatorDatWriter(DatWriter join_to, string position, string project = null)
            : base(join_to) {
            if (!string.IsNullOrWhiteSpace(project)) { 
                WriteRawLine("#Define Project =\"" + project + "\""); 
                WriteLine();
            }

            if (!string.IsNullOrWhiteSpace(position)) {
                WriteChapterLine(position);
            }
            // The program header is written the same way as in the standalone constructor.
            WritePROG("DECREATOR", true);
        }

        public void Write(CTRL data) {
            WriteLabelLine("Label Ctrl Options");
            _sw.WriteLine("CTRL GAUS " + data.gaus.ToString());
        }

        /// <summary>
        /// Produces e.g. DSLN NO 7  HDIV 0.150 followed by a GUID, with two spaces before HDIV;
        /// TITL is single-quoted and written only for a non-blank name. A new lowercase GUID is
        /// generated on every call, so output for the same element differs between calls.
        /// </summary>
        public void WriteDSLN(int designelementId, string name = null, double intermediateSections = 0.15) {
            StringBuilder sbr = new StringBuilder(80);
            sbr.AppendFormat("DSLN NO {0} ", designelementId);
            sbr.AppendFormat(NF, " HDIV {0:F3}", intermediateSections);
            if (!string.IsNullOrWhiteSpace(name)) {
                sbr.AppendFormat(" TITL '{0}'", name);
            }
            sbr.AppendFormat(" GUID '{0}'", System.Guid.NewGuid().ToString().ToLower()); 
            _sw.WriteLine(sbr.ToString());
        }

        public void WriteDGEO(string guid) {
            // A blank guid writes no DGEO line at all.
            if (string.IsNullOrWhiteSpace(guid)) {
                return;
            }
            _sw.WriteLine("DGEO OPT GUID id '" + guid + "'");
        }

        /// <summary>
        /// The section is written with three decimals, and the bending type is written by its enum
        /// name.
        /// </summary>
        public void WriteDSLC(double section, DesignBendingType typMain) {
            StringBuilder sbr = new StringBuilder("DSLC", 80);
            sbr.AppendFormat(NF, " REF STRT S {0:F3}", section);
            sbr.AppendFormat(" TYPM {0}", typMain.ToString());

            _sw.WriteLine(sbr.ToString());
        }

        /// <summary>
        /// An empty sequence writes nothing; otherwise all sections share one line, comma-separated
        /// with three decimals, e.g. 0, 2.5 and 5 give DSLC REF STRT S 0.000,2.500,5.000 TYPM SECT.
        /// </summary>
        public void WriteDSLC(IEnumerable<double> sections, DesignBendingType typMain = DesignBendingType.SECT) {
            if (sections.Count() > 0) {
                StringBuilder sbr = new StringBuilder("DSLC", 80);
                sbr.AppendFormat(NF, " REF STRT S {0:F3}", sections.First());
                foreach (double s in sections.Skip(1)) {
                    sbr.AppendFormat(NF, ",{0:F3}", s);
                }
                sbr.AppendFormat(" TYPM {0}", typMain.ToString());

                _sw.WriteLine(sbr.ToString());
            }
        }

        /// <summary>
        /// Uses the writer's composite-format overload, so lc is inserted as is in place of {0}.
        /// </summary>
        public void WriteLC(string lc) {
            _sw.WriteLine("LC {0}", lc);
        }

        public void WriteECHO() {
            _sw.WriteLine("ECHO FULL OFF");
        }

        public override void Dispose() {
            base.Dispose();
        }
    }
}
