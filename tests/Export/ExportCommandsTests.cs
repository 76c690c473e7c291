using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using Xunit;
using static BrareRio.Tests.Export.ExportModel;

namespace BrareRio.Tests.Export
{
    /// <summary>
    /// Job 29: the tendon duct command, run behind its licence check through subExecute. (Jobs 9,
    /// 35 and 43 cannot start under Mono: their database check shows a WPF box and ssd is started
    /// by a quoted path; the foundation records of job 35 are checked in ExportRulesTests, its
    /// solver start in Analysis.ExportDatTests.)
    /// </summary>
    [Collection("ProgramStandIns")]
    public class ExportCommandsTests
    {
        /// <summary>Runs a command's code after the licence check, in the context Execute sets.</summary>
        internal static Result Run(ExternalCommandBase cmd, UIApplication uiApp)
        {
            var data = new ExternalCommandData(uiApp);
            typeof(ExternalCommandBase).GetField("m_commandContext", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cmd, data);
            var args = new object[] { data, string.Empty, new ElementSet() };
            return (Result)cmd.GetType().GetMethod("subExecute", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(cmd, args);
        }

        [Fact]
        public void TendonDuctInputStartsWithALineInTheTendonStyle()
        {
            Document doc = NewProject(out UIApplication uiApp);

            Assert.Equal(Result.Succeeded, Run(new TendonDuctCmd(), uiApp));

            Category style = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Lines).SubCategories.get_Item(TendonDuctBusiness.TendonDuctCurveStyleName);
            Assert.Equal("254 0 254 6", $"{style.LineColor.Red} {style.LineColor.Green} {style.LineColor.Blue} {style.GetLineWeight(GraphicsStyleType.Projection)}");
            ModelCurve line = new FilteredElementCollector(doc).OfClass(typeof(CurveElement)).Cast<ModelCurve>().Single();
            Assert.True(TendonDuctBusiness.ModelCurveIsTendonDuct(line));
            Assert.Equal(new[] { line.Id }, uiApp.ActiveUIDocument.Selection.GetElementIds());

            // a line of that style is exported as a tendon duct (its geometry is its curve, which
            // the stand-in's model curve is given here)
            line.GeometryObjects.Add(line.GeometryCurve);
            ICollection<IExportable> exportables = new StructuralExportablesFactory(doc).createExportables(new MainSystemElementCollector(doc).collectElements());
            BrareRio.Analysis.Export.ExportManager.InitializeConverterFromSdb(doc);
            string dat = Path.Combine(Path.GetDirectoryName(BrareRio.Application.Instance.MainSystemPathName(doc)), "tendon.dat");
            using (var file = new DatFile(dat))
                foreach (IExportable exportable in exportables)
                    exportable.print(file.Writer, file.NumberFormat);
            string[] lines = File.ReadAllLines(dat);
            Assert.StartsWith("GAX \"T001\" TYPE TEND ", lines[0]);
            Assert.Equal("GAXB X1     0.000000 Y1     0.000000 Z1     0.000000 X2     0.304800 Y2     0.000000 Z2     0.000000", lines[1].TrimEnd());
            Assert.Contains(lines, l => l.StartsWith("SLAB NOT 1 REFS \"T001\" "));
        }
    }
}
