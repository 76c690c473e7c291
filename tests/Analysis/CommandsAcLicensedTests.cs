/*
 * Runs guarded analysis commands against a project made by CommandsAcTests.SavedProject. One test
 * calls CallAnimator's public Execute with an empty frame.cdb in the system folder and expects a
 * failure carrying an entitlement message. The other gets past the check by subclassing
 * AlignAnalyticalModelColumns and calling its protected subExecute on two selected analytical
 * columns.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using Xunit;

namespace BrareRio.Tests.Analysis
{
    /// <summary>
    /// Licence-guarded commands of part 009 (files A to C): the licence check refuses, and the jobs
    /// behind it run through subExecute.
    /// </summary>
    [Collection("ProgramStandIns")]
    public class CommandsAcLicensedTests
    {
        /// <summary>
        /// The subclass only exposes the protected subExecute; the message it fills by ref is
        /// dropped.
        /// </summary>
        private sealed class Align : AlignAnalyticalModelColumns
        {
            public Result Run(ExternalCommandData data) { string m = string.Empty; return subExecute(data, ref m, new ElementSet()); }
        }

        [Fact]
        public void TheLicenceCheckRefusesWithoutALicence()
        {
            ExternalCommandData data = CommandsAcTests.SavedProject(out string systemDir);
            string log = CommandsAcTests.UseStandIns();
            File.WriteAllText(Path.Combine(systemDir, "frame.cdb"), string.Empty);
            string message = string.Empty;

            Assert.Equal(Result.Failed, new CallAnimator().Execute(data, ref message, new ElementSet()));
            Assert.Contains("No entitlement", message);
            // UseStandIns gave the log a new file name, so the file exists only if a program
            // started through the configured path wrote to it. Its absence shows the refusal came
            // before any program ran.
            Assert.False(File.Exists(log));
        }

        [Fact]
        public void TheLowerColumnIsAlignedUnderTheUpperOne()
        {
            ExternalCommandData data = CommandsAcTests.SavedProject(out string systemDir);
            Document doc = data.Application.ActiveUIDocument.Document;
            AnalyticalModelColumn upper = Column(doc, new XYZ(0, 0, 10), new XYZ(0, 0, 20));
            AnalyticalModelColumn lower = Column(doc, new XYZ(0, 0, 0), new XYZ(0, 0, 9.5));
            data.Application.ActiveUIDocument.Selection.SetElementIds(new[] { upper.Id, lower.Id });

            // The upper column starts at z 10 and the lower ends at z 9.5, a 0.5 gap. After the
            // run the lower column's top end is expected at 10 and the upper column's bottom end
            // is expected to stay there.
            Assert.Equal(Result.Succeeded, new Align().Run(data));

            Assert.True(lower.GetCurve().GetEndPoint(1).IsAlmostEqualTo(new XYZ(0, 0, 10)));
            Assert.True(upper.GetCurve().GetEndPoint(0).IsAlmostEqualTo(new XYZ(0, 0, 10)));
        }

        private static AnalyticalModelColumn Column(Document doc, XYZ bottom, XYZ top)
        {
            // Each column gets an invalid host id and the analytical column category, and a single
            // line from bottom (end 0) to top (end 1), the end order the assertions read.
            var column = new AnalyticalModelColumn(ElementId.InvalidElementId)
            {
                Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_ColumnAnalytical),
            };
            column.Curves.Add(Line.CreateBound(bottom, top));
            doc.AddElement(column);
            return column;
        }
    }
}
