using System.Collections.Generic;

namespace BrareRio.Analysis.Data.Info
{
    /// <summary>
    /// A design element: members (AssociatedMembers, by Guid) designed together along one axis, with
    /// its cross section, length, local z direction and stations (Sections).
    /// </summary>
    public class DesignElement : StructuralMember
    {
        public int SectionId;
        public double Length;
        public Vector LocalZ;
        public List<string> AssociatedMembers;
        public List<DesignSections> Sections;
    }
}
