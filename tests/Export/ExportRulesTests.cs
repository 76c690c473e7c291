/*
 * Tests two steps of ExportInitializer on a fresh project from NewProject: numbering the solver
 * materials of the exportables that Structural builds, and mapping load natures to solver actions.
 * The material test builds exportables twice over the same document with one initializer and
 * expects the second run to get the first run's numbers back. Both tests clear FailureHandler's
 * messages first, so the message count they assert covers only the step under test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using BrareRio.DB;
using elbenor.fea;
using Xunit;
using static BrareRio.Tests.Export.ExportModel;
using FailureHandler = BrareRio.Revit.Supplements.FailureHandler;

namespace BrareRio.Tests.Export
{
    /// <summary>
    /// The rules the export rests on: the numbering of the solver's materials and the mapping of
    /// the model's load natures to the solver's actions, as ExportInitializer sets them up.
    /// </summary>
    [Collection("ProgramStandIns")]
    public class ExportRulesTests
    {
        /// <summary>
        /// Collects the main system's elements and lets the factory wrap them, giving a new
        /// collection over the current document on each call.
        /// </summary>
        private static ICollection<IExportable> Structural(Document doc) =>
            new StructuralExportablesFactory(doc).createExportables(new MainSystemElementCollector(doc).collectElements());

        [Fact]
        public void MaterialsAreNumberedFromTheLowestFreeNumberAndKeptForTheNextExport()
        {
            Document doc = NewProject(out UIApplication uiApp);
            Material concrete = AddMaterial(doc, "C30/37", StructuralAssetClass.Concrete, 30);
            Material steel = AddMaterial(doc, "S355", StructuralAssetClass.Metal, 355);
            // A material with no structural asset, which the test expects to be written as
            // concrete C30 with one message.
            var plaster = new Material { Name = "Plaster" };
            doc.AddElement(plaster);
            Wall wall = AddWall(doc, concrete, 0.25, (0, 0), (0, 4), 0, 3);
            Wall plain = AddWall(doc, plaster, 0.10, (6, 0), (6, 4), 0, 3);
            FamilyInstance steelColumn = AddColumn(doc, steel, 0.30, (6, 2), 0, 3);
            // The wall and this column share the concrete, so they must share a number; the three
            // distinct materials take 1 to 3.
            FamilyInstance concreteColumn = AddColumn(doc, concrete, 0.30, (3, 2), 0, 3);
            // Clears earlier messages so that the count of one asserted below belongs to this
            // export.
            FailureHandler.ClearMessages();
            var initializer = new ExportInitializer(doc);

            ICollection<IExportable> first = Structural(doc);
            Assert.True(initializer.InitMaterialMappings(first));

            // one number per material, the concrete ones with the reinforcement's number after them
            var numbers = first.OfType<IExportableWithMaterial>().ToDictionary(e => e.Element.Id, e => (e.BrarerioMaterialId, e.BrarerioReinforcementMaterialId));
            Assert.Equal(numbers[wall.Id], numbers[concreteColumn.Id]);
            Assert.Equal(new[] { 1, 2, 3 }, new[] { wall, plain, (Element)steelColumn }.Select(e => numbers[e.Id].BrarerioMaterialId).OrderBy(n => n));
            // The reinforcement takes 4, the next number after the three materials; steel has no
            // reinforcement, so its reinforcement number is 0.
            Assert.Equal((4, 0), (numbers[wall.Id].BrarerioReinforcementMaterialId, numbers[steelColumn.Id].BrarerioReinforcementMaterialId));

            // in the database: the steel as structural steel with its strength, a material without
            // mechanical data as concrete C30 (with a message), the reinforcement as B500
            int cdb = BrarerioDB.Instance(doc).Index;
            (int, int, double) Row(int nr)
            {
                MaterialRecord r = Assert.Single(CdbRecords.ReadRows<MaterialRecord>(cdb, FeaKeys.Material, nr));
                // The strength is rounded to six places because it goes through unit conversions
                // and need not come back as exactly 355 or 30.
                return (r.kind, r.subtype, System.Math.Round(r.fk, 6));
            }
            Assert.Equal((MaterialRecord.Steel, (int)CdbMaterialInterface.SteelType.StructuralSteel, 355.0), Row(numbers[steelColumn.Id].BrarerioMaterialId));
            Assert.Equal((MaterialRecord.Concrete, 0, 30.0), Row(numbers[plain.Id].BrarerioMaterialId));
            Assert.Equal((MaterialRecord.Steel, (int)CdbMaterialInterface.SteelType.ReinforcingSteel, 500.0), Row(4));
            Assert.Equal(1, FailureHandler.CountMessages());

            // a second export finds the numbers in the document and the database and keeps them
            ICollection<IExportable> second = Structural(doc);
            // The return value is not checked here; the test only compares the numbers.
            initializer.InitMaterialMappings(second);
            Assert.Equal(numbers, second.OfType<IExportableWithMaterial>().ToDictionary(e => e.Element.Id, e => (e.BrarerioMaterialId, e.BrarerioReinforcementMaterialId)));
        }

        [Fact]
        public void LoadNaturesAreMappedToTheSystemsDefaultActionsWhichAreCreatedInTheDatabase()
        {
            Document doc = NewProject(out UIApplication uiApp);
            LoadNature dead = LoadNature.Create(doc, "Dead");
            LoadNature live = LoadNature.Create(doc, "Live");
            LoadNature other = LoadNature.Create(doc, "Misc");
            FailureHandler.ClearMessages();

            // An empty list of exportables is enough, since all three natures are still mapped:
            // they are taken from the document, not from the elements.
            Assert.True(new ExportInitializer(doc).InitLoadNatureMapping(new List<IExportable>(), out Dictionary<string, LoadNature> natures));

            Assert.Equal(3, natures.Count);
            var stored = BrareRio.DBUtils.StorableDataHelper<MappedBrarerioLoadNatureDictionary>.Read(doc).Single();
            Assert.Equal("G", stored.GetMappedBrarerioAction(dead));
            Assert.Equal("Q", stored.GetMappedBrarerioAction(live));
            // Only Dead and Live get actions; the third nature maps to none.
            Assert.True(string.IsNullOrEmpty(stored.GetMappedBrarerioAction(other)));
            // Sorted before comparing, so the order in which the actions were created does not
            // matter.
            Assert.Equal(new[] { "G", "Q" }, CdbActionHelper.getActions(BrarerioDB.Instance(doc).Work).Select(a => a.Id).OrderBy(a => a));
            Assert.Equal(1, FailureHandler.CountMessages());
        }
    }
}
