/*
 * Drives RevitLoadCombinationAgent against a fresh metric project. The first test opens an edit
 * with BeginEdit, passes in a new combination with UpdateLoadCombinations, closes with EndEdit,
 * and checks the Revit LoadCombination it creates. The second test reads an existing nested
 * combination back and checks that its factors are flattened onto load cases. Both tests create
 * their load cases inside a committed transaction and store an empty load nature mapping before
 * the agent reads combinations.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis;
using BrareRio.Analysis.UI;
using Xunit;

namespace BrareRio.Tests.Resources
{
    /// <summary>Job 23: the combinations edited in the load combination dialog, applied to the model as the command does on OK.</summary>
    public class LoadCombinationAdminTests
    {
        [Fact]
        public void ANewCombinationOfTheDialogBecomesARevitLoadCombination()
        {
            Document doc = new Autodesk.Revit.ApplicationServices.Application().NewProjectDocument(UnitSystem.Metric);
            LoadCase dead;
            using (var t = new Autodesk.Revit.DB.Transaction(doc, "cases"))
            {
                t.Start();
                dead = LoadCase.Create(doc, "G1", LoadNature.Create(doc, "Dead").Id, ElementId.InvalidElementId);
                // A CombinationFactor refers to a load case by this number: factor (1, 1.35, 0.0)
                // below picks G1, and the created component must point at its Id.
                dead.Number = 1;
                t.Commit();
            }

            // combinations are read back only in a project with a load nature mapping
            BrareRio.DBUtils.StorableDataHelper<MappedBrarerioLoadNatureDictionary>.Write(doc, new MappedBrarerioLoadNatureDictionary());

            var agent = new RevitLoadCombinationAgent(doc);
            Assert.Empty(agent.Combinations);
            // BeginEdit must succeed before UpdateLoadCombinations is called, and EndEdit closes
            // the edit before the document is queried.
            Assert.True(agent.BeginEdit());
            var rule = new CombinationRule { Id = 7, Designation = "1.35*G1", ActionType = CombinationRule.ActionTypeEnum.ULS_STR };
            rule.Factors.Add(new CombinationFactor(1, 1.35, 0.0));
            // The rule is marked IsNew, and the test expects it to become a new Revit combination.
            agent.UpdateLoadCombinations(new[] { new DesignCombination(rule) { IsNew = true } });
            agent.EndEdit();

            LoadCombination created = doc.Elements.OfType<LoadCombination>().Single();
            // The name is built from the rule's Id 7, and ULS_STR comes out as the Ultimate state.
            Assert.Equal("BrareRio 7", created.Name);
            Assert.Equal(LoadCombinationState.Ultimate, created.State);
            LoadComponent component = created.GetComponents().Single();
            Assert.Equal(dead.Id, component.LoadCaseOrCombinationId);
            Assert.Equal(1.35, component.Factor, 6);
            // A second agent reading the document gets the number 7 back from the stored
            // combination, so the rule Id survives the round trip.
            Assert.Equal(7, new RevitLoadCombinationAgent(doc).Combinations.Single().Number);
        }

        [Fact]
        public void ANestedCombinationGivesItsLoadCasesTheOuterFactorTimesTheInner()
        {
            Document doc = new Autodesk.Revit.ApplicationServices.Application().NewProjectDocument(UnitSystem.Metric);
            using (var t = new Autodesk.Revit.DB.Transaction(doc, "cases"))
            {
                t.Start();
                LoadCase dead = LoadCase.Create(doc, "G1", LoadNature.Create(doc, "Dead").Id, ElementId.InvalidElementId);
                dead.Number = 1;
                LoadCombination inner = LoadCombination.Create(doc, "inner", LoadCombinationType.Combination, LoadCombinationState.Ultimate);
                inner.SetComponents(new[] { new LoadComponent(dead.Id, 0.8) });
                LoadCombination outer = LoadCombination.Create(doc, "outer", LoadCombinationType.Combination, LoadCombinationState.Ultimate);
                // outer holds inner with factor 1.5, and inner holds G1 with factor 0.8.
                outer.SetComponents(new[] { new LoadComponent(inner.Id, 1.5) });
                t.Commit();
            }
            BrareRio.DBUtils.StorableDataHelper<MappedBrarerioLoadNatureDictionary>.Write(doc, new MappedBrarerioLoadNatureDictionary());

            DesignCombination outerCombination = new RevitLoadCombinationAgent(doc).Combinations.Single(c => c.Name == "outer");
            CombinationFactor factor = outerCombination.Factors.Single();
            Assert.Equal(1, factor.LoadCaseNumber);
            // The factors are multiplied along the nesting, 1.5 × 0.8 = 1.2 on load case 1. The
            // single factor shows that inner itself is not listed.
            Assert.Equal(1.2, factor.Factor, 6);
        }
    }
}
