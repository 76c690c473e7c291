using System.Collections.Generic;

namespace BrareRio.Analysis.Data.Info
{
    /// <summary>
    /// A structural area with its FE mesh: node positions and ids, and quads as four positions in
    /// those lists.
    /// </summary>
    public class StructuralArea : StructuralMember
    {
        public List<Point> Points;
        public List<int> NodeIds;
        public List<int[]> Indices;
        public double Thickness;
        public double Width;
        public double Height;
    }
}
