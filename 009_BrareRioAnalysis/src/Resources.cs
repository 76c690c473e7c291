using Autodesk.Revit.DB;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Names, colours and sizes of the auxiliary model lines the edge release command draws along
    /// the edges of analytical surfaces, one line style per kind of release; the picking filter
    /// recognises the lines by these style names.
    /// </summary>
    internal static class Resources
    {
        public static string AuxLineHingedStyleName { get; } = "ELBENOR_EdgeHinged";
        public static string AuxLineRegidStyleName { get; } = "ELBENOR_EdgeRigid";
        public static string AuxLineAllReleasedStyleName { get; } = "ELBENOR_EdgeAllReleased";
        public static string AuxLineCustomReleasesStyleName { get; } = "ELBENOR_EdgeCustomReleases";

        public static Color AuxLineHingedColor() => new Color(255, 0, 0);
        public static Color AuxLineRegidColor() => new Color(0, 0, 255);
        public static Color AuxLineAllReleasedColor() => new Color(0, 160, 0);
        public static Color AuxLineCustomReleasesColor() => new Color(255, 128, 0);

        /// <summary>The distance (feet) of an auxiliary line from its edge, into the surface.</summary>
        public static double AuxLineOffet { get; } = 0.5;

        public static string CreateAuxLineTransactionName { get; } = "Create Edge Release Lines";
    }
}
