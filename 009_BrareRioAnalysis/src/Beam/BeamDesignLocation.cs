// A design location of the beam design dialog (missing from the repo): written from its callers in BeamDesignCmd.
using System;
using System.Collections.Generic;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// A place along the beam (m from its start) that is designed, with the cross sections there.
    /// Locations sort by their position.
    /// </summary>
    public class BeamDesignLocation : IComparable<BeamDesignLocation>
    {
        /// <summary>Positions closer than this (m) are the same location.</summary>
        public const double Tolerance = 1e-3;

        public BeamDesignLocation(double location, IEnumerable<int> crossSectionIds, string name, string remark)
        {
            Location = location;
            CrossSectionIds = new List<int>(crossSectionIds ?? new int[0]);
            Name = name ?? string.Empty;
            Remark = remark ?? string.Empty;
        }

        public double Location { get; set; }
        public List<int> CrossSectionIds { get; }
        public string Name { get; set; }
        /// <summary>The grid axes mark at the location.</summary>
        public string Remark { get; set; }
        public DesignBendingType SectionType { get; set; } = DesignBendingType.SECT;

        public static bool IsEqualLocation(double a, double b)
        {
            return Math.Abs(a - b) < Tolerance;
        }

        public int CompareTo(BeamDesignLocation other)
        {
            return other == null ? 1 : Location.CompareTo(other.Location);
        }
    }
}
