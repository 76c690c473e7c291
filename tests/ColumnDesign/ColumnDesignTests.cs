using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using BrareRio.Analysis.Properties;
using BrareRio.Analysis.UI;
using BrareRio.DB;
using elbenor.fea;
using Xunit;
using AT = BrareRio.Analysis.CombinationRule.ActionTypeEnum;

namespace BrareRio.Tests.ColumnDesign
{
    /// <summary>
    /// Column design (part 009, job 31: ColumnDesignCmd): a new design for the selected columns,
    /// whose .dat the command writes from the system's results before it schedules sps.exe on it
    /// (which Mono cannot reach: the system path check holds a WPF message box); the creep and
    /// imperfection cases of the design's combinations.
    /// </summary>
    [Collection("ProgramStandIns")]
    public class ColumnDesignTests
    {
        private const double Ft = 0.3048;

        /// <summary>
        /// A saved project with one 3 m column "C 30/30" at axis B/2 between "Level 0" (2 m) and
        /// "Level 1" (5 m). Its system folder holds the result database (the column as structural
        /// line 7 of the building graph with its 30/30 cross section; load cases 1 (G) and 2 (Q) with the column's forces at bottom,
        /// middle and top) and the work database with the system record.
        /// </summary>
        private static ExternalCommandData ColumnProject(out Element column)
        {
            string dir = Path.Combine(Path.GetTempPath(), "column_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var doc = new Document { PathName = Path.Combine(dir, "house.rvt") };
            var uiDoc = new UIDocument(doc);
            var uiApp = new UIApplication { ActiveUIDocument = uiDoc };
            uiDoc.Application = uiApp;
            Level.Create(doc, 2 / Ft).Name = "Level 0";
            Level.Create(doc, 5 / Ft).Name = "Level 1";
            column = new FamilyInstance { Name = "C 30/30", Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_StructuralColumns) };
            doc.AddElement(column);
            column.AddParameter(BuiltInParameter.COLUMN_LOCATION_MARK, StorageType.String, "B/2");
            var analytical = new AnalyticalModelColumn(column.Id) { Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_ColumnAnalytical) };
            analytical.Curves.Add(Line.CreateBound(new XYZ(0, 0, 2 / Ft), new XYZ(0, 0, 5 / Ft)));
            doc.AddElement(analytical);

            string sys = BrareRio.Application.Instance.MainSystemPathName(doc);
            using (var cdb = new FileCdb())
            {
                Assert.Equal(CdbError.NONE, cdb.open(sys));
                // node 1: the column (member type 1) as structural line 7, cross section 1, 3 m long, axis along Z
                Write(cdb, BuildingGraph.NodeKwh, 1, column.Id.IntegerValue, 1, 1, 7, 1, 1, 3 / Ft, 0,
                    0, 0, 2 / Ft, 0, 0, 1, 1, 0, 0, 0, 1, 0);
                CdbRecords.WriteRows(cdb.Index, FeaKeys.CrossSection, 1, new[] { new CrossSectionRecord { id = 1, A = 0.09, Iy = 0.000675, Iz = 0.000675, E = 3.0e7 } });
                CdbRecords.WriteRows(cdb.Index, FeaKeys.LoadCase, 1, new[] { new LoadCaseRecord { id = 1, Title = "Dead load", Action = "G" } });
                CdbRecords.WriteRows(cdb.Index, FeaKeys.LoadCase, 2, new[] { new LoadCaseRecord { id = 2, Title = "Live load", Action = "Q" } });
                CdbRecords.WriteRows(cdb.Index, FeaKeys.MemberForces, 1, new[]
                {
                    Force(column, 0.0, -100, 10, 0), Force(column, 0.5, -100, 2, 0), Force(column, 1.0, -100, -5, 0),
                });
                CdbRecords.WriteRows(cdb.Index, FeaKeys.MemberForces, 2, new[]
                {
                    Force(column, 0.0, -50, 0, 4), Force(column, 1.0, -50, 0, -2),
                });
            }
            using (var sdb = new FileCdb())
            {
                Assert.Equal(CdbError.NONE, sdb.open(Path.ChangeExtension(sys, ".sdb")));
                BrareRio.Tests.Results.ResultsTests.WriteSystem(sdb);
            }
            return new ExternalCommandData(uiApp);
        }

        private static MemberForceRecord Force(Element column, double xi, double n, double my, double mz)
        {
            return new MemberForceRecord { kind = 2, structural_id = 7, xi = xi, z = 2 + 3 * xi, n = n, my = my, mz = mz, Guid = column.UniqueId };
        }

        private static unsafe void Write(ICdb cdb, int kwh, int kwl, params double[] values)
        {
            fixed (double* p = values)
                Assert.Equal(CdbError.NONE, cdb.write(kwh, kwl, p, (ulong)(values.Length * sizeof(double)), CdbReadWriteMode.kNew));
        }

        /// <summary>
        /// The dialog data as ColumnDesignCmd fills it, with the user's combination 1 = 1.35G(1)+1.5Q(2)
        /// (psi2 1.0 and 0.3) and, where asked for, combination 2 = 1.5Q(2) (psi2 0).
        /// </summary>
        private static ColumnDesignDlgModel DialogData(Document doc, Element column, bool withSecondCombination = false)
        {
            var data = new ColumnDesignDlgModel(doc) { Name = "C1" };
            data.initialize(new[] { column.UniqueId }.ToList());
            data.UserDefinedCombinations.Add(new DesignCombination(new CombinationRule
            {
                Id = 1, ActionType = AT.ULS, Designation = "1.35G(1)+1.5Q(2)",
                Factors = { new CombinationFactor(1, 1.35, 1.0), new CombinationFactor(2, 1.5, 0.3) },
            }));
            if (withSecondCombination)
                data.UserDefinedCombinations.Add(new DesignCombination(new CombinationRule
                {
                    Id = 2, ActionType = AT.ULS, Designation = "1.5Q(2)", Factors = { new CombinationFactor(2, 1.5, 0.0) },
                }));
            return data;
        }

        [Fact]
        public void TheSelectedColumnGetsTheNewDesignAndItsDatHoldsEachLoadCasesColumnForces()
        {
            ExternalCommandData data = ColumnProject(out Element column);
            UIDocument uiDoc = data.Application.ActiveUIDocument;
            Document doc = uiDoc.Document;
            // ColumnDesignCmd's steps after its dialog (subExecute holds the WPF dialog, which Mono
            // cannot load): the dialog data of the selection, the design given to the columns'
            // analytical models, the .dat written for the calculation
            ColumnDesignDlgModel dialogData = DialogData(doc, column);
            using (var group = new TransactionGroup(doc))
            {
                group.Start("Create Column Design");
                Assert.True(AnalysisDesignWorkflow.AssignColumnDesignToElements(doc, dialogData.Name,
                    new[] { column.GetAnalyticalModelId() }.ToList(), new[] { dialogData.Columns[0].DesignResult }.ToList()));
                group.Assimilate();
            }
            string datFilename = Calculation.WriteColumnProjectDat(uiDoc, dialogData);

            Assert.Equal("C1", new PropertyManager(doc).getProperties(column.GetAnalyticalModel()).Design);
            Assert.Equal("column_C1", datFilename);
            string[] lines = File.ReadAllLines(AnalysisDesignUtil.DesignSubdirectoryPath(doc, DesignCategory.Column) + datFilename + ".dat");
            Assert.Contains("#define project=\"" + Path.Combine("..", "house") + "\"", lines);
            Assert.Contains("+PROG COLUMN", lines);
            // the names of the columns as a term tree, "C 30/30" giving "C 30 30"
            Assert.Contains("POS \"C1\" PLAC \"B/2\" TEXT \"C 30 30\"", lines);
            Assert.Contains("GEOM L 3.000 BETY 1.0000 BETZ 1.0000 CY 10 CZ 10", lines);
            Assert.Contains("COMB 1 " + CombinationRule.ActionTypeToString(AT.ULS) + " TITL \"1.35G(1)+1.5Q(2)\"", lines);
            // The column from its bottom level (2 m up, in the system's downward z), then per load
            // case: top (1), bottom (2) and middle (3) moments and the governing normal force.
            int sln = Array.FindIndex(lines, l => l.StartsWith("SLN 7 "));
            Assert.Equal(new[]
            {
                "SLN 7 Z0 -2.000 AXIS \"B/2\" LEV \"Level 0\" TITL \"C 30/30\"",
                "LC 1 G TITL \"Dead load\"",
                "SCHN N -100.00 MY1 -5.00 MY2 10.00 MY3 2.00",
                "LC 2 Q TITL \"Live load\"",
                "SCHN N -50.00 MZ1 -2.00 MZ2 4.00",
                "END",
            }, lines.Skip(sln).Take(6));
        }

        /// <summary>Turns creep on (coefficient 2, imperfection 1/200) and writes the creep calculation.</summary>
        private static string[] CreepCalculationLines(ColumnDesignDlgModel data, out ColumnCreepHandler creep, out ColumnImperfectionHandler imperfections)
        {
            data.Design.ConsiderCreep = true;
            data.Design.FinalCreepCoefficient = 2.0;
            data.Design.GeometricImperfectionXY = 0.005;
            imperfections = new ColumnImperfectionHandler(data);
            imperfections.SetupImperfections();
            creep = new ColumnCreepHandler(data);
            using (var stream = new MemoryStream())
            {
                using (var writer = new StreamWriter(stream))
                    creep.WriteStar2CreepCalculation(writer, 0, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, imperfections);
                return System.Text.Encoding.UTF8.GetString(stream.ToArray()).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            }
        }

        [Fact]
        public void CreepCasesCopyOnlyLoadCasesWithPsi2AndCarryTheCombinationsImperfection()
        {
            Document doc = ColumnProject(out Element column).Application.ActiveUIDocument.Document;
            ColumnDesignDlgModel data = DialogData(doc, column, withSecondCombination: true);
            string[] lines = CreepCalculationLines(data, out ColumnCreepHandler creep, out ColumnImperfectionHandler imperfections);

            // Combination 1: its creep case 8001 copies G (psi2 1.0) and Q (psi2 0.3) with the
            // column's imperfection, half way up (quam), against the column's deflection (-y).
            int lc = Array.IndexOf(lines, "LC 8001 Type C Titl 'G(1)+Q(2)+I'");
            Assert.True(lc > 0);
            Assert.Equal(new[] { "  COPY 1 1.00", "  COPY 2 0.30", "  LINE SLN 7 NREF quam TYPE uy -5.0", "" }, lines.Skip(lc + 1).Take(4));
            Assert.Equal(2.0, creep.GetCreepFactorsOfCombination(1)[7]);
            // Combination 2 has no load case with psi2 > 0: no creep case.
            Assert.DoesNotContain(lines, l => l.StartsWith("LC 8002 Type C"));
            Assert.False(creep.HasCreepFactorsOfCombination(2));
            Assert.Equal("+I", imperfections.CreateImperfectionString(2));
        }

        [Fact]
        public void OnlyTheWrittenCreepCasesAreCalculatedAndFireCombinationsGetNone()
        {
            Document doc = ColumnProject(out Element column).Application.ActiveUIDocument.Document;
            ColumnDesignDlgModel data = DialogData(doc, column, withSecondCombination: true);
            data.UserDefinedCombinations.Add(new DesignCombination(new CombinationRule
            {
                Id = 3, ActionType = AT.comb_fi, Designation = "G(1)", Factors = { new CombinationFactor(1, 1.0, 1.0) },
            }));
            string[] lines = CreepCalculationLines(data, out ColumnCreepHandler creep, out ColumnImperfectionHandler imperfections);

            // the fire combination 3 gets no creep case, combination 2 (no psi2) none either, and
            // the calculation asks only for the case that was written, 8001
            Assert.DoesNotContain(lines, l => l.StartsWith("LC 8003"));
            Assert.False(creep.HasCreepFactorsOfCombination(3));
            string[] calculated = lines.SkipWhile(l => !l.StartsWith("+PROG STAR2")).Where(l => l.StartsWith("LC ")).ToArray();
            Assert.Equal(new[] { "LC 8001" }, calculated);
        }
    }
}
