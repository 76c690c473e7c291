/*
 * Collects the element results of one case, as held by ResultsBase, together with area values for
 * each area-type DisplayValue and a maximum elongation per ScaleType, and derives display settings
 * from them. Callers add values through AddAreaValues and then call ProcessColorScale.
 * ProcessColorScale sorts every list and then builds two colour legends: ColorSettings1 from value
 * density and ColorSettings2 from value quantiles. GetQuantile reads those sorted lists.
 * Elongations follow the same pattern: SetScale stores raw maxima and ProcessScale replaces each
 * one with a display scale factor, so GetScale returns a factor only after ProcessScale has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.UI;

namespace BrareRio.Analysis
{
    public class CaseResults : ResultsBase
    {
        public CaseType Type { get; set; }
        public int CaseId { get; set; }

        /// <summary>
        /// Starts with a 0 entry for every ScaleType and holds raw maxima until ProcessScale
        /// overwrites them with scale factors.
        /// </summary>
        private Dictionary<ScaleType, double> _maxElongations;
        /// <summary>
        /// Only DisplayValue members whose name contains "area", except area_MESH, get a list; all
        /// other keys are absent.
        /// </summary>
        private Dictionary<DisplayValue, List<double>> _areaValues;
        /// <summary>
        /// Both legends stay empty until ProcessColorScale replaces them, and ColorSettings1
        /// entries carry colours only, without values.
        /// </summary>
        public Dictionary<DisplayValue, IList<AnalysisDisplayColorEntry>> ColorSettings1 { get; set; }
        public Dictionary<DisplayValue, IList<AnalysisDisplayColorEntry>> ColorSettings2 { get; set; }

        public CaseResults(SourceResults srcResults, CaseType type, int caseId) : base(srcResults)
        {
            Type = type;
            CaseId = caseId;
            initMaxElongations();
            initAreaValues();
            ColorSettings1 = new Dictionary<DisplayValue, IList<AnalysisDisplayColorEntry>>();
            ColorSettings2 = new Dictionary<DisplayValue, IList<AnalysisDisplayColorEntry>>();
        }
        private void initMaxElongations()
        {
            _maxElongations = new Dictionary<ScaleType, double>();
            foreach (ScaleType st in Enum.GetValues(typeof(ScaleType)).Cast<ScaleType>())
            {
                _maxElongations.Add(st, 0);
            }
        }

        private void initAreaValues()
        {
            _areaValues = new Dictionary<DisplayValue, List<double>>();
            foreach (DisplayValue dv in Enum.GetValues(typeof(DisplayValue)).Cast<DisplayValue>())
            {
                if (dv.ToString().Contains("area") && dv != DisplayValue.area_MESH)
                {
                    _areaValues.Add(dv, new List<double>());
                }
            }
        }

        /// <summary>
        /// Uses the indexer, so a DisplayValue without a list (see initAreaValues) throws
        /// KeyNotFoundException. Values added after ProcessColorScale stay unsorted until it runs
        /// again.
        /// </summary>
        public void AddAreaValues(DisplayValue dv, IEnumerable<double> da)
        {
            _areaValues[dv].AddRange(da);
        }

        /// <summary>
        /// Takes the element at (Count - 1) * p, truncated, from the list that ProcessColorScale
        /// sorted; for example 101 values and p = 0.95 give index 95. Lists of 5 or fewer values,
        /// unknown keys and indexes outside the list give null.
        /// </summary>
        public double? GetQuantile(DisplayValue dv, double p)
        {
            // this will give a nice approximation on large amounts of data.
            List<double> values = null;
            if (_areaValues.TryGetValue(dv, out values))
            {
                if (values.Count > 5)
                {
                    int index = (int)((values.Count - 1) * p);
                    if (index > -1 && index < values.Count)
                    {
                        return values[index];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sorting must come first, because both bucket builders read the lists as ascending and
        /// fillBuckets takes min and max from the ends.
        /// </summary>
        public void ProcessColorScale()
        {
            sortValues();
            processColorBuckets();
            processColorBuckets2();
        }

        private void sortValues()
        {
            foreach (DisplayValue dv in _areaValues.Keys)
            {
                _areaValues[dv].Sort();
            }
        }

        private void processColorBuckets2()
        {
            // color bucket systems, two versions available:
            // 1) even buckets with bigger/smaller values just being overused
            // 2) some kind of smarter dynamic bucket distribution
            // bucket system two: having smaller and bigger buckets depending on the result density of the area
            ColorSettings2 = new Dictionary<DisplayValue, IList<AnalysisDisplayColorEntry>>();
            // Ten colours need nine boundaries; the hue drops 24 degrees per boundary, from 216
            // down to 24.
            int nrOfBuckets = 10;
            foreach (DisplayValue dv in _areaValues.Keys)
            {
                if (_areaValues[dv].Count > 0)
                {
                    List<AnalysisDisplayColorEntry> colorEntries = new List<AnalysisDisplayColorEntry>();
                    double[] buckets = fillBuckets2(_areaValues[dv], nrOfBuckets);
                    double incr = 240.0 / nrOfBuckets;
                    double hue = 240.0;
                    // Starting from the minimum means that a boundary equal to the smallest value,
                    // or to the previous boundary, gets no entry while the hue still advances, so
                    // repeated values give a shorter legend.
                    double lastValue = _areaValues[dv][0];
                    for (int i = 0; i < nrOfBuckets - 1; i++)
                    {
                        hue = hue - incr;
                        Color c = HsvToColor(hue, 1.0, 1.0);
                        if (!buckets[i].Equals(lastValue))
                        {
                            colorEntries.Add(new AnalysisDisplayColorEntry(c, buckets[i]));
                        }
                        lastValue = buckets[i];
                    }
                    ColorSettings2.Add(dv, colorEntries);
                }
            }
        }

        /// <summary>
        /// Boundaries are taken at every diff-th sorted value, where diff = floor(Count / n); for
        /// example 105 values and n = 10 give diff 10 and indexes 10, 20, ..., 90. With fewer
        /// values than n, diff is 0 and every boundary is the minimum, so processColorBuckets2 adds
        /// no entries.
        /// </summary>
        private static double[] fillBuckets2(List<double> l, int n)
        {
            // in theory these buckets have the same value amount. for every color but the first one
            double[] buckets = new double[n - 1];
            int diff = (int)(l.Count / (double)n);
            int pos = diff;
            for (int i = 0; i < n - 1; i++)
            {
                buckets[i] = l[pos];
                pos += diff;
            }
            return buckets;
        }

        private void processColorBuckets()
        {
            // color bucket systems, two versions available:
            // 1) even buckets with bigger/smaller values just being overused
            // 2) some kind of smarter dynamic bucket distribution

            // bucket system one: the classic interpolated colours
            // now create buckets(equally sized) out of this allocation
            ColorSettings1 = new Dictionary<DisplayValue, IList<AnalysisDisplayColorEntry>>();
            int nrOfBuckets = 20;
            foreach (DisplayValue dv in _areaValues.Keys)
            {
                if (_areaValues[dv].Count > 0)
                {
                    double[] buckets = fillBuckets(_areaValues[dv], nrOfBuckets);
                    List<AnalysisDisplayColorEntry> colorEntries = new List<AnalysisDisplayColorEntry>();
                    double hue = 240.0;
                    // the first one can remain default color.
                    for (int i = 0; i < nrOfBuckets - 1; i++)
                    {
                        // The hue falls by 240 times each bucket's share of all values, so it
                        // stays between 0 and 240 and changes most where values are dense. For
                        // example, a first bucket holding half the values moves the hue from 240
                        // to 120, and identical values give every bucket 1/20, which is a
                        // 12-degree step.
                        hue = hue - 240.0 * buckets[i];
                        Color c = HsvToColor(hue, 1.0, 1.0);
                        // the value has to be 0 here, because i can't set the value of the first one (it is in the settings already).
                        // the way this is implemented the last one is shifted out of the bucket
                        colorEntries.Add(new AnalysisDisplayColorEntry(c));
                    }
                    ColorSettings1.Add(dv, colorEntries);
                }
            }
        }

        /// <summary>
        /// Returns the share of values in each of n equal-width ranges between the first element
        /// (minimum) and the last (maximum), so it needs a sorted list; the shares sum to 1.
        /// </summary>
        private static double[] fillBuckets(List<double> l, int n)
        {
            double min = l.First();
            double max = l.Last();
            double range = max - min;
            double[] result;
            // Nearly constant data would make rangeBucket zero, so every bucket gets an equal
            // share instead.
            if (range < 0.00000001)
            {
                result = new double[n];
                for (int i = 0; i < n; i++)
                {
                    result[i] = 1.0 / n;
                }
                return result;
            }
            double rangeBucket = range / n;
            int[] buckets = new int[n];
            foreach (double d in l)
            {
                // weight the d-value
                int index = (int)Math.Floor((d - min) / rangeBucket);
                // Only the maximum itself lands at index n, and it is folded into the last bucket.
                if (index == n)
                {
                    index--;
                }
                buckets[index]++;
            }
            result = new double[n];
            for (int i = 0; i < n; i++)
            {
                result[i] = buckets[i] / (double)l.Count;
            }
            return result;
        }

        // Given H,S,V in range of 0-360, 0-1, 0-1
        // Returns a Color (RGB struct) in range of 0-255
        public static Color HsvToColor(double h, double s, double v)
        {
            // normalize hue
            double H = h % 360.0;

            // hi picks one of six 60-degree sectors and f is the position inside it; for example h
            // = 150 gives hi 2 and f 0.5, so with s = v = 1 the colour is (0, 255, 127). A
            // negative h stays negative after %, matches no sector and yields black.
            int hi = (int)Math.Floor(H / 60.0);
            double f = ((double)H / 60.0) - hi;
            double p = v * (1.0 - s);
            double q = v * (1.0 - f * s);
            double t = v * (1.0 - (1.0 - f) * s);

            double r = 0.0, g = 0.0, b = 0.0;
            if (hi == 0)
            {
                r = v; g = t; b = p;
            }
            else if (hi == 1)
            {
                r = q; g = v; b = p;
            }
            else if (hi == 2)
            {
                r = p; g = v; b = t;
            }
            else if (hi == 3)
            {
                r = p; g = q; b = v;
            }
            else if (hi == 4)
            {
                r = t; g = p; b = v;
            }
            else if (hi == 5)
            {
                r = v; g = p; b = q;
            }

            int iR = (int)(r * 255.0);
            int iG = (int)(g * 255.0);
            int iB = (int)(b * 255.0);
            if (iR < 0) iR = 0;
            if (iR > 255) iR = 255;
            if (iG < 0) iG = 0;
            if (iG > 255) iG = 255;
            if (iB < 0) iB = 0;
            if (iB > 255) iB = 255;

            return new Color((byte)iR, (byte)iG, (byte)iB);
        }


        public void SetScale(ScaleType st, double val)
        {
            _maxElongations[st] = val;
        }
        /// <summary>
        /// Returns 0 for a missing key. Before ProcessScale this is the stored elongation;
        /// afterwards it is the scale factor.
        /// </summary>
        public double GetScale(ScaleType st)
        {
            double val = 0;
            _maxElongations.TryGetValue(st, out val);
            return val;
        }
        /// <summary>
        /// Running this a second time treats the factors as elongations and converts them again.
        /// </summary>
        public void ProcessScale()
        {
            // Factors go into a separate dictionary first, so _maxElongations is not written while
            // its Keys are being enumerated.
            Dictionary<ScaleType, double> newDict = new Dictionary<ScaleType, double>();
            foreach (ScaleType st in _maxElongations.Keys)
            {
                newDict.Add(st, autoScaleAlgorithm(_maxElongations[st], st));
            }
            foreach (ScaleType st in newDict.Keys)
            {
                _maxElongations[st] = newDict[st];
            }
        }
        /// <summary>
        /// Returns 38.1 divided by the elongation, so 0.0127 gives 3000, and magnitudes at or below
        /// eps give 1.0. Negative elongations give negative factors.
        /// </summary>
        private static double autoScaleAlgorithm(double maxElongation, ScaleType st)
        {
            // the epsilon value
            double eps = 0.001;
            // ScaleType names starting with "reinforcement" use the much smaller threshold 1e-6.
            if (st.ToString().StartsWith("reinforcement"))
            {
                eps = 0.000001;
            }
            // the currently arbitrary value
            double epsAuto = 38.1;
            // default
            double scaleFactor = 1.0;
            if (Math.Abs(maxElongation) > eps)
            {
                // foot instead of mm or m
                scaleFactor = epsAuto / maxElongation;
            }
            return scaleFactor;
        }
    }
}
