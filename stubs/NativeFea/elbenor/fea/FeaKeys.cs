// Stand-in for the native elbenor::fea record keys: not the maker's code; the keys the stand-in reads and writes in a CDB (kwh, kwl).
namespace elbenor.fea
{
    /// <summary>
    /// Where the stand-in keeps its records. Keys named by the add-ins' own code are used as they
    /// stand there (materials 1, cross sections 9, load cases 12, structural points/lines/areas
    /// 30/31/32); the others are the stand-in's own choice.
    /// </summary>
    public static class FeaKeys
    {
        public const int Material = 1;
        public const int PrestressingSystem = 4;
        public const int CrossSection = 9;
        public const int LoadCase = 12;
        public const int DesignCase = 13;
        /// <summary>Structural members (kwl = member number).</summary>
        public const int StructuralMember = 335;
        /// <summary>FE nodes of a structural area (kwl = member number).</summary>
        public const int AreaNodes = 336;
        /// <summary>FE quads of a structural area (kwl = member number).</summary>
        public const int AreaQuads = 337;
        /// <summary>Outline points of a cross section (kwl = section number).</summary>
        public const int CrossSectionLoops = 338;
        /// <summary>Support forces of one load case (kwl = load case number).</summary>
        public const int SupportForces = 330;
        /// <summary>Member (beam, column, wall resultant, design element) internal forces of one load case (kwl = load case number).</summary>
        public const int MemberForces = 331;
        /// <summary>Area forces of one load case (kwl = load case number).</summary>
        public const int AreaForces = 333;
        /// <summary>Required reinforcement of one design case (kwl = design case number).</summary>
        public const int Reinforcement = 332;
        /// <summary>Design elements (kwl = design element number).</summary>
        public const int DesignElement = 340;
        /// <summary>Sections (stations) of a design element (kwl = design element number).</summary>
        public const int DesignSections = 341;
        /// <summary>Guids of the members a design element is made of (kwl = design element number).</summary>
        public const int DesignMembers = 342;
        /// <summary>Reinforcement parameters of a slab area for the slab design (kwl = area number).</summary>
        public const int AreaReinforcementParameters = 343;
        /// <summary>Tendon geometry, its definition points and its stressing data (kwl = tendon number).</summary>
        public const int Tendon = 350, TendonPoints = 351, TendonData = 352;
    }
}
