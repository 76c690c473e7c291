using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using Xunit;
using static BrareRio.Tests.Export.ExportModel;

namespace BrareRio.Tests.Export
{
    /// <summary>
    /// The structural elements of the model become exportables (the exportable
    /// factories), get their materials, sections and actions (ExportInitializer) and are written
    /// to the solver's .dat by the system generation.
    /// </summary>
    [Collection("ProgramStandIns")]
    public class ExportTests
    {
        [Fact]
        public void ASlabOnWallsAndColumnsWithALoadIsWrittenToTheDat()
        {
            Document doc = NewProject(out UIApplication uiApp);
            Material concrete = AddMaterial(doc, "C30/37", StructuralAssetClass.Concrete, 30);
            Floor slab = AddSlab(doc, concrete, 0.20, 3, (0, 0), (6, 0), (6, 4), (0, 4));
            Wall wall = AddWall(doc, concrete, 0.25, (0, 0), (0, 4), 0, 3);
            FamilyInstance column = AddColumn(doc, concrete, 0.30, (6, 2), 0, 3);
            AddAreaLoad(doc, "Live", "Office", 2.5, 3, 0, 0, 6, 4);

            // as the system generation (job 10) joins it once its dialog is confirmed: the
            // exportables of the view get their materials, sections and actions, then each prints itself
            string log = BrareRio.Tests.Analysis.CommandsAcTests.UseStandIns();
            SystemGenerateData data = SystemGenerateCmd.CreateData(doc, (View3D)doc.ActiveView);
            Assert.True(SystemGenerateWorker.Generate3DFEAModel(doc, data));
            // not to be processed at once (the dialog's default): the solver is not started
            Assert.False(File.Exists(log));
            string dat = Path.Combine(Path.GetDirectoryName(BrareRio.Application.Instance.MainSystemPathName(doc)), "frame.dat");

            string[] lines = File.ReadAllLines(dat);
            string Record(string start, string guid) =>
                lines[Array.FindIndex(lines, l => l == "GUID \"" + guid + "\"") - (start == "SLN" ? 2 : 1)];

            // the areas: numbered, with their material, the reinforcement's material and their
            // thickness in metres; the system's Z axis points down (gravity along +Z)
            Assert.StartsWith("SAR 1001 ", Record("SAR", slab.UniqueId));
            Assert.Contains(" MNO 1 MRF 2 ", Record("SAR", slab.UniqueId));
            Assert.EndsWith(" T 0.200000", Record("SAR", slab.UniqueId));
            Assert.StartsWith("SAR 1002 ", Record("SAR", wall.UniqueId));
            Assert.EndsWith(" T 0.250000", Record("SAR", wall.UniqueId));
            Assert.Equal(8, lines.Count(l => l.StartsWith("SARB OUT")));
            Assert.Contains("SLNB X1 6.000000 Y1 0.000000 Z1 -3.000000 X2 6.000000 Y2 -4.000000 Z2 -3.000000 ", lines);

            // the column: a structural line with its section, from its foot up to the slab
            Assert.Matches(@"^SLN 1001  SNO +\d+ ", Record("SLN", column.UniqueId));
            Assert.Contains("SLNB X1 6.000000 Y1 -2.000000 Z1 0.000000 X2 6.000000 Y2 -2.000000 Z2 -3.000000 ", lines);

            // the load case (with the dead load, as the dialog's defaults ask) and its area load in
            // kN/m², acting along the system's Z
            int lc = Array.IndexOf(lines, "LC 1 DLZ 1.0");
            Assert.StartsWith(" AREA TYPE PZZ ", lines[lc + 2]);
            Assert.StartsWith("          P1 2.500000 \tX1 0.000000\tY1 0.000000\tZ1 -3.000000", lines[lc + 3]);
        }

        [Fact]
        public void ACombinationNamedByANumberIsWrittenUnderThatNumber()
        {
            Document doc = new Autodesk.Revit.ApplicationServices.Application().NewProjectDocument(UnitSystem.Metric);
            LoadCase dead = LoadCase.Create(doc, "Dead", LoadNature.Create(doc, "Dead").Id, ElementId.InvalidElementId);
            LoadCombination combination = LoadCombination.Create(doc, "5", LoadCombinationType.Combination, LoadCombinationState.Ultimate);
            combination.SetComponents(new List<LoadComponent> { new LoadComponent(dead.Id, 1.35) });

            var exporter = new LoadCombinationExporter(doc);
            exporter.Collect();
            var stream = new MemoryStream();
            using (var t = new Transaction(doc, "Export"))
            using (var writer = new StreamWriter(stream))
            {
                // editable, as during the export: the id is also stored on the combination
                t.Start();
                Assert.True(exporter.Export(new List<int> { dead.Number }, writer));
                t.Commit();
            }

            string text = System.Text.Encoding.UTF8.GetString(stream.ToArray());
            Assert.Contains("\nLC 5 TYPE (D) TITL '5'", text);
            Assert.Equal(new[] { 5 }, exporter.GetCombinationIds());
        }
    }
}
