/*
 * Rebuilds a stored cross section by its number as the matching CrossSection subclass. The
 * subclass is chosen by the kind code that CrossSectionWriter stores with the section, and the
 * record's dim0 to dim4 supply its dimensions. The outline points are then added as boundary
 * loops, in ascending loop number. GetSectionIds lists the stored numbers. Both methods give an
 * empty answer when no data is open: null for ReadSection, an empty list for GetSectionIds.
 */
using System.Collections.Generic;
using System.Linq;
using fea = elbenor.fea;

namespace BrareRio.Analysis.Data
{
    public partial class CrossSectionReader
    {
        /// <summary>
        /// The cross section with the given number, as the kind it was written as (rectangle, beam,
        /// column, T-beam, circle, else polygon) with its outline; null when there is none.
        /// </summary>
        public unsafe CrossSection ReadSection(int id)
        {
            fea.CrossSectionRecord r = default(fea.CrossSectionRecord);
            // Null covers two cases: no data is open, or the reader finds no record under this
            // number.
            if (_pData == null || !fea.CrossSectionReader.Read(_pData, id, out r))
                return null;
            CrossSection cs;
            switch (r.kind)
            {
                case CrossSectionWriter.KindRectangle:
                    cs = new CrossSectionRectangular { Width = r.dim0, Height = r.dim1 };
                    break;
                case CrossSectionWriter.KindBeam:
                    cs = new CrossSectionRectangularBeam { Width = r.dim0, Height = r.dim1 };
                    break;
                case CrossSectionWriter.KindColumn:
                    cs = new CrossSectionRectangularColumn { Width = r.dim0, Height = r.dim1 };
                    break;
                case CrossSectionWriter.KindTBeam:
                    // The upstand flag is stored as a double, and any nonzero value means an
                    // upstand beam. The writer stores 1.0 or 0.0.
                    cs = new CrossSectionRectangularTBeam { Width = r.dim0, Height = r.dim1, PlateWidth = r.dim2, PlateThickness = r.dim3, UpstandBeam = r.dim4 != 0.0 };
                    break;
                case CrossSectionWriter.KindCircle:
                    cs = new CrossSectionCircular { OuterDiameter = r.dim0, InnerDiameter = r.dim1 };
                    break;
                // Every other kind code, KindPolygon among them, gives a polygon that carries only
                // its outline.
                default:
                    cs = new CrossSectionPolygonal();
                    break;
            }
            cs.Load(_pData->cdb_index, r);
            // Points are grouped by their loop number and the groups are taken in ascending order.
            // Within a loop, GroupBy keeps the order in which ReadOutline returned the points.
            foreach (var loop in fea.CrossSectionReader.ReadOutline(_pData, id).GroupBy(p => p.loop).OrderBy(g => g.Key))
            {
                // Only the first point's hole flag decides the loop type. For example, a loop
                // whose first point has hole 1 becomes a Hole, whatever the flags of its other
                // points are.
                cs.AddBoundary(new CrossSectionBoundaryLoop(loop.Select(p => new CrossSectionPolygonPoint(p.y, p.z)).ToList(),
                    loop.First().hole != 0 ? CrossSectionBoundaryLoop.LoopType.Hole : CrossSectionBoundaryLoop.LoopType.Boundary));
            }
            return cs;
        }

        /// <summary>The numbers of all stored cross sections, ascending.</summary>
        public unsafe List<int> GetSectionIds()
        {
            return _pData == null ? new List<int>() : fea.CrossSectionReader.GetIds(_pData);
        }
    }
}
