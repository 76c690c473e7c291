/*
 * Collects export and analysis failures in static lists and turns them into Revit failure messages
 * or a report dialog. Each entry holds a code, element ids and a remark.
 * CreateAndRegisterFailureDefinitions gives each code that has a text a FailureDefinitionId.
 * PostMessages then posts the collected entries into a document inside its own transaction and
 * skips codes without an id. TreatFailures instead resolves the element ids against the document
 * and shows the entries in a WPF dialog. PushMessages and PopMessages save and restore the current
 * list, so a nested step can collect its own entries, and MapCdbMessage turns a program name,
 * level and message number into a FailureCode.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RvtDB = Autodesk.Revit.DB;
using RvtUI = Autodesk.Revit.UI;

using BrareRio.WPF;
using BrareRio.Analysis.Texts;

namespace BrareRio.Revit.Supplements
{
  /// <summary>
  /// All state lives in static fields shared by every caller in the process, and no method here
  /// locks it. The collected list persists until ClearMessages, RemoveMessage or PopMessages
  /// changes it, because neither posting nor reporting empties it.
  /// </summary>
  public static class FailureHandler
  {
    /// <summary>
    /// Defines the errors which can be thrown. The bits from bit 20 upwards represent the "type" of the error (error, warning, information) and the lower bits define the error reason.
    /// </summary>
    [FlagsAttribute]
    public enum FailureCode
    {
      Unknown                             = 0,                // unknown error type
      /// <summary>
      /// Severity bits are Error 0x100000, Warning 0x200000 and Information 0x400000. Every reason
      /// below adds an offset under 0x10000 to one of them, so a mask can still separate the
      /// severity bit.
      /// </summary>
      Error                               = 1 << 20,
      Warning                             = 2 << 20,
      Information                         = 4 << 20,
      /// <summary>
      /// Group bases such as PropertyError (0x101000) are codes with their own text, and their
      /// members add small numbers to them, e.g. PropertyMaterialNotDefined is 0x101004.
      /// </summary>
      PropertyError                       = Error + 0x1000,
      PropertyWarning                     = Warning + 0x1000,
      PropertyGroupOutOfBounds            = PropertyError + 1,
      PropertySectionNotDefined           = PropertyError + 2,
      PropertyBeddingProfileNotDefined    = PropertyError + 3,
      PropertyMaterialNotDefined          = PropertyError + 4,
      PropertyStructuralIdFailure         = PropertyError + 5,
      AmbiguousPropertiesSettings         = PropertyWarning + 1,            // the properties of an element cannot be set unambiguously
      MaterialUnableToDetermine           = Error + 0x2001,
      MaterialUnableToMap                 = Error + 0x2002,
      SectionUnableToMap                  = Error + 0x2006,
      SectionMaterialThicknessExceeded    = Error + 0x2007,
      LoadNatureUnableToMap               = Error + 0x2008,
      ErrorInSectionCreation              = Error + 0x2009,
      Export_MaterialDataIncomplete       = Error + 0x200A,
      CO_CMD_MAT_DEFAULT_CREATED          = Warning + 0x2003,               // a default material (concrete C30) stands in for a missing or unreadable one
      Export_LoadTypeSofiNoMapping        = Warning + 0x2012,
      ExportGeneralError                  = Warning + 0x2010,               // general problems during F5 connection and model creation
      ExportLineIsTesselated              = Warning + 0x2011,               // Line element such as Rebars is exported as tesselated
      GeometryError                       = Error + 0x2000,                 // seems that analytcal model is not valid for F5 mesh or fea input
      GeometryWarning                     = Warning + 0x3000,
      GeometryLineIncorrect               = GeometryWarning + 1,
      GeometryAreaIncorrect               = GeometryWarning + 2,
      GeometryLineLengthBelowTolerance    = GeometryWarning + 3,
      GeometryAreaBoundBelowTolerance     = GeometryWarning + 4,
      GeometryAreaDimBelowTolerance       = GeometryWarning + 5,
      GeometryLineOverlap                 = GeometryWarning + 6,            // may occur for Line elements, e.g. FoundationSlabAndWall
      GeometryAreaOverlap                 = GeometryWarning + 7,            // may occur for Area elements, e.g. Foundation Slabs
      ConsistencyColumnNotSupported       = Warning + 0x4001,               // columns need support by other structural elements
      ConsistencyColumnImproperlyConnected= Warning + 0x4002,               // columns are not properly connected
      ConsistencyColumnSequenceDiscontinuous=Warning + 0x4003,              // the sequence of a super column is not continuous
      ConsistencyWallNotSupported         = Warning + 0x4004,               // walls need support by other structural elements
      ConsistencyWallImproperlyConnected  = Warning + 0x4005,               // walls are not properly connected
      MeshingError                        = Error + 0x5000,
      MeshingWarning                      = Warning + 0x5000,
      MeshingInferiorElementQuality       = MeshingWarning + 1,
      MeshingTopologyFailure              = MeshingError + 2,
      SubstructureError                   = Error + 0x6000,
      SubstructureWarning                 = Warning + 0x6000,
      LoadApplicationError                = Error + 0x7000,                 // loads applied to wrong structural elements or it was not possible to map the loads properly
      LoadApplicationWarning              = Warning + 0x7000,               // loads applied to wrong structural elements or it was not possible to map the loads properly
      HostedPointLoadsNotOnCableOrTruss   = LoadApplicationError + 1,       // hosted point loads are not allowed on cable or truss
      LoadApplicationNoLoadCaseGiven      = LoadApplicationWarning + 1,     // some load could not be assigned to a given loadcase by mapping, so a statLoadCase with lim unknown was created on which the load were assinged
      Load3DAppliedOnPlanarSystem         = LoadApplicationWarning + 2,     // point load with 3d support where applied at a 2d structural system. load has to be projected
      wrong_exported_lineload             = LoadApplicationWarning + 3,
      wrong_exported_lineload_maybe_pzz   = LoadApplicationWarning + 4,
      wrong_point_load_set                = LoadApplicationWarning + 5,
      FEASurfaceLoadProjectionAreaIsZero  = LoadApplicationError + 2,
      StabilityCheckCannotBeExecuted      = Error + 0x8000,
      KinematicInstabilityDetected        = Error + 0x8001,
      /// <summary>
      /// The six direction variants count up from KinematicInstabilityDetected, giving Error +
      /// 0x8002 to Error + 0x8007, and MapCdbMessage picks one of them from the message text.
      /// </summary>
      KinematicInstabilityDetectedFX      = KinematicInstabilityDetected + 1,
      KinematicInstabilityDetectedFY      = KinematicInstabilityDetected + 2,
      KinematicInstabilityDetectedFZ      = KinematicInstabilityDetected + 3,
      KinematicInstabilityDetectedMX      = KinematicInstabilityDetected + 4,
      KinematicInstabilityDetectedMY      = KinematicInstabilityDetected + 5,
      KinematicInstabilityDetectedMZ      = KinematicInstabilityDetected + 6,
      GeneralGroupBoundExceeded           = Error + 0xF001,                 // model needs the splitting off of groups, see FEW_GROUP_OUT_OF_BOUNDS
      EdgeReleaseGeometryUnsupported      = Warning + 0xF001
    }

    /// <summary>
    /// The texts are read from TextResources once, when the class is first used, so a later change
    /// of the resources is not seen here. The keys are also the set of codes that
    /// CreateAndRegisterFailureDefinitions registers. Enum members without an entry, such as
    /// wrong_point_load_set, get only the fallback text from FailureMessage.
    /// </summary>
    private static readonly Dictionary<FailureCode, string> s_failure2Message = new Dictionary<FailureCode, string>() {
      {FailureCode.Unknown                            , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_UNKNOWN")},
      {FailureCode.Error                              , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_ERROR")},
      {FailureCode.Warning                            , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_WARNING")},
      {FailureCode.Information                        , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_INFORMATION")},
      {FailureCode.PropertyError                      , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_PROP_ERROR")},
      {FailureCode.PropertyWarning                    , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_PROP_WARNING")},
      {FailureCode.PropertyGroupOutOfBounds           , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_PROP_GROUP_OUTOFBOUNDS")},
      {FailureCode.PropertySectionNotDefined          , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_PROP_UNDEFINED_SECTION")},
      {FailureCode.PropertyBeddingProfileNotDefined   , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_PROP_UNDEFINED_BEDDING_PROFILE")},
      {FailureCode.PropertyMaterialNotDefined         , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_PROP_UNDEFINED_MATERIAL")},
      {FailureCode.PropertyStructuralIdFailure        , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_PROP_DOUBLE_STRUCTURAL_NUMBERS")},
      {FailureCode.MaterialUnableToDetermine          , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_MATERIAL_UNABLE_TO_DETERMINE")},
      {FailureCode.MaterialUnableToMap                , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_MAT_UNABLE_TO_MAP")},
      {FailureCode.SectionUnableToMap                 , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_SECTION_UNABLE_TO_MAP")},
      {FailureCode.SectionMaterialThicknessExceeded   , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_SECTION_MATERIAL_THICKNESS_EXCEEDED")},
      {FailureCode.LoadNatureUnableToMap              , TextResources.Instance.GetString("FEAX_ALERT_LOADS_MAPPING_FAILES")},
      {FailureCode.ErrorInSectionCreation             , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_SECTION_CREATION_ERROR")},
      {FailureCode.Export_MaterialDataIncomplete      , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_MATERIAL_DATA_INCOMPLETE")},
      {FailureCode.CO_CMD_MAT_DEFAULT_CREATED         , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_MAT_DEFAULT_CREATED")},
      {FailureCode.Export_LoadTypeSofiNoMapping       , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_LOADTYPE_NO_MAPPING")},
      {FailureCode.ExportGeneralError                 , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_EXPORT_GENERAL_ERROR")},
      {FailureCode.ExportLineIsTesselated             , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_EXPORT_LINE_IS_TESSELATED")},
      {FailureCode.GeometryError                      , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_GEO_ERROR")},
      {FailureCode.GeometryWarning                    , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_GEO_WARNING")},
      {FailureCode.GeometryLineIncorrect              , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_GEO_LINE_INCORRECT")},
      {FailureCode.GeometryAreaIncorrect              , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_GEO_AREA_INCORRECT")},
      {FailureCode.GeometryLineLengthBelowTolerance   , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_GEO_LINELENGTH_BELOW_TOL")},
      {FailureCode.GeometryAreaBoundBelowTolerance    , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_GEO_AREABOUND_BELOW_TOL")},
      {FailureCode.GeometryAreaDimBelowTolerance      , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_GEO_AREADIM_BELOW_TOL")},
      {FailureCode.GeometryLineOverlap                , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_GEO_LINE_OVERLAP")},
      {FailureCode.GeometryAreaOverlap                , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_GEO_AREA_OVERLAP")},
      {FailureCode.ConsistencyColumnNotSupported      , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_CONSIST_COLUMN_NOT_SUPPORTED")},
      {FailureCode.ConsistencyColumnImproperlyConnected, TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_CONSIST_COLUMN_IMPROPERLY_CONNECTED")},
      {FailureCode.ConsistencyColumnSequenceDiscontinuous,TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_CONSIST_COLUMN_SEQUENCE_DISCONTINUOUS")},
      {FailureCode.ConsistencyWallNotSupported        , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_CONSIST_WALL_NOT_SUPPORTED")},
      {FailureCode.ConsistencyWallImproperlyConnected , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_CONSIST_WALL_IMPROPERLY_CONNECTED")},
      {FailureCode.MeshingError                       , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_MESHING_ERROR")},
      {FailureCode.MeshingWarning                     , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_MESHING_WARNING")},
      {FailureCode.MeshingInferiorElementQuality      , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_MESHING_INFERIOR_ELEMENT_QUALITY")},
      {FailureCode.MeshingTopologyFailure             , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_MESHING_TOPOLOGY_FAILURE")},
      {FailureCode.SubstructureError                  , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_SUBSTRUCTURE_ERROR")},
      {FailureCode.SubstructureWarning                , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_SUBSTRUCTURE_WARNING")},
      {FailureCode.LoadApplicationError               , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_LOADAPPLICATION_ERROR")},
      {FailureCode.LoadApplicationWarning             , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_LOADAPPLICATION_WARNING")},
      {FailureCode.HostedPointLoadsNotOnCableOrTruss  , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_HOSTEDPOINTLOAD_CABLETRUSS_ILLEGAL")},
      {FailureCode.FEASurfaceLoadProjectionAreaIsZero , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_SURFACE_LOAD_PROJECTION_AREA_ZERO")},
      {FailureCode.LoadApplicationNoLoadCaseGiven     , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_LOADAPPLICATION_NO_LOADCASE")},
      {FailureCode.Load3DAppliedOnPlanarSystem        , TextResources.Instance.GetString("FEAX_EXPORT_WARNING_LOAD_3D_APPLIED_ON_PLANAR_SYSTEM")},
      {FailureCode.StabilityCheckCannotBeExecuted     , TextResources.Instance.GetString("FEAX_STABILITY_ILL_CONDITIONED_SYSTEM_ERR")},
      {FailureCode.KinematicInstabilityDetected       , TextResources.Instance.GetString("FEAX_STABILITY_KINEMATICAL_ERR")},
      {FailureCode.KinematicInstabilityDetectedFX     , TextResources.Instance.GetString("FEAX_STABILITY_TRANS_LATERAL_KINEMATIC_ERR")},
      {FailureCode.KinematicInstabilityDetectedFY     , TextResources.Instance.GetString("FEAX_STABILITY_TRANS_LATERAL_KINEMATIC_ERR")},
      {FailureCode.KinematicInstabilityDetectedFZ     , TextResources.Instance.GetString("FEAX_STABILITY_TRANS_VERT_KINEMATIC_ERR")},
      {FailureCode.KinematicInstabilityDetectedMX     , TextResources.Instance.GetString("FEAX_STABILITY_ROTATIONAL_KINEMATIC_ERR")},
      {FailureCode.KinematicInstabilityDetectedMY     , TextResources.Instance.GetString("FEAX_STABILITY_ROTATIONAL_KINEMATIC_ERR")},
      {FailureCode.KinematicInstabilityDetectedMZ     , TextResources.Instance.GetString("FEAX_STABILITY_ROTATIONAL_KINEMATIC_ERR")},
      {FailureCode.GeneralGroupBoundExceeded          , TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_GENERAL_GROUP_BOUND_EXCEEDED")},
      {FailureCode.EdgeReleaseGeometryUnsupported     , TextResources.Instance.GetString("FEAX_FAILURE_INVALID_GEO_FOR_EDGE_RELEASES")},
    };

    /// <summary>
    /// The current collection: each entry holds the code, the integer values of the affected
    /// element ids (possibly empty) and the remark.
    /// </summary>
    private static List<Tuple<FailureCode, List<int>, string>> m_messages = new List<Tuple<FailureCode, List<int>, string>>();
    /// <summary>
    /// Lists saved by PushMessages, which PopMessages restores last in, first out.
    /// </summary>
    private static Stack<List<Tuple<FailureCode, List<int>, string>>> m_messages_stack = new Stack<List<Tuple<FailureCode, List<int>, string>>>();
    /// <summary>
    /// Only CreateAndRegisterFailureDefinitions fills this; while it is empty,
    /// getFailureDefinitionId finds nothing and PostMessages posts nothing.
    /// </summary>
    private static Dictionary<FailureCode, RvtDB.FailureDefinitionId> s_failure2Id = new Dictionary<FailureCode, RvtDB.FailureDefinitionId>();

    /// <summary>
    /// Returns the failure message for a <see cref="FailureCode"/>. Usable for e.g. resources
    /// </summary>
    /// <param name="code">The failure type</param>
    public static string FailureMessage( FailureCode code ) => s_failure2Message.ContainsKey(code) ? s_failure2Message[code] : "Missing message for failure code " + code.ToString();

    /// <summary>
    /// Returns the number of messages collected so far
    /// </summary>
    public static int CountMessages() => m_messages.Count;

    /// <summary>
    /// Clear all stored Messages
    /// </summary>
    public static void ClearMessages() => m_messages.Clear();

    /// <summary>
    /// Pushes the collected failure messages onto a stack, so that a new set of messages can be collected
    /// </summary>
    public static void PushMessages()
    {
      // The saved list is kept by reference and a fresh list replaces it, so entries added from
      // now on do not reach the saved one.
      m_messages_stack.Push(m_messages);
      m_messages = new List<Tuple<FailureCode, List<int>, string>>();
    }

    /// <summary>
    /// Pops failure messages off the stack and sets them as current failure messages (all collected failure messages are lost)
    /// </summary>
    public static void PopMessages()
    {
      // With an empty stack the call does nothing and the current entries stay; otherwise they are
      // dropped in favour of the popped list.
      if (m_messages_stack.Count > 0)
        m_messages = m_messages_stack.Pop();
    }

    /// <summary>
    /// Clear stack for the failure messages only
    /// </summary>
    public static void ClearStackedMessages()
    {
      // Only the saved lists are discarded; the current collection is left as it is.
      if (m_messages_stack.Count > 0)
        m_messages_stack.Clear();
    }

    /// <summary>
    /// add detailed an error message, remark becomes a current parameter
    /// </summary>
    public static void AddMessage( FailureCode code, List<RvtDB.ElementId> elements, string remark ) {
      // An empty remark is allowed, and the overloads without a remark pass one; only null is
      // refused.
      if( remark is null )
        throw new ArgumentNullException(nameof(remark), "Use AddMessage(FailureCode, List<RvtDB.ElementId>) instead");
      // Element ids are kept as their integer values. A null or empty list yields an entry without
      // elements, which TreatFailures reports only once per code.
      if( elements is null || elements.Count == 0 )
        m_messages.Add(new Tuple<FailureCode, List<int>, string>(code, new List<int>(), remark));
      else
        m_messages.Add(new Tuple<FailureCode, List<int>, string>(code, elements.Select(e => e.IntegerValue).ToList(), remark));
    }

    /// <summary>
    /// add an error message without remark
    /// </summary>
    public static void AddMessage( FailureCode code, List<RvtDB.ElementId> elements ) => AddMessage(code, elements, string.Empty);

    /// <summary>
    /// add detailed an error message, remark becomes a current parameter
    /// </summary>
    public static void AddMessage( FailureCode code, RvtDB.ElementId element, string remark ) {
      // The same null rule applies as in the list overload.
      if( remark is null )
        throw new ArgumentNullException(nameof(remark), "Use AddMessage(FailureCode, RvtDB.ElementId) instead");
      // A null element, or one with a negative integer value such as Revit's invalid id of -1, is
      // stored as an entry without elements rather than as a failing element.
      if( ( element?.IntegerValue ?? -1 ) < 0 )
        m_messages.Add(new Tuple<FailureCode, List<int>, string>(code, new List<int>(), remark));
      else
        m_messages.Add(new Tuple<FailureCode, List<int>, string>(code, new List<int> { element.IntegerValue }, remark));
    }

    /// <summary>
    /// adds a error message without remark
    /// </summary>
    public static void AddMessage( FailureCode code, RvtDB.ElementId element ) => AddMessage(code, element, string.Empty);


    /// <summary>
    /// Removes entries of a code. With a null id every entry of that code goes; otherwise only the
    /// first entry whose first element matches id0 goes. Example: given (code, [5, 7]) and (code,
    /// [7]) with id0 = 7, only the second is removed. Any exception is swallowed, so the call never
    /// fails.
    /// </summary>
    public static void RemoveMessage( FailureCode code, RvtDB.ElementId id0 ) {
      try {
        if( id0 == null )
          foreach( Tuple<FailureCode, List<int>, string> f in m_messages.Where(m => m.Item1 == code).ToList() )
            m_messages.Remove(f);
        else {
          // Entries without elements never match a given id, because Count > 0 must hold before
          // Item2[0] is read.
          Tuple<FailureCode, List<int>, string> inner = m_messages.Find(p => p.Item1 == code && p.Item2.Count > 0 && p.Item2[0] == id0.IntegerValue);
          if( inner != null )
            m_messages.Remove(inner);
        }
      }
      catch( Exception ) { }
    }

    /// <summary>
    /// transfer all errormessages to a doc
    /// </summary>
    /// <param name="doc">doc where messages will be posted</param>
    public static void PostMessages( RvtDB.Document doc ) {
      // With nothing to post, no transaction is opened.
      if( m_messages.Count<1 )
        return;
      // PostFailure needs an open transaction, and Revit processes the posted failures when it
      // ends, here at Commit.
      using( RvtDB.Transaction t = new RvtDB.Transaction(doc, "Post error messages") ) {
        t.Start();
        foreach( Tuple<FailureCode, List<int>, string> error in m_messages ) {
          // For codes that CreateAndRegisterFailureDefinitions did not register, the lookup
          // reports through the assert and error services and returns null, and such entries are
          // skipped.
          RvtDB.FailureDefinitionId id = getFailureDefinitionId(error.Item1);
          if( id == null ) continue;
          RvtDB.FailureMessage message = new RvtDB.FailureMessage(id);
          // Integer values are turned back into ElementIds, so an entry without elements is posted
          // with an empty set of failing elements.
          message.SetFailingElements(error.Item2.Select(eid => new RvtDB.ElementId(eid)).ToList());
          doc.PostFailure(message);
        }
        // The collected list is not cleared, so a second call posts the same failures again.
        t.Commit();
      }
    }

    /// <summary>
    /// reports the messages to the user, is displayed in a dialog
    /// </summary>
    /// <param name="uiDoc">doc where messages are stored</param>
    public static void TreatFailures( RvtUI.UIDocument uiDoc ) {
      // Without entries no dialog is shown.
      if( m_messages.Count<1 )
        return;

      RvtDB.Document doc = uiDoc.Document;
      FailureReportData reportData = new FailureReportData();
      FailureItemEqualityComparer comparer = new FailureItemEqualityComparer();
      // Codes already reported without elements go into this set, so such a code shows up once
      // however often it was added.
      var failuresWithoutElements = new SortedSet<FailureCode>();
      foreach( Tuple<FailureCode, List<int>, string> error in m_messages ) {
        FailureItem fi = null;
        if( error.Item2.Count>0 ) {
          // Only the first element id is looked up to fill name, category and mark. The whole
          // entry is skipped when that element no longer exists in the document, even if later ids
          // do.
          RvtDB.Element el = uiDoc.Document.GetElement(new RvtDB.ElementId(error.Item2[0]));
          if(el is null) continue;
          // For an analytical model, name, category and mark are taken from the element whose id
          // GetElementId returns, that is the physical element it belongs to.
          if( el is RvtDB.Structure.AnalyticalModel )
            el = uiDoc.Document.GetElement(( el as RvtDB.Structure.AnalyticalModel ).GetElementId());

          // ALL_MODEL_MARK is the Mark parameter; a missing parameter or value leaves LocationMark
          // empty.
          RvtDB.Parameter param = el.get_Parameter(RvtDB.BuiltInParameter.ALL_MODEL_MARK);
            fi = new FailureItem {
            FailureCode = error.Item1,
            ElementName = el?.Name ?? string.Empty,
            CategoryName = el?.Category?.Name ?? string.Empty,
            LocationMark = param?.AsString() ?? string.Empty
            };
          // All ids of the entry, not just the first, are attached to the item.
          fi.ElementIds.AddRange(error.Item2.Select(id => new RvtDB.ElementId(id)));
        }
        else  //errors without elements
        {
          // The first remark of a code wins, so later element-less entries with the same code and
          // another remark do not appear.
          if (!failuresWithoutElements.Contains(error.Item1)) //add each failure only once
          {
            failuresWithoutElements.Add(error.Item1);
            // In the dialog row the remark takes the place of the category name.
            fi = new FailureItem {
              FailureCode = error.Item1,
              LocationMark = string.Empty,
              ElementName = string.Empty,
              CategoryName = error.Item3
            };
          }
        }
        // FailureItemEqualityComparer decides which items count as the same, and fi stays null for
        // a skipped repeat of an element-less code.
        if (( fi != null ) && !reportData.FailureData.Contains(fi, comparer)) //avoid double entries
          reportData.FailureData.Add(fi);
      }

      // The dialog opens only after every entry has been turned into a report row or skipped.
      showFailureReportDlg(uiDoc, reportData);
    }

    // The dialog stands in its own method, so that the failures are gathered where WPF is not at hand.
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void showFailureReportDlg(RvtUI.UIDocument uiDoc, FailureReportData reportData) {
      FailureReportDlg ui = new FailureReportDlg(uiDoc, reportData);
      IntPtr mainWindowHandle = uiDoc.Application.MainWindowHandle;
      // When Revit reports a main window, that window becomes the owner, so the modal dialog stays
      // in front of Revit; the helper object itself is not kept.
      if( mainWindowHandle!=IntPtr.Zero )
        _ = new System.Windows.Interop.WindowInteropHelper(ui) { Owner = mainWindowHandle };
      WindowPlacingManager.Instance.Manage(ui);
      // ShowDialog blocks until the user closes the dialog.
      bool? ret = ui.ShowDialog();
    }

    /// <summary>
    /// Flattens the collection into one pair per element id, each with the text of its code, and
    /// entries without elements add nothing. Example: (code, [5, 7]) gives (5, text) and (7, text).
    /// </summary>
    public static IEnumerable<(int element, string message)> GetFailures() {
      var failures = new List<(int, string)>();
      // The text is read by direct indexing, unlike in FailureMessage, so every collected code
      // needs an entry in s_failure2Message.
      m_messages.ForEach(m => failures.AddRange(from e in m.Item2 select (e, s_failure2Message[m.Item1])));
      return failures;
    }

    /// <summary>
    /// Returns one text per distinct code, in order of first occurrence. Distinct codes can share a
    /// text, as the FX and FY kinematic codes do, so a text may still appear twice. Like
    /// GetFailures, it needs an entry for each collected code.
    /// </summary>
    public static IEnumerable<string> GetFailureCodeMessages() => ( from m in m_messages select m.Item1 ).Distinct().Select(i => s_failure2Message[i]).ToList();

    /// <summary>
    /// Returns the failure definition id for a given <see cref="FailureCode"/>
    /// </summary>
    /// <param name="errorType">FailureCode</param>
    /// <returns></returns>
    public static RvtDB.FailureDefinitionId getFailureDefinitionId( FailureCode errorType ) {
      // This is a lookup only; the ids come from CreateAndRegisterFailureDefinitions.
      if( s_failure2Id.TryGetValue(errorType, out RvtDB.FailureDefinitionId ret) )
        return ret;
      // Both services are optional and are skipped when not set, and the null result tells
      // PostMessages to skip the entry.
      PublicResources.Instance.AssertService?.Invoke(false, "Cannot get FailureDefinitionId for :" + errorType.ToString());
      PublicResources.Instance.ErrorReportService?.Invoke("Cannot get FailureDefinitionId for :" + errorType.ToString());
      return null;
    }

    /// <summary>
    /// registers all errors in Revit, so that they can be posted to a Revit document
    /// </summary>
    public static void CreateAndRegisterFailureDefinitions() {
      // Revit accepts new failure definitions only while the application starts up, so this call
      // belongs in startup code and has to run before PostMessages can post anything.
      try {
        foreach( KeyValuePair<FailureCode, string> f2m in s_failure2Message ) {
          // A new Guid is made per code and per call, so the ids differ between sessions. A second
          // call gives every code a fresh definition id that replaces the old one in s_failure2Id.
          Guid g = Guid.NewGuid();
          // Only codes with the Error bit become errors; all others, Unknown and Information
          // included, become warnings. Example: PropertyWarning is 0x201000, and 0x201000 &
          // 0x100000 is 0, so Warning; MeshingTopologyFailure is 0x105002, so Error.
          RvtDB.FailureSeverity s = ( ( f2m.Key & FailureCode.Error ) == FailureCode.Error ) ? RvtDB.FailureSeverity.Error : RvtDB.FailureSeverity.Warning;
          RvtDB.FailureDefinitionId fdi = CreateAndRegisterFailureDefinitionFor(g, s, f2m.Value);
          // A code whose definition could not be created stays out of s_failure2Id.
          if( fdi != null )
            s_failure2Id[f2m.Key] = fdi;
        }
      }
      catch( Exception ex ) {
        // The try encloses the whole loop, so after an exception the remaining codes stay
        // unregistered and the exception is only reported.
        string msg = string.Format("Exception: {0}\nSource: {1}\nTrace: {2}", ex.Message, ex.Source, ex.StackTrace);
        PublicResources.Instance.ErrorReportService?.Invoke(msg);
      }
    }

    /// <summary>
    /// private function, not for public nor external use
    /// </summary>
    /// <param name="guid"></param>
    /// <param name="severity"></param>
    /// <param name="message"></param>
    private static RvtDB.FailureDefinitionId CreateAndRegisterFailureDefinitionFor( Guid guid, RvtDB.FailureSeverity severity, string message ) {
      // The Guid becomes the definition id, which is returned only if Revit created the
      // definition.
      RvtDB.FailureDefinitionId ret = new RvtDB.FailureDefinitionId(guid);
      RvtDB.FailureDefinition fd = RvtDB.FailureDefinition.CreateFailureDefinition(ret, severity, message);
      if( fd==null ) {
        PublicResources.Instance.ErrorReportService?.Invoke("Cannot create and register FailureDefinition for :" + guid.ToString());
        return null;
      }
      return ret;
    }

    /// <summary>
    /// maps a CDB message onto an error
    /// </summary>
    /// <param name="programName">name of the feax program</param>
    /// <param name="level">message level warning 1 error 0</param>
    /// <param name="errorNum">message number</param>
    public static FailureCode MapCdbMessage( string programName, int level, int errorNum, string errorText = "" ) {
      // The mapping has three stages: prefixes 1 and 6 are handled by number alone, then SOFIMSHC
      // and SOFILOAD by program name, and anything else ends as Unknown. A null program name gives
      // Unknown before any number is examined.
      if( programName == null )
        return FailureCode.Unknown;

      // The last three digits give the type and errorNum / 10000 gives the prefix, so the
      // thousands digit is ignored: 10751 and 12751 are both prefix 1, type 751. For SOFIMSHC
      // (matched case-insensitively anywhere in the name), single types are tested before the
      // ranges that contain them: 194 to 196 give PropertyStructuralIdFailure before 190 to 299
      // fall back to the property group. Inside a range, level 1 or more gives the warning and
      // lower gives the error. Example: SOFIMSHC, level 0, errorNum 30345 is type 345, so
      // GeometryError. For SOFILOAD only the level counts.
      int type = errorNum % 1000;

      // When the prefix is 1 or 6, the program checks below are never reached. A type not listed
      // in the switch leaves it and reaches the final return of Unknown, even for SOFIMSHC.
      // Example: 60012 is prefix 6, type 12, a kinematic instability, while 60013 gives Unknown.
      if( ( errorNum / 10000 ) == 1 )    //FEK messages prefix 1
        switch( type ) {
          case 751: return FailureCode.GeneralGroupBoundExceeded;
        }
      else if( ( errorNum / 10000 ) == 6 )    //FES messages prefix 6
        switch( type ) {
          case 11: return FailureCode.StabilityCheckCannotBeExecuted;
          case 12:    // kinematic instability, stability check did detect non eligible displacement
            // The text checks run in the order F-X, F-Y, F-Z, M-X, M-Y, M-Z and the first match
            // wins; if none matches, the general kinematic code is returned.
            if( errorText.Contains("Check F-X") ) return FailureCode.KinematicInstabilityDetectedFX;
            if( errorText.Contains("Check F-Y") ) return FailureCode.KinematicInstabilityDetectedFY;
            if( errorText.Contains("Check F-Z") ) return FailureCode.KinematicInstabilityDetectedFZ;
            if( errorText.Contains("Check M-X") ) return FailureCode.KinematicInstabilityDetectedMX;
            if( errorText.Contains("Check M-Y") ) return FailureCode.KinematicInstabilityDetectedMY;
            if( errorText.Contains("Check M-Z") ) return FailureCode.KinematicInstabilityDetectedMZ;
            return FailureCode.KinematicInstabilityDetected;
        }
      else if( programName.ToUpper().Contains("SOFIMSHC") )   // Feax messages
        if( ( type==250 ) || ( type==255 ) )
          return FailureCode.PropertyGroupOutOfBounds;
        else if( type==251 )
          return FailureCode.PropertySectionNotDefined;
        else if( type==252 )
          return FailureCode.PropertyBeddingProfileNotDefined;
        else if( ( type>=256 ) && ( type<=257 ) )
          return FailureCode.PropertyMaterialNotDefined;
        else if( ( type>=194 ) && ( type<=196 ) )
          return FailureCode.PropertyStructuralIdFailure;
        else if( ( type>=190 ) && ( type<=299 ) )
          return ( level>=1 ) ? FailureCode.PropertyWarning : FailureCode.PropertyError;
        else if( type==317 )
          return FailureCode.GeometryLineLengthBelowTolerance;
        else if( ( type>=331 ) && ( type<=340 ) )
          return FailureCode.GeometryAreaIncorrect;
        else if( type==390 )
          return FailureCode.GeometryLineLengthBelowTolerance;
        else if( type==391 )
          return FailureCode.GeometryAreaBoundBelowTolerance;
        else if( type==392 )
          return FailureCode.GeometryAreaDimBelowTolerance;
        else if( ( type==373 ) || ( type==374 ) )
          return FailureCode.GeometryAreaOverlap;
        else if( type==381 )
          return FailureCode.GeometryLineOverlap;
        else if( ( type>=300 ) && ( type<=399 ) )
          return ( level>=1 ) ? FailureCode.GeometryWarning : FailureCode.GeometryError;
        else if( ( type>=500 ) && ( type<=550 ) )
          return ( level>=1 ) ? FailureCode.SubstructureWarning : FailureCode.SubstructureError;
        else if( ( type>=638 ) && ( type<=643 ) )
          return FailureCode.MeshingTopologyFailure;
        else if( ( type==694 ) || ( type==696 ) )
          return FailureCode.MeshingInferiorElementQuality;
        else if( ( type>=600 ) && ( type<=699 ) )
          return ( level>=1 ) ? FailureCode.MeshingWarning : FailureCode.MeshingError;
        else
          return ( level>=1 ) ? FailureCode.Warning : FailureCode.Error;
      else if( programName.ToUpper().Contains("SOFILOAD") )   // Feax messages
          return ( level>=1 ) ? FailureCode.LoadApplicationWarning : FailureCode.LoadApplicationError;
      // This is reached for programs other than SOFIMSHC and SOFILOAD, and for prefixes 1 and 6
      // with an unlisted type.
      return FailureCode.Unknown;
    }

  }
}
