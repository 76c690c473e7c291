/*
 * Handles design result presets separately for columns, beams and slabs: listing, editing one echo
 * set, and bulk-updating them. EditDesignEchoSet has the same signature as the three Edit methods,
 * so any of them can be assigned to it.
 */
using System.Collections.Generic;


namespace BrareRio.Analysis
{
    public delegate bool EditDesignEchoSet(IDesignEchoSet echoSet);

    public interface IDesignResultPresetManagement
    {
        IEnumerable<IDesignEchoSet> ListColumnDesignResultPresets();

        IEnumerable<IDesignEchoSet> ListBeamDesignResultPresets();

        IEnumerable<IDesignEchoSet> ListSlabDesignResultPresets();

        bool EditColumnDesignEchoSet(IDesignEchoSet echoSet);

        bool EditBeamDesignEchoSet(IDesignEchoSet echoSet);

        bool EditSlabDesignEchoSet(IDesignEchoSet echoSet);

        bool UpdateColumnDesignEchoSets(IEnumerable<IDesignEchoSet> echosets);

        bool UpdateBeamDesignEchoSets(IEnumerable<IDesignEchoSet> echosets);

        bool UpdateSlabDesignEchoSets(IEnumerable<IDesignEchoSet> echosets);
    }
}
