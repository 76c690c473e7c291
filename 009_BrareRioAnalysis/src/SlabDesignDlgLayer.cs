// One reinforcement layer of the slab design dialog (missing from the repo): written from its caller
// SlabDesignLayerItem (SlabDesign.cs).
namespace BrareRio.Analysis
{
    /// <summary>A reinforcement layer as the dialog edits it; lengths in metres.</summary>
    public class SlabDesignDlgLayer
    {
        public string Name { get; set; }
        public double SelectedDiameter { get; set; }
        public double SelectedSpacing { get; set; }
        public double BoundaryOffset { get; set; }
    }
}
