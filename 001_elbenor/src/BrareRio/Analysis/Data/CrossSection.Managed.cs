using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Analysis.Data
{
    /// <summary>
    /// A cross section built in code rather than read from the database: its names and
    /// materials, its loops and its bars.
    /// </summary>
    public partial class CrossSection
    {
        public CrossSection()
        {
            _loops = new List<CrossSectionBoundaryLoop>();
            _points = new List<CrossSectionPolygonPoint>();
            _allPointReinforcements = new List<CrossSectionPointReinforcement>();
            _pointReinforcements = new List<CrossSectionPointReinforcement>();
            _lineReinforcements = new List<CrossSectionLineReinforcement>();
        }

        public string Designation { get; set; } = string.Empty;

        public int IdMaterial { get; set; } = -1;

        public int IdReinforcementMaterial { get; set; } = -1;

        public int IdShearReinforcementMaterial { get; set; } = -1;

        /// <summary>Where the section's reference point lies; Explicit takes ExplicitCenterY/Z.</summary>
        public ReferencePositionEnum ReferencePosition { get; set; }

        public double ExplicitCenterY { get; set; }

        public double ExplicitCenterZ { get; set; }

        /// <summary>Whether bars can be placed in the section.</summary>
        public virtual bool HasReinforcementAbility => false;

        /// <summary>
        /// The outer boundary gives the outline points and the bounding box; holes are only kept
        /// as loops.
        /// </summary>
        public void AddBoundary(CrossSectionBoundaryLoop loop)
        {
            _loops.Add(loop);
            if (loop.Type == CrossSectionBoundaryLoop.LoopType.Boundary && loop.Points.Count > 0)
            {
                _points = loop.Points;
                _boundingBox = new CrossSectionBoundingBox
                {
                    YMin = _points.Min(p => p.Y),
                    YMax = _points.Max(p => p.Y),
                    ZMin = _points.Min(p => p.Z),
                    ZMax = _points.Max(p => p.Z)
                };
            }
        }

        /// <summary>Removes the outline and the holes.</summary>
        public void ClearBoundaries()
        {
            _loops.Clear();
            _points = new List<CrossSectionPolygonPoint>();
            _boundingBox = null;
        }

        public void SetPointReinforcements(List<CrossSectionPointReinforcement> pointReinforcements)
        {
            _pointReinforcements = pointReinforcements;
            _allPointReinforcements = new List<CrossSectionPointReinforcement>(pointReinforcements);
        }

        public void AddLineReinforcement(CrossSectionLineReinforcement lineReinforcement)
        {
            _lineReinforcements.Add(lineReinforcement);
        }

        public void SetLineReinforcements(List<CrossSectionLineReinforcement> lineReinforcements)
        {
            _lineReinforcements = lineReinforcements;
        }
    }
}
