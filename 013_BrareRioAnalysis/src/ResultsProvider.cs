/*
 * Serves as the single access point through which result display code reaches analysis results. It
 * caches one SourceResults object per document, source kind and file path or package id, answers
 * availability and case-list queries through that object, and loads missing cases in the
 * background. RequestResult returns a case that is already in memory; otherwise it queues a
 * LoadingItem, records the view that asked, and starts readQueue, which runs readQueueOtherThread
 * on a pool thread behind a progress dialog. Progress, item-start and item-end reports come back
 * through Progress<T> objects to a Windows Forms synchronization context, where callbackItemEnd
 * refreshes each waiting view. The static Map* helpers turn a (category, result type, display
 * type, value) path from the fixed combination list into a case type, scale, unit spec, display
 * style and label. Cleanup removes a closing document's cache entries, queued items and pending
 * views.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis.Texts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;

using Tasks = System.Threading.Tasks;

namespace BrareRio.Analysis
{
  /// <summary>
  /// Interface point for all results. Provides the result accessing classes and makes sure, results, etc are in sync
  /// </summary>
  public class ResultsProvider
  {
    //singleton
    private static ResultsProvider _instance;
    /// <summary>
    /// Lazily created shared instance: the first read constructs it through the private
    /// constructor, and every later read returns that same object, so all callers share one cache,
    /// one queue and one callback table.
    /// </summary>
    public static ResultsProvider Instance {
      get {
        return _instance ?? (_instance = new ResultsProvider());
      }
    }

    //store the results for each Dokument
    private Dictionary<(int DocHash, ResultSource ResultType, string CdbPathResPackGuid), SourceResults> _srcResults = new Dictionary<(int DocHash, ResultSource ResultType, string CdbPathResPackGuid), SourceResults>();

    //all possible options of result combinations could be better implemented as a json or directly in the ribbon
    private static List<(CategoryType, ResultType, DisplayType, DisplayValue)> _allPossibleResultCombinations;
    /// <summary>
    /// Built on first access by getAllPossibleResultCombinations and then reused. The Map* helpers
    /// take tuples of this shape as their input.
    /// </summary>
    public static List<(CategoryType, ResultType, DisplayType, DisplayValue)> AllPossibleResultCombinations {
      get {
        return _allPossibleResultCombinations ?? (_allPossibleResultCombinations = getAllPossibleResultCombinations());
      }
    }

    /// <summary>
    /// Pending loads, ordered by the priority passed to Push or SetPriority. RequestResult uses
    /// priority 2 and ReadingQueueAdd uses 3. Every access here locks on the queue object itself,
    /// because the loader thread pops from it while UI-side code adds or removes items.
    /// </summary>
    private PriorityQueue<LoadingItem> _readingQueue = new PriorityQueue<LoadingItem>();
    /// <summary>
    /// The outer key is the same tuple that identifies a queued load. The inner key, made of the
    /// view's document hash and UniqueId, lets a view register only once per case even when it asks
    /// repeatedly. callbackItemEnd removes the outer entry when that load finishes.
    /// </summary>
    private Dictionary<(int DocHash, ResultSource ResultType, string CdbPathResPackGuid, GlobalResultType Type, int CaseId), Dictionary<(int DocHash, string UniqueIdView), View>> _callBacksResultRequest = new Dictionary<(int DocHash, ResultSource ResultType, string CdbPathResPackGuid, GlobalResultType Type, int CaseId), Dictionary<(int DocHash, string UniqueIdView), View>>(); //dictionary key: the case that has to be loaded and the result request is followed by a refresh of the result visualisation
    /// <summary>
    /// Set only while readQueue runs and reset to null in its finally block. The progress callbacks
    /// test it for null because reports can still arrive after the dialog is closed.
    /// </summary>
    private ResultsLoaderDlg _loaderDlg;

    //private constructor
    private ResultsProvider()
    {
    }

    /// <summary>
    /// Returns a new list of 128 tuples. It has 1 mesh entry, 5 each for beams and columns, 24 each
    /// for slabs and walls (12 scalar plus 12 vector), 28 for supports, 8 for cutlines, and 33
    /// reinforcement entries. Cutline and beam-reinforcement entries are scalar only.
    /// </summary>
    private static List<(CategoryType, ResultType, DisplayType, DisplayValue)> getAllPossibleResultCombinations()
    {
      var results = new List<(CategoryType, ResultType, DisplayType, DisplayValue)>();
      //meshes
      results.Add((CategoryType.mesh, ResultType.Nodal, DisplayType.vector, DisplayValue.area_MESH));

      //beams
      results.Add((CategoryType.beam, ResultType.Nodal, DisplayType.scalar, DisplayValue.member_N));
      results.Add((CategoryType.beam, ResultType.Nodal, DisplayType.scalar, DisplayValue.member_VY));
      results.Add((CategoryType.beam, ResultType.Nodal, DisplayType.scalar, DisplayValue.member_VZ));
      results.Add((CategoryType.beam, ResultType.Nodal, DisplayType.scalar, DisplayValue.member_MY));
      results.Add((CategoryType.beam, ResultType.Nodal, DisplayType.scalar, DisplayValue.member_MZ));

      //columns
      results.Add((CategoryType.column, ResultType.Nodal, DisplayType.scalar, DisplayValue.member_N));
      results.Add((CategoryType.column, ResultType.Nodal, DisplayType.scalar, DisplayValue.member_VY));
      results.Add((CategoryType.column, ResultType.Nodal, DisplayType.scalar, DisplayValue.member_VZ));
      results.Add((CategoryType.column, ResultType.Nodal, DisplayType.scalar, DisplayValue.member_MY));
      results.Add((CategoryType.column, ResultType.Nodal, DisplayType.scalar, DisplayValue.member_MZ));

      //slabs
      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_NXX));
      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_NYY));
      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_NXY));
      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_VX));
      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_VY));
      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_N1));
      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_N2));
      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_MXX));
      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_MYY));
      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_MXY));
      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_M1));
      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_M2));

      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.vector, DisplayValue.area_NXX));
      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.vector, DisplayValue.area_NYY));
      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.vector, DisplayValue.area_NXY));
      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.vector, DisplayValue.area_VX));
      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.vector, DisplayValue.area_VY));
      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.vector, DisplayValue.area_N1));
      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.vector, DisplayValue.area_N2));
      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.vector, DisplayValue.area_MXX));
      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.vector, DisplayValue.area_MYY));
      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.vector, DisplayValue.area_MXY));
      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.vector, DisplayValue.area_M1));
      results.Add((CategoryType.slab, ResultType.Nodal, DisplayType.vector, DisplayValue.area_M2));

      //walls
      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_NXX));
      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_NYY));
      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_NXY));
      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_VX));
      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_VY));
      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_N1));
      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_N2));
      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_MXX));
      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_MYY));
      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_MXY));
      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_M1));
      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.scalar, DisplayValue.area_M2));

      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.vector, DisplayValue.area_NXX));
      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.vector, DisplayValue.area_NYY));
      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.vector, DisplayValue.area_NXY));
      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.vector, DisplayValue.area_VX));
      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.vector, DisplayValue.area_VY));
      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.vector, DisplayValue.area_N1));
      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.vector, DisplayValue.area_N2));
      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.vector, DisplayValue.area_MXX));
      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.vector, DisplayValue.area_MYY));
      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.vector, DisplayValue.area_MXY));
      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.vector, DisplayValue.area_M1));
      results.Add((CategoryType.wall, ResultType.Nodal, DisplayType.vector, DisplayValue.area_M2));

      //Supports
      results.Add((CategoryType.support, ResultType.Nodal, DisplayType.vector, DisplayValue.support_P));
      results.Add((CategoryType.support, ResultType.Nodal, DisplayType.vector, DisplayValue.support_PX));
      results.Add((CategoryType.support, ResultType.Nodal, DisplayType.vector, DisplayValue.support_PY));
      results.Add((CategoryType.support, ResultType.Nodal, DisplayType.vector, DisplayValue.support_PZ));
      results.Add((CategoryType.support, ResultType.Nodal, DisplayType.vector, DisplayValue.support_M));
      results.Add((CategoryType.support, ResultType.Nodal, DisplayType.vector, DisplayValue.support_MX));
      results.Add((CategoryType.support, ResultType.Nodal, DisplayType.vector, DisplayValue.support_MY));
      results.Add((CategoryType.support, ResultType.Nodal, DisplayType.vector, DisplayValue.support_MZ));
      results.Add((CategoryType.support, ResultType.Resultant, DisplayType.vector, DisplayValue.support_P));
      results.Add((CategoryType.support, ResultType.Resultant, DisplayType.vector, DisplayValue.support_PX));
      results.Add((CategoryType.support, ResultType.Resultant, DisplayType.vector, DisplayValue.support_PY));
      results.Add((CategoryType.support, ResultType.Resultant, DisplayType.vector, DisplayValue.support_PZ));
      results.Add((CategoryType.support, ResultType.Resultant, DisplayType.vector, DisplayValue.support_M));
      results.Add((CategoryType.support, ResultType.Resultant, DisplayType.vector, DisplayValue.support_MX));
      results.Add((CategoryType.support, ResultType.Resultant, DisplayType.vector, DisplayValue.support_MY));
      results.Add((CategoryType.support, ResultType.Resultant, DisplayType.vector, DisplayValue.support_MZ));
      results.Add((CategoryType.support, ResultType.Distributed, DisplayType.scalar, DisplayValue.support_PX));
      results.Add((CategoryType.support, ResultType.Distributed, DisplayType.scalar, DisplayValue.support_PY));
      results.Add((CategoryType.support, ResultType.Distributed, DisplayType.scalar, DisplayValue.support_PZ));
      results.Add((CategoryType.support, ResultType.Distributed, DisplayType.scalar, DisplayValue.support_MX));
      results.Add((CategoryType.support, ResultType.Distributed, DisplayType.scalar, DisplayValue.support_MY));
      results.Add((CategoryType.support, ResultType.Distributed, DisplayType.scalar, DisplayValue.support_MZ));
      results.Add((CategoryType.support, ResultType.Averaged, DisplayType.scalar, DisplayValue.support_PX));
      results.Add((CategoryType.support, ResultType.Averaged, DisplayType.scalar, DisplayValue.support_PY));
      results.Add((CategoryType.support, ResultType.Averaged, DisplayType.scalar, DisplayValue.support_PZ));
      results.Add((CategoryType.support, ResultType.Averaged, DisplayType.scalar, DisplayValue.support_MX));
      results.Add((CategoryType.support, ResultType.Averaged, DisplayType.scalar, DisplayValue.support_MY));
      results.Add((CategoryType.support, ResultType.Averaged, DisplayType.scalar, DisplayValue.support_MZ));

      //Cutlines
      results.Add((CategoryType.cutline, ResultType.Nodal, DisplayType.scalar, DisplayValue.cutline_NXI));
      results.Add((CategoryType.cutline, ResultType.Nodal, DisplayType.scalar, DisplayValue.cutline_NETA));
      results.Add((CategoryType.cutline, ResultType.Nodal, DisplayType.scalar, DisplayValue.cutline_NXIETA));
      results.Add((CategoryType.cutline, ResultType.Nodal, DisplayType.scalar, DisplayValue.cutline_MXI));
      results.Add((CategoryType.cutline, ResultType.Nodal, DisplayType.scalar, DisplayValue.cutline_META));
      results.Add((CategoryType.cutline, ResultType.Nodal, DisplayType.scalar, DisplayValue.cutline_MXIETA));
      results.Add((CategoryType.cutline, ResultType.Nodal, DisplayType.scalar, DisplayValue.cutline_VXI));
      results.Add((CategoryType.cutline, ResultType.Nodal, DisplayType.scalar, DisplayValue.cutline_VETA));

      //beam "post processing" results
      results.Add((CategoryType.reinforcement_beam, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_beam_LongitudinalUpper));
      results.Add((CategoryType.reinforcement_beam, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_beam_LongitudinalLower));
      results.Add((CategoryType.reinforcement_beam, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_beam_LongitudinalLateral));
      results.Add((CategoryType.reinforcement_beam, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_beam_Shear));
      results.Add((CategoryType.reinforcement_beam, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_beam_ShearFlange));

      //column "post processing" results
      results.Add((CategoryType.reinforcement_column, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_column_Longitudinal));
      results.Add((CategoryType.reinforcement_column, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_column_Constructive));
      results.Add((CategoryType.reinforcement_column, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_column_Shear));

      //slab "post processing" results
      results.Add((CategoryType.reinforcement_slab, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_area_UpperLongitudinal));
      results.Add((CategoryType.reinforcement_slab, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_area_UpperTransverse));
      results.Add((CategoryType.reinforcement_slab, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_area_LowerLongitudinal));
      results.Add((CategoryType.reinforcement_slab, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_area_LowerTransverse));
      results.Add((CategoryType.reinforcement_slab, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_area_Shear));

      results.Add((CategoryType.reinforcement_slab, ResultType.Nodal, DisplayType.vector, DisplayValue.reinforcement_area_UpperLongitudinal));
      results.Add((CategoryType.reinforcement_slab, ResultType.Nodal, DisplayType.vector, DisplayValue.reinforcement_area_UpperTransverse));
      results.Add((CategoryType.reinforcement_slab, ResultType.Nodal, DisplayType.vector, DisplayValue.reinforcement_area_LowerLongitudinal));
      results.Add((CategoryType.reinforcement_slab, ResultType.Nodal, DisplayType.vector, DisplayValue.reinforcement_area_LowerTransverse));
      results.Add((CategoryType.reinforcement_slab, ResultType.Nodal, DisplayType.vector, DisplayValue.reinforcement_area_Shear));

      //wall "post processing" results
      results.Add((CategoryType.reinforcement_wall, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_area_UpperLongitudinal));
      results.Add((CategoryType.reinforcement_wall, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_area_UpperTransverse));
      results.Add((CategoryType.reinforcement_wall, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_area_LowerLongitudinal));
      results.Add((CategoryType.reinforcement_wall, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_area_LowerTransverse));
      results.Add((CategoryType.reinforcement_wall, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_area_Shear));

      results.Add((CategoryType.reinforcement_wall, ResultType.Nodal, DisplayType.vector, DisplayValue.reinforcement_area_UpperLongitudinal));
      results.Add((CategoryType.reinforcement_wall, ResultType.Nodal, DisplayType.vector, DisplayValue.reinforcement_area_UpperTransverse));
      results.Add((CategoryType.reinforcement_wall, ResultType.Nodal, DisplayType.vector, DisplayValue.reinforcement_area_LowerLongitudinal));
      results.Add((CategoryType.reinforcement_wall, ResultType.Nodal, DisplayType.vector, DisplayValue.reinforcement_area_LowerTransverse));
      results.Add((CategoryType.reinforcement_wall, ResultType.Nodal, DisplayType.vector, DisplayValue.reinforcement_area_Shear));

      //cutline "post processing" results
      results.Add((CategoryType.reinforcement_cutline, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_area_UpperLongitudinal));
      results.Add((CategoryType.reinforcement_cutline, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_area_UpperTransverse));
      results.Add((CategoryType.reinforcement_cutline, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_area_LowerLongitudinal));
      results.Add((CategoryType.reinforcement_cutline, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_area_LowerTransverse));
      results.Add((CategoryType.reinforcement_cutline, ResultType.Nodal, DisplayType.scalar, DisplayValue.reinforcement_area_Shear));

      return results;
    }

    /// <summary>
    /// Splits categories into load-case results and design-case results. Mesh, and any value not
    /// listed here, falls through to Loadcase.
    /// </summary>
    public static CaseType MapCategoryTypeToCaseType(CategoryType ct)
    {
      switch (ct)
      {
        case CategoryType.beam:
        case CategoryType.column:
        case CategoryType.slab:
        case CategoryType.wall:
        case CategoryType.support:
        case CategoryType.cutline:
          return CaseType.Loadcase;
        case CategoryType.reinforcement_slab:
        case CategoryType.reinforcement_wall:
        case CategoryType.reinforcement_beam:
        case CategoryType.reinforcement_column:
        case CategoryType.reinforcement_cutline:
          return CaseType.Designcase;
      }
      //error
      return CaseType.Loadcase;
    }

    /// <summary>
    /// Like MapCategoryTypeToCaseType, but mesh gets its own GlobalResultType.Mesh, so callers can
    /// route it to GetMeshResults instead of a case lookup. Unlisted values fall back to Loadcase.
    /// </summary>
    public static GlobalResultType MapCategoryTypeToGlobalResultType(CategoryType ct)
    {
      switch (ct)
      {
        case CategoryType.beam:
        case CategoryType.column:
        case CategoryType.slab:
        case CategoryType.wall:
        case CategoryType.support:
        case CategoryType.cutline:
          return GlobalResultType.Loadcase;
        case CategoryType.reinforcement_slab:
        case CategoryType.reinforcement_wall:
        case CategoryType.reinforcement_beam:
        case CategoryType.reinforcement_column:
        case CategoryType.reinforcement_cutline:
          return GlobalResultType.Designcase;
        case CategoryType.mesh:
          return GlobalResultType.Mesh;
      }
      //error
      return GlobalResultType.Loadcase;
    }

    /// <summary>
    /// Builds a ScaleType name from the category and the parts of the DisplayValue's enum name,
    /// then parses it. Enum.TryParse here is case-sensitive, so the built string must match a
    /// ScaleType member exactly. When parsing fails, or no branch matches, the result is noScale.
    /// This includes scalar slab and wall paths, because the second branch only takes them when the
    /// display type is vector.
    /// </summary>
    public static ScaleType MapPathToScaleType((CategoryType, ResultType, DisplayType, DisplayValue) path)
    {
      if (path.Item1 == CategoryType.mesh)
        return ScaleType.noScale;
      if (path.Item1 == CategoryType.beam || path.Item1 == CategoryType.column)
      {
        // Takes the part after the first underscore. For example, (beam, member_MY) gives
        // "beam_MY", and (column, member_N) gives "column_N".
        string scale = path.Item1.ToString() + "_" + path.Item4.ToString().Split('_')[1];
        if (Enum.TryParse(scale, out ScaleType s))
          return s;
      }
      else if ((path.Item1 == CategoryType.slab || path.Item1 == CategoryType.wall) && path.Item3 == DisplayType.vector
            || path.Item1 == CategoryType.cutline)
      {
        string sXX = path.Item4.ToString().Split('_')[1];
        // Only the first letter of the value is kept, so a whole family shares one scale. area_NXX
        // and area_N1 both give "area_N", area_VY gives "area_V", and cutline_MXIETA gives
        // "area_M".
        string scale = "area_" + sXX[0];
        if (Enum.TryParse(scale, out ScaleType s))
          return s;
      }
      else if (path.Item1 == CategoryType.support)
      {
        // For support_PX the suffix is "PX" and for support_M it is "M". In every case only the
        // first letter, P or M, is used below.
        string sXYZ = path.Item4.ToString().Split('_')[1];
        if (path.Item2 == ResultType.Nodal || path.Item2 == ResultType.Resultant)
        {
          // Nodal and Resultant share a scale. For example, (support, Resultant, vector,
          // support_PZ) gives "support_P_Nodal".
          string scale = "support_" + sXYZ[0] + "_Nodal";
          if (Enum.TryParse(scale, out ScaleType s))
            return s;
        }
        else // distributed and averaged
        {
          // Distributed and Averaged share a scale. For example, support_MY gives
          // "support_M_Distributed".
          string scale = "support_" + sXYZ[0] + "_Distributed";
          if (Enum.TryParse(scale, out ScaleType s))
            return s;
        }
      }
      else if (path.Item1 == CategoryType.reinforcement_beam)
      {
        // Index 2 is the third underscore-separated part, for example "ShearFlange" in
        // reinforcement_beam_ShearFlange. Lowercasing before StartsWith makes both Shear and
        // ShearFlange map to the shear scale. The upper, lower and lateral values fall through to
        // Longitudinal.
        if (path.Item4.ToString().Split('_')[2].ToLower().StartsWith("shear"))
          return ScaleType.reinforcement_beam_Shear;
        return ScaleType.reinforcement_beam_Longitudinal;
      }
      else if (path.Item1 == CategoryType.reinforcement_column)
      {
        // Same test as for beams. Here reinforcement_column_Constructive, whose third part is
        // "Constructive", shares the longitudinal scale with reinforcement_column_Longitudinal.
        if (path.Item4.ToString().Split('_')[2].ToLower().StartsWith("shear"))
          return ScaleType.reinforcement_column_Shear;
        return ScaleType.reinforcement_column_Longitudinal;
      }
      else if (path.Item1 == CategoryType.reinforcement_slab
            || path.Item1 == CategoryType.reinforcement_wall
            || path.Item1 == CategoryType.reinforcement_cutline)
      {
        // Area reinforcement has only two scales. Shear keeps its own, and all four upper and
        // lower directions share Total.
        if (path.Item4 == DisplayValue.reinforcement_area_Shear)
          return ScaleType.reinforcement_area_Shear;
        return ScaleType.reinforcement_area_Total;
      }
      return ScaleType.noScale;
    }

    /// <summary>
    /// Chooses the Revit unit spec used to format a path's values. For force-type results, the
    /// first letter of the value suffix decides between a moment spec ('M') and a force spec.
    /// Point-like results use per-element specs, while area, cutline and distributed results use
    /// per-length specs.
    /// </summary>
    public static ForgeTypeId MapPathToUnitType((CategoryType, ResultType, DisplayType, DisplayValue) path)
    {
      if (path.Item1 == CategoryType.mesh)
        return SpecTypeId.Length; //mesh doesn't use this the value
      if (path.Item1 == CategoryType.beam || path.Item1 == CategoryType.column)
      {
        // For example, member_MZ gives suffix "MZ", which starts with 'M', so the spec is Moment.
        // member_VY starts with 'V' and gives Force.
        if (path.Item4.ToString().Split('_')[1][0] == 'M')
          return SpecTypeId.Moment; //unit: revit format options are per element
        return SpecTypeId.Force; //unit: revit format options are per element
      }
      else if (path.Item1 == CategoryType.slab || path.Item1 == CategoryType.wall
            || path.Item1 == CategoryType.cutline)
      {
        // area_MXY and cutline_MXI give LinearMoment. area_N1, area_VX and cutline_NETA give
        // LinearForce.
        if (path.Item4.ToString().Split('_')[1][0] == 'M')
          return SpecTypeId.LinearMoment; //unit: revit format options are per element
        return SpecTypeId.LinearForce; //unit: revit format options are per element
      }
      else if (path.Item1 == CategoryType.support)
      {
        // In the combination list, every vector support path is Nodal or Resultant and every
        // scalar one is Distributed or Averaged, so this display-type test separates concentrated
        // reactions from per-length ones.
        if (path.Item3 == DisplayType.vector)
        {
          if (path.Item4.ToString().Split('_')[1][0] == 'M')
            return SpecTypeId.Moment; //unit: revit format options are per element
          return SpecTypeId.Force;
        }
        else //point or line
        {
          if (path.Item4.ToString().Split('_')[1][0] == 'M')
            return SpecTypeId.LinearMoment; //unit: revit format options are per element
          return SpecTypeId.LinearForce; //unit: revit format options are per element
        }
      }
      else if (path.Item1 == CategoryType.reinforcement_beam)
      {
        // Both shear values are stirrup-type quantities per unit length. The three longitudinal
        // values are plain areas.
        if (path.Item4 == DisplayValue.reinforcement_beam_Shear || path.Item4 == DisplayValue.reinforcement_beam_ShearFlange)
          return SpecTypeId.ReinforcementAreaPerUnitLength;
        return SpecTypeId.ReinforcementArea;
      }
      else if (path.Item1 == CategoryType.reinforcement_column)
      {
        if (path.Item4 == DisplayValue.reinforcement_column_Shear)
          return SpecTypeId.ReinforcementAreaPerUnitLength;
        return SpecTypeId.ReinforcementArea;
      }
      else if (path.Item1 == CategoryType.reinforcement_slab
            || path.Item1 == CategoryType.reinforcement_wall
            || path.Item1 == CategoryType.reinforcement_cutline)
      {
        // Every area and cutline reinforcement value, shear included, is reported per unit length.
        return SpecTypeId.ReinforcementAreaPerUnitLength;
      }
      return SpecTypeId.Length; //unit: revit format options are per element
    }

    /// <summary>
    /// Chooses the visual form for a path. Mesh and every vector path use Vector. Members, cutlines
    /// and their reinforcement use Diagram. Scalar slab and wall values use Colored_Surface, and
    /// scalar support values use Diagram. Unmatched categories fall back to Vector.
    /// </summary>
    public static DisplayStyle MapPathToDisplayStyleType((CategoryType, ResultType, DisplayType, DisplayValue) path)
    {
      if (path.Item1 == CategoryType.mesh)
        return DisplayStyle.Vector;
      if (path.Item1 == CategoryType.beam || path.Item1 == CategoryType.column
        || path.Item1 == CategoryType.reinforcement_beam || path.Item1 == CategoryType.reinforcement_column
        || path.Item1 == CategoryType.cutline || path.Item1 == CategoryType.reinforcement_cutline)
        return DisplayStyle.Diagram; //diagram for member and resultant nodal loads
      else if (path.Item1 == CategoryType.slab || path.Item1 == CategoryType.wall
            || path.Item1 == CategoryType.reinforcement_slab || path.Item1 == CategoryType.reinforcement_wall)
      {
        if (path.Item3 == DisplayType.vector)
          return DisplayStyle.Vector;

        return DisplayStyle.Colored_Surface;
      }
      else if (path.Item1 == CategoryType.support)
      {
        if (path.Item3 == DisplayType.vector)
          return DisplayStyle.Vector;
        return DisplayStyle.Diagram;
      }
      return DisplayStyle.Vector;
    }

    /// <summary>
    /// Builds the localized label for a path, switching on the DisplayValue alone and using the
    /// category only as a prefix or variant. Returns an empty string for a value with no case here.
    /// </summary>
    public static string MapPathToString((CategoryType, ResultType, DisplayType, DisplayValue) path)
    {
      // Any category other than beam gets the column text, so this prefix is meaningful only for
      // member values. Both prefixes are looked up on every call, even when the case below does
      // not use them.
      string sBeam = path.Item1 == CategoryType.beam ? TextResources.Instance.GetString("RV_RS_BEAM") : TextResources.Instance.GetString("RV_RS_COLUMN"); // Member (Beam)
      // Any category other than slab gets the wall text. The area_* cases below use this prefix
      // for both slabs and walls.
      string sWall = path.Item1 == CategoryType.slab ? TextResources.Instance.GetString("RV_RS_SLAB") : TextResources.Instance.GetString("RV_RS_WALL"); // Wall (Slab)

      switch (path.Item4)
      {
        case DisplayValue.area_MESH:
          return TextResources.Instance.GetString("STR_MESH"); // "Mesh"
        case DisplayValue.member_N:
          return sBeam + " " + TextResources.Instance.GetString("RV_RS_MEMBER_N"); // Normalkraft (N)
        case DisplayValue.member_VY:
          return sBeam + " " + TextResources.Instance.GetString("RV_RS_MEMBER_VY"); // Querkraft (V_y)
        case DisplayValue.member_VZ:
          return sBeam + " " + TextResources.Instance.GetString("RV_RS_MEMBER_VZ"); // Querkraft (V_z)
        case DisplayValue.member_MY:
          return sBeam + " " + TextResources.Instance.GetString("RV_RS_MEMBER_MY"); // Moment um y-Achse (M_y)
        case DisplayValue.member_MZ:
          return sBeam + " " + TextResources.Instance.GetString("RV_RS_MEMBER_MZ"); // Moment um z-Achse (M_z)

        case DisplayValue.area_NXX:
          return sWall + " " + TextResources.Instance.GetString("RV_RS_AREA_NXX"); // Longitudinalkraft (nxx)
        case DisplayValue.area_NYY:
          return sWall + " " + TextResources.Instance.GetString("RV_RS_AREA_NYY"); // Transversalkraft (nyy)
        case DisplayValue.area_NXY:
          return sWall + " " + TextResources.Instance.GetString("RV_RS_AREA_NXY"); // Schalenschubkraft (nxy)
        case DisplayValue.area_VX:
          return sWall + " " + TextResources.Instance.GetString("RV_RS_AREA_VX"); // Querkraft um die X-Achse (V_x)
        case DisplayValue.area_VY:
          return sWall + " " + TextResources.Instance.GetString("RV_RS_AREA_VY"); // Querkraft um die Y-Achse (V_y)
        case DisplayValue.area_N1:
          return sWall + " " + TextResources.Instance.GetString("RV_RS_AREA_N1"); // Hauptnormalkraft (n1)
        case DisplayValue.area_N2:
          return sWall + " " + TextResources.Instance.GetString("RV_RS_AREA_N2"); // Nebennormalkraft (n2)
        case DisplayValue.area_MXX:
          return sWall + " " + TextResources.Instance.GetString("RV_RS_AREA_MXX"); // Moment um die X-Achse (m_x)
        case DisplayValue.area_MYY:
          return sWall + " " + TextResources.Instance.GetString("RV_RS_AREA_MYY"); // Moment um die Y-Achse (m_y)
        case DisplayValue.area_MXY:
          return sWall + " " + TextResources.Instance.GetString("RV_RS_AREA_MXY"); // Drillmoment (m_xy)
        case DisplayValue.area_M1:
          return sWall + " " + TextResources.Instance.GetString("RV_RS_AREA_M1"); // Hauptmoment (m1)
        case DisplayValue.area_M2:
          return sWall + " " + TextResources.Instance.GetString("RV_RS_AREA_M2"); // Hauptmoment (m2)

        case DisplayValue.support_PX:
        case DisplayValue.support_PY:
        case DisplayValue.support_PZ:
        case DisplayValue.support_MX:
        case DisplayValue.support_MY:
        case DisplayValue.support_MZ:
        case DisplayValue.support_P:
        case DisplayValue.support_M:
          // All eight support values share one builder, because their label is assembled from the
          // value's suffix and the ResultType rather than taken from a single resource key.
          return getSupportName(path.Item4, path.Item2);

        case DisplayValue.cutline_NXI:
          return TextResources.Instance.GetString("RV_RS_CUTLINE_NXI"); // Longitudinalkraft (nxi)
        case DisplayValue.cutline_NETA:
          return TextResources.Instance.GetString("RV_RS_CUTLINE_NETA"); // Transversalkraft (neta)
        case DisplayValue.cutline_NXIETA:
          return TextResources.Instance.GetString("RV_RS_CUTLINE_NXIETA"); // Schalenschubkraft/ Querkraft (nxieta)
        case DisplayValue.cutline_MXI:
          return TextResources.Instance.GetString("RV_RS_CUTLINE_MXI"); // Moment um die X-Achse (m_x)
        case DisplayValue.cutline_META:
          return TextResources.Instance.GetString("RV_RS_CUTLINE_META"); // Moment um die Y-Achse (m_y)
        case DisplayValue.cutline_MXIETA:
          return TextResources.Instance.GetString("RV_RS_CUTLINE_MXIETA"); // Drillmoment (m_xieta)
        case DisplayValue.cutline_VXI:
          return TextResources.Instance.GetString("RV_RS_CUTLINE_VXI"); // Querkraft um die X-Achse (V_x)
        case DisplayValue.cutline_VETA:
          return TextResources.Instance.GetString("RV_RS_CUTLINE_VETA"); // Querkraft um die Y-Achse (V_y)

        case DisplayValue.reinforcement_beam_LongitudinalUpper:
          return TextResources.Instance.GetString("RV_RS_REINF_BEAM_LONG_UPPER"); // Longitudinalbewehrung oben (Balken)
        case DisplayValue.reinforcement_beam_LongitudinalLower:
          return TextResources.Instance.GetString("RV_RS_REINF_BEAM_LONG_LOWER"); // Longitudinalbewehrung unten (Balken)
        case DisplayValue.reinforcement_beam_LongitudinalLateral:
          return TextResources.Instance.GetString("RV_RS_REINF_BEAM_LONG_LAT"); // Längsbewehrung Steg (Balken)
        case DisplayValue.reinforcement_beam_Shear:
          return TextResources.Instance.GetString("RV_RS_REINF_BEAM_SHEAR"); // Schubbewehrung (Balken)
        case DisplayValue.reinforcement_beam_ShearFlange:
          return TextResources.Instance.GetString("RV_RS_REINF_BEAM_SHEAR_FLANGE"); // Schubbewehrung Gurt (Balken)

        case DisplayValue.reinforcement_column_Longitudinal:
          return TextResources.Instance.GetString("RV_RS_REINF_COLUMN_LONG"); // Longitudinalbewehrung (Stütze)
        case DisplayValue.reinforcement_column_Constructive:
          return TextResources.Instance.GetString("RV_RS_REINF_COLUMN_CONST"); // Konstruktive Longitudinalbewehrung (Stütze)
        case DisplayValue.reinforcement_column_Shear:
          return TextResources.Instance.GetString("RV_RS_REINF_COLUMN_SHEAR"); // Schubbewehrung (Stütze)

        case DisplayValue.reinforcement_area_UpperLongitudinal:
          string UL = TextResources.Instance.GetString("RV_RS_REINF_AREA_UPPER_LONG_SLAB"); // Longitudinalbewehrung oben (Platte)
          // Slab text is the default. The category then switches it to the wall or cutline
          // variant. The same pattern repeats for the other four area-reinforcement values.
          if (path.Item1 == CategoryType.reinforcement_wall)
            UL = TextResources.Instance.GetString("RV_RS_REINF_AREA_UPPER_LONG_WALL"); // Longitudinalbewehrung oben (Wand)
          if (path.Item1 == CategoryType.reinforcement_cutline)
            UL = TextResources.Instance.GetString("RV_RS_REINF_AREA_UPPER_LONG_CUT"); // Longitudinalbewehrung oben (Schnitt)
          return UL;
        case DisplayValue.reinforcement_area_UpperTransverse:
          string UT = TextResources.Instance.GetString("RV_RS_REINF_AREA_UPPER_TRANS_SLAB"); // Transversalbewehrung oben (Platte)
          if (path.Item1 == CategoryType.reinforcement_wall)
            UT = TextResources.Instance.GetString("RV_RS_REINF_AREA_UPPER_TRANS_WALL"); // Transversalbewehrung oben (Wand)
          if (path.Item1 == CategoryType.reinforcement_cutline)
            UT = TextResources.Instance.GetString("RV_RS_REINF_AREA_UPPER_TRANS_CUT"); // Transversalbewehrung oben (Schnitt)
          return UT;
        case DisplayValue.reinforcement_area_LowerLongitudinal:
          string LL = TextResources.Instance.GetString("RV_RS_REINF_AREA_LOWER_LONG_SLAB"); // Longitudinalbewehrung unten (Platte)
          if (path.Item1 == CategoryType.reinforcement_wall)
            LL = TextResources.Instance.GetString("RV_RS_REINF_AREA_LOWER_LONG_WALL"); // Longitudinalbewehrung unten (Wand)
          if (path.Item1 == CategoryType.reinforcement_cutline)
            LL = TextResources.Instance.GetString("RV_RS_REINF_AREA_LOWER_LONG_CUT"); // Longitudinalbewehrung unten (Schnitt)
          return LL;
        case DisplayValue.reinforcement_area_LowerTransverse:
          string LT = TextResources.Instance.GetString("RV_RS_REINF_AREA_LOWER_TRANS_SLAB"); // Transversalbewehrung unten (Platte)
          if (path.Item1 == CategoryType.reinforcement_wall)
            LT = TextResources.Instance.GetString("RV_RS_REINF_AREA_LOWER_TRANS_WALL"); // Transversalbewehrung unten (Wand)
          if (path.Item1 == CategoryType.reinforcement_cutline)
            LT = TextResources.Instance.GetString("RV_RS_REINF_AREA_LOWER_TRANS_CUT"); // Transversalbewehrung unten (Schnitt)
          return LT;
        case DisplayValue.reinforcement_area_Shear:
          string S = TextResources.Instance.GetString("RV_RS_REINF_AREA_SHEAR_SLAB"); // Schubbewehrung (Platte)
          if (path.Item1 == CategoryType.reinforcement_wall)
            S = TextResources.Instance.GetString("RV_RS_REINF_AREA_SHEAR_WALL"); // Schubbewehrung (Wand)
          if (path.Item1 == CategoryType.reinforcement_cutline)
            S = TextResources.Instance.GetString("RV_RS_REINF_AREA_SHEAR_CUT"); // Schubbewehrung (Schnitt)
          return S;
      }
      // Reached by any DisplayValue without a case above.
      return "";
    }

    /// <summary>
    /// Assembles a support label from the reaction text, a force or moment word with its symbol, an
    /// optional lowercase axis letter, and the ResultType in parentheses. For example, support_MZ
    /// with Averaged gives reaction text + moment text + " M" + "z" + " (" + averaged text + ")".
    /// support_P with Nodal gives reaction text + force text + " F (" + nodal text + ")", with no
    /// axis letter.
    /// </summary>
    private static string getSupportName(DisplayValue dv, ResultType rt)
    {
      string typ = TextResources.Instance.GetString("RV_RS_SUPPORT_REACTION"); // "Auflagerreaktion"
      // The part after "support_", for example "PX", "MZ", "P" or "M".
      string suffix = dv.ToString().Split('_')[1];
      if (suffix[0] == 'P')
        typ += TextResources.Instance.GetString("RV_RS_SUPPORT_FORCE") + " F";
      else
        typ += TextResources.Instance.GetString("RV_RS_SUPPORT_MOMENT") + " M";
      // Only one-letter totals like "P" lack an axis, so length 2 means an axis letter follows.
      if (suffix.Length == 2) //_X,_Y,_Z
        typ += suffix[1].ToString().ToLower();

      // A ResultType other than these four adds no parenthesised part.
      switch (rt)
      {
        case ResultType.Nodal:
          typ += " (" + TextResources.Instance.GetString("RV_RS_SUPPORT_NODAL") + ")"; // Nodal
          break;
        case ResultType.Resultant:
          typ += " (" + TextResources.Instance.GetString("RV_RS_SUPPORT_RESULTANT") + ")"; // Resultierend
          break;
        case ResultType.Distributed:
          typ += " (" + TextResources.Instance.GetString("RV_RS_SUPPORT_DISTRIBUTED") + ")"; // Verteilt
          break;
        case ResultType.Averaged:
          typ += " (" + TextResources.Instance.GetString("RV_RS_SUPPORT_AVERAGED") + ")"; // Gemittelt
          break;
      }
      return typ;
    }

    /// <summary>
    /// Inverse direction of MapCaseTypeToGlobalResultType. Mesh has no CaseType and falls back to
    /// Loadcase, which is why RequestResult and the availability checks handle Mesh before calling
    /// this.
    /// </summary>
    public static CaseType MapGlobalResultTypeToCaseType(GlobalResultType type)
    {
      if (type == GlobalResultType.Loadcase)
        return CaseType.Loadcase;
      if (type == GlobalResultType.Designcase)
        return CaseType.Designcase;
      return CaseType.Loadcase; //fallback
    }

    /// <summary>
    /// Any CaseType other than Loadcase or Designcase maps to Loadcase.
    /// </summary>
    public static GlobalResultType MapCaseTypeToGlobalResultType(CaseType type)
    {
      if (type == CaseType.Loadcase)
        return GlobalResultType.Loadcase; 
      if (type == CaseType.Designcase)
        return GlobalResultType.Designcase;
      return GlobalResultType.Loadcase; //fallback
    }

    

    /// <summary>
    /// Returns the cached SourceResults for the document, source kind and key, creating and caching
    /// one on first use. The key is a CDB file path for ResultSource.Cdb and a package id for
    /// ResultPackage. Returns null for a null document, a blank key, a CDB path whose file does not
    /// exist, or any other source kind.
    /// </summary>
    public SourceResults GetResultsForDoc(Document doc, ResultSource resultSource, string cdbPathResPackGuid)
    {
      // A null or whitespace key is rejected before any lookup, so no such entry is ever cached.
      if (doc == null || string.IsNullOrWhiteSpace(cdbPathResPackGuid))
        return null; //ignore

      // The document's hash code stands for the document in every key of this class. Cleanup
      // relies on the same value to find a closing document's entries.
      int docHash = doc.GetHashCode();
      SourceResults result;
      // This lock covers both the lookup and the creation. Without it, readQueueOtherThread, which
      // calls this method from a pool thread, and UI-side callers could each create and add an
      // object for the same key, and the second Add would throw on a duplicate key.
      lock (_srcResults)
      if (!_srcResults.TryGetValue((docHash, resultSource, cdbPathResPackGuid), out result))
      {
        if (resultSource == ResultSource.Cdb)
        {
          // When the file is missing, result stays null and nothing is cached, so a later call
          // checks the file again and can succeed once it appears.
          if (File.Exists(cdbPathResPackGuid))
            result = new CDBResults(doc, cdbPathResPackGuid);
        }
        if (resultSource == ResultSource.ResultPackage)
        {
          result = new ResultPackageResults(doc, cdbPathResPackGuid);
        }
        // Only successful creations are cached, so a failed lookup leaves no entry behind.
        if (result != null)
          _srcResults.Add((docHash, resultSource, cdbPathResPackGuid), result);
      }

      return result;
    }

    /// <summary>
    /// Call when a document closes. It removes the document's cached sources, its queued loads and
    /// its pending view refreshes, all matched by the document's hash code. A null document is
    /// ignored.
    /// </summary>
    public void Cleanup(Document doc)
    {
      if (doc == null)
        return;

      int docHash = doc.GetHashCode();
      cleanUpSrcResults(docHash);
      ReadingQueueClear(doc);
      cleanUpCallBacks(docHash);
    }

    /// <summary>
    /// Keys are gathered into a list first and removed in a second pass, because removing from a
    /// Dictionary while enumerating its Keys throws.
    /// </summary>
    private void cleanUpSrcResults(int docHash)
    {
      var deleteKeys = new List<(int DocHash, ResultSource ResultType, string CdbPathResPackGuid)>();
      lock (_srcResults)
      {
        foreach (var k in _srcResults.Keys)
        {
          if (k.DocHash.Equals(docHash))
            deleteKeys.Add(k);
        }
        foreach (var k in deleteKeys)
        {
          _srcResults.Remove(k);
        }
      }
    }

    /// <summary>
    /// Drops every pending view registration whose request belongs to the document, using the same
    /// two-pass removal as cleanUpSrcResults.
    /// </summary>
    private void cleanUpCallBacks(int docHash)
    {
      var deleteKeys = new List<(int DocHash, ResultSource ResultType, string CdbPathResPackGuid, GlobalResultType Type, int CaseId)>();
      foreach (var k in _callBacksResultRequest.Keys)
      {
        if (k.DocHash == docHash)
          deleteKeys.Add(k);
      }
      foreach (var k in deleteKeys)
      {
        _callBacksResultRequest.Remove(k);
      }
    }

    /// <summary>
    /// True from the start of readQueue until its finally block. RequestResult checks it so that
    /// only one background reader runs at a time. Items queued while a reader runs are picked up by
    /// that reader's loop.
    /// </summary>
    public bool IsReadingFromSource { get; private set; } = false;

    /// <summary>
    /// Returns the requested case or mesh result if it is already in memory. Returns null in three
    /// situations: there is no source, the source lacks that result, or a load has just been
    /// queued. In the queued case, a non-null view is remembered, and callbackItemEnd refreshes it
    /// after the load finishes so the caller does not need to poll.
    /// </summary>
    public ResultsBase RequestResult(Document doc, ResultSource resultSource, string cdbPathResPackGuid, GlobalResultType type, int caseId, View view = null)
    {
      //could request from different sources (CDB and ResultsBuilder) or by CDBName and ResultsBuilderGuid
      //would/could request result from CDB
      var resultsForDoc = GetResultsForDoc(doc, resultSource, cdbPathResPackGuid);
      if (resultsForDoc == null)
        return null;

      // Checked first, so a case that the source cannot provide is never queued.
      if (!IsResultAvailableInSource(doc, resultSource, cdbPathResPackGuid, type, caseId))
        return null;
      // Despite the name, this tests whether the SourceResults object already returns a non-null
      // result, meaning the case has been read into memory.
      if (IsResultAvailableInRvt(doc, resultSource, cdbPathResPackGuid, type, caseId))
      {
        if (type == GlobalResultType.Mesh)
          return resultsForDoc.GetMeshResults();
        else
          return resultsForDoc.GetCaseResult(ResultsProvider.MapGlobalResultTypeToCaseType(type), caseId);
      }
      else
      {
        //add to queue
        this.ReadingQueueAddSetPrio(doc, resultSource, cdbPathResPackGuid, type, caseId, 2);
        // The outer dictionary for this request is created on first use. Later requests for the
        // same case add their views to it.
        if (view != null)
        {
          if (!_callBacksResultRequest.TryGetValue((doc.GetHashCode(), resultSource, cdbPathResPackGuid, type, caseId)
            , out Dictionary<(int DocHash, string UniqueIdView), View> dictOfViews))
          {
            dictOfViews = new Dictionary<(int DocHash, string UniqueIdView), View>();
            _callBacksResultRequest.Add((doc.GetHashCode(), resultSource, cdbPathResPackGuid, type, caseId), dictOfViews);
          }
          // Keyed by the view's own document hash and UniqueId, so a view that asks for the same
          // case twice is refreshed only once.
          if (!dictOfViews.ContainsKey((view.Document.GetHashCode(), view.UniqueId)))
            dictOfViews.Add((view.Document.GetHashCode(), view.UniqueId), view);
        }

        //do async loading if not already ongoing
        if (!IsReadingFromSource && _readingQueue.Count > 0)
          readQueue();
        return null;
      }
    }

    /// <summary>
    /// True only when a source exists, reports IsReadable, and says it contains the mesh or the
    /// given case. It does not say whether the data has been read into memory yet;
    /// IsResultAvailableInRvt answers that.
    /// </summary>
    public bool IsResultAvailableInSource(Document doc, ResultSource resultSource, string cdbPathResPackGuid, GlobalResultType type, int caseId)
    {
      var resultsForDoc = GetResultsForDoc(doc, resultSource, cdbPathResPackGuid);
      if (resultsForDoc == null)
        return false;
      if (!resultsForDoc.IsReadable)
        return false;

      if (type == GlobalResultType.Mesh)
        return resultsForDoc.HasMeshResult();
      else
        return resultsForDoc.HasCaseResult(ResultsProvider.MapGlobalResultTypeToCaseType(type), caseId);
    }

    /// <summary>
    /// True when the source object already returns a non-null mesh or case result, meaning no
    /// queued load is needed. It does not check IsReadable.
    /// </summary>
    public bool IsResultAvailableInRvt(Document doc, ResultSource resultSource, string cdbPathResPackGuid, GlobalResultType type, int caseId)
    {
      var resultsForDoc = GetResultsForDoc(doc, resultSource, cdbPathResPackGuid);
      if (resultsForDoc == null)
        return false;

      if (type == GlobalResultType.Mesh)
        return resultsForDoc.GetMeshResults() != null;
      else
        return resultsForDoc.GetCaseResult(MapGlobalResultTypeToCaseType(type), caseId) != null;
    }

    /// <summary>
    /// Returns false when no source can be created for the key. Otherwise it passes through the
    /// source's AllResultsLoaded flag.
    /// </summary>
    public bool IsAllResultsAvailableInRvt(Document doc, ResultSource resultSource, string cdbPathResPackGuid)
    {
      var resultsForDoc = GetResultsForDoc(doc, resultSource, cdbPathResPackGuid);
      if (resultsForDoc == null)
        return false;

      return resultsForDoc.AllResultsLoaded;
    }

    /// <summary>
    /// Same guard as IsAllResultsAvailableInRvt, passing through AnyResultsLoaded instead.
    /// </summary>
    public bool IsAnyResultsAvailableInRvt(Document doc, ResultSource resultSource, string cdbPathResPackGuid)
    {
      var resultsForDoc = GetResultsForDoc(doc, resultSource, cdbPathResPackGuid);
      if (resultsForDoc == null)
        return false;

      return resultsForDoc.AnyResultsLoaded;
    }

    /// <summary>
    /// Returns the source's load-case table, keyed by int, or null when no source exists for the
    /// key.
    /// </summary>
    public Dictionary<int, (string Name, string Type)> GetLoadCases(Document doc, ResultSource resultSource, string cdbPathResPackGuid)
    {
      var resultsForDoc = GetResultsForDoc(doc, resultSource, cdbPathResPackGuid);
      if (resultsForDoc == null)
        return null;

      return resultsForDoc.GetLoadcases();
    }

    /// <summary>
    /// Design-case counterpart of GetLoadCases, with a plain name per int key. Returns null when no
    /// source exists.
    /// </summary>
    public Dictionary<int, string> GetDesignCases(Document doc, ResultSource resultSource, string cdbPathResPackGuid)
    {
      var resultsForDoc = GetResultsForDoc(doc, resultSource, cdbPathResPackGuid);
      if (resultsForDoc == null)
        return null;

      return resultsForDoc.GetDesigncases();
    }

    /// <summary>
    /// Asks the source to refresh its case lists. Returns false when no source exists, otherwise
    /// the source's own result.
    /// </summary>
    public bool UpdateCases(Document doc, ResultSource resultSource, string cdbPathResPackGuid)
    {
      var resultsForDoc = GetResultsForDoc(doc, resultSource, cdbPathResPackGuid);
      if (resultsForDoc == null)
        return false;

      return resultsForDoc.UpdateCases();
    }

    /// <summary>
    /// Asks the source to look for changes and discards the out value. Does nothing when no source
    /// exists.
    /// </summary>
    public void Update(Document doc, ResultSource resultSource, string cdbPathResPackGuid)
    {
      var resultsForDoc = GetResultsForDoc(doc, resultSource, cdbPathResPackGuid);
      resultsForDoc?.CheckSourceForChanges(out _);
    }

    /// <summary>
    /// Only CDB sources carry a timestamp, read from their UpdateManager. A result package source,
    /// or no source at all, gives TimeStampCdb.Unset.
    /// </summary>
    public TimeStampCdb GetTimeStamp(Document doc, ResultSource resultSource, string cdbPathResPackGuid)
    {
      var resultsForDoc = GetResultsForDoc(doc, resultSource, cdbPathResPackGuid);
      if (resultsForDoc == null)
        return TimeStampCdb.Unset;
      if (resultsForDoc is CDBResults)
        return (resultsForDoc as CDBResults).UpdateManager.TimeStamp;
      return TimeStampCdb.Unset;
    }

    #region queue

    /// <summary>
    /// Empties the whole queue for every document. readQueueOtherThread calls it on cancellation.
    /// </summary>
    public void ReadingQueueClear()
    {
      lock (_readingQueue)
      while (_readingQueue.Count > 0)
        _readingQueue.Pop();
    }

    /// <summary>
    /// Iterates over a ToList snapshot, so removing from the queue does not disturb the
    /// enumeration. doc must not be null, because its hash code is read for every item; Cleanup
    /// checks this before calling.
    /// </summary>
    public void ReadingQueueClear(Document doc)
    {
      lock (_readingQueue)
      foreach (var i in _readingQueue.ToList())
      {
        if (i.Doc.GetHashCode() == doc.GetHashCode())
          _readingQueue.Remove(i);
      }
    }

    /// <summary>
    /// Removes only the loads for one document, source kind and key. The string comparison is by
    /// value, so an equal path string built elsewhere still matches.
    /// </summary>
    public void ReadingQueueClear(Document doc, ResultSource resultSource, string cdbPathResPackGuid)
    {
      lock (_readingQueue)
      foreach (var i in _readingQueue.ToList())
      {
        if (i.Doc.GetHashCode() == doc.GetHashCode()
          && i.ResultSourceType == resultSource
          && i.CdbPathResPackGuid == cdbPathResPackGuid)
          _readingQueue.Remove(i);
      }
    }

    /// <summary>
    /// Queues at priority 3. If ContainsItem reports the item as already present, nothing changes,
    /// and in particular an existing item keeps its current priority.
    /// </summary>
    public void ReadingQueueAdd(Document doc, ResultSource resultSource, string cdbPathResPackGuid, GlobalResultType type, int caseId)
    {
      LoadingItem newItem = new LoadingItem(doc, resultSource, cdbPathResPackGuid, type, caseId);
      lock (_readingQueue)
      if (!_readingQueue.ContainsItem(newItem))
        _readingQueue.Push(3, newItem);
    }

    /// <summary>
    /// Unlike ReadingQueueAdd, this also updates an item that is already queued, so a later request
    /// can change its place in the queue.
    /// </summary>
    public void ReadingQueueAddSetPrio(Document doc, ResultSource resultSource, string cdbPathResPackGuid, GlobalResultType type, int caseId, int priority)
    {
      LoadingItem newItem = new LoadingItem(doc, resultSource, cdbPathResPackGuid, type, caseId);
      lock (_readingQueue)
      if (!_readingQueue.ContainsItem(newItem))
        _readingQueue.Push(priority, newItem);
      else
        _readingQueue.SetPriority(newItem, priority);
    }

    /// <summary>
    /// async void, so RequestResult can start a load without awaiting it. Exceptions are caught
    /// here, because an async void method has no task to report them through. Setup and teardown
    /// run on the calling thread, and only the reading loop moves to a pool thread.
    /// </summary>
    private async void readQueue()
    {
      // The context that was current on entry. The finally block puts it back, so the Windows
      // Forms context installed below does not stay on the calling thread after loading.
      var synchContextOrg = SynchronizationContext.Current;
      try
      {
        // Set before the first await, so a RequestResult call made while loading sees it and does
        // not start a second reader.
        IsReadingFromSource = true;
        //save the org synch context, to restore it later on
        //the desired sync context (windows forms) is not thread sensitive -> refresh of the loaderDlg, refresh loaded results
        System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Forms.WindowsFormsSynchronizationContext());

        //prepare cancel request
        var cancelTokenSource = new CancellationTokenSource();

        //start the loader dialog
        _loaderDlg = new ResultsLoaderDlg();
        // The dialog gets the token source so the user can cancel. readQueueOtherThread then
        // notices the token between items.
        _loaderDlg.CancelTokenSource = cancelTokenSource;
        _loaderDlg.UpdatePercentage(0);
        _loaderDlg.Show();

        // These must be created after the Windows Forms context is installed, because Progress<T>
        // captures the current SynchronizationContext when constructed and posts each Report to
        // it. The callbacks therefore run on this thread, where the dialog and views can be
        // updated, not on the pool thread.
        var progressPercentage = new Progress<int>(callbackProgressPercentage);
        var progressInfo = new Progress<string>(callbackProgressIno);
        var progressItemStart = new Progress<(Document Doc, ResultSource ResultType, string CdbPathResPackGuid, GlobalResultType Type, int CaseId)>(callbackItemStart);
        var progressItemEnd = new Progress<(Document Doc, ResultSource ResultType, string CdbPathResPackGuid, GlobalResultType Type, int CaseId)>(callbackItemEnd);

        // The loop runs on the thread pool so the UI stays responsive. It only reaches the dialog
        // and the workers through the four progress objects.
        var readQueueTask = Tasks.Task.Run(() => readQueueOtherThread(progressPercentage, progressInfo, progressItemStart, progressItemEnd, cancelTokenSource.Token));
        // Continues on the installed context after the loop ends, so the finally block closes the
        // dialog on the thread that created it.
        await readQueueTask;
      }
      catch (Exception ex)
      {
        // Errors are shown only in debug mode. Otherwise they are dropped, and the finally block
        // still cleans up.
        if (ResultsVisualiser.DEBUGMODE)
          System.Windows.MessageBox.Show(ex.InnerException + "\n" + ex.Message + "\n" + ex.StackTrace, "while loading results async");
      }
      finally
      {
        // Setting the field to null makes late progress callbacks, still posted from the loop, do
        // nothing instead of touching a closed dialog.
        _loaderDlg?.Close();
        _loaderDlg = null;

        //restore org synchronisation context
        System.Threading.SynchronizationContext.SetSynchronizationContext(synchContextOrg);

        // Cleared last, so a new reader can start only after the dialog and context are restored.
        IsReadingFromSource = false;
      }
    }

    /// <summary>
    /// Pops and reads one item at a time until the queue is empty, the token is cancelled, or an
    /// exception ends the loop. Items added by other threads while it runs are read in the same
    /// pass.
    /// </summary>
    private void readQueueOtherThread(IProgress<int> progressPercentage, IProgress<string> progressInfo
      , IProgress<(Document Doc, ResultSource ResultType, string CdbPathResPackGuid, GlobalResultType Type, int CaseId)> progressItemStart
      , IProgress<(Document Doc, ResultSource ResultType, string CdbPathResPackGuid, GlobalResultType Type, int CaseId)> progressItemEnd
      , CancellationToken ct)
    {
      try
      {
        // The number of items read so far. It is passed to ReadResults as the index of the current
        // item and is used in the progress step.
        int countLoaded = 0;
        while (_readingQueue.Count > 0)
        {
          // Checked once per item, before popping. Cancelling clears every queued item for every
          // document, not only the ones for the current dialog.
          if (ct.IsCancellationRequested)
          {
            ReadingQueueClear();
            break;
          }

          // Each item's share of the whole progress bar. With 4 queued and 0 loaded it is 1/(4+0)
          // = 0.25. If one item is added while the first loads, the next step is 1/(4+1) = 0.2.
          double progressStep;
          LoadingItem item;
          lock (_readingQueue)
          {
            // Checked again under the lock, because another thread can clear the queue between the
            // unlocked while test and taking the lock.
            if (_readingQueue.Count == 0)
              break;
            progressStep = 1.0 / (_readingQueue.Count + countLoaded);

            item = _readingQueue.Pop();
          }
          // Looked up again from the item's own key. If the source can no longer be created, for
          // example because the CDB file is gone, the item is skipped without being counted.
          var res = GetResultsForDoc(item.Doc, item.ResultSourceType, item.CdbPathResPackGuid);
          if (res != null)
          {
            // The start report is sent before the read and the end report after it, so the worker
            // sees loading begin and end for each case. Both are posted to the UI context and do
            // not block this thread.
            progressItemStart?.Report((item.Doc, item.ResultSourceType, item.CdbPathResPackGuid, item.Type, item.CaseId));
            // countLoaded++ passes the value before incrementing, so the first item gets index 0.
            // Only items that are actually read increase the count.
            res.ReadResults(item.Type, item.CaseId, progressPercentage, progressInfo, countLoaded++, progressStep);
            progressItemEnd?.Report((item.Doc, item.ResultSourceType, item.CdbPathResPackGuid, item.Type, item.CaseId));
          }
        }
      }
      catch
      {
        //ignore
      }
    }

    /// <summary>
    /// Runs on the UI context through Progress&lt;int&gt;. Does nothing once the dialog has been
    /// cleared.
    /// </summary>
    private void callbackProgressPercentage(int n)
    {
      _loaderDlg?.UpdatePercentage(n);
    }

    /// <summary>
    /// Same as callbackProgressPercentage, but for the info text.
    /// </summary>
    private void callbackProgressIno(string info)
    {
      _loaderDlg?.UpdateInfo(info);
    }

    /// <summary>
    /// Tells the document's display worker that a case has started loading. Exceptions, such as a
    /// missing worker, are ignored so the loading itself is not affected.
    /// </summary>
    private void callbackItemStart((Document Doc, ResultSource ResultType, string CdbPathResPackGuid, GlobalResultType Type, int CaseId) loadingItemInfo)
    {
      try
      {
        var worker = ResultsDisplayWorkers.Instance.GetWorkerForDoc(loadingItemInfo.Doc);
        worker.CallBackCaseLoadingStart(loadingItemInfo.ResultType, loadingItemInfo.CdbPathResPackGuid, loadingItemInfo.Type, loadingItemInfo.CaseId);
      }
      catch
      {
        //ignore
      }
    }

    /// <summary>
    /// Tells the worker that the case has finished loading, then refreshes each view that asked for
    /// the case through RequestResult. Exceptions are ignored.
    /// </summary>
    private void callbackItemEnd((Document Doc, ResultSource ResultType, string CdbPathResPackGuid, GlobalResultType Type, int CaseId) loadingItemInfo)
    {
      try
      {
        var worker = ResultsDisplayWorkers.Instance.GetWorkerForDoc(loadingItemInfo.Doc);
        worker.CallBackCaseLoadingEnd(loadingItemInfo.ResultType, loadingItemInfo.CdbPathResPackGuid, loadingItemInfo.Type, loadingItemInfo.CaseId);
        //results were requested -> display them
        if (_callBacksResultRequest.TryGetValue((loadingItemInfo.Doc.GetHashCode(), loadingItemInfo.ResultType, loadingItemInfo.CdbPathResPackGuid, loadingItemInfo.Type, loadingItemInfo.CaseId)
                                                                          , out Dictionary<(int DocHash, string UniqueIdView), View> dictOfViews))
        {
          // Removed before refreshing, so a new RequestResult for the same case registers views
          // under a fresh entry and does not reuse this one.
          _callBacksResultRequest.Remove((loadingItemInfo.Doc.GetHashCode(), loadingItemInfo.ResultType, loadingItemInfo.CdbPathResPackGuid, loadingItemInfo.Type, loadingItemInfo.CaseId));

          foreach (var v in dictOfViews.Values)
          {
            // Each view is handed to executeInRevitContext together with UpdateResultView, instead
            // of being refreshed directly from this callback.
            BrareRio.Application.Instance.executeInRevitContext(ResultsDisplayWorker.UpdateResultView, v);
          }
        }
      }
      catch
      {
        //ignore
      }
    }

    #endregion

  }
}
