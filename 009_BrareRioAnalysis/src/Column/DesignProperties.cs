// The design settings of a column design: written from its callers (Calculation, ColumnCreepHandler,
// ColumnImperfectionHandler, ColumnDesignItem, ColumnDesignCmd); the first commit lacks it.
using System;

namespace BrareRio.Analysis.Column
{
    /// <summary>
    /// The settings of a column design as the .dat writer reads them: buckling factors, curvature
    /// distribution, imperfections, creep, minimum eccentricity and the output preset. Stored with
    /// the column design item.
    /// </summary>
    [Serializable]
    public class DesignProperties
    {
        /// <summary>Buckling length factors in the XY and XZ planes.</summary>
        public double BetaY { get; set; } = 1.0;
        public double BetaZ { get; set; } = 1.0;

        /// <summary>Factor of the curvature distribution (about pi^2 = 10 for a sine shape).</summary>
        public double CurvatureDistributionY { get; set; } = 10.0;
        public double CurvatureDistributionZ { get; set; } = 10.0;

        /// <summary>Geometric imperfection (inclination) in the XY and XZ planes.</summary>
        public double GeometricImperfectionXY { get; set; }
        public double GeometricImperfectionXZ { get; set; }
        public ColumnAnalysisDesign.ImperfectionSource GeometricImperfectionSource { get; set; } = ColumnAnalysisDesign.ImperfectionSource.Member;

        /// <summary>Number of members acting together in the XY and XZ planes.</summary>
        public int ParticipantsXY { get; set; } = 1;
        public int ParticipantsXZ { get; set; } = 1;

        /// <summary>0 none, 1 the XY plane is held, 2 the XZ plane is held.</summary>
        public int FixBendingDirection { get; set; }

        public bool ConsiderCreep { get; set; }
        public double FinalCreepCoefficient { get; set; }

        public double MinEccentricity { get; set; }
        public bool NetCrossSection { get; set; }

        /// <summary>Index and name of the output preset (ColumnDesignEchoSet) of the design.</summary>
        public int OutputPresetIdx { get; set; }
        public string OutputPresetName { get; set; } = string.Empty;

        public DesignProperties DeepCopy()
        {
            var copy = (DesignProperties)MemberwiseClone();
            copy.OutputPresetName = string.Copy(OutputPresetName ?? string.Empty);
            return copy;
        }
    }
}
