using System.Collections.Generic;
using System.Linq;
using BrareRio.Analysis;
using BrareRio.Analysis.UI;
using Xunit;
using AT = BrareRio.Analysis.CombinationRule.ActionTypeEnum;

namespace BrareRio.Tests.UI
{
    public class CombinationTests
    {
        private static DesignCombination Combination(int number, AT type, string formula, bool selected)
            => new DesignCombination(new CombinationRule
            {
                Id = number,
                ActionType = type,
                Designation = formula,
                Factors = new List<CombinationFactor> { new CombinationFactor(1, 1.35, 1.0) }
            }) { Selected = selected };

        [Fact]
        public void BeamDesignStoresTheSelectedCombinationsAsRowsItsCalculationReadsBack()
        {
            // BeamDesignCmd stores GetSelected; BeamDesignCalculation splits each row at tabs into
            // number, action type and formula and reads the type back with ActionTypeFromString.
            var rows = DesignCombination.GetSelected(new[]
            {
                Combination(3001, AT.ULS, "1.35G(1+3)+1.5Q(2)", true),
                Combination(3002, AT.Freq, "1.0G(1)", false),
                Combination(3003, AT.QP, "1.0G(1)+0.3Q(2)", true),
            });

            Assert.Equal(2, rows.Count);
            var fields = rows[1].Split('\t');
            Assert.Equal(new[] { "3003", "QP", "1.0G(1)+0.3Q(2)" }, fields);
            Assert.Equal(AT.Qperm, CombinationRule.ActionTypeFromString(fields[1]));
            Assert.Equal(AT.Ultimate, CombinationRule.ActionTypeFromString(rows[0].Split('\t')[1]));
        }

        [Fact]
        public void EveryActionTypeSurvivesItsNameAndNoneOrUnknownNamesGiveNone()
        {
            // Load usages are named with ActionTypeAsString and read back with ActionTypeFromString;
            // slab designs store their crack and deflection types the same way.
            foreach (var type in DesignCombination.GetSupportedActionTypes())
                Assert.Equal(type, CombinationRule.ActionTypeFromString(CombinationRule.ActionTypeToString(type)));
            Assert.DoesNotContain(AT.None, DesignCombination.GetSupportedActionTypes());

            // None has no name, so the column design writes NONE in its place.
            Assert.Equal(string.Empty, Combination(1, AT.None, "", true).ActionTypeAsString);
            // The exporter hands in a type name, which names no action type.
            Assert.Equal(AT.None, CombinationRule.ActionTypeFromString("Autodesk.Revit.DB.Structure.LoadCombination"));
            Assert.Equal(AT.None, CombinationRule.ActionTypeFromString("12"));
            Assert.Equal(AT.ENV_SLS_RARE, CombinationRule.ActionTypeFromString(" env_sls_rare "));
        }

        [Fact]
        public void TheNamesOneKindOfCombinationGoesByAreOneActionType()
        {
            // The agent marks Revit's ultimate combinations ULS; slab design writes Ultimate ones and
            // requires ST, beam design requires a ULS type (91).
            Assert.True(AT.ULS == AT.Ultimate && AT.ULS == AT.ST && AT.ULS == AT.ULSPermanentAndTransient && (int)AT.ULS == 91);
            // Slab design's crack and deflection types (QP, FR, CO) get the keywords of Permanent,
            // Frequent and Rare; beam design's Qperm and Freq are the same kinds.
            Assert.True(AT.QP == AT.Permanent && AT.Qperm == AT.Permanent);
            Assert.True(AT.FR == AT.Frequent && AT.Freq == AT.Frequent);
            Assert.Equal(AT.Rare, AT.CO);
            // Envelopes stay apart from the combinations they envelope.
            Assert.NotEqual(AT.Rare, AT.ENV_SLS_RARE);
            Assert.NotEqual(AT.QP, AT.ENV_SLS_QP);
        }
    }
}
