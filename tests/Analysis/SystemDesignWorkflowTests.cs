using System.Linq;
using BrareRio.Analysis;
using Xunit;

namespace BrareRio.Tests.Analysis
{
    /// <summary>
    /// The design workflow's reading of load case combination formulas (part 009), on which the
    /// beam and column design calculations collect their load cases.
    /// </summary>
    public class SystemDesignWorkflowTests
    {
        [Fact]
        public void CombinationFormulaGivesEachLoadCaseWithItsActionAndFactor()
        {
            var components = AnalysisDesignWorkflow.ParseLoadCaseCombinationString("1.35G(1+3)+1.5Q(2)-0.5W(14)");

            Assert.Equal(new[] { 1, 3, 2, 14 }, components.Select(c => c.LcNumber));
            Assert.Equal(new[] { "G", "G", "Q", "W" }, components.Select(c => c.Action));
            Assert.Equal(new[] { 1.35, 1.35, 1.5, -0.5 }, components.Select(c => c.Factor));
            Assert.Empty(AnalysisDesignWorkflow.ParseLoadCaseCombinationString(""));
        }
    }
}
