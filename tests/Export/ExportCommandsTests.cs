using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using Xunit;
using static BrareRio.Tests.Export.ExportModel;

namespace BrareRio.Tests.Export
{
    /// <summary>
    /// Jobs 9, 29, 33 and 35: the soil profile mapping, the tendon duct command, the design elements
    /// on walls and the foundation export, run behind their licence check through subExecute over a
    /// project whose database holds its system record. (Job 43 cannot start under Mono: ssd is
    /// started by a quoted path.)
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

            // a line of that style is exported as a tendon duct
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

        /// <summary>What the user draws after a model line command: a model curve in the style, in a committed transaction.</summary>
        private static ModelCurve Draw(Document doc, Curve curve, GraphicsStyle style)
        {
            using (var trx = new Transaction(doc, "Model Line"))
            {
                trx.Start();
                ModelCurve line = doc.Create.NewModelCurve(curve, SketchPlane.Create(doc, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero)));
                line.LineStyle = style;
                trx.Commit();
                return line;
            }
        }

        [Fact]
        public void ATendonLineDrawnInItsStyleIsCheckedAndFindsItsStationsASplineIsWarnedOf()
        {
            Document doc = NewProject(out UIApplication uiApp);
            BrareRio.Application app = BrareRio.Tests.Start.AnalysisStartTests.StartAddIn(uiApp);
            string warned = null;
            RvtUIBulletin saved = MessageBox.warning;
            MessageBox.warning = s => { warned = s; return true; };
            try
            {
                // the station input leaves a line in its style; the duct input then starts from a line in the duct's own style
                Assert.Equal(Result.Succeeded, Run(new TendonStationCmd(), uiApp));
                Assert.Equal(Result.Succeeded, Run(new TendonDuctCmd(), uiApp));
                var template = (ModelCurve)doc.GetElement(uiApp.ActiveUIDocument.Selection.GetElementIds().Single());
                Assert.True(TendonDuctBusiness.ModelCurveIsTendonDuct(template));

                GraphicsStyle station = TendonDuctBusiness.GetTendonDuctStationCurveStyle(doc), duct = TendonDuctBusiness.GetTendonDuctCurveStyle(doc);
                ModelCurve crossing = Draw(doc, Line.CreateBound(P(2, 0, 0), P(2, 2, 0)), station);
                ModelCurve line = Draw(doc, Line.CreateBound(P(0, 1, 0), P(6, 1, 0)), duct);
                Assert.Null(warned);
                Assert.Equal(new[] { (int.MinValue, 0.0), (crossing.Id.IntegerValue, 2.0), (int.MaxValue, 6.0) },
                    TendonDuctBusiness.GetCurrentTendonDuctStations(doc, line).Select(s => (s.MarkingElementId, Math.Round(s.Location, 6))));

                Draw(doc, HermiteSpline.Create(new[] { P(0, 3, 0), P(3, 4, 0), P(6, 3, 0) }, false), duct);
                Assert.Equal("Dieser Kurventyp kann nicht als Spannglied exportiert werden.", warned);
            }
            finally
            {
                MessageBox.warning = saved;
                BrareRio.Tests.Start.AnalysisStartTests.StopAddIn(app, uiApp);
            }
        }

        [Fact]
        public void ConvertingALineToADuctKeepsTheStationLinesOfOtherDucts()
        {
            Document doc = NewProject(out UIApplication uiApp);
            GraphicsStyle station = TendonDuctBusiness.GetTendonDuctStationCurveStyle(doc), duct = TendonDuctBusiness.GetTendonDuctCurveStyle(doc);
            // a duct beside the new one, with a station line at 4 m that the new one does not cross
            ModelCurve other = Draw(doc, Line.CreateBound(P(0, 2.5, 0), P(6, 2.5, 0)), duct);
            ModelCurve otherStation = Draw(doc, Line.CreateBound(P(4, 1.2, 0), P(4, 3, 0)), station);
            Draw(doc, Line.CreateBound(P(2, 0, 0), P(2, 2, 0)), station);
            ModelCurve line = Draw(doc, Line.CreateBound(P(0, 1, 0), P(6, 1, 0)), doc.Settings.Categories.get_Item(BuiltInCategory.OST_Lines).GetGraphicsStyle(GraphicsStyleType.Projection));

            Assert.True(TendonDuctBusiness.ConvertModelineToDuct(doc, new[] { line }));

            Assert.True(TendonDuctBusiness.ModelCurveIsTendonDuct(line));
            Assert.NotNull(doc.GetElement(otherStation.Id));
            Assert.Contains(TendonDuctBusiness.GetCurrentTendonDuctStations(doc, other), s => s.MarkingElementId == otherStation.Id.IntegerValue);
        }

        /// <summary>An isolated footing F1 of 2 m x 1.5 m x 0.6 m whose support lies at (4 m, 5 m, -1 m).</summary>
        private static FamilyInstance AddFooting(Document doc)
        {
            var symbol = new FamilySymbol { Name = "F1", FamilyName = "Einzelfundament" };
            symbol.AddParameter(new InternalDefinition("bx", StorageType.Double), m(2.0));
            symbol.AddParameter(new InternalDefinition("by", StorageType.Double), m(1.5));
            symbol.AddParameter(new InternalDefinition("h", StorageType.Double), m(0.6));
            doc.AddElement(symbol);
            var footing = new FamilyInstance
            {
                StructuralType = StructuralType.Footing,
                Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_StructuralFoundation),
                Symbol = symbol,
                Location = new LocationPoint(P(4, 5, -1)),
            };
            footing.AddParameter(BuiltInParameter.ALL_MODEL_MARK, StorageType.String, "F1");
            footing.GeometryObjects.Add(Box((4, 5), 2.0, 1.5, -1.6, -1.0));
            doc.AddElement(footing);
            return footing;
        }

        [Fact]
        public void FoundationExportWritesTheFootingsAndStartsTheSolverOnThem()
        {
            Document doc = NewProject(out UIApplication uiApp);
            FamilyInstance footing = AddFooting(doc);
            AddColumn(doc, null, 0.30, (4, 5), -1, 2);
            BrareRio.Tests.Analysis.CommandsAcTests.UseStandIns();
            string dir = Path.GetDirectoryName(BrareRio.Application.Instance.MainSystemPathName(doc));

            Assert.Equal(Result.Succeeded, Run(new FoundationExportCmd(), uiApp));

            // the footing's mark, its size in cm (the widths negated, the length first) and its
            // support in metres in the system, whose Y and Z axes point the other way
            string dat = Path.Combine(dir, "frame_foot.dat");
            string[] lines = File.ReadAllLines(dat);
            Assert.Contains("PROG FOOTING", lines);
            Assert.Contains("POS \"F1\"", lines);
            Assert.StartsWith("GEOM TYPE EINZ BX -200.000000 BY -150.000000 HI 60.000000 HA 60.000000 ", lines.Single(l => l.StartsWith("GEOM")));
            Assert.StartsWith("SPT X 4.000000 Y -5.000000 Z 1.000000 NX 0.000000 NY 0.000000 NZ 1.000000 ", lines.Single(l => l.StartsWith("SPT")));
            Assert.Contains("GUID \"" + footing.UniqueId + "\"", lines.Single(l => l.StartsWith("SPT")));
            // the column standing on it, in cm
            Assert.Contains("COLU CX 30.000000 CY 30.000000", lines);

            // the run is a task of the task monitor: the stand-in solver, in the folder of the .dat
            string standIns = BrareRio.Tests.Analysis.CommandsAcTests.StandInDir();
            AnalysisTask task = AnalysisTaskManager.Instance.Tasks.ToList().Single(t => t.WorkingDirectory == dir);
            for (int i = 0; i < 300 && task.State == AnalysisTaskState.ANALYSIS_TASK_WORKING; i++)
                Thread.Sleep(100);
            Assert.Equal(Path.Combine(standIns, "sps.exe"), task.Program);
            Assert.Equal("\"" + dat + "\" /S\"" + standIns + "\" /utf8", task.Options);
            Assert.Equal(AnalysisTaskState.ANALYSIS_TASK_FINISHED, task.State);
        }

        [Fact]
        public void SoilProfileMappingCollectsTheFoundationsAndWritesNothing()
        {
            Document doc = NewProject(out UIApplication uiApp);
            AddFooting(doc);
            string dir = Path.GetDirectoryName(BrareRio.Application.Instance.MainSystemPathName(doc));
            string[] files = Directory.GetFiles(dir);

            Assert.Equal(Result.Succeeded, Run(new SoilProfileMappingCmd(), uiApp));

            Assert.Equal(files, Directory.GetFiles(dir));
        }

        [Fact]
        public void DesignElementsOnWallsAreWrittenAsSectionsAndLinesUpTheWalls()
        {
            Document doc = NewProject(out UIApplication uiApp);
            // a wall 4 m long along X, 3 m high, 0.25 m thick, facing +Y
            AddWall(doc, null, 0.25, (0, 0), (4, 0), 0, 3).Orientation = XYZ.BasisY;

            string notice = null;
            RvtUIMessage saved = MessageBox.notification;
            MessageBox.notification = (t, s) => { notice = s; return true; };
            try
            {
                Assert.Equal(Result.Succeeded, Run(new CreateDesignElementsOnWalls(), uiApp));
            }
            finally
            {
                MessageBox.notification = saved;
            }

            Assert.Equal("Exported 1 Design Element Definitions to \nframe_de_walls.dat", notice);

            string[] lines = File.ReadAllLines(Path.Combine(Path.GetDirectoryName(BrareRio.Application.Instance.MainSystemPathName(doc)), "frame_de_walls.dat"));
            // its cross-section: the length as height, the thickness as width; its design element:
            // a line up the wall's middle (in the system, whose Z axis points down), along the wall
            Assert.Contains("SREC 301 H 4.00000 B 0.25000 MNO 0 ", lines);
            Assert.Contains("DSLN 301 NCS 301 FREF SC HDIV 0.5", lines);
            Assert.Contains(" DGEO LINE X1 2.00000 0.00000 0.00000 X2 2.00000 0.00000 -3.00000 DRX 1.00000 0.00000 0.00000", lines);
        }
    }
}
