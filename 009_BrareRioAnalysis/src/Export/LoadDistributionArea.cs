using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Utils;
using Units = BrareRio.Utils.Units;

namespace BrareRio.Analysis.Export
{
    ///--------------------------------------------------------------------------
    /// <summary>
    /// Quadrilateral load distribution area built from an area load, exported
    /// with its SAR number
    /// </summary>
    internal class LoadDistributionArea : LoadExportableBase
    {
        private List<XYZ> m_points;
        private int m_nr;

        /// <exception cref="ArgumentNullException">if load is null</exception>
        public static LoadDistributionArea createFromAreaLoad(Autodesk.Revit.DB.Structure.AreaLoad load, int nr)
        {
            if (load == null)
            {
                throw new ArgumentNullException();
            }

            IList<CurveLoop> loops = load.GetLoops();

            if (loops.Count > 0)
            {
                if (loops.Count == 1)
                {
                    CurveLoop loop = loops[0];

                    int nCurves = loop.Count();
                    if (nCurves < 3)
                    {
                        return null;
                    }
                    else if (nCurves > 4)
                    {
                        return null;
                    }

                    List<XYZ> corners = new List<XYZ>();
                    foreach (Curve curve in loop)
                    {
                        // Taking only each curve's start point gives one corner per edge without
                        // repeats in a closed loop.
                        XYZ tip = curve.GetEndPoint(0);
                        tip = Units.pt2m(tip);
                        corners.Add(tip);
                    }

                    return new LoadDistributionArea(load, corners, nr);
                }
            }

            return null;
        }

        /// <summary>
        /// Constructs a LoadDistributionArea from RevitAPI objects
        /// </summary>
        /// <param name="load">Revit AreaLoad</param>
        /// <param name="points">Points for reference</param>
        /// <param name="nr">Number of SAR</param>
        /// <exception cref="ArgumentOutOfRangeException">if nr is &lt; 1</exception>
        /// <exception cref="ArgumentNullException">throw if points = null</exception>
        /// <exception cref="ArgumentNullException">throw if load = null</exception>
        /// <exception cref="ArgumentOutOfRangeException">throw if Count &lt; 2 or Count &gt; 4</exception>
        /// <exception cref="ArgumentException">throw if one of the points is null</exception>
        private LoadDistributionArea(Autodesk.Revit.DB.Structure.AreaLoad load, IList<XYZ> points, int nr)
            : base(load)
        {
            m_nr = nr;
            if (m_nr <= 0)
            {
                throw new ArgumentOutOfRangeException("Number must be greater than 0.");
            }

            if (points == null || load == null)
            {
                throw new ArgumentNullException();
            }

            if (points.Count < 2 || points.Count > 4)
            {
                throw new ArgumentOutOfRangeException();
            }

            foreach (var point in points)
            {
                if (point == null)
                {
                    throw new ArgumentException("One of the points is a null reference.");
                }
            }

            m_points = new List<XYZ>(points);

            // duplicate the third point if only 3 are given to create a quad shape
            if (m_points.Count == 3)
            {
                m_points.Add(new XYZ(m_points[2].X, m_points[2].Y, m_points[2].Z));
            }
        }

        public IEnumerable<XYZ> Points { get { return m_points; } }

        public int SarNumber { get { return m_nr; } }
    }
}
