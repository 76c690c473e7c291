/*
 * Base for result sources that turn nodal area results and cut-line samples into Revit
 * analysis-display results, with one CaseResults per load case or design case. Subclasses read
 * cases and results through the abstract members. The static helpers turn raw node values into
 * FieldDomainPoints and FieldValues: they flag end and extreme points and grow each case's scale
 * maxima. createAreaResult, createAreaReinforcementResult and createFeMesh use them to attach a
 * face's scalar results and doubled vector results. Cut lines need a fixed call order: collect the
 * curves, locate their crossings per area, merge the covered xi ranges, interpolate results per
 * area, insert zero samples at range breaks, then build the line results for a case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


using BrareRio.Analysis.Data;
using BrareRio.Analysis.Data.Info;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.UI;


namespace BrareRio.Analysis
{
  /// <summary>
  /// Keeps the per-case result dictionaries and all cut-line state across calls, so a subclass can
  /// fill results area by area and case by case before the cut-line results are built.
  /// </summary>
  public abstract class SourceResults
  {
    /// <summary>
    /// Only read in the shown code and null until assigned elsewhere; AllResultsLoaded counts null
    /// as not loaded when HasMeshResult is true.
    /// </summary>
    protected MeshResults _mesh_results;

    public Document Doc { get; }
    public ResultSource ResultSourceType { get; }
    public bool IsReadable { get; protected set; }
    /// <summary>
    /// Loaded means every known load case has an entry in _results and the design-case count
    /// matches _reinforcement_results. Example: 3 load cases with 3 results and DesigncaseCount 2
    /// with 2 reinforcement results gives true, unless a mesh is expected and _mesh_results is
    /// still null.
    /// </summary>
    public bool AllResultsLoaded
    {
      get
      {
        if (!this.HasMeshResult())
          return _loadCases.Count == _results.Count && DesigncaseCount == _reinforcement_results.Count;

        return _mesh_results != null && _loadCases.Count == _results.Count && DesigncaseCount == _reinforcement_results.Count;
      }
    }

    /// <summary>
    /// True as soon as a single load-case or design-case result is stored, so it can be true while
    /// AllResultsLoaded is false.
    /// </summary>
    public bool AnyResultsLoaded { get { return _results.Count > 0 || _reinforcement_results.Count > 0; } }

    /// <summary>
    /// Keyed by the curve element's UniqueId; null until collectResultCutlines runs, and every
    /// cut-line step that enumerates or indexes it needs that call first.
    /// </summary>
    protected Dictionary<string, ModelCurve> _cutLines { get; set; }
    /// <summary>
    /// Outer key is the StructuralArea Guid and inner key is the cut-line UniqueId; each entry
    /// holds the edge crossings and the inside xi ranges of that line within that area.
    /// </summary>
    protected Dictionary<string, Dictionary<string, CutLineAreaInfo>> _cutLineStruc { get; set; }
    /// <summary>
    /// Per cut line, the xi ranges from all areas after merging, filled by
    /// postProcessCutlinesPositions and read to place the zero samples at range breaks.
    /// </summary>
    protected Dictionary<string, List<(double, double)>> _cutlineRanges { get; set; }
    /// <summary>
    /// Per cut line, the interpolated samples appended by processCutLineResult; they build up over
    /// every processed area until createCutLineResults turns them into one line result.
    /// </summary>
    protected Dictionary<string, List<CutLineResult>> _cutLineResults { get; set; }
    protected Dictionary<string, List<CutLineReinforcementResult>> _cutLineReinforcementResults { get; set; }

    /// <summary>
    /// Load cases by case id; GetLoadcases and AllResultsLoaded both read this map, and subclasses
    /// fill it.
    /// </summary>
    protected Dictionary<int, Data.Info.LoadCase> _loadCases { get; set; }
    /// <summary>
    /// Load-case results by case id, looked up by GetCaseResult for CaseType.Loadcase.
    /// </summary>
    protected Dictionary<int, CaseResults> _results;
    /// <summary>
    /// Design-case results by case id, looked up by GetCaseResult for CaseType.Designcase and
    /// compared against DesigncaseCount.
    /// </summary>
    protected Dictionary<int, CaseResults> _reinforcement_results;

    /// <summary>
    /// Subclasses report how many design cases exist; AllResultsLoaded compares it with the stored
    /// reinforcement results.
    /// </summary>
    protected abstract int DesigncaseCount { get; }


    /// <summary>
    /// Starts every dictionary empty except _cutLines, so the cut-line containers can be appended
    /// to at once while the curves still need collecting.
    /// </summary>
    protected SourceResults(Document doc, ResultSource resultSourceType)
    {
      this.Doc = doc;
      this.ResultSourceType = resultSourceType;

      this._loadCases = new Dictionary<int, Data.Info.LoadCase>();

      this._results = new Dictionary<int, CaseResults>();
      this._reinforcement_results = new Dictionary<int, CaseResults>();

      this._cutLines = null;
      this._cutLineStruc = new Dictionary<string, Dictionary<string, CutLineAreaInfo>>();
      this._cutlineRanges = new Dictionary<string, List<(double, double)>>();
      this._cutLineResults = new Dictionary<string, List<CutLineResult>>();
      this._cutLineReinforcementResults = new Dictionary<string, List<CutLineReinforcementResult>>();
    }

    public abstract Dictionary<int, string> GetDesigncases();
    public abstract bool HasMeshResult();
    public abstract bool HasCaseResult(CaseType type, int caseId);
    public abstract bool UpdateCases();
    public abstract bool ReadResults(GlobalResultType type, int caseId, IProgress<int> progressPercentage, IProgress<string> progressInfo, int i, double di);
    public abstract void CheckSourceForChanges(out bool casesChanged);

    /// <summary>
    /// Picks the dictionary by case type and returns null for an unknown id or any type other than
    /// Loadcase and Designcase, because TryGetValue leaves caseResult null on a miss.
    /// </summary>
    public CaseResults GetCaseResult(CaseType type, int caseId)
    {
      CaseResults caseResult = null;
      if (type == CaseType.Loadcase)
        _results.TryGetValue(caseId, out caseResult);
      if (type == CaseType.Designcase)
        _reinforcement_results.TryGetValue(caseId, out caseResult);
      return caseResult;
    }
    public MeshResults GetMeshResults()
    {
      return _mesh_results;
    }

    /// <summary>
    /// Builds a new dictionary on each call, mapping case id to the case name and the text of its
    /// type enum; changing it does not alter _loadCases.
    /// </summary>
    public Dictionary<int, (string, string)> GetLoadcases()
    {
      var loadcases = new Dictionary<int, (string, string)>();
      foreach (var lc in _loadCases)
        loadcases.Add(lc.Key, (lc.Value.Name, lc.Value.Type.ToString()));
      return loadcases;
    }
    /// <summary>
    /// Rotates a plane tensor by angle phi in radians. Example: phi = 90 degrees swaps sxx and syy
    /// and flips the sign of sxy. A vector pair (vx, vy) is not a tensor; the cut-line shear code
    /// rotates it with cos and sin directly.
    /// </summary>
    protected static void calcMohrTransform(double phi, double sxx, double syy, double sxy, out double rSxx, out double rSyy, out double rSxy)
    {
      // Example with phi = 45 degrees, sxx = syy = 0 and sxy = 1: rSxx = sin(90) = 1, rSyy = -1
      // and rSxy = cos(90) = 0, the usual pure-shear-to-principal result.
      rSxx = sxx * Math.Pow(Math.Cos(phi), 2) + (syy * Math.Pow(Math.Sin(phi), 2)) + sxy * Math.Sin(2 * phi);
      rSyy = sxx * Math.Pow(Math.Sin(phi), 2) + syy * Math.Pow(Math.Cos(phi), 2) - sxy * Math.Sin(2 * phi);
      rSxy = (syy - sxx) * Math.Cos(phi) * Math.Sin(phi) + sxy * Math.Cos(2 * phi);
    }

    /// <summary>
    /// Linear blend where eta = 0 gives v1 and eta = 1 gives v2. Example: v1 = 10, v2 = 20, eta =
    /// 0.25 gives 0.75*10 + 0.25*20 = 12.5.
    /// </summary>
    protected static double interpolateValue(double v1, double v2, double eta)
    {
      var result = (1.0 - eta) * v1 + eta * v2;
      return result;
    }
    /// <summary>
    /// Computes the two principal values of a plane tensor and gives them back as vectors in model
    /// space, along the rotated local x and y axes and scaled by each value.
    /// </summary>
    protected static void calcMainValue(double sx, double sy, double tau, XYZ lx, XYZ ly, XYZ lz, out XYZ s1, out XYZ s2, out double s1v, out double s2v)
    {
      // Centre plus or minus radius of Mohr's circle. Example: sx = 3, sy = 1, tau = 0 gives
      // centre 2 and radius 1, so S1 = 3 and S2 = 1.
      var S1 = (sx + sy) / 2 + Math.Sqrt(Math.Pow((sx - sy) / 2, 2) + Math.Pow(tau, 2));

      var S2 = (sx + sy) / 2 - Math.Sqrt(Math.Pow((sx - sy) / 2, 2) + Math.Pow(tau, 2));

      s1v = S1;
      s2v = S2;


      // When sx equals sy the argument divides by zero, giving infinity or NaN (0/0 when tau is
      // also 0), and the rounding check below replaces Phi in that case.
      var Phi = Math.Atan(2 * tau / (sx - sy)) / 2;

      // Rounding to 8 places treats near-equal normal values as equal, so tiny float differences
      // still take the pure-shear branch with Phi = 45 degrees.
      if (Math.Round((sx - sy), 8) == 0) Phi = Math.PI / 4; // singularity for pure shear (corner/edges must be calculated unsing the limit)

      // P is the normal value in direction Phi; if it equals S2 the angle found points at the
      // minor axis, so Phi turns by -90 degrees. Example: sx = 1, sy = 3, tau = 0 gives Phi = 0
      // and P = 1 = S2, so Phi becomes -90 degrees and the S1 direction ends up along minus local
      // y.
      var P = 0.5 * (sx + sy) + 0.5 * (sx - sy) * Math.Cos(2 * Phi) + tau * Math.Sin(2 * Phi); // Check Flip Angle
      if (Math.Round(P, 8).Equals(Math.Round(S2, 8)))
        Phi = Phi - (Math.PI / 2);

      /////// Transformation of principle directions to same basis as local element basis
      //// Xi 
      var trans1 = Math.Cos(Phi);
      var trans2 = Math.Sin(Phi);
      // A zero third factor means lz never adds to the direction, so both principal directions
      // stay in the plane of lx and ly.
      var trans3 = 0;
      var lxs1C = (lx.X * trans1) + (ly.X * trans2) + (lz.X * trans3);
      var lxs1P = (lx.Y * trans1) + (ly.Y * trans2) + (lz.Y * trans3);
      var lxs1z = (lx.Z * trans1) + (ly.Z * trans2) + (lz.Z * trans3);

      //// Eta
      var trans4 = -1 * Math.Sin(Phi);
      var trans5 = Math.Cos(Phi);
      var trans6 = 0;
      var lxs2C = (lx.X * trans4) + (ly.X * trans5) + (lz.X * trans6);
      var lxs2P = (lx.Y * trans4) + (ly.Y * trans5) + (lz.Y * trans6);
      var lxs2z = (lx.Z * trans4) + (ly.Z * trans5) + (lz.Z * trans6);

      // Scaling by the principal value means a negative value turns the arrow against its
      // direction, so the sign can be read from the vector.
      s1 = new XYZ(S1 * lxs1C, S1 * lxs1P, S1 * lxs1z);
      s2 = new XYZ(S2 * lxs2C, S2 * lxs2P, S2 * lxs2z);
    }

    /// <summary>
    /// Scales each unit direction by its matching value. On a count mismatch it returns an empty
    /// list instead of throwing, and later indexing code then finds no entries.
    /// </summary>
    protected List<XYZ> calcVectorArrayArea(IList<XYZ> localDirections, IList<double> values)
    {
      var vectors = new List<XYZ>();
      if (localDirections.Count != values.Count) return vectors;

      for (var iVal = 0; iVal < values.Count; iVal++)
        vectors.Add(localDirections[iVal] * values[iVal]);

      return vectors;
    }
    /// <summary>
    /// Builds one vector per index up to the longest of the three lists; a null or shorter list
    /// adds 0. Example: ax with 3 entries, ay null and az with 2 gives 3 vectors, the third with y
    /// = 0 and z = 0.
    /// </summary>
    protected List<XYZ> calcVectorArraySupport(IList<double> ax, IList<double> ay, IList<double> az)
    {
      var countX = ax?.Count ?? 0;
      var countY = ay?.Count ?? 0;
      var countZ = az?.Count ?? 0;
      var max = Math.Max(countX, countY);
      max = Math.Max(max, countZ);

      var vectors = new List<XYZ>();

      for (var iVal = 0; iVal < max; iVal++)
      {
        var x = ax != null && iVal < ax.Count ? ax[iVal] : 0;
        var y = ay != null && iVal < ay.Count ? ay[iVal] : 0;
        var z = az != null && iVal < az.Count ? az[iVal] : 0;
        vectors.Add(new XYZ(x, y, z));
      }
      return vectors;
    }

    /// <summary>
    /// Wraps one model point as a domain of a single XYZ; a null point gives null so callers can
    /// skip the result.
    /// </summary>
    protected static FieldDomainPoints getFieldDomainPoints(XYZ p)
    {
      if (p == null)
        return null;
      var fdpXYZ = new List<XYZ>
      {
        p
      };
      return new FieldDomainPointsByXYZ(fdpXYZ);
    }
    /// <summary>
    /// Converts each normalized position along the curve to the curve's raw parameter; a null or
    /// empty sequence gives null.
    /// </summary>
    protected static FieldDomainPoints getFieldDomainPoints(Curve c, IEnumerable<double> xi)
    {
      if (xi == null || !xi.Any())
        return null;
      var paramList = new List<double>();
      // Rounding to 4 places means xi = 0.123456 is placed at 0.1235, so samples nearer than that
      // can share a position.
      foreach (var pXi in xi)
        paramList.Add(c.ComputeRawParameter(Math.Round(pXi, 4)));
      return new FieldDomainPointsByParameter(paramList);
    }
    /// <summary>
    /// Projects every point onto the face and keeps one UV per input point, so the domain stays
    /// aligned index by index with the value list built from the same nodes.
    /// </summary>
    protected static FieldDomainPoints getFieldDomainPoints(Face f, IEnumerable<XYZ> points)
    {
      if (points == null || !points.Any())
        return null;
      var uvList = new List<UV>();
      var v0 = f.GetBoundingBox().Min;
      foreach (var p in points)
      {
        var ip = f.Project(p);
        // A point that cannot be projected still takes a slot, at the minimum corner of the face's
        // UV box, so the later values do not shift onto the wrong points.
        if (ip == null)
          uvList.Add(v0);
        else
          uvList.Add(ip.UVPoint);
      }
      return new FieldDomainPointsByUV(uvList);
    }
    /// <summary>
    /// Gives each point twice, the first copy matching the original vector and the second matching
    /// the negated one that getFieldValuesAreaVector appends in the same order.
    /// </summary>
    protected static FieldDomainPoints getFieldDomainPointsAreaVector(Face f, IEnumerable<XYZ> points)
    {
      if (points == null || !points.Any())
        return null;

      var combiPoints = new List<XYZ>();
      combiPoints.AddRange(points);

      // Appends a second XYZ with the same coordinates, which doubles the domain count. Example: 4
      // nodes give 8 domain points for 8 vectors.
      foreach (var p in points)
        combiPoints.Add(new XYZ(p.X, p.Y, p.Z));

      return getFieldDomainPoints(f, combiPoints);
    }

    /// <summary>
    /// Index of the first smallest value, since the strict comparison keeps the earliest on ties;
    /// an empty sequence gives 0.
    /// </summary>
    protected static int getMinIndex(IEnumerable<double> list)
    {
      var min = 0;
      var minVal = double.MaxValue;
      var index = 0;
      foreach (var val in list)
      {
        if (val < minVal)
        {
          minVal = val;
          min = index;
        }

        index++;
      }
      return min;
    }
    /// <summary>
    /// Index of the first largest value; starting from double.MinValue, the most negative double,
    /// still selects a member when every value is negative. Empty input gives 0.
    /// </summary>
    protected static int getMaxIndex(IEnumerable<double> list)
    {
      var max = 0;
      var maxVal = double.MinValue;
      var index = 0;
      foreach (var val in list)
      {
        if (val > maxVal)
        {
          maxVal = val;
          max = index;
        }

        index++;
      }
      return max;
    }
    /// <summary>
    /// Flags the first and last points and the interior minimum and maximum with SetFlags(3).
    /// valList must be non-empty and in the same order as values; callers check values for
    /// emptiness first.
    /// </summary>
    protected static void setFlags<T>(IEnumerable<double> values, IList<T> valList) where T : ValueAtPointBase
    {
      var iMin = getMinIndex(values);
      var iMax = getMaxIndex(values);

      valList[0].SetFlags(3);
      valList[valList.Count - 1].SetFlags(3);

      // Endpoints are already flagged, so only an interior extreme adds a flag; the iMax != iMin
      // test avoids flagging one point twice when both indices coincide, for example in a list of
      // equal values where both are 0.
      if (iMin > 0 && iMin < valList.Count - 1)
        valList[iMin].SetFlags(3);

      if (iMax > 0 && iMax < valList.Count - 1 && iMax != iMin)
        valList[iMax].SetFlags(3);
    }
    /// <summary>
    /// Vectors are ranked by length, so their direction plays no part in which points get flagged.
    /// </summary>
    protected static void setFlags(IEnumerable<XYZ> vectors, IList<VectorAtPoint> vecList)
    {
      var lengths = new List<double>();
      foreach (var v in vectors)
        lengths.Add(v.GetLength());
      setFlags(lengths, vecList);
    }
    /// <summary>
    /// Raises the stored scale for st to the largest absolute value seen and never lowers it, so
    /// the scale builds up over every result added to the case. Example: values {-5, 3} with a
    /// current scale of 4 set it to 5.
    /// </summary>
    protected static void addToScale(IEnumerable<double> values, ScaleType st, CaseResults lcRes)
    {
      var maxVal = 0.0;
      foreach (var val in values)
        if (Math.Abs(val) > maxVal)
          maxVal = Math.Abs(val);

      if (maxVal > lcRes.GetScale(st))
        lcRes.SetScale(st, maxVal);
    }
    protected static void addToScale(IEnumerable<XYZ> vectors, ScaleType st, CaseResults lcRes)
    {
      var lengths = new List<double>();
      foreach (var v in vectors)
        lengths.Add(v.GetLength());
      addToScale(lengths, st, lcRes);
    }

    /// <summary>
    /// Builds one ValueAtPoint per value, each holding a one-element measurement list, in input
    /// order.
    /// </summary>
    protected static List<ValueAtPoint> getValuesAtPoint(IEnumerable<double> values)
    {
      var valAtPoint = new List<double>();
      var valList = new List<ValueAtPoint>();
      foreach (var val in values)
      {
        valAtPoint.Clear();
        valAtPoint.Add(val);
        valList.Add(new ValueAtPoint(valAtPoint));
      }
      return valList;
    }
    protected static List<VectorAtPoint> getVectorsAtPoint(IEnumerable<XYZ> vectors)
    {
      var vecAtPoint = new List<XYZ>();
      var vecList = new List<VectorAtPoint>();
      foreach (var vec in vectors)
      {
        vecAtPoint.Clear();
        vecAtPoint.Add(vec);
        vecList.Add(new VectorAtPoint(vecAtPoint));
      }
      return vecList;
    }

    /// <summary>
    /// Returns null for empty or all-zero input, so nothing is drawn for a quantity that is zero
    /// everywhere. Otherwise it can flag extreme points, and it updates the case scale unless st is
    /// noScale. Example: {0, 0, 0} gives null, while {0, 2, -3} flags indices 0, 2 and 1.
    /// </summary>
    protected static FieldValues getFieldValues(IEnumerable<double> values, bool shouldSetFlags, XYZ dir, ScaleType st, CaseResults lcRes) //dir for scalars is the local direction of the result
    {
      if (values == null || !values.Any())
        return null;
      if (values.Where(v => v == 0).Count() == values.Count())
        return null;
      var valList = getValuesAtPoint(values);
      if (shouldSetFlags)
        setFlags(values, valList);
      if (!st.Equals(ScaleType.noScale))
        addToScale(values, st, lcRes);
      return new FieldValues(valList, dir);
    }
    /// <summary>
    /// Same null rules as getFieldValues, but instead of flags and scales it passes the raw values
    /// to lcRes.AddAreaValues for this display value.
    /// </summary>
    protected static FieldValues getFieldValuesAreaScalar(IEnumerable<double> values, DisplayValue dv, CaseResults lcRes)
    {
      if (values == null || !values.Any())
        return null;
      if (values.Where(v => v == 0).Count() == values.Count())
        return null;
      var valList = getValuesAtPoint(values);
      lcRes.AddAreaValues(dv, values);
      return new FieldValues(valList);
    }
    /// <summary>
    /// Vector counterpart: null when empty or when every vector has zero length; scales and flags
    /// work on vector lengths.
    /// </summary>
    protected static FieldValues getFieldValues(IEnumerable<XYZ> vectors, bool shouldSetFlags, ScaleType st, CaseResults lcRes)
    {
      if (vectors == null || !vectors.Any())
        return null;
      if (vectors.Where(v => v.IsZeroLength()).Count() == vectors.Count())
        return null;
      var vecList = getVectorsAtPoint(vectors);
      if (shouldSetFlags)
        setFlags(vectors, vecList);
      if (!st.Equals(ScaleType.noScale))
        addToScale(vectors, st, lcRes);
      return new FieldValues(vecList);
    }
    /// <summary>
    /// Appends the negation of every vector, so each node shows two opposite arrows. The domain
    /// must come from getFieldDomainPointsAreaVector to have the same doubled count.
    /// </summary>
    protected static FieldValues getFieldValuesAreaVector(IEnumerable<XYZ> vectors, bool shouldSetFlags, ScaleType st, CaseResults lcRes)
    {
      if (vectors == null || !vectors.Any())
        return null;
      if (vectors.Where(v => v.IsZeroLength()).Count() == vectors.Count())
        return null;
      var combiVectors = new List<XYZ>();
      combiVectors.AddRange(vectors);
      foreach (var vector in vectors)
        combiVectors.Add(vector.Negate());
      return SourceResults.getFieldValues(combiVectors, shouldSetFlags, st, lcRes);
    }

    /// <summary>
    /// Picks a pair of opposite unit normals from a local axis so that normalUp points toward +Z,
    /// or toward +X when the axis is horizontal. Null or zero input falls back to the global Z
    /// pair. Example: (0, 0, -2) gives normalUp (0, 0, 1) and normalDown (0, 0, -1).
    /// </summary>
    protected static void getDirNormal(XYZ vector, out XYZ normalUp, out XYZ normalDown)
    {
      if (vector == null || vector.IsZeroLength())
      {
        normalUp = XYZ.BasisZ;
        normalDown = XYZ.BasisZ.Negate();
        return;
      }
      var normN = vector.Normalize();
      var prod = normN.DotProduct(XYZ.BasisZ);
      // A dot product with Z below 1e-6 means the axis is almost horizontal, so its side is judged
      // against global X instead.
      if (Math.Abs(prod) < 1E-06)
        prod = normN.DotProduct(XYZ.BasisX);
      if (prod > 0)
      {
        normalDown = normN * -1;
        normalUp = normN;
      }
      else
      {
        normalDown = normN;
        normalUp = normN * -1;
      }
    }

    /// <summary>
    /// Maps a member display value to an axis of the member's transform: MY uses -Z, MZ and VY use
    /// Y, VZ and N use Z, and any other value keeps global Z.
    /// </summary>
    protected static XYZ getDirMember(DisplayValue dv, Transform t)
    {
      var dirV = XYZ.BasisZ;

      var dirY = t.BasisY;
      var dirZ = t.BasisZ;

      if (dv.Equals(DisplayValue.member_MY))
        dirV = dirZ.Negate();
      if (dv.Equals(DisplayValue.member_MZ))
        dirV = dirY;
      if (dv.Equals(DisplayValue.member_VY))
        dirV = dirY;
      if (dv.Equals(DisplayValue.member_VZ))
        dirV = dirZ;
      if (dv.Equals(DisplayValue.member_N))
        dirV = dirZ;
      return dirV;
    }
    /// <summary>
    /// Picks the global axis of a support force or moment, swaps in the diagonal of the two other
    /// axes when that axis runs nearly along the tangent, and returns the negation.
    /// </summary>
    protected static XYZ getDirSupport(DisplayValue dv, XYZ tangent)
    {
      XYZ dirV = XYZ.BasisZ;

      var dirX = XYZ.BasisX;
      var dirY = XYZ.BasisY;
      var dirZ = tangent.Normalize();

      if (dv.Equals(DisplayValue.support_PX) || dv.Equals(DisplayValue.support_MX))
      {
        dirV = XYZ.BasisX;
        dirX = XYZ.BasisY;
        dirY = XYZ.BasisZ;
      }
      if (dv.Equals(DisplayValue.support_PY) || dv.Equals(DisplayValue.support_MY))
      {
        dirV = XYZ.BasisY;
        dirX = XYZ.BasisX;
        dirY = XYZ.BasisZ;
      }
      if (dv.Equals(DisplayValue.support_PZ) || dv.Equals(DisplayValue.support_MZ))
      {
        dirV = XYZ.BasisZ;
        dirX = XYZ.BasisX;
        dirY = XYZ.BasisY;
      }
      // A dot product above 0.99 means the chosen axis is within about 8 degrees of the tangent.
      // Example: support_PZ with tangent (0, 0, 1) takes (X + Y) normalized, about (0.707, 0.707,
      // 0).
      if (Math.Abs(dirZ.DotProduct(dirV)) > 0.99)
        dirV = (dirX + dirY).Normalize();
      // The final negation turns every chosen direction around, the diagonal fallback included.
      dirV = dirV.Negate();
      return dirV;
    }



    /// <summary>
    /// Cut lines are model curves whose line style name is exactly "ELBENOR_ResultCutLine". The
    /// dictionary is keyed by UniqueId and replaces any earlier collection.
    /// </summary>
    protected void collectResultCutlines()
    {
      var collector = new FilteredElementCollector(this.Doc);


      // OfClass(CurveElement) gathers every curve element in the document; the loop below keeps
      // only ModelCurve instances with the cut-line style, so other curve kinds are left out.
      var curveElements = collector.OfClass(typeof(CurveElement))
                           .ToElements();

      var ModelCurves = new List<ModelCurve>();

      foreach (var curveElement in curveElements)
      {
        if (curveElement is ModelCurve)
        {
          var modelCurve = curveElement as ModelCurve;

          if (modelCurve.LineStyle.Name == "ELBENOR_ResultCutLine")
          {
            ModelCurves.Add(modelCurve);
          }
        }
      }

      // Assigning a new dictionary replaces the earlier set of cut lines, while the per-area and
      // per-result cut-line dictionaries are kept as they were.
      _cutLines = ModelCurves.ToDictionary(e => e.UniqueId);
    }
    /// <summary>
    /// Finds, for one area and its face, where each cut line crosses the area's element edges, then
    /// works out which xi stretches of the line lie on the face. Crossings and ranges go into
    /// _cutLineStruc under the area Guid and the cut-line key.
    /// </summary>
    protected void createCutLinePositions(StructuralArea areaInfo, Face face)
    {
      try
      {
        foreach (var cutLine in _cutLines)
        {
          var lineC0 = cutLine.Value.GeometryCurve;
          var result = face.Intersect(lineC0);
          // Only cut lines whose curve intersects the face go on to the edge search; others leave
          // no entry for this area.
          if (result == SetComparisonResult.Overlap)
          {

            Dictionary<string, CutLineAreaInfo> cutLineAreaInfos;
            if (!_cutLineStruc.TryGetValue(areaInfo.Guid, out cutLineAreaInfos))
            {
              cutLineAreaInfos = new Dictionary<string, CutLineAreaInfo>();
              _cutLineStruc.Add(areaInfo.Guid, cutLineAreaInfos);
            }

            // A cut line already stored for this area is not computed again, so repeat calls for
            // the same area add nothing.
            if (!cutLineAreaInfos.ContainsKey(cutLine.Key))
            {
              CutLineAreaInfo cutLineInters = new CutLineAreaInfo();
              var edgeUsed = new HashSet<(int, int)>();
              // check the edges of the face area boundary for intersections and create CurveIntersection objects
              for (int i = 0; i < areaInfo.Indices.Count; i++)
              {
                var face4 = areaInfo.Indices[i];
                for (int j = 0; j < face4.Length; j++)
                {
                  var idx0 = face4[j];
                  // The modulo closes each polygon. Example: for four indices, j = 3 pairs the
                  // last corner with index 0.
                  var idx1 = face4[(j + 1) % face4.Length];
                  var node_id0 = areaInfo.NodeIds[idx0];
                  var node_id1 = areaInfo.NodeIds[idx1];
                  // Orders each edge by node id and swaps the point indices with it, so a shared
                  // edge has one key and eta is always measured from NodeId0 to NodeId1, the order
                  // that processCutLineResult interpolates in.
                  if (node_id1 < node_id0)
                  {
                    (node_id1, node_id0) = (node_id0, node_id1);
                    (idx1, idx0) = (idx0, idx1);
                  }
                  // Edges shared by neighbouring elements are tested once, so one crossing is not
                  // recorded twice.
                  if (edgeUsed.Contains((node_id0, node_id1)))
                    continue;

                  edgeUsed.Add((node_id0, node_id1));
                  var p0 = ResultsHelper.ToRvtPoint(areaInfo.Points[idx0]);
                  var p1 = ResultsHelper.ToRvtPoint(areaInfo.Points[idx1]);

                  var p0m = ResultsHelper.M2Feet(p0);
                  var p1m = ResultsHelper.M2Feet(p1);

                  try
                  {
                    // Moves both ends onto the face when both projections succeed; if either fails
                    // or throws, the unprojected points are kept.
                    var projected_p0 = face.Project(p0m);
                    var porojected_p1 = face.Project(p1m);

                    if (projected_p0 != null && projected_p0.XYZPoint != null && porojected_p1 != null && porojected_p1.XYZPoint != null)
                    {
                      p0m = projected_p0.XYZPoint;
                      p1m = porojected_p1.XYZPoint;
                    }
                  }
                  catch (Exception)
                  {
                  }

                  // Edges shorter than 1e-8 are skipped, since Line.CreateBound rejects points
                  // that are nearly the same.
                  if (p0m.DistanceTo(p1m) > 1e-8)
                  {
                    try
                    {
                      var line0 = Line.CreateBound(p0m, p1m);

                      IList<ClosestPointsPairBetweenTwoCurves> cppbc = new List<ClosestPointsPairBetweenTwoCurves>();
                      // Closest points between two bounded curves; exactly one pair closer than
                      // 1e-3 counts as a crossing, which leaves out parallel overlaps and misses.
                      lineC0.ComputeClosestPoints(line0, true, true, false, out cppbc);
                      if (cppbc.Count == 1)
                      {
                        var cpp = cppbc.First();
                        if (cpp.Distance < 1e-3)
                        {
                          // xi is the normalized position along the cut line and eta the
                          // normalized position along the edge from NodeId0, both in 0..1.
                          var xi = lineC0.ComputeNormalizedParameter(cpp.ParameterOnFirstCurve);
                          var eta = line0.ComputeNormalizedParameter(cpp.ParameterOnSecondCurve);
                          var intersection = new CutLineIntersection()
                          {
                            Xi = xi,
                            Eta = eta,
                            NodeId0 = node_id0,
                            NodeId1 = node_id1
                          };
                          cutLineInters.Intersections.Add(intersection);
                        }
                      }
                    }
                    catch (Exception ex)
                    {
                      ex.ToString();
                    }
                  }
                }
              }

              // process intersections and add the xi parameter ranges
              if (cutLineInters.Intersections.Count >= 2)
              {
                // Only lines with at least two crossings are stored, because a range needs a start
                // and an end; with fewer, nothing is kept for this line in this area.
                cutLineAreaInfos.Add(cutLine.Key, cutLineInters);
                // sort the intersections by xi parameter
                cutLineInters.Intersections.Sort((x, y) => x.Xi.CompareTo(y.Xi));


                // Walks sorted crossings in pairs and tests each gap's midpoint against the face.
                // Example: crossings 0.1, 0.3, 0.5, 0.7 with gap midpoints inside, outside, inside
                // give the ranges (0.1, 0.3) and (0.5, 0.7).
                var xiStart = cutLineInters.Intersections.First().Xi;
                var isInside = true;
                for (int iI = 0; iI < cutLineInters.Intersections.Count - 1; iI++)
                {
                  var intersection0 = cutLineInters.Intersections[iI];
                  var intersection1 = cutLineInters.Intersections[(iI + 1)];

                  var paramSum = 0.5 * (intersection0.Xi + intersection1.Xi);
                  var pMiddle = lineC0.Evaluate(paramSum, true);
                  UV uv = null;
                  try
                  {
                    var projected_p = face.Project(pMiddle);
                    if (projected_p != null && projected_p.UVPoint != null)
                    {
                      uv = projected_p.UVPoint;
                    }
                  }
                  catch (Exception) { }

                  // A midpoint that cannot be projected counts as outside, which closes the open
                  // range at the crossing before it.
                  var isInsideNext = uv != null && face.IsInside(uv);

                  if (!(isInside && isInsideNext))
                  {
                    if (isInside || isInsideNext)
                    {
                      if (isInside && !isInsideNext)
                      {
                        var xiEnd = intersection0.Xi;
                        cutLineInters.XiRangeList.Add((xiStart, xiEnd));
                      }
                      if (!isInside && isInsideNext)
                      {
                        xiStart = intersection0.Xi;
                      }
                      isInside = isInsideNext;
                    }
                  }
                }

                // The last crossing always closes the final range that is still open.
                var xiEndLast = cutLineInters.Intersections.Last().Xi;
                cutLineInters.XiRangeList.Add((xiStart, xiEndLast));
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure ends the rest of the cut lines for this area; the message box appears only
        // in debug mode, and otherwise the error is dropped.
        if (ResultsVisualiser.DEBUGMODE)
          System.Windows.MessageBox.Show(ex.InnerException?.ToString() + "\n" + ex.Message + "\n" + ex.StackTrace, "exception while processing cutline domain");
      }
    }
    /// <summary>
    /// Pools every area's xi ranges per cut line and merges them, so a line crossing several areas
    /// gets one list of covered stretches. Each key goes through Add, so a cut line already present
    /// in _cutlineRanges makes it throw.
    /// </summary>
    protected void postProcessCutlinesPositions()
    {
      // combine ranges of Xi through different RESULT instances
      var cutLineRanges = new Dictionary<string, List<(double, double)>>();

      foreach (var kvpAI in _cutLineStruc)
      {
        foreach (var kvpC in kvpAI.Value)
        {
          List<(double, double)> cutLinePosList;
          if (!cutLineRanges.TryGetValue(kvpC.Key, out cutLinePosList))
          {
            cutLinePosList = new List<(double, double)>();
            cutLineRanges.Add(kvpC.Key, cutLinePosList);
          }
          cutLinePosList.AddRange(kvpC.Value.XiRangeList);
        }
      }
      foreach (var kvp in cutLineRanges)
      {
        // mergeXiRanges sorts the pooled list in place before merging.
        var xiRangeList = mergeXiRanges(kvp.Value);
        _cutlineRanges.Add(kvp.Key, xiRangeList);
      }
    }
    /// <summary>
    /// Sorts by start and merges ranges that overlap or touch within 1e-6. Example: (0.5, 0.7),
    /// (0.1, 0.3), (0.3, 0.4) sort and merge into (0.1, 0.4) and (0.5, 0.7). Empty input gives an
    /// empty list.
    /// </summary>
    private List<(double, double)> mergeXiRanges(List<(double, double)> cutlineRanges)
    {
      cutlineRanges.Sort((x, y) => x.Item1.CompareTo(y.Item1));
      var result = new List<(double, double)>();
      var i = 0;
      while (i < cutlineRanges.Count)
      {
        var xiStart = cutlineRanges[i].Item1;
        var xiEnd = cutlineRanges[i].Item2;
        if (i == cutlineRanges.Count - 1)
        {
          result.Add((xiStart, xiEnd));
          i++;
          continue;
        }

        for (int j = i + 1; j < cutlineRanges.Count; j++)
        {
          // A start beyond the current end plus 1e-6 opens a new range, and i jumps there;
          // otherwise the end grows to the farther of the two ends.
          if (cutlineRanges[j].Item1 > xiEnd + 1e-6)
          {
            result.Add((xiStart, xiEnd));
            i = j;
            break;
          }
          if (cutlineRanges[j].Item2 > xiEnd)
            xiEnd = cutlineRanges[j].Item2;

          // Reaching the last range without a gap closes the merged range, and setting i past the
          // end stops the outer loop.
          if (j == cutlineRanges.Count - 1)
          {
            result.Add((xiStart, xiEnd));
            i = j + 1;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// For one area, interpolates its nodal forces at every stored crossing and turns them into the
    /// cut line's own axes, appending each sample to that line's list.
    /// </summary>
    protected void processCutLineResult(IList<AreaResults> ar, string guid)
    {
      try
      {
        Dictionary<string, CutLineAreaInfo> cutLineAreaInfos;
        if (_cutLineStruc.TryGetValue(guid, out cutLineAreaInfos))
        {
          // Node results are looked up by NodeId; a duplicate id makes ToDictionary throw, and the
          // catch below ends the method.
          var arDict = ar.ToDictionary(r => r.NodeId);
          foreach (var kvp in cutLineAreaInfos)
          {
            List<CutLineResult> resultList;
            // The list is created before the curve lookup, so a cut line gets a possibly empty
            // entry even if its curve is no longer in _cutLines.
            if (!_cutLineResults.TryGetValue(kvp.Key, out resultList))
            {
              resultList = new List<CutLineResult>();
              _cutLineResults.Add(kvp.Key, resultList);
            }
            ModelCurve modelCurve;
            if (_cutLines.TryGetValue(kvp.Key, out modelCurve))
            {
              foreach (var area_intersection in kvp.Value.Intersections)
              {
                if (arDict.ContainsKey(area_intersection.NodeId0) && arDict.ContainsKey(area_intersection.NodeId1))
                {
                  var xi = area_intersection.Xi;
                  var eta = area_intersection.Eta;

                  var ar0 = arDict[area_intersection.NodeId0];
                  var ar1 = arDict[area_intersection.NodeId1];

                  // Weights follow the edge order set when positions were built: eta = 0 takes the
                  // NodeId0 value and eta = 1 the NodeId1 value.
                  var Nxx = interpolateValue(ar0.NXX, ar1.NXX, eta);
                  var Nyy = interpolateValue(ar0.NYY, ar1.NYY, eta);
                  var Nxy = interpolateValue(ar0.NXY, ar1.NXY, eta);

                  var vx = interpolateValue(ar0.VX, ar1.VX, eta);
                  var vy = interpolateValue(ar0.VY, ar1.VY, eta);

                  var mxx = interpolateValue(ar0.MXX, ar1.MXX, eta);
                  var myy = interpolateValue(ar0.MYY, ar1.MYY, eta);
                  var mxy = interpolateValue(ar0.MXY, ar1.MXY, eta);

                  // The local axes are blended per component and normalized again, since blending
                  // two unit vectors usually shortens them.
                  var local_x = new XYZ(interpolateValue(ar0.localX.X, ar1.localX.X, eta), interpolateValue(ar0.localX.Y, ar1.localX.Y, eta), interpolateValue(ar0.localX.Z, ar1.localX.Z, eta));
                  local_x = local_x.Normalize();
                  var local_z = new XYZ(interpolateValue(ar0.localZ.X, ar1.localZ.X, eta), interpolateValue(ar0.localZ.Y, ar1.localZ.Y, eta), interpolateValue(ar0.localZ.Z, ar1.localZ.Z, eta));
                  local_z = local_z.Normalize();
                  // ComputeDerivatives is called with normalized true, since xi is a normalized
                  // parameter. BasisX is the tangent at that point.
                  var curveXi = modelCurve.GeometryCurve.ComputeDerivatives(xi, true);
                  var zC = curveXi.BasisX;
                  zC = zC.Normalize();

                  // Angle from the local x axis to the cut-line tangent, measured about the local
                  // z axis, which turns local x onto the line direction.
                  var projAngle = local_x.AngleOnPlaneTo(zC, local_z);

                  calcMohrTransform(projAngle, Nxx, Nyy, Nxy, out double rnxi, out double rnyi, out double rnxiyi);
                  // Shear forces form a vector, so they turn by a plain 2D rotation. Example: an
                  // angle of 90 degrees with vx = 2 and vy = 5 gives rvx = 5 and rvy = -2.
                  var rvx = vx * Math.Cos(projAngle) + vy * Math.Sin(projAngle);
                  var rvy = -vx * Math.Sin(projAngle) + vy * Math.Cos(projAngle);
                  calcMohrTransform(projAngle, mxx, myy, mxy, out double rmxi, out double rmyi, out double rmxiyi);


                  var cutlineRes = new CutLineResult()
                  {
                    xi = xi,
                    NXI = rnxi,
                    NETA = rnyi,
                    NXIETA = rnxiyi,
                    VXI = rvx,
                    VETA = rvy,
                    MXI = rmxi,
                    META = rmyi,
                    MXIETA = rmxiyi,
                    localZ = local_z
                  };

                  resultList.Add(cutlineRes);

                }
                else
                {
                  // A crossing on an edge whose nodes have no result in this area is skipped, and
                  // reported only in debug mode.
                  if (ResultsVisualiser.DEBUGMODE)
                  {
                    var nonExistingNodeIds = "";
                    if (!arDict.ContainsKey(area_intersection.NodeId0))
                    {
                      nonExistingNodeIds += "No Area Result for Node " + area_intersection.NodeId0.ToString();
                    }
                    if (!arDict.ContainsKey(area_intersection.NodeId1))
                    {
                      nonExistingNodeIds += "No Area Result for Node " + area_intersection.NodeId1.ToString();
                    }
                    System.Windows.MessageBox.Show(nonExistingNodeIds);
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        if (ResultsVisualiser.DEBUGMODE)
          System.Windows.MessageBox.Show(ex.InnerException?.ToString() + "\n" + ex.Message + "\n" + ex.StackTrace, "exception while processing cutline values");
      }
    }
    /// <summary>
    /// Sorts each cut line's samples and, inside every merged range with at least two samples,
    /// inserts zero samples at the inner range ends so the line drops to zero across gaps.
    /// </summary>
    protected void postProcessCutLineResults()
    {
      var tolerance = 1e-6;
      foreach (var cutLinePosKvp in _cutlineRanges)
      {
        var posRanges = cutLinePosKvp.Value;

        if (this._cutLineResults.ContainsKey(cutLinePosKvp.Key))
        {
          var results = _cutLineResults[cutLinePosKvp.Key];
          if (results.Any())
          {
            // Sort relies on CutLineResult's own comparison, and the index searches below assume
            // the list is in that order.
            results.Sort();
            for (int i = 0; i < posRanges.Count; i++)
            {
              var currentRange = posRanges[i];
              // The query is lazy but its Count runs before any insertion for this range, so the
              // check sees the samples as they were before it.
              var resultsInRange = results.Where(r => r.xi > currentRange.Item1 - tolerance && r.xi < currentRange.Item2 + tolerance);

              // inserting empty (i.e. zero) results at the ends of the cutlines for interpolation to zero
              if (resultsInRange.Count() >= 2)
              {
                // The first range gets no leading zero and the last no trailing one, so the outer
                // ends of the line keep their real values. Example: ranges (0.1, 0.4) and (0.5,
                // 0.7) get zeros just after 0.4 and just before 0.5.
                if (i != 0)
                {
                  var emptyResult = new CutLineResult() { xi = currentRange.Item1 };
                  var index = results.FindIndex(r => Math.Abs(r.xi - currentRange.Item1) < tolerance);

                  if (index > -1 && index < results.Count)
                    results.Insert(index, emptyResult);
                }
                if (i != posRanges.Count - 1)
                {
                  var emptyResult = new CutLineResult() { xi = currentRange.Item2 };
                  var index = results.FindIndex(r => Math.Abs(r.xi - currentRange.Item2) < tolerance);

                  // Inserting after the first sample matching the range end puts the zero beyond
                  // the real value at the same xi.
                  if (index > -1 && index < results.Count)
                    results.Insert(index + 1, emptyResult);

                }
              }
            }
          }
        }
      }
    }
    /// <summary>
    /// Builds one line result per cut line from its collected samples and adds it to the case under
    /// the cut line's key. Moments and shears point along the lower normal and normal forces along
    /// the upper one.
    /// </summary>
    protected void createCutLineResults(CaseResults lcRes)
    {
      foreach (var cutlineGuid in this._cutLineResults.Keys)
      {
        // The indexer throws if a sampled key is missing from _cutLines; a curve element without
        // geometry leaves cutlineCurve null and skips the line.
        var cutlineCurve = (_cutLines[cutlineGuid] as CurveElement)?.GeometryCurve;
        var results = this._cutLineResults[cutlineGuid];
        if (cutlineCurve != null && results.Count > 0)
        {
          var xi = results.Select(e => e.xi);
          var Mxi = results.Select(e => e.MXI);
          var Meta = results.Select(e => e.META);
          var Mxieta = results.Select(e => e.MXIETA);

          var Nxi = results.Select(e => e.NXI);
          var Neta = results.Select(e => e.NETA);
          var Nxieta = results.Select(e => e.NXIETA);

          var Vxi = results.Select(e => e.VXI);
          var Veta = results.Select(e => e.VETA);

          var localZ_local_basis = results.Select(e => e.localZ);
          // The whole line uses the first sample's local z to pick its display side.
          var local_local_basis = localZ_local_basis.First();

          XYZ dirN;
          XYZ dirMNeta;
          // dirN gets the normal facing +Z, or +X for a horizontal axis, and dirMNeta the opposite
          // one.
          SourceResults.getDirNormal(local_local_basis, out dirN, out dirMNeta);

          // Domain positions come from each sample's xi, zero samples included, so domain and
          // value lists keep the same count and order.
          var fd_xi = SourceResults.getFieldDomainPoints(cutlineCurve, xi);

          if (fd_xi != null)
          {
            var erl = new ElementResultLine(cutlineCurve);
            erl.SetDomainPoints(fd_xi);
            // Each quantity that is zero at every sample yields null from getFieldValues; the
            // others flag extremes and grow the case's area_M, area_N or area_V scale.
            erl.SetValues(DisplayValue.cutline_MXI, SourceResults.getFieldValues(Mxi, true, dirMNeta, ScaleType.area_M, lcRes));
            erl.SetValues(DisplayValue.cutline_META, SourceResults.getFieldValues(Meta, true, dirMNeta, ScaleType.area_M, lcRes));
            erl.SetValues(DisplayValue.cutline_MXIETA, SourceResults.getFieldValues(Mxieta, true, dirMNeta, ScaleType.area_M, lcRes));

            erl.SetValues(DisplayValue.cutline_NXI, SourceResults.getFieldValues(Nxi, true, dirN, ScaleType.area_N, lcRes));
            erl.SetValues(DisplayValue.cutline_NETA, SourceResults.getFieldValues(Neta, true, dirN, ScaleType.area_N, lcRes));
            erl.SetValues(DisplayValue.cutline_NXIETA, SourceResults.getFieldValues(Nxieta, true, dirN, ScaleType.area_N, lcRes));

            erl.SetValues(DisplayValue.cutline_VXI, SourceResults.getFieldValues(Vxi, true, dirMNeta, ScaleType.area_V, lcRes));
            erl.SetValues(DisplayValue.cutline_VETA, SourceResults.getFieldValues(Veta, true, dirMNeta, ScaleType.area_V, lcRes));

            lcRes.AddElementResult(
              cutlineGuid,
              CategoryType.cutline,
              ResultType.Nodal,
              DisplayType.scalar,
              erl
            );

          }
        }
      }
    }


    /// <summary>
    /// Reinforcement counterpart of processCutLineResult: quantities are interpolated along the
    /// edge by eta with no rotation, and local z is blended for the display side. There is no try
    /// block here, so exceptions reach the caller.
    /// </summary>
    protected void processCutLineReinforcementResult(IList<AreaReinforcement> ar, string guid)
    {
      Dictionary<string, CutLineAreaInfo> cutLineAreaInfos;
      if (_cutLineStruc.TryGetValue(guid, out cutLineAreaInfos))
      {
        // A duplicate NodeId in ar makes ToDictionary throw to the caller.
        var arDict = ar.ToDictionary(r => r.NodeId);
        foreach (var kvp in cutLineAreaInfos)
        {
          List<CutLineReinforcementResult> resultList;
          if (!_cutLineReinforcementResults.TryGetValue(kvp.Key, out resultList))
          {
            resultList = new List<CutLineReinforcementResult>();
            _cutLineReinforcementResults.Add(kvp.Key, resultList);
          }
          foreach (var area_intersection in kvp.Value.Intersections)
          {
            if (arDict.ContainsKey(area_intersection.NodeId0) && arDict.ContainsKey(area_intersection.NodeId1))
            {
              var clrr = new CutLineReinforcementResult();
              clrr.xi = area_intersection.Xi;
              var eta = area_intersection.Eta;

              var ar0 = arDict[area_intersection.NodeId0];
              var ar1 = arDict[area_intersection.NodeId1];

              clrr.LongitudinalUpperASO = interpolateValue(ar0.LongitudinalUpperASO, ar1.LongitudinalUpperASO, eta);
              clrr.LongitudinalLowerASU = interpolateValue(ar0.LongitudinalLowerASU, ar1.LongitudinalLowerASU, eta);

              clrr.TransverseUpperASQ = interpolateValue(ar0.TransverseUpperASQ, ar1.TransverseUpperASQ, eta);
              clrr.TransverseLowerASQ = interpolateValue(ar0.TransverseLowerASQ, ar1.TransverseLowerASQ, eta);

              clrr.TransverseStirrupASS = interpolateValue(ar0.TransverseStirrupASS, ar1.TransverseStirrupASS, eta);

              // Only local z is kept because reinforcement areas are scalars; it later picks the
              // upper and lower display normals.
              var local_z = new XYZ(interpolateValue(ar0.LocalZ.X, ar1.LocalZ.X, eta), interpolateValue(ar0.LocalZ.Y, ar1.LocalZ.Y, eta), interpolateValue(ar0.LocalZ.Z, ar1.LocalZ.Z, eta));
              local_z = local_z.Normalize();
              clrr.localZ = local_z;

              resultList.Add(clrr);

            }
            else
            {
              if (ResultsVisualiser.DEBUGMODE)
              {
                var nonExistingNodeIds = "";
                if (!arDict.ContainsKey(area_intersection.NodeId0))
                {
                  nonExistingNodeIds += "No AreaReinforcement Result for Node " + area_intersection.NodeId0.ToString();
                }
                if (!arDict.ContainsKey(area_intersection.NodeId1))
                {
                  nonExistingNodeIds += "No AreaReinforcement Result for Node " + area_intersection.NodeId1.ToString();
                }
                System.Windows.MessageBox.Show(nonExistingNodeIds);
              }
            }
          }
        }
      }
    }
    /// <summary>
    /// Same zero insertion as postProcessCutLineResults, applied to the reinforcement samples using
    /// the same merged ranges.
    /// </summary>
    protected void postProcessCutLineReinforcementResults()
    {
      var tolerance = 1e-6;
      foreach (var cutLinePosKvp in _cutlineRanges)
      {
        var posRanges = cutLinePosKvp.Value;

        if (this._cutLineReinforcementResults.ContainsKey(cutLinePosKvp.Key))
        {
          var results = _cutLineReinforcementResults[cutLinePosKvp.Key];
          if (results.Any())
          {
            results.Sort();
            for (int i = 0; i < posRanges.Count; i++)
            {
              var currentRange = posRanges[i];
              var resultsInRange = results.Where(r => r.xi > currentRange.Item1 - tolerance && r.xi < currentRange.Item2 + tolerance);

              // inserting empty (i.e. zero) results at the ends of the cutlines for interpolation to zero
              if (resultsInRange.Count() >= 2)
              {
                if (i != 0)
                {
                  var emptyResult = new CutLineReinforcementResult() { xi = currentRange.Item1 };
                  var index = results.FindIndex(r => Math.Abs(r.xi - currentRange.Item1) < tolerance);

                  if (index > -1 && index < results.Count)
                    results.Insert(index, emptyResult);
                }
                if (i != posRanges.Count - 1)
                {
                  var emptyResult = new CutLineReinforcementResult() { xi = currentRange.Item2 };
                  var index = results.FindIndex(r => Math.Abs(r.xi - currentRange.Item2) < tolerance);

                  if (index > -1 && index < results.Count)
                    results.Insert(index + 1, emptyResult);

                }
              }
            }
          }
        }
      }
    }
    /// <summary>
    /// Builds the reinforcement line result per cut line, drawing upper values and stirrups toward
    /// one normal and lower values toward the other.
    /// </summary>
    protected void createCutLineReinforcementResults(CaseResults lcRes)
    {
      foreach (var cutlineGuid in this._cutLineReinforcementResults.Keys)
      {
        var cutlineCurve = (_cutLines[cutlineGuid] as CurveElement)?.GeometryCurve;
        var results = this._cutLineReinforcementResults[cutlineGuid];
        if (cutlineCurve != null && results.Count > 0)
        {
          var xi = results.Select(e => e.xi);
          var aso = results.Select(e => e.LongitudinalUpperASO);
          var asq = results.Select(e => e.TransverseUpperASQ);
          var asu = results.Select(e => e.LongitudinalLowerASU);
          var asv = results.Select(e => e.TransverseLowerASQ);

          var ass = results.Select(e => e.TransverseStirrupASS);

          var localZ_local_basis = results.Select(e => e.localZ);
          var local_local_basis = localZ_local_basis.First();

          XYZ dirN;
          XYZ dirO;
          // dirN, the upper normal, faces +Z or +X as chosen by getDirNormal; dirO is its opposite
          // and carries the lower values.
          SourceResults.getDirNormal(local_local_basis, out dirN, out dirO);

          var fd_xi = SourceResults.getFieldDomainPoints(cutlineCurve, xi);

          if (fd_xi != null)
          {
            var erl = new ElementResultLine(cutlineCurve);
            erl.SetDomainPoints(fd_xi);

            // Upper and lower longitudinal and transverse values share the
            // reinforcement_area_Total scale, while stirrups grow reinforcement_area_Shear.
            erl.SetValues(DisplayValue.reinforcement_area_UpperLongitudinal, SourceResults.getFieldValues(aso, true, dirN, ScaleType.reinforcement_area_Total, lcRes));
            erl.SetValues(DisplayValue.reinforcement_area_UpperTransverse, SourceResults.getFieldValues(asq, true, dirN, ScaleType.reinforcement_area_Total, lcRes));

            erl.SetValues(DisplayValue.reinforcement_area_LowerLongitudinal, SourceResults.getFieldValues(asu, true, dirO, ScaleType.reinforcement_area_Total, lcRes));
            erl.SetValues(DisplayValue.reinforcement_area_LowerTransverse, SourceResults.getFieldValues(asv, true, dirO, ScaleType.reinforcement_area_Total, lcRes));

            erl.SetValues(DisplayValue.reinforcement_area_Shear, SourceResults.getFieldValues(ass, true, dirN, ScaleType.reinforcement_area_Shear, lcRes));


            lcRes.AddElementResult(
              cutlineGuid,
              CategoryType.reinforcement_cutline,
              ResultType.Nodal,
              DisplayType.scalar,
              erl
            );

          }
        }
      }
    }

    /// <summary>
    /// Adds two results of the face to the case: scalars at each node position, and doubled arrows
    /// showing each quantity along its local axis. Principal membrane forces and moments are
    /// computed per node along the way.
    /// </summary>
    protected void createAreaResult(IList<AreaResults> ar, string guid, Face face, ResultType resultType, CaseResults caseResult, CategoryType categoryType)
    {
      // Projecting and calculating direction vectors and values
      var positions = ar.Select(e => ResultsHelper.M2Feet(ResultsHelper.ToRvtPoint(e.Position)));
      // positions is a lazy query evaluated once for the scalar domain and again for the vector
      // domain.
      var local_x = ar.Select(e => new XYZ(e.localX.X, e.localX.Y, e.localX.Z)).ToList();
      var local_z = ar.Select(e => new XYZ(e.localZ.X, e.localZ.Y, e.localZ.Z)).ToList();

      var localX = new List<XYZ>();
      var localY = new List<XYZ>();
      var localZ = new List<XYZ>();
      // The two lists come from the same ar, so their counts match and every node gets a
      // normalized frame.
      if (local_x.Count == local_z.Count)
      {
        for (int i = 0; i < local_x.Count; i++)
        {

          var localXvec = local_x[i].Normalize();
          var localZvec = local_z[i].Normalize();

          // Y is Z cross X, giving a right-handed frame. Example: X = (1, 0, 0) and Z = (0, 0, 1)
          // give Y = (0, 1, 0).
          var localYvec = (localZvec).CrossProduct(localXvec);
          localYvec = localYvec.Normalize();
          localX.Add(localXvec);
          localY.Add(localYvec);
          localZ.Add(localZvec);

        }
      }

      var nxx = ar.Select(e => e.NXX).ToList();
      var nyy = ar.Select(e => e.NYY).ToList();
      var nxy = ar.Select(e => e.NXY).ToList();
      var vx = ar.Select(e => e.VX).ToList();
      var vy = ar.Select(e => e.VY).ToList();
      var mxx = ar.Select(e => e.MXX).ToList();
      var myy = ar.Select(e => e.MYY).ToList();
      var mxy = ar.Select(e => e.MXY).ToList();

      // Normal parts act along local X or Y, while in-plane shear and twisting moment are shown
      // along local Z.
      var Nxx = calcVectorArrayArea(localX, nxx);
      var Nyy = calcVectorArrayArea(localY, nyy);
      var Nxy = calcVectorArrayArea(localZ, nxy);
      var Vx = calcVectorArrayArea(localX, vx);
      var Vy = calcVectorArrayArea(localY, vy);
      var Mxx = calcVectorArrayArea(localX, mxx);
      var Myy = calcVectorArrayArea(localY, myy);
      var Mxy = calcVectorArrayArea(localZ, mxy);

      var N1 = new List<double>();
      var N2 = new List<double>();
      var M1 = new List<double>();
      var M2 = new List<double>();
      var N1Vec = new List<XYZ>();
      var N2Vec = new List<XYZ>();
      var M1Vec = new List<XYZ>();
      var M2Vec = new List<XYZ>();
      // Loop bounds rely on nxx and the local axis lists all having one entry per element of ar.
      for (var iVal = 0; iVal < nxx.Count; iVal++)
      {
        var t_nxx = nxx[iVal];
        var t_nyy = nyy[iVal];
        var t_nxy = nxy[iVal];

        var t_mxx = mxx[iVal];
        var t_myy = myy[iVal];
        var t_mxy = mxy[iVal];

        var t_lx = localX[iVal];
        var t_ly = localY[iVal];
        var t_lz = localZ[iVal];


        SourceResults.calcMainValue(t_nxx, t_nyy, t_nxy, t_lx, t_ly, t_lz, out var calc_n1_vector, out var calc_n2_vector, out var calc_n1_value, out var calc_n2_value);
        N1.Add(calc_n1_value);
        N2.Add(calc_n2_value);
        N1Vec.Add(calc_n1_vector);
        N2Vec.Add(calc_n2_vector);

        SourceResults.calcMainValue(t_mxx, t_myy, t_mxy, t_lx, t_ly, t_lz, out var calc_m1_vector, out var calc_m2_vector, out var calc_m1_value, out var calc_m2_value);
        M1.Add(calc_m1_value);
        M2.Add(calc_m2_value);
        M1Vec.Add(calc_m1_vector);
        M2Vec.Add(calc_m2_vector);
      }
      // Scalar domain: one UV per node, in the same order as the value lists.
      var fd = getFieldDomainPoints(face, positions);
      if (fd != null)
      {
        var era = new ElementResultArea(face);
        era.SetDomainPoints(fd);

        // A quantity that is zero at all nodes gets a null value set; the others are also
        // registered with caseResult through AddAreaValues.
        era.SetValues(DisplayValue.area_NXX, getFieldValuesAreaScalar(nxx, DisplayValue.area_NXX, caseResult));
        era.SetValues(DisplayValue.area_NYY, getFieldValuesAreaScalar(nyy, DisplayValue.area_NYY, caseResult));
        era.SetValues(DisplayValue.area_NXY, getFieldValuesAreaScalar(nxy, DisplayValue.area_NXY, caseResult));

        era.SetValues(DisplayValue.area_VX, getFieldValuesAreaScalar(vx, DisplayValue.area_VX, caseResult));
        era.SetValues(DisplayValue.area_VY, getFieldValuesAreaScalar(vy, DisplayValue.area_VY, caseResult));

        era.SetValues(DisplayValue.area_N1, getFieldValuesAreaScalar(N1, DisplayValue.area_N1, caseResult));
        era.SetValues(DisplayValue.area_N2, getFieldValuesAreaScalar(N2, DisplayValue.area_N2, caseResult));

        era.SetValues(DisplayValue.area_MXX, getFieldValuesAreaScalar(mxx, DisplayValue.area_MXX, caseResult));
        era.SetValues(DisplayValue.area_MYY, getFieldValuesAreaScalar(myy, DisplayValue.area_MYY, caseResult));
        era.SetValues(DisplayValue.area_MXY, getFieldValuesAreaScalar(mxy, DisplayValue.area_MXY, caseResult));

        era.SetValues(DisplayValue.area_M1, getFieldValuesAreaScalar(M1, DisplayValue.area_M1, caseResult));
        era.SetValues(DisplayValue.area_M2, getFieldValuesAreaScalar(M2, DisplayValue.area_M2, caseResult));

        caseResult.AddElementResult(
          guid,
          categoryType,
          resultType,
          DisplayType.scalar,
          era
        );
      }
      // Vector domain: each node twice, to match the vector and its negation.
      var fdVec = getFieldDomainPointsAreaVector(face, positions);
      if (fdVec != null)
      {
        var era = new ElementResultArea(face);
        era.SetDomainPoints(fdVec);

        // These vectors grow the area_N, area_V and area_M scales and flag extreme lengths.
        era.SetValues(DisplayValue.area_NXX, getFieldValuesAreaVector(Nxx, true, ScaleType.area_N, caseResult));
        era.SetValues(DisplayValue.area_NYY, getFieldValuesAreaVector(Nyy, true, ScaleType.area_N, caseResult));
        era.SetValues(DisplayValue.area_NXY, getFieldValuesAreaVector(Nxy, true, ScaleType.area_N, caseResult));

        era.SetValues(DisplayValue.area_VX, getFieldValuesAreaVector(Vx, true, ScaleType.area_V, caseResult));
        era.SetValues(DisplayValue.area_VY, getFieldValuesAreaVector(Vy, true, ScaleType.area_V, caseResult));

        era.SetValues(DisplayValue.area_N1, getFieldValuesAreaVector(N1Vec, true, ScaleType.area_N, caseResult));
        era.SetValues(DisplayValue.area_N2, getFieldValuesAreaVector(N2Vec, true, ScaleType.area_N, caseResult));

        era.SetValues(DisplayValue.area_MXX, getFieldValuesAreaVector(Mxx, true, ScaleType.area_M, caseResult));
        era.SetValues(DisplayValue.area_MYY, getFieldValuesAreaVector(Myy, true, ScaleType.area_M, caseResult));
        era.SetValues(DisplayValue.area_MXY, getFieldValuesAreaVector(Mxy, true, ScaleType.area_M, caseResult));

        era.SetValues(DisplayValue.area_M1, getFieldValuesAreaVector(M1Vec, true, ScaleType.area_M, caseResult));
        era.SetValues(DisplayValue.area_M2, getFieldValuesAreaVector(M2Vec, true, ScaleType.area_M, caseResult));

        caseResult.AddElementResult(
          guid,
          categoryType,
          resultType,
          DisplayType.vector,
          era
        );
      }
    }
    /// <summary>
    /// Reinforcement counterpart of createAreaResult: scalar and doubled vector results for one
    /// face, added to the design-case result.
    /// </summary>
    protected void createAreaReinforcementResult(IList<AreaReinforcement> ar, string guid, Face face, CaseResults dcRes, ResultType resultType, CategoryType categoryType)
    {
      // Projecting and calculating direction vectors and values
      var positions = ar.Select(e => ResultsHelper.M2Feet(ResultsHelper.ToRvtPoint(e.Position)));
      var local_x = ar.Select(e => new XYZ(e.LocalX.X, e.LocalX.Y, e.LocalX.Z)).ToList();
      var local_z = ar.Select(e => new XYZ(e.LocalZ.X, e.LocalZ.Y, e.LocalZ.Z)).ToList();

      var localX = new List<XYZ>();
      var localY = new List<XYZ>();
      var localZ = new List<XYZ>();
      if (local_x.Count == local_z.Count)
      {
        for (int i = 0; i < local_x.Count; i++)
        {

          var localXvec = local_x[i].Normalize();
          var localZvec = local_z[i].Normalize();

          var localYvec = (localZvec).CrossProduct(localXvec);
          localYvec = localYvec.Normalize();
          localX.Add(localXvec);
          localY.Add(localYvec);
          localZ.Add(localZvec);

        }
      }

      var ASO = ar.Select(e => e.LongitudinalUpperASO).ToList();
      var ASQ = ar.Select(e => e.TransverseUpperASQ).ToList();
      var ASU = ar.Select(e => e.LongitudinalLowerASU).ToList();
      var ASV = ar.Select(e => e.TransverseLowerASQ).ToList();
      var ASS = ar.Select(e => e.TransverseStirrupASS).ToList();

      // Longitudinal areas and stirrups point along local X and transverse areas along local Y.
      var AreaASO = calcVectorArrayArea(localX, ASO);
      var AreaASQ = calcVectorArrayArea(localY, ASQ);
      var AreaASU = calcVectorArrayArea(localX, ASU);
      var AreaASV = calcVectorArrayArea(localY, ASV);
      var AreaASS = calcVectorArrayArea(localX, ASS);

      // Scalar values go through AddAreaValues on dcRes; all-zero quantities give null.
      var fd = getFieldDomainPoints(face, positions);
      if (fd != null)
      {
        var era = new ElementResultArea(face);
        era.SetDomainPoints(fd);
        era.SetValues(DisplayValue.reinforcement_area_UpperLongitudinal, getFieldValuesAreaScalar(ASO, DisplayValue.reinforcement_area_UpperLongitudinal, dcRes));  //LONGITUDINAL
        era.SetValues(DisplayValue.reinforcement_area_UpperTransverse, getFieldValuesAreaScalar(ASQ, DisplayValue.reinforcement_area_UpperTransverse, dcRes));   //TRANVERSE

        era.SetValues(DisplayValue.reinforcement_area_LowerLongitudinal, getFieldValuesAreaScalar(ASU, DisplayValue.reinforcement_area_LowerLongitudinal, dcRes));   //LONGITUDINAL
        era.SetValues(DisplayValue.reinforcement_area_LowerTransverse, getFieldValuesAreaScalar(ASV, DisplayValue.reinforcement_area_LowerTransverse, dcRes));       //TRANVERSE

        era.SetValues(DisplayValue.reinforcement_area_Shear, getFieldValuesAreaScalar(ASS, DisplayValue.reinforcement_area_Shear, dcRes));


        dcRes.AddElementResult(
          guid,
          categoryType,
          resultType,
          DisplayType.scalar,
          era
        );
      }
      // The vector domain doubles each node, matching the negated copies getFieldValuesAreaVector
      // appends.
      var fdVec = getFieldDomainPointsAreaVector(face, positions);
      if (fdVec != null)
      {
        var era = new ElementResultArea(face);
        era.SetDomainPoints(fdVec);
        era.SetValues(DisplayValue.reinforcement_area_UpperLongitudinal, getFieldValuesAreaVector(AreaASO, true, ScaleType.reinforcement_area_Total, dcRes));  //LONGITUDINAL
        era.SetValues(DisplayValue.reinforcement_area_UpperTransverse, getFieldValuesAreaVector(AreaASQ, true, ScaleType.reinforcement_area_Total, dcRes));   //TRANVERSE
        era.SetValues(DisplayValue.reinforcement_area_LowerLongitudinal, getFieldValuesAreaVector(AreaASU, true, ScaleType.reinforcement_area_Total, dcRes));  //LONGITUDINAL
        era.SetValues(DisplayValue.reinforcement_area_LowerTransverse, getFieldValuesAreaVector(AreaASV, true, ScaleType.reinforcement_area_Total, dcRes));    //TRANVERSE
        era.SetValues(DisplayValue.reinforcement_area_Shear, getFieldValuesAreaVector(AreaASS, true, ScaleType.reinforcement_area_Shear, dcRes));


        dcRes.AddElementResult(
          guid,
          categoryType,
          resultType,
          DisplayType.vector,
          era
        );
      }
    }
    /// <summary>
    /// Draws the element edges of an area as vectors placed at each corner and adds them to the
    /// mesh results under the area Guid. Edges shared by neighbouring elements are drawn once per
    /// element.
    /// </summary>
    protected static void createFeMesh(StructuralArea areaInfo, Face face, MeshResults meshResults)
    {
      var allPoints = new List<XYZ>();
      var allDirs = new List<XYZ>();
      // Each polygon is walked with wrap-around, so the last corner pairs with the first.
      for (var i = 0; i < areaInfo.Indices.Count; i++)
      {
        var face4 = areaInfo.Indices[i];
        for (var j = 0; j < face4.Length; j++)
        {
          var p0 = areaInfo.Points[face4[j]];
          var p1 = areaInfo.Points[face4[(j + 1) % face4.Length]];
          var p0Rh = ResultsHelper.ToRvtPoint(p0);
          var p1Rh = ResultsHelper.ToRvtPoint(p1);

          // The vector runs from the next corner back to this one. Example: p0 = (0, 0, 0) and p1
          // = (1, 0, 0) give (-1, 0, 0). It is taken before M2Feet, while the point goes through
          // M2Feet.
          var dir = p0Rh - p1Rh;

          allPoints.Add(ResultsHelper.M2Feet(p0Rh));
          allDirs.Add(dir);
        }
      }

      // A null domain, from an area with no edges, adds nothing to the mesh results.
      var fd = getFieldDomainPoints(face, allPoints);
      if (fd == null)
        return;
      var era = new ElementResultArea(face);
      era.SetDomainPoints(fd);
      // noScale keeps getFieldValues from calling addToScale, so the null CaseResults is never
      // used, and flags are turned off.
      era.SetValues(DisplayValue.area_MESH, getFieldValues(allDirs, false, ScaleType.noScale, null));
      meshResults.AddElementResult(
        areaInfo.Guid,
        CategoryType.mesh,
        ResultType.Nodal,
        DisplayType.vector,
        era
      );
    }
  }
}
