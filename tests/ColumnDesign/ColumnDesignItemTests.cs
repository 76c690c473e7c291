using BrareRio.Analysis;
using BrareRio.Analysis.Column;
using Xunit;

namespace BrareRio.Tests.ColumnDesign
{
    /// <summary>
    /// A column design replicated for a new design (part 009: AnalysisDesignManager.Add starts a new
    /// design as a copy of the one the elements came from).
    /// </summary>
    public class ColumnDesignItemTests
    {
        [Fact]
        public void AReplicaKeepsTheUserDefinedForces()
        {
            var design = new ColumnDesignItem("C1");
            var force = new InternalForcesUserValue();
            design.UserDefinedForces.Add(force);

            var replica = (ColumnDesignItem)design.Replicate("C2");

            Assert.Equal(new[] { force }, replica.UserDefinedForces);
            Assert.NotSame(design.UserDefinedForces, replica.UserDefinedForces);
        }
    }
}
