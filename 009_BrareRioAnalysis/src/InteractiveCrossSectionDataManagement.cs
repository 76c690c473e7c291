/*
 * Keeps an in-memory dictionary of cross sections, keyed by section number, in step with a CDB
 * database that belongs to a Revit document. The dictionary is loaded once in the constructor.
 * After each create, copy, edit or import, the affected sections are read back from the database,
 * and the database is flushed first. Creation and non-polygonal edits open native dialogs parented
 * to the window handle of the given WPF window. Copy, polygonal edit and import open WPF dialogs
 * owned by the Revit main window. Copying can turn a rectangular section into a polygonal one,
 * turning equally spaced rows of point bars into line reinforcement. Deleting also removes the
 * element-to-section mappings stored in the document, and validation reads those mappings to flag
 * sections that no element uses.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Forms;
using System.IO;
using System.Text;

using BrareRio.Analysis.Data;
using BrareRio.Analysis.UI;
using BrareRio.DB;
using BrareRio.Threading;
using BrareRio.WPF;
using BrareRio.ExtensionMethods;

// to avoid confusions with Files and URLs
using WPath = System.IO.Path;
using BrareRio.DBUtils;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Each public instance method first checks that the dictionary was loaded, directly or through
    /// _isFeasible. If it was not, the method returns false, an empty list, null, or a fixed alert
    /// string.
    /// </summary>
    public class InteractiveCrossSectionDataManagement : ICrossSectionsManagment
    {
        public InteractiveCrossSectionDataManagement(Window parent, BrareRio.DB.ICdb cdb, Autodesk.Revit.DB.Document doc)
        {
            _parent = parent;
            _cdb = cdb;
            _doc = doc;
            // Every condition must hold for the data to be usable. The && chain short-circuits, so
            // hasSystemInfoData is only called once _cdb is known to be non-null with a positive
            // index.
            _isFeasible = _doc != null && _cdb != null && _cdb.Index > 0
                && CdbHelper.hasSystemInfoData(_cdb);
            // When the setup is not feasible, the dictionary stays null for the life of the
            // instance. Import only reassigns it when it already exists.
            _csDictionary = _isFeasible 
                ? CrossSectionDictionary.CreateFromCdb(_cdb.Index) 
                : null;
        }

        /// <summary>
        /// Returns a snapshot of the cached sections as (number, designation) pairs, in the
        /// dictionary's enumeration order. An unloaded dictionary gives an empty list rather than
        /// null.
        /// </summary>
        public IEnumerable<(int Number, string Name)> ListCrossSections()
        {
            List<(int, string)> cslist = new List<(int, string)>();
            if (_csDictionary == null)
                return cslist;
            _csDictionary.ForEach(
                cs => cslist.Add((cs.Key, cs.Value.Designation))
                );
            return cslist;
        }

        /// <summary>
        /// The native dialog writes the new section straight into the database and returns its
        /// number. The method then reads that section back into the cache. On failure the out
        /// number still carries whatever the dialog returned, and name stays empty.
        /// </summary>
        public bool CreateCrossSection(out int number, out string name)
        {
            number = 0; name = string.Empty;
            if (_parent == null || _csDictionary == null)
                return false;
            // EnsureHandle creates the Win32 handle if the WPF window has none yet, so the native
            // dialog always gets a valid owner window.
            IntPtr revitHwnd = new WindowInteropHelper(_parent).EnsureHandle();
            number = NativeSectionDialogs.CreateNewSection(revitHwnd, _cdb.Index);
            // A zero or negative result means nothing was created. A number already in the cache
            // is also rejected, so an existing entry is never replaced here.
            if (number <= 0 || _csDictionary.ContainsKey(number))
                return false;

            // Flushing before the reader opens makes the section the dialog just wrote visible to
            // CrossSectionReader.
            _cdb.flush();
            using (CrossSectionReader csReader = new CrossSectionReader(_cdb.Index))
            {
                CrossSection csNew = csReader.ReadSection(number);
                if (csNew == null)
                    return false;
                _csDictionary.Add(number, csNew);
                name = csNew.Designation;
            }
            return true;
        }

        /// <summary>
        /// Copies a section under the next free number. An intro dialog lets the user rename the
        /// copy and, for rectangular sources, convert it to polygonal. The copy is written through
        /// CrossSectionWriter and then read back into the cache. The out values are left at 0 and
        /// empty here, so callers learn the new section only through the cache.
        /// </summary>
        public bool CopyCrossSection(int source, out int number, out string name)
        {
            number = 0; name = string.Empty;
            if (_csDictionary == null || !_csDictionary.ContainsKey(source))
                return false;

            CrossSection sourceCs = _csDictionary[source];
            // The new number is one above the highest cached number. For example, keys {1, 3, 7}
            // give 8. Max cannot throw here because the source key was just found, so the
            // dictionary is not empty.
            int targetCsNumber = _csDictionary.Keys.Max() + 1;
            string targetDesignation = sourceCs.Designation + " (copy)";
            // Only rectangular sources get the polygonal option. The ConvertToPolygonal flag is
            // only read in the rectangular branches below.
            bool isRectangular = sourceCs is CrossSectionRectangular;

            CrossSectionCopyIntroDlgData csCopyIntroData
                = new CrossSectionCopyIntroDlgData()
                {
                    CrossSectionNumber = targetCsNumber,
                    CrossSectionDesignation = targetDesignation,
                    HasPolygonalAbility = isRectangular
                };

            CrossSectionCopyIntroDlg csCopyIntroDlg
                = new CrossSectionCopyIntroDlg(csCopyIntroData);

            RevitProcess.instance().setMainWindowAsOwner(csCopyIntroDlg);
            WindowPlacingManager.Instance.Manage(csCopyIntroDlg);

            // ShowDialog returns a nullable bool, so both false and null count as a cancel and
            // nothing is written.
            if (csCopyIntroDlg.ShowDialog() != true)
                return false;

            bool isSuccess = false;
            CrossSectionWriter csWriter = new CrossSectionWriter(_cdb.Index);
            string oldDesignation = sourceCs.Designation;
            // The writer takes the section object itself. The cached source is given the new
            // designation for the write only, and it gets its old name back after the type switch.
            sourceCs.Designation = csCopyIntroData.CrossSectionDesignation;
            // Each branch passes the section with its concrete static type, so the matching
            // CreateSectionCdb overload is chosen at compile time. A source of any type not listed
            // leaves isSuccess false and writes nothing.
            if (sourceCs is CrossSectionRectangularColumn rectColumn)
            {
                if (csCopyIntroData.ConvertToPolygonal)
                    isSuccess = csWriter.CreateSectionCdb(targetCsNumber, RectangularToPolygonal(rectColumn));
                else
                    isSuccess = csWriter.CreateSectionCdb(targetCsNumber, rectColumn);
            }
            else if (sourceCs is CrossSectionRectangularTBeam rectTBeam)
            {
                if (csCopyIntroData.ConvertToPolygonal)
                    isSuccess = csWriter.CreateSectionCdb(targetCsNumber, RectangularToPolygonal(rectTBeam));
                else
                    isSuccess = csWriter.CreateSectionCdb(targetCsNumber, rectTBeam);
            }
            else if (sourceCs is CrossSectionRectangularBeam rectBeam)
            {
                if (csCopyIntroData.ConvertToPolygonal)
                    isSuccess = csWriter.CreateSectionCdb(targetCsNumber, RectangularToPolygonal(rectBeam));
                else
                    isSuccess = csWriter.CreateSectionCdb(targetCsNumber, rectBeam);
            }
            else if (sourceCs is CrossSectionPolygonal polygonal)
                isSuccess = csWriter.CreateSectionCdb(targetCsNumber, polygonal);
            else if (sourceCs is CrossSectionSteelProfile steelProfile)
                isSuccess = csWriter.CreateSectionCdb(targetCsNumber, steelProfile);
            else if (sourceCs is CrossSectionCircular circular)
                isSuccess = csWriter.CreateSectionCdb(targetCsNumber, circular);
            // Restoring the designation keeps the cached source unchanged whatever the write
            // result.
            sourceCs.Designation = oldDesignation;

            // The copy is read back from the database instead of being cloned in memory, so the
            // cache holds exactly what was stored. Using the indexer also overwrites any stale
            // entry under that number.
            if (isSuccess)
                using (CrossSectionReader csReader = new CrossSectionReader(_cdb.Index))
                {
                    CrossSection csNew = csReader.ReadSection(targetCsNumber);
                    isSuccess = csNew != null;
                    if (isSuccess)
                        _csDictionary[targetCsNumber] = csNew;
                }

            return isSuccess;
        }


        /// <summary>
        /// Builds a polygonal section with the same name and the same three material ids. The
        /// rectangle's outer points become the single boundary loop. Only column sources set the
        /// element type, and other sources keep the polygonal default. Line and point reinforcement
        /// carry over. If the rectangle has no line reinforcement, its point bars go through
        /// PointToLineReinforcement, which also replaces the point list with the bars that were not
        /// converted.
        /// </summary>
        private CrossSectionPolygonal RectangularToPolygonal(CrossSectionRectangular csRect)
        {
            CrossSectionPolygonal csPoly = new CrossSectionPolygonal();
            csPoly.Designation = csRect.Designation;
            csPoly.IdMaterial = csRect.IdMaterial;
            csPoly.IdReinforcementMaterial = csRect.IdReinforcementMaterial;
            csPoly.IdShearReinforcementMaterial = csRect.IdShearReinforcementMaterial;
            if (csRect is CrossSectionRectangularColumn)
                csPoly.ElementType = CrossSectionPolygonal.ElementTypeEnum.Column;
            List<CrossSectionPolygonPoint> boundaryPoints = csRect.GetOuterBoundaryPoints();
            List<CrossSectionLineReinforcement> lineReinforcements = csRect.GetLineReinforcements();
            List<CrossSectionPointReinforcement> pointReinforcements = csRect.GetPointReinforcements();
            // The outer points become one loop marked as a boundary. Any inner loops of the
            // rectangle are not taken over.
            CrossSectionBoundaryLoop outerBoundary = new CrossSectionBoundaryLoop(boundaryPoints, CrossSectionBoundaryLoop.LoopType.Boundary);
            csPoly.AddBoundary(outerBoundary);
            if (lineReinforcements.Count == 0)
                lineReinforcements = PointToLineReinforcement(ref pointReinforcements, csRect.IdReinforcementMaterial);
            csPoly.SetLineReinforcements(lineReinforcements);
            csPoly.SetPointReinforcements(pointReinforcements);
            return csPoly;
        }

        /// <summary>
        /// Turns point bars into line reinforcement layer by layer. Each layer is cut into runs of
        /// equal bar diameter. Within each run, the method looks for sequences of equally spaced
        /// bars along a sorted order, and each such sequence becomes one line from its first bar to
        /// its last. Bars that fit no sequence, single bars, and mixed-diameter pairs are written
        /// back into pointReinforcements. The line reinforcements are returned.
        /// </summary>
        private List<CrossSectionLineReinforcement> PointToLineReinforcement(ref List<CrossSectionPointReinforcement> pointReinforcements, int materialId)
        {
            List<CrossSectionLineReinforcement> lineReinforcements = new List<CrossSectionLineReinforcement>();
            List<CrossSectionPointReinforcement> leftOverPoints = new List<CrossSectionPointReinforcement>();
            // Groups bars by LayerId and sorts the groups by ascending layer id. ToList copies
            // each group, so clearing the caller's list below does not lose them.
            List<List<CrossSectionPointReinforcement>> layerWise = pointReinforcements.GroupBy(p => p.LayerId).OrderBy(grp => grp.Key).Select(grp => grp.ToList()).ToList();
            // With a single layer, bars are searched in two directions (rows, then columns). With
            // several layers, each layer is searched in one fixed direction chosen by its id.
            bool hasOneLayer = layerWise.Count() == 1;
            DiameterComparer diameterComparer = new DiameterComparer();
            YZComparer yzComparer = new YZComparer();
            ZYComparer zyComparer = new ZYComparer();
            // The caller's list becomes the output for bars that stay point bars. It is emptied
            // here and refilled with leftovers as each layer is processed.
            pointReinforcements.Clear();
            foreach (List<CrossSectionPointReinforcement> points in layerWise)
            {
                if (points.Count == 1)
                {
                    pointReinforcements.Add(points.First());
                    continue;
                }
                double d = points.First().BarDiameter;
                // The diameters count as equal when every bar is within the DiameterComparer
                // tolerance of 1e-5 of the first bar's diameter.
                bool isEqualDiameter = !points.Any(p => !diameterComparer.Equals(d, p.BarDiameter));
                if (points.Count == 2)
                {
                    if (isEqualDiameter)
                    {
                        // Two bars of the same diameter always become one line between them, with
                        // no spacing check. A pair with different diameters stays as two point
                        // bars.
                        toLineReinforcement(points);
                        continue;
                    }
                    else
                    {
                        pointReinforcements.AddRange(points);
                        continue;
                    }
                }

                if (!isEqualDiameter)
                {
                    // Sorting by diameter makes bars of the same diameter contiguous, so the scan
                    // below meets each diameter group as one unbroken run.
                    points.Sort(new BarDiameterComparer());
                    d = points.First().BarDiameter;
                }
                int layerId = points.First().LayerId;
                // iFirst counts bars consumed from this layer. Processing a run is triggered
                // either by a diameter change or by reaching count.
                int iFirst = 0; int count = points.Count;
                List<CrossSectionPointReinforcement> segmentPoints = new List<CrossSectionPointReinforcement>(pointReinforcements.Count);


                // find segments with equal diameter
                foreach (CrossSectionPointReinforcement pr in points)
                {
                    // Bars matching the reference diameter join the run. For sorted diameters [10,
                    // 10, 12], the first two bars join and continue, the 12 closes the run [10,
                    // 10] and starts a new one, and being last it stays a point bar.
                    if (diameterComparer.Equals(d, pr.BarDiameter))
                    {
                        segmentPoints.Add(pr);
                        if (++iFirst < count)
                            continue;
                    }
                    // leftOverPoints holds only the current run's unconverted bars. These are
                    // appended to the output at the end of the iteration.
                    leftOverPoints.Clear();
                    // A run of a single bar stays a point bar.
                    if (segmentPoints.Count == 1)
                        leftOverPoints.Add(segmentPoints[0]);
                    else if (hasOneLayer)
                    {
                        // yzComparer orders by Z and then Y, so bars sharing a Z value, which form
                        // a horizontal row, become neighbours.
                        CrossSectionPointReinforcement[] segmentPointsSortedByY
                            = segmentPoints.OrderBy(p => p, yzComparer).ToArray();
                        // CountPointsInLine returns how many leading bars lie on the line through
                        // the first two.
                        int collinearCount = CountPointsInLine(segmentPointsSortedByY);
                        // Up to four bars where only the first two are collinear stay as point
                        // bars. For example, the four corners (0,0), (1,0), (0,1), (1,1) sort by Z
                        // then Y, and the third corner breaks the slope, so the count is 2.
                        if (segmentPointsSortedByY.Length <= 4 && collinearCount == 2)
                        {
                            leftOverPoints.AddRange(segmentPointsSortedByY);
                        }
                        else
                        {
                            // Walks the sorted bars from index ic. Each pass takes the longest
                            // equally spaced sequence, turns it into a line, and moves ic past it.
                            // For example, with five bars where three bottom bars are 0.05 apart
                            // and two top bars remain, the first pass makes one line of three and
                            // the second pass handles the pair.
                            int nextTest = segmentPointsSortedByY.Length; int ic = 0;
                            while (true)
                            {
                                int equidistants = CountPointsInLineEqualDistance(segmentPointsSortedByY, ic);
                                nextTest = segmentPointsSortedByY.Length - ic - equidistants;
                                // A pair farther apart than five bar diameters is not treated as a
                                // line and stays as two point bars. The ic + 1 access only runs
                                // when equidistants is 2, so it stays in range.
                                if (equidistants == 2 && Dist(segmentPointsSortedByY[ic], segmentPointsSortedByY[ic + 1]) > 5 * segmentPointsSortedByY[ic].BarDiameter)
                                    leftOverPoints.AddRange(segmentPointsSortedByY.Skip(ic).Take(equidistants));
                                else
                                    toLineReinforcement(segmentPointsSortedByY.Skip(ic).Take(equidistants));

                                // A single bar left after a sequence cannot form a line, so it is
                                // kept as a point bar and the scan ends.
                                if (nextTest == 1)
                                {
                                    leftOverPoints.Add(segmentPointsSortedByY.Last());
                                    break;
                                }
                                ic += equidistants;
                                // nextTest reaches 0 once every bar has been placed in a sequence
                                // or among the leftovers.
                                if (nextTest <= 0)
                                    break;
                            }

                            // More than three leftovers get a second pass in the other direction.
                            // zyComparer orders by Y and then Z, so bars sharing a Y value, which
                            // form a vertical column such as side bars, become neighbours.
                            if (leftOverPoints.Count > 3)
                            {
                                CrossSectionPointReinforcement[] segmentPointsSortedByZ
                                    = leftOverPoints.OrderBy(p => p, zyComparer).ToArray();
                                // The leftovers now live in the sorted array. Clearing the list
                                // lets this pass re-add only the bars it still cannot convert.
                                leftOverPoints.Clear();
                                collinearCount = CountPointsInLine(segmentPointsSortedByZ);
                                if (segmentPointsSortedByZ.Length <= 4 && collinearCount == 2)
                                {
                                    leftOverPoints.AddRange(segmentPointsSortedByZ);
                                }
                                else
                                {
                                    nextTest = segmentPointsSortedByZ.Length; ic = 0;
                                    while (true)
                                    {
                                        int equidistants = CountPointsInLineEqualDistance(segmentPointsSortedByZ, ic);
                                        nextTest = segmentPointsSortedByZ.Length - ic - equidistants;
                                        if (equidistants == 2 && Dist(segmentPointsSortedByZ[ic], segmentPointsSortedByZ[ic + 1]) > 5 * segmentPointsSortedByZ[ic].BarDiameter)
                                            leftOverPoints.AddRange(segmentPointsSortedByZ.Skip(ic).Take(equidistants));
                                        else
                                            toLineReinforcement(segmentPointsSortedByZ.Skip(ic).Take(equidistants));

                                        if (nextTest == 1)
                                        {
                                            leftOverPoints.Add(segmentPointsSortedByZ.Last());
                                            break;
                                        }
                                        ic += equidistants;
                                        if (nextTest <= 0)
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    else if (layerId == 1 || layerId == 2)
                    {
                        CrossSectionPointReinforcement[] segmentPointSortedByY
                                   = segmentPoints.OrderBy(p => p, yzComparer).ToArray();
                        int collinearCount = CountPointsInLine(segmentPointSortedByY);
                        int nextTest = segmentPointSortedByY.Length; int ic = 0;
                        while (true)
                        {
                            int equidistants = CountPointsInLineEqualDistance(segmentPointSortedByY, ic);
                            // CountPointsInLineEqualDistance returns 0 or at least 2, so this call
                            // either does nothing or builds a line from two or more bars.
                            toLineReinforcement(segmentPointSortedByY.Skip(ic).Take(equidistants));
                            nextTest = segmentPointSortedByY.Length - ic - equidistants;
                            if (nextTest == 1)
                            {
                                leftOverPoints.Add(segmentPointSortedByY.Last());
                                break;
                            }
                            ic += equidistants;
                            if (nextTest <= 0)
                                break;
                        }
                    }
                    else
                    {
                        CrossSectionPointReinforcement[] segmentPointSortedByZ
                                   = segmentPoints.OrderBy(p => p, zyComparer).ToArray();
                        int collinearCount = CountPointsInLine(segmentPointSortedByZ);
                        int nextTest = segmentPointSortedByZ.Length; int ic = 0;
                        while (true)
                        {
                            int equidistants = CountPointsInLineEqualDistance(segmentPointSortedByZ, ic);
                            toLineReinforcement(segmentPointSortedByZ.Skip(ic).Take(equidistants));
                            nextTest = segmentPointSortedByZ.Length - ic - equidistants;
                            if (nextTest == 1)
                            {
                                leftOverPoints.Add(segmentPointSortedByZ.Last());
                                break;
                            }
                            ic += equidistants;
                            if (nextTest <= 0)
                                break;
                        }
                    }

                    // The run's unconverted bars become point bars in the caller's list.
                    pointReinforcements.AddRange(leftOverPoints);
                    segmentPoints.Clear();
                    // The bar that broke the run starts the next segment, and its diameter becomes
                    // the new reference. It is counted here; when it is the last bar, it is a run
                    // of a single bar and stays a point bar.
                    segmentPoints.Add(pr);
                    d = pr.BarDiameter;
                    if (++iFirst == count)
                        pointReinforcements.Add(pr);
                }
            }

            return lineReinforcements;
            // Builds one line from bars that are equally spaced in a row. The bars are sorted by
            // distance from the first bar given, so the nearest is end A and the farthest is end
            // E. Bar diameter and layer come from end A, and the material comes from the enclosing
            // argument.
            void toLineReinforcement(IEnumerable<CrossSectionPointReinforcement> points)
            {
                // Empty input is skipped, which covers sequences of length 0. Every other caller
                // passes at least two bars, so ElementAt(1) below always exists.
                if ((points?.Count() ?? 0) == 0)
                    return;

                CrossSectionPointReinforcement[] pointsOrdered 
                    = points.OrderBy(p => Dist(points.First(), p)).ToArray();
                CrossSectionPointReinforcement first = pointsOrdered.First();
                CrossSectionLineReinforcement lineReinforcement = new CrossSectionLineReinforcement()
                {
                    YA = first.Y,
                    ZA = first.Z,
                    YE = pointsOrdered.Last().Y,
                    ZE = pointsOrdered.Last().Z,
                    BarDiameter = first.BarDiameter,
                    BarDistance = Dist(first, pointsOrdered.ElementAt(1)) - 0.001,
                    LayerId = first.LayerId,
                    MaterialId = materialId,
                    TorsionalContribution = CrossSectionReinforcementLayout.TorsionalContributionType.NoContribution,
                    AsIsGivenAs = CrossSectionReinforcementLayout.ReinforcementMeasureType.SectionalArea, // Always in SA
                    As = ReinforcementDefaultPolicy.Instance.GetRebarSpecification(first.BarDiameter)?.SectionalArea * 1e-4 ?? 0,
                    DistributionType = CrossSectionReinforcementLayout.DistributionTypeEnum.Calculated
                };
                lineReinforcements.Add(lineReinforcement);
            }
        }

        /// <summary>
        /// Euclidean distance between two bars in the Y-Z plane of the section.
        /// </summary>
        private double Dist(CrossSectionPointReinforcement a, CrossSectionPointReinforcement b)
        {
            double dy = b.Y - a.Y;
            double dz = b.Z - a.Z;
            return Math.Sqrt(dy * dy + dz * dz);
        }

        /// <summary>
        /// Treats two diameters as equal when they differ by less than 1e-5. Compare uses the same
        /// tolerance, so near-equal values sort as ties.
        /// </summary>
        public class DiameterComparer : IEqualityComparer<double>, IComparer<double>
        {
            public bool Equals(double a, double b)
            {
                return Math.Abs(a - b) < 1e-5;
            }

            public int Compare(double a, double b)
            {
                if (Equals(a, b))
                    return 0;
                return a < b ? -1 : 1;
            }

            public int GetHashCode(double val)
            {
                // The hash rounds to five decimals, to go with the tolerance used in Equals.
                return Math.Round(val, 5).GetHashCode();
            }
        }

        /// <summary>
        /// Counts how many leading points lie on the line through the first two. Each later point's
        /// slope from point 0 is compared with the slope from point 0 to point 1, and the count
        /// stops at the first mismatch. It returns 0 for fewer than two points and otherwise at
        /// least 2. For example, (0,0), (1,1), (2,2), (3,0) gives 3.
        /// </summary>
        private int CountPointsInLine(CrossSectionPointReinforcement[] points)
        {
            if (points.Length < 2)
                return 0;
            int numPointsOnLine = 2;
            double dy = points[1].Y - points[0].Y;
            double dz = points[1].Z - points[0].Z;
            // A near-zero dy would divide by almost nothing, so near-vertical directions get the
            // sentinel slope 1e15, which lets two vertical steps compare as equal.
            double m = Math.Abs(dy) > 1e-7 ? dz / dy : 1e15;   // almost vertical
            for (int i = 2, num = points.Length; i < num; i++)
            {
                double dyNext = points[i].Y - points[0].Y;
                double dzNext = points[i].Z - points[0].Z;
                double mNext = Math.Abs(dyNext) > 1e-7 ? dzNext / dyNext : 1e15;
                if (Math.Abs(mNext - m) > 1e-7)
                    break;
                numPointsOnLine++;
            }
            return numPointsOnLine;
        }


        /// <summary>
        /// From iStart, counts consecutive points whose step in Y and in Z roughly equals the first
        /// step. The sorted input must be ordered along the line for this to be meaningful. For
        /// example, Y values 0, 0.1, 0.2, 0.35 have steps 0.1, 0.1, 0.15 and give 3.
        /// </summary>
        private int CountPointsInLineEqualDistance(
            CrossSectionPointReinforcement[] sorted, int iStart = 0,
            int count = int.MaxValue)
        {
            if (sorted.Length < 2)
                return 0;
            int iStart1 = Math.Max(0, iStart);
            // Clamps the start index to 0 and the window to what remains of the array. A window of
            // two points counts as equally spaced without any check.
            int count1 = Math.Min(sorted.Length - iStart1, count);
            if (count1 < 2)
                return 0;
            if (count1 == 2)
                return 2;
            int end = iStart1 + count1 - 1;
            int numPointsOnLine = 2;
            double mDy = sorted[iStart1 + 1].Y - sorted[iStart1].Y;
            double mDz = sorted[iStart1 + 1].Z - sorted[iStart1].Z;
            for (int i = iStart1 + 1; i < end; i++)
            {
                double dyNext = sorted[i + 1].Y - sorted[i].Y;
                double dzNext = sorted[i + 1].Z - sorted[i].Z;
                if (!dyNext.EqualsRoughly(mDy) || !dzNext.EqualsRoughly(mDz))
                    break;
                numPointsOnLine++;
            }
            return numPointsOnLine;
        }

        /// <summary>
        /// Orders bars by diameter using DiameterComparer's tolerance. Null sorts first, and the
        /// same reference compares equal before any property is read.
        /// </summary>
        public class BarDiameterComparer : IComparer<CrossSectionPointReinforcement>
        {
            public int Compare(CrossSectionPointReinforcement a, CrossSectionPointReinforcement b)
            {
                if (a == b)
                    return 0;
                if (a == null && b != null)
                    return -1;
                if (b == null && a != null)
                    return 1;
                return _diameterComparer.Compare(a.BarDiameter, b.BarDiameter);
            }

            private DiameterComparer _diameterComparer = new DiameterComparer();
        }

        /// <summary>
        /// Orders bars by Y and then by Z, using CompareRoughlyTo so near-equal coordinates tie.
        /// Nulls sort first.
        /// </summary>
        public sealed class ZYComparer : IComparer<CrossSectionPointReinforcement>
        {
            public int Compare(CrossSectionPointReinforcement a, CrossSectionPointReinforcement b)
            {
                if (a == b)
                    return 0;
                if (a == null && b != null)
                    return -1;
                if (b == null && a != null)
                    return 1;
                int d = a.Y.CompareRoughlyTo(b.Y);
                if (d == 0)
                    d = a.Z.CompareRoughlyTo(b.Z);
                return d;
            }
        }

        /// <summary>
        /// Orders bars by Z and then by Y, using the same rough comparison and null handling as
        /// ZYComparer.
        /// </summary>
        public sealed class YZComparer : IComparer<CrossSectionPointReinforcement>
        {
            public int Compare(CrossSectionPointReinforcement a, CrossSectionPointReinforcement b)
            {
                if (a == b)
                    return 0;
                if (a == null && b != null)
                    return -1;
                if (b == null && a != null)
                    return 1;
                int d = a.Z.CompareRoughlyTo(b.Z);
                if (d == 0)
                    d = a.Y.CompareRoughlyTo(b.Y);
                return d;
            }
        }

        /// <summary>
        /// Sections whose type is exactly CrossSectionPolygonal go to the WPF edit dialog. All
        /// others go to the native editor, which counts as successful only when it returns the same
        /// number. After success the database is flushed, the section is read back into the cache,
        /// and name is updated. On failure name is left as it was.
        /// </summary>
        public bool EditCrossSection(int number, ref string name)
        {
            if (_parent == null || _csDictionary == null)
                return false;
            if (number < 1)
                return false;
            if (!_csDictionary.ContainsKey(number))
                return false;

            bool isSuccess;
            // A null cache entry gives a null type here, so it takes the native-dialog branch.
            var Type = _csDictionary[number]?.GetType();
            if (Type == typeof(CrossSectionPolygonal))
                isSuccess = StartCrossSectionEditDialog(number, _csDictionary[number], _cdb);
            else
            {
                IntPtr revitHwnd = new WindowInteropHelper(_parent).EnsureHandle();
                int modified_number = NativeSectionDialogs.EditSection(revitHwnd, _cdb.Index, number);

                // Any other return from the native editor, including 0 for a cancel, is treated as
                // failure, and the cache keeps the old section.
                isSuccess = modified_number == number;
            }

            if (isSuccess)
            {
                if (isSuccess)
                    _cdb.flush();

                using (CrossSectionReader csReader = new CrossSectionReader(_cdb.Index))
                {
                    CrossSection csNew = csReader.ReadSection(number);
                    isSuccess = csNew != null;
                    if (isSuccess)
                    {
                        _csDictionary[number] = csNew;
                        name = csNew.Designation;

                    }
                }
            }

            return isSuccess;
        }


        /// <summary>
        /// Static, so it can be called without an instance. It prepares dialog data and material
        /// lists, shows CrossSectionEditDlg, and on OK writes the edited values back into csData.
        /// The reinforcement is rebuilt from the dialog's rebar placings. A polygonal section is
        /// then rewritten to the database, with a temporary backup restored if the write fails.
        /// </summary>
        public static bool StartCrossSectionEditDialog(
            int csNo, 
            CrossSection csData, 
            BrareRio.DB.ICdb cdb
            )
        {
            if (cdb == null || cdb.Index < 1 || csData == null)
                return false;

            Dictionary<int, Data.Material> matDictionary
                = new Dictionary<int, Data.Material>();
            // Reads every material in the database once. The three lists below split them into
            // concrete, steel and wood as (number, designation) pairs for the dialog.
            using (Data.MaterialReader srcMatReader = new Data.MaterialReader(cdb.Index))
                srcMatReader.GetMaterialNumbers().ForEach(nr => matDictionary.Add(nr, srcMatReader.ReadMaterial(nr)));

            List<(int Number, string Name)> concreteList =
                matDictionary
                .Where(m => m.Value is MaterialConcrete)
                .Select(m => (m.Key, m.Value.Designation))
                .ToList();
            List<(int Number, string Name)> steels =
                matDictionary
                .Where(m => m.Value is MaterialSteel)
                .Select(m => (m.Key, m.Value.Designation))
                .ToList();
            List<(int Number, string Name)> woodList =
                matDictionary
                .Where(m => m.Value is MaterialWood)
                .Select(m => (m.Key, m.Value.Designation))
                .ToList();

            var dlgData = new CrossSectionEditDlgData()
            {
                Designation = csData.Designation,
                MaterialId = csData.IdMaterial,
                ReinforcementMaterialId = csData.IdReinforcementMaterial,
                YM = csData.Physics?.ys ?? 0.0,
                ZM = csData.Physics?.zs ?? 0.0
            };
            CrossSectionPolygonal csDataPoly = csData as CrossSectionPolygonal;
            if (csDataPoly != null)
            {
                dlgData.WithTorsion = csDataPoly.TorsionEnabled;
                dlgData.WithShearReinforcement = csDataPoly.ShearStiffnessEnabled;
            }
            List<(int Number, string Name)> materials = new List<(int Number, string Name)>();
            // Picks which main materials the dialog offers. A steel or wood main material
            // restricts the choice to that family and removes reinforcement. An unknown
            // non-concrete material asks whether to reset it. Everything else offers concrete.
            if (csData.IdMaterial > 0 && !concreteList.Any(mat => mat.Number == csData.IdMaterial))
            {
                if (steels.Any(mat => mat.Number == csData.IdMaterial))
                {
                    materials.AddRange(steels);
                    resetCsDataPolyAndSteelList();
                }
                else if (woodList.Any(mat => mat.Number == csData.IdMaterial))
                {
                    materials.AddRange(woodList);
                    resetCsDataPolyAndSteelList();
                }
                else
                {
                    // The user can accept a reset of the main material to 0. All three families
                    // are then offered and reinforcement is removed. Declining ends the edit with
                    // false.
                    if (MessageBox.question(
                        "STR_ERROR_MESSAGE",
                        LocalResources.Instance.GetString("WARNING_CS_MATERIAL_INAPPLICABLE_FOR_REINFORCEMENT")
                        + "\n" + LocalResources.Instance.GetString("QUEST_RESET_MATERIAL_CONTINUE")))
                    {
                        dlgData.MaterialId = 0;
                        materials.AddRange(concreteList.Concat(steels).Concat(woodList));
                        resetCsDataPolyAndSteelList();
                    }
                    else
                        return false;
                }
            }
            else
            {
                // With no concrete in the database, reinforcement cannot be offered, so it is
                // removed as well.
                if (concreteList.Count == 0)
                    resetCsDataPolyAndSteelList();
                else
                    materials.AddRange(concreteList);
                // A section with no main material and no reinforcement material may pick any
                // family, so steel and wood are added and reinforcement is removed.
                if (csData.IdMaterial == 0 && csData.IdReinforcementMaterial == 0)
                {
                    materials.AddRange(steels.Concat(woodList));
                    resetCsDataPolyAndSteelList();
                }
            }
            // The reinforcement material must be one of the offered steels, otherwise it is reset
            // to 0. Because a reset above empties steels, any positive id is dropped in those
            // cases.
            if (dlgData.ReinforcementMaterialId > 0 && !steels.Any(mat => mat.Number == dlgData.ReinforcementMaterialId))
                dlgData.ReinforcementMaterialId = 0;
            var csProc = CrossSectionDataProcessor.Create(csNo, csData);
            if (csProc == null)
                return false;

            // Existing rebar placings are fetched only from processors that support reinforcement,
            // so the dialog starts with the current layout.
            if (csProc is ReinforcedCrossSectionDataProcessor csProcReina)
                dlgData.RebarPlacings.AddRange(csProcReina.CreateRebarPlacingSpecificationsFromData());

            // Local function, callable above its declaration. It captures csDataPoly and steels.
            // Emptying steels removes every reinforcement choice from the dialog and drives the
            // reset at the check above.
            void resetCsDataPolyAndSteelList()
            { 
                // re-setting of material except the torsion-members requests 
                // removal of rebar and pre-stressing data
                csDataPoly?.DenyReinforcementAbility();
                steels.Clear();
            }

            // The dialog receives the main material list and the steel list, which serves as the
            // reinforcement choices, and it edits dlgData in place.
            CrossSectionEditDlg crossSectionEditDlg = new CrossSectionEditDlg(dlgData, csProc, materials, steels);
            RevitProcess.instance().setMainWindowAsOwner(crossSectionEditDlg);
            // Add to the placing manager after parent has been set.
            WindowPlacingManager.Instance.Manage(crossSectionEditDlg);
            bool isSuccess = crossSectionEditDlg.ShowDialog() == true;
            if (isSuccess)
            {
                // The dialog values are written back into the caller's section object, which is
                // the cached entry when called from EditCrossSection.
                csData.Designation = dlgData.Designation;
                csData.IdMaterial = dlgData.MaterialId;
                csData.IdReinforcementMaterial = dlgData.ReinforcementMaterialId;
                if (csDataPoly != null)
                {
                    csDataPoly.TorsionEnabled = dlgData.WithTorsion;
                    csDataPoly.ShearStiffnessEnabled = dlgData.WithShearReinforcement;
                }

                var layerReinas = new List<CrossSectionLineReinforcement>();
                var pointReinas = new List<CrossSectionPointReinforcement>();
                var boundaries = new List<CrossSectionBoundaryLoop>();
                if (csDataPoly != null)
                {
                    // The existing boundary loops are kept for their geometry, but their
                    // reinforcement is emptied and they are detached. They are re-added below once
                    // the new boundary reinforcement has been attached.
                    boundaries.AddRange(csData.GetBoundaries());
                    foreach (CrossSectionBoundaryLoop bl in boundaries)
                        bl.BoundaryReinforcement.Clear();
                    csDataPoly.ClearBoundaries();
                }

                // From line-data:
                if (csProc is ReinforcedCrossSectionDataProcessor rcsdp)
                {
                    IReinforcementPolicies policies = rcsdp.ReinforcementPolicies 
                        ?? ReinforcementDefaultPolicy.Instance;
                    foreach (RebarPlacingSpecification rebSpec in dlgData.RebarPlacings)
                    {
                        // Each placing is converted through the processor. Point specs become
                        // point bars and line specs become line reinforcement, all with the chosen
                        // reinforcement material.
                        if (rebSpec is CdbPointReinforcementSpec pointSpec)
                        {
                            CrossSectionPointReinforcement pointData
                                = rcsdp.CreateData(pointSpec, dlgData.ReinforcementMaterialId);
                            pointReinas.Add(pointData);
                        }
                        else if (rebSpec is CdbLineReinforcementSpec lineSpec)
                        {
                            CrossSectionLineReinforcement lineData
                                = rcsdp.CreateData(lineSpec, dlgData.ReinforcementMaterialId);
                            layerReinas.Add(lineData);
                        }
                        else if (rebSpec is CdbBoundaryReinforcementSpec boundarySpec)
                        {
                            // Assign boundary reinforcement
                            (double, double)[] spec  // Format adjustment for (y, z)
                                = boundarySpec.Boundary.Select(p => rcsdp.XYToYz(p)).ToArray();
                            // Boundary reinforcement goes to the first loop with the same number
                            // of points, where each point matches in the same order within 0.001
                            // in Y and Z. When no loop matches, the spec is dropped.
                            foreach (CrossSectionBoundaryLoop bnd in boundaries)
                            {
                                if (spec.Length != bnd.Points.Count)
                                    continue;
                                int ie = 0;
                                foreach (CrossSectionPolygonPoint point in bnd.Points)
                                {
                                    if (Math.Abs(spec[ie].Item1 - point.Y) > 0.001)
                                        break;
                                    if (Math.Abs(spec[ie].Item2 - point.Z) > 0.001)
                                        break;
                                    ie++;
                                }
                                // ie reaches the point count only when no coordinate broke the
                                // comparison.
                                bool sameShape = ie == bnd.Points.Count;
                                if (!sameShape)
                                    continue;

                                CrossSectionPeriphericReinforcement borderData
                                    = rcsdp.CreateData(boundarySpec, dlgData.ReinforcementMaterialId);
                                bnd.BoundaryReinforcement.Add(borderData);
                                break;
                            }
                        }
                    }
                }

                // Only polygonal sections are written back. For any other type the method returns
                // false, even after the dialog was confirmed.
                if (csDataPoly != null)
                {
                    CrossSectionWriter cs = new CrossSectionWriter(cdb.Index);
                    // A temporary copy of the current section is stored before the write. The
                    // restore call after the write is told whether the write failed, so the old
                    // data can come back.
                    CDBaseIntegration.StoreCSTemporary(cdb, csNo);
                    foreach (var polyContour in boundaries)
                        csDataPoly.AddBoundary(polyContour);
                    csDataPoly.SetPointReinforcements(pointReinas);
                    csDataPoly.SetLineReinforcements(layerReinas);
                    isSuccess = cs.CreateSectionCdb(csNo, csDataPoly);
                    if (!isSuccess)
                    {
                        var errors = cs.GetErrorMessages();
                        foreach (var e in errors)
                            Application.Instance.logError("Cross section factory error: " + e);
                        MessageBox.error(LocalResources.Instance.GetString("WARNING_CS_CREATION_FAILED_RESTORE_OLD"));
                    }
                    bool res = CDBaseIntegration.RestoreCSTemporary(cdb, csNo, !isSuccess);
                    // Failing to restore the previous section ends with an abort message.
                    if (!res)
                        MessageBox.abort("Der vorherige Querschnitt konnte nicht wiederhergestellt werden!");
                }
                else
                    isSuccess = false;
            }
            return isSuccess;
        }


        /// <summary>
        /// Removes each listed section from the cache and the database, skipping numbers that are
        /// not cached. Any failed delete makes the result false, but the loop continues and the
        /// cache entry stays removed. Element mappings that point at a deleted section are dropped,
        /// and the mapping data is written back to the document once after the loop.
        /// </summary>
        public bool DeleteCrossSections(IEnumerable<int> numbers)
        {
            if (_cdb == null || _csDictionary == null)
                return false;
            // The mapping data is read once from the document's storable data. Without a document
            // or stored mapping, only the cache and database are updated.
            MappedBrarerioSectionDictionary mapped_cs = _doc == null ? null :
                StorableDataHelper<MappedBrarerioSectionDictionary>.Read(_doc)?.FirstOrDefault();
            bool isSuccess = true;
            foreach (int number in numbers)
            {
                if (!_csDictionary.ContainsKey(number))
                    continue;
                _csDictionary.Remove(number);
                isSuccess &= _cdb.del(9, number) == CdbError.Ok;

                // Maintain the mapping database
                if (mapped_cs != null)
                {
                    // An element is removed when either its start or its end section is the
                    // deleted number. ToList finishes the query before any removal, so Items is
                    // not changed while it is being enumerated.
                    List<string> assignedElements = mapped_cs.Items.Where(
                        i => i.Value.BrarerioSectionNumberStart == number || i.Value.BrarerioSectionNumberEnd == number
                        ).Select(i => i.Key).ToList();
                    assignedElements.ForEach(i => mapped_cs.Remove(i));
                }
            }
            // The database is flushed once after all deletions rather than after each one.
            _cdb.flush();
            if (mapped_cs != null)
                StorableDataHelper<MappedBrarerioSectionDictionary>.Write(
                _doc, mapped_cs);
            return isSuccess;
        }

        /// <summary>
        /// Imports chosen sections from another .cdb file. The user picks a file and then pairs
        /// source sections with target numbers. Materials the sections use are matched by
        /// designation, and missing ones are copied first. The sections are then copied, their
        /// material ids are renumbered where needed, and the whole cache is reloaded. Cancelling
        /// either dialog still returns true. An exception returns false.
        /// </summary>
        public bool ImportCrossSection()
        {
            if(_parent == null || _cdb == null || _cdb.Index < 1 || _csDictionary == null)
                return false;

            try
            {
                // The last import folder is remembered in the registry. It falls back to the
                // user's documents folder when it is unset or no longer exists.
                string initialDir = Registry.readBrarerioConfigurationKey(
                    ResourceProvider.RevitAddin.FEA,
                    "DataMgtImportPath");
                if (string.IsNullOrWhiteSpace(initialDir) || !Directory.Exists(initialDir))
                    initialDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                OpenFileDialog openFileDlg = new OpenFileDialog()
                {
                    Title = LocalResources.Instance.GetString("OPEN_CDB_IMPORT_CS_DLG_TITLE"),
                    Filter = LocalResources.Instance.GetString("STR_BRARERIO_DATABASE") + " (*.cdb)|*.cdb",
                    FilterIndex = 1,
                    DefaultExt = ".cdb",
                    CheckFileExists = true,
                    CheckPathExists = true,
                    InitialDirectory = initialDir,
                    Multiselect = false,
                };

                if (openFileDlg.ShowDialog() == DialogResult.OK
                    && !string.IsNullOrWhiteSpace(openFileDlg.FileName))
                {
                    FileInfo fileInfo = new FileInfo(openFileDlg.FileName);
                    if (!fileInfo.Exists)
                    {
                        MessageBox.abort("WARNING_FILE_NOT_FOUND");
                        return false;
                    }
                    // The folder is remembered as soon as an existing file is chosen, before its
                    // type is checked.
                    Registry.writeBrarerioConfigurationKey(ResourceProvider.RevitAddin.FEA,
                        "DataMgtImportPath", fileInfo.DirectoryName);

                    // The extension comparison is an exact string match against ".cdb".
                    if (fileInfo.Extension != ".cdb")
                    {
                        MessageBox.abort("WARNING_WRONG_FILE_TYPE");
                        return false;
                    }

                    CrossSectionDictionary csSrcDict = null;
                    // The source database is opened only to list its sections and build their
                    // sketch brushes, and it is closed again before the selection dialog.
                    using (BrareRio.DB.ICdb cdbSource = new FileCdb())
                    {
                        if (cdbSource.open(fileInfo.FullName) != CdbError.Ok)
                        {
                            MessageBox.abort("MSG_OPEN_CDB_FAILED");
                            return false;
                        }
                        csSrcDict = cdbSource != null && cdbSource.Index > 0 
                            ? CrossSectionDictionary.CreateFromCdb(cdbSource.Index) : null;
                    }
                    if (csSrcDict?.Count == 0)
                    {
                        MessageBox.warning(LocalResources.Instance.GetString("MSG_CDB_CONTAINS_NO_CS"));
                        return false;
                    }

                    List<(int, string, Brush)> srcCrossSections = new List<(int, string, Brush)>();
                    // Each source section gets a preview brush, and the target's own sections get
                    // brushes from GetBrush, so the dialog can show both sides.
                    foreach (var csItem in csSrcDict)
                    {
                        var brush = CrossSectionSketch.CreateCrossSectionBrush(csItem.Key, csItem.Value);
                        srcCrossSections.Add((csItem.Key, csItem.Value.Designation, brush));
                    }
                    List<(int, string, Brush)> csStock = new List<(int, string, Brush)>();
                    _csDictionary.ForEach(cs => csStock.Add((cs.Key, cs.Value.Designation, GetBrush(cs.Key))));
                    // selections is read after the dialog closes. Each pair names a source section
                    // number and the target number it is copied to.
                    List<(int iSrc, int iDest)> selections = new List<(int iSrc, int iDest)>();
                    ImportCdbDataSelectionDlg importCdbDlg = new ImportCdbDataSelectionDlg(
                        srcCrossSections, csStock, selections);
                    importCdbDlg.Title = LocalResources.Instance.GetString("IMPORT_CS_DLG_TITLE");
                    RevitProcess.instance().setMainWindowAsOwner(importCdbDlg);
                    WindowPlacingManager.Instance.Manage(importCdbDlg); // Add to the placing manager after parent has been set.
                    if (importCdbDlg.ShowDialog() == true)
                    {
                        if (selections.Count > 0)
                        {
                            // The source database is reopened because the first using block closed
                            // it.
                            using (BrareRio.DB.ICdb cdbSource = new FileCdb())
                            {
                                if (cdbSource.open(fileInfo.FullName) == CdbError.Ok)
                                {
                                    // get src and target materials, if a target material matches one src mat, pref the former.
                                    // if a certain cs needs a material, find or copy, and give, that material to it.

                                    //  Begin checking and copying materials
                                    bool idMatDirty;
                                    Dictionary<int, Data.Material> srcMatDict = new Dictionary<int, Data.Material>();
                                    using (Data.MaterialReader srcMatReader = new Data.MaterialReader(cdbSource.Index))
                                        srcMatReader.GetMaterialNumbers().ForEach((int nr) => srcMatDict.Add(nr, srcMatReader.ReadMaterial(nr)));

                                    Dictionary<int, Data.Material> trgMatDict = new Dictionary<int, Data.Material>();
                                    using (Data.MaterialReader trgMatReader = new Data.MaterialReader(_cdb.Index))
                                        trgMatReader.GetMaterialNumbers().ForEach((int nr) => trgMatDict.Add(nr, trgMatReader.ReadMaterial(nr)));

                                    // Maps a source material id to the target id of the first
                                    // material with the same designation. It returns 0 for id 0,
                                    // for an id unknown in the source, or when no target material
                                    // matches, because the default key is 0. For example, source
                                    // material 3 found as target 5 returns 5 and sets idMatDirty.
                                    Func<int, int> getMatId = (int id) =>
                                    {
                                        Data.Material srcMat;
                                        if (id > 0 && srcMatDict.TryGetValue(id, out srcMat))
                                        {
                                            int foundId = trgMatDict.FirstOrDefault(m => srcMat.Designation == m.Value.Designation).Key;
                                            if (id != foundId)
                                            {
                                                idMatDirty = true;
                                                return foundId;
                                            }
                                            return id;
                                        }
                                        return 0;
                                    };

                                    // A SortedSet removes duplicate material ids shared by several
                                    // sections and yields them in ascending order.
                                    SortedSet<int> matToImport = new SortedSet<int>();
                                    using (CrossSectionReader cdbReader = new CrossSectionReader(cdbSource.Index))
                                        foreach (var pair in selections)
                                        {
                                            CrossSection cs = cdbReader.ReadSection(pair.iSrc);
                                            if (cs != null)
                                            {
                                                if (cs.IdMaterial != 0 && getMatId(cs.IdMaterial) == 0)
                                                    matToImport.Add(cs.IdMaterial);
                                                if (cs.IdReinforcementMaterial != 0 && getMatId(cs.IdReinforcementMaterial) == 0)
                                                    matToImport.Add(cs.IdReinforcementMaterial);
                                                if (cs.IdShearReinforcementMaterial != 0 && getMatId(cs.IdShearReinforcementMaterial) == 0)
                                                    matToImport.Add(cs.IdShearReinforcementMaterial);
                                            }
                                        }

                                    if (matToImport.Count > 0)
                                    {
                                        // Missing materials are imported only after the user
                                        // confirms the warning. Declining aborts the whole import
                                        // before any section is copied.
                                        if (!MessageBox.criticalwarning("STR_WARNING", "STR_WARNING_CS_IMPORT_MISSING_MATERIALS"))
                                            return false;
                                        int maxMatId = trgMatDict.Count > 0 ? trgMatDict.Keys.Max() : 0;  // merke die Materialnummer!!!
                                        foreach (int srcMatNr in matToImport)
                                        {
                                            // A source number that is free in the target is kept,
                                            // and a taken number gets the next id above the
                                            // current maximum. For example, with target ids {1, 2,
                                            // 5}, importing 2 and 7 gives 6 and 7.
                                            int trgMaterialNr = trgMatDict.ContainsKey(srcMatNr) ? ++maxMatId : srcMatNr;
                                            if (trgMaterialNr > maxMatId)
                                                maxMatId = trgMaterialNr;
                                            BrareRio.DB.CdbHelper.copy(cdbSource, _cdb, 1, srcMatNr, trgMaterialNr);
                                            // Registering the copied material under its new id
                                            // lets getMatId find it by designation in the
                                            // renumbering pass below.
                                            trgMatDict.Add(trgMaterialNr, srcMatDict[srcMatNr]);
                                        }
                                    }

                                    //  BEGIN REUSED: CdbBrowser::onCopyEntry
                                    foreach (var pair in selections)
                                        BrareRio.DB.CdbHelper.copy(cdbSource, _cdb, 9, pair.iSrc, pair.iDest);

                                    // Flushing first lets CrossSectionHelper work on the copied
                                    // sections as they are stored.
                                    _cdb.flush();
                                    // We need to update the idMat(R) numbers as second step, when CDB is flushed so data class CrossSection reads consistent data.
                                    using (CrossSectionReader cdbReader = new CrossSectionReader(cdbSource.Index))
                                        foreach (var pair in selections)
                                        {
                                            CrossSection cs = cdbReader.ReadSection(pair.iSrc);
                                            if (cs != null)
                                            {
                                                // The flag is reset per section, so
                                                // ModifyMaterialNumbers runs only when at least one
                                                // of the three ids maps to a different target
                                                // number.
                                                idMatDirty = false;
                                                int idMatNew = getMatId(cs.IdMaterial);
                                                int idMatRNew = getMatId(cs.IdReinforcementMaterial);
                                                int idMatSrNew = getMatId(cs.IdShearReinforcementMaterial);
                                                if (idMatDirty)
                                                {
                                                    CrossSectionHelper.ModifyMaterialNumbers(_cdb.Index, pair.iDest,
                                                        idMatNew, idMatRNew, idMatSrNew);
                                                }
                                            }
                                        }

                                    _cdb.flush();
                                    //  END REUSED
                                    _csDictionary = CrossSectionDictionary.CreateFromCdb(_cdb.Index);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception during the import is reported through the debug assertion and
                // turned into false. Writes already made to the target database stay in place.
                Debug.rvt_assert(false, "Exception during ImportCrossSection: \n" + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// complaints runs parallel to numbers, and a null entry means no complaint. Each number is
        /// checked for use by a mapped element and for valid material references, and both messages
        /// are joined with a newline when both apply. The result is true only when every number
        /// passes.
        /// </summary>
        public bool ValidateCrossSections(int[] numbers, out string[] complaints)
        {
            complaints = new string[numbers.Length];

            try
            {
                if (numbers.Length == 0)
                    return true;

                // Without usable data, every number gets the same alert and the result is false.
                if (!_isFeasible)
                {
                    string complaint = LocalResources.Instance.GetString("FEAX_ALERT_SYSTEM_NOT_PROPERLY_EXPORTED");
                    for (int i = 0; i < complaints.Length; i++)
                        complaints[i] = complaint;
                    return false;
                }

                bool isOkay = true;
                string msgSectionUnused = LocalResources.Instance.GetString("MSG_CS_POTENTIAL_UNUSED");
                string msgMaterialIssue = LocalResources.Instance.GetString("MSG_CS_CHECK_MATERIAL");
                MappedBrarerioSectionDictionary mapped_cs = _doc == null ? null :
                    StorableDataHelper<MappedBrarerioSectionDictionary>.Read(_doc)?.FirstOrDefault();
                // A section counts as used when any mapped element has it as its start or end
                // section. When the document has no mapping data, every number is flagged as
                // potentially unused.
                for (int i = 0, num = numbers.Length; i < num; i++)
                {
                    bool isSuccess = false;
                    if (mapped_cs != null)
                    {
                        foreach (var item in mapped_cs.Items.Values)
                        {
                            isSuccess = numbers[i] == item.BrarerioSectionNumberStart;
                            if (!isSuccess)
                                isSuccess = numbers[i] == item.BrarerioSectionNumberEnd;
                            if (isSuccess)
                                break;
                        }
                    }
                    if (!isSuccess)
                    {
                        complaints[i] = msgSectionUnused;
                        isOkay = false;
                    }
                }

                Dictionary<int, Data.Material> matDict = new Dictionary<int, Data.Material>();
                using (Data.MaterialReader matReader = new Data.MaterialReader(_cdb.Index))
                    matReader.GetMaterialNumbers().ForEach((int nr) => matDict.Add(nr, matReader.ReadMaterial(nr)));
                for (int i = 0, num = numbers.Length; i < num; i++)
                {
                    bool isSuccess = true;
                    CrossSection section;
                    if (_csDictionary.TryGetValue(numbers[i], out section))
                    {
                        // The main material must be set and exist. Only concrete sections must
                        // also have an existing reinforcement material. A set shear reinforcement
                        // material must exist regardless of the main material. Numbers not in the
                        // cache pass this check.
                        isSuccess &= section.IdMaterial > 0 && matDict.ContainsKey(section.IdMaterial);
                        // The && short-circuits, so the indexer is only reached once the key is
                        // known to exist.
                        if (isSuccess && matDict[section.IdMaterial] is MaterialConcrete)
                        {
                            isSuccess &= section.IdReinforcementMaterial > 0 && matDict.ContainsKey(section.IdReinforcementMaterial);
                            if (section.IdShearReinforcementMaterial > 0) // is not dependant from the main material
                                isSuccess &= matDict.ContainsKey(section.IdShearReinforcementMaterial);
                        }
                    }
                    if (!isSuccess)
                    {
                        complaints[i] += string.IsNullOrEmpty(complaints[i]) ? msgMaterialIssue : "\n" + msgMaterialIssue;
                        isOkay = false;
                    }
                }
                return isOkay;
            }
            catch (Exception e)
            {
                string messages = string.Format("Exception: {0}\nSource: {1}\nTrace: {2}", e.Message, e.Source, e.StackTrace);
                Debug.rvt_assert(false, messages);
                Application.Instance.logError(messages);
                // After an exception, every entry is overwritten with the same message and the
                // method returns false.
                for (int i = 0; i < complaints.Length; i++)
                    complaints[i] = "Exception occurred! Data damaged!";
            }

            return false;
        }

        /// <summary>
        /// Fills infos in parallel with numbers with a line of the form "Material: designation",
        /// using the localised label. Entries stay null when the section is not cached or its
        /// material is missing. Without usable data, every entry gets the alert text instead.
        /// </summary>
        public void GetCrossSectionInfos(int[] numbers, out string[] infos)
        {
            infos = new string[numbers.Length];
            if (numbers.Length == 0)
                return;

            if (!_isFeasible)
            {
                string info = LocalResources.Instance.GetString("FEAX_ALERT_SYSTEM_NOT_PROPERLY_EXPORTED");
                for (int i = 0; i < infos.Length; i++)
                    infos[i] = info;
                return;
            }

            Dictionary<int, Data.Material> matDict = new Dictionary<int, Data.Material>();
            using (Data.MaterialReader matReader = new Data.MaterialReader(_cdb.Index))
                matReader.GetMaterialNumbers().ForEach((int nr) => matDict.Add(nr, matReader.ReadMaterial(nr)));

            StringBuilder sb = new StringBuilder();
            String MATERIAL = UI.LocalResources.Instance.GetString("STR_MATERIAL");
            for (int i = 0, num = numbers.Length; i < num; i++)
            {
                // The builder is reused across numbers and cleared on each pass, so text never
                // carries over from the previous section.
                sb.Clear();
                CrossSection section;
                if (_csDictionary.TryGetValue(numbers[i], out section))
                {
                    if (section.IdMaterial > 0 && matDict.ContainsKey(section.IdMaterial))
                        sb.Append(MATERIAL).Append(": ").Append(matDict[section.IdMaterial].Designation);
                }
                if (sb.Length > 0)
                    infos[i] = sb.ToString();
            }
        }

        /// <summary>
        /// A cached section is editable unless its exact type is CrossSectionUnspecified. Numbers
        /// that are not cached, or an unloaded dictionary, give false.
        /// </summary>
        public bool IsCrossSectionEditable(int number)
        {
            if (_csDictionary == null)
                return false;

            if (!_csDictionary.ContainsKey(number))
                return false;

            var Type = _csDictionary[number].GetType();
            if (Type == typeof(CrossSectionUnspecified))
                return false;

            return _csDictionary[number] != null;
        }

        /// <summary>
        /// Builds a sketch brush from the cached section. ImportCrossSection uses it to preview the
        /// target's existing sections. Unknown numbers or an unloaded dictionary give null.
        /// </summary>
        public Brush GetBrush(int number)
        {
            if (_csDictionary == null)
                return null;

            CrossSection section;
            if (_csDictionary.TryGetValue(number, out section))
                return CrossSectionSketch.CreateCrossSectionBrush(number, section);

            return null;
        }

        /// <summary>
        /// Owner window whose handle parents the native create and edit dialogs. A null parent
        /// makes those operations return false.
        /// </summary>
        private readonly Window _parent;
        /// <summary>
        /// Target database that every read, write, flush and delete goes through.
        /// </summary>
        private ICdb _cdb;
        /// <summary>
        /// Cache of the database's sections by number. It is kept current by re-reading after each
        /// change.
        /// </summary>
        private CrossSectionDictionary _csDictionary;
        /// <summary>
        /// Revit document that holds the element-to-section mapping data used by delete and
        /// validate.
        /// </summary>
        private Autodesk.Revit.DB.Document _doc;
        /// <summary>
        /// Set once in the constructor. It tells validation and info queries whether the database
        /// was usable.
        /// </summary>
        private bool _isFeasible;
    }
}
