namespace BrareRio.Analysis
{
    /// <summary>
    /// What the user specifies for a new subsystem 3D view in the SubsystemSpecifyDlg.
    /// </summary>
    public class SubsystemSpecification
    {
        /// <summary>The name of the subsystem 3D view.</summary>
        public string ViewName { get; set; }

        /// <summary>Names the new view must not take.</summary>
        public string[] ReservedViewNames { get; set; } = new string[0];

        /// <summary>Whether the upper subsystems' support forces are transferred as loads.</summary>
        public bool LoadTransfer { get; set; } = true;
    }
}
