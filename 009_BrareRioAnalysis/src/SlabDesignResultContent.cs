// The slab design result preset as its dialog edits it (missing from the repo): written from its
// callers SlabDesignEchoSet and DesignResultPresetManagement.
namespace BrareRio.Analysis.UI
{
    /// <summary>The output levels of the slab design listing and its graphical output settings.</summary>
    public class SlabDesignResultContent
    {
        public SlabDesignResultContent(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public int General { get; set; }
        public int LoadCombination { get; set; }
        public int DesignParameter { get; set; }
        public int ULSDesignResults { get; set; }
        public int SLSDesignResults { get; set; }
        public int RequiredReinforcement { get; set; }
        public int AdditionalDesignResults { get; set; }

        public SlabDesignGraphicalOutputSettings GraphicalOutputSettings { get; } = new SlabDesignGraphicalOutputSettings();
    }
}
