/*
 * Divides a picked Revit area load into several area loads along model curves the user picks, and
 * gives each piece its own new load case. The active path picks the load and reads its load case
 * nature and subcategory. It then picks the curves, turns each one into a loop, projects the loops
 * onto the load plane when that face is planar, splits any self-intersecting loops and splits the
 * load face with them. A dialog collects a starting load case number and a name prefix;
 * getStartLoadcaseNumber moves the number past numbers already in use, and checkLoadcaseNames
 * rejects names that clash. One transaction then creates an AreaLoad and a LoadCase per face,
 * marks each new load "divided" and the picked load "original" through a shared parameter.
 * subExecuteOld takes a graph-cycle route instead, built on getModelCurves, createLoadBoundaries
 * and isOuterBoundsAndDiscard.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Analysis;
using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Windows.Input;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.UI.Events;
using System.Collections;
using System.Linq;
using BrareRio.DBUtils;
using BrareRio.Threading;

namespace BrareRio.Analysis.LoadDivision
{
  /// <summary>
  /// Manual mode means Revit opens no transaction for the command; every model change below runs
  /// inside the Transaction opened in the execute paths.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  public sealed class LoadDivisionCmd : AnalysisCommand
  {
    /// <summary>
    /// Entry point called through AnalysisCommand; with useNew set to true it routes to
    /// subExecuteNew.
    /// </summary>
    protected override Autodesk.Revit.UI.Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements)
    {
      bool useNew = true;
      if (useNew)
        return subExecuteNew(revit, ref message, elements);
      else
        return subExecuteOld(revit, ref message, elements);
    }


    /// <summary>
    /// Returns Cancelled when the user backs out of a pick, the dialog or the number prompt, and
    /// also when the face cannot be divided or a name clashes. It returns Failed when load case
    /// data or the load type is missing, or when any exception reaches the outer catch.
    /// </summary>
    private Autodesk.Revit.UI.Result subExecuteNew(ExternalCommandData revit, ref string message, ElementSet elements)
    {
      try
      {
        AreaLoad load = pickLoad();
        if (load == null)
        {
          Application.Instance.logMessage("LoadDivisionCmd: User canceled picking of load.");
          return Result.Cancelled;
        }

        LoadNature loadCaseNature;
        ElementId loadCaseSubCategoryId;
        string loadCaseName = string.Empty;
        // On a false return, message already holds the localized text, and it is passed back to
        // Revit as the failure message.
        if (!readLoadCaseInformation(load, out loadCaseNature, out loadCaseSubCategoryId, out loadCaseName, out message))
          return Result.Failed;

        // The original type is reused so that every divided load is created with the same
        // AreaLoadType.
        AreaLoadType loadType = DocumentHelper.getElement<AreaLoadType>(RevitDocument, load.GetTypeId());
        if (loadType == null)
        {
          Debug.rvt_assert(false);
          return Result.Failed;
        }

        Face loadFace = new Face(load);
        if (!loadFace.IsValid)
        {
          Application.Instance.logWarning("LoadDivisionCmd: Invalid load geometry. Exiting.");
          MessageBox.abort(LocalResources.Instance.GetString("FEAX_ALERT_AREA_LOAD_DIVISION_FAILED"));
          return Result.Failed;
        }

        // A null result covers both a cancelled pick and an empty selection, so both are reported
        // as a user cancel.
        List<Curve> modelCurves = pickCurves();
        if (modelCurves == null)
        {
          Application.Instance.logMessage("LoadDivisionCmd: User canceled picking of model curves.");
          return Result.Cancelled;
        }

        //Convert curves to loops
        List<CurveLoop> modelCurveLoops = new List<CurveLoop>();
        // Each picked curve becomes its own loop holding one curve; curves are not joined with
        // each other at this step.
        foreach (Curve c in modelCurves)
        {
          CurveLoop loop = new CurveLoop();
          loop.Append(c);
          modelCurveLoops.Add(loop);        
        }

        //Project to face plane
        if (loadFace.IsPlanar())
        {          
          List<CurveLoop> projectedLoops = new List<CurveLoop>();
          foreach (CurveLoop loop in modelCurveLoops)
          {           
            // A single failed projection aborts the whole command rather than dropping just that
            // curve.
            CurveLoop projectedLoop = LoadDivisionUtilities.ProjectToPlane(loop, loadFace.BasePlane);
            if (projectedLoop == null)
            {
              Application.Instance.logWarning("LoadDivisionCmd: Cannot project loop to plane. Exiting.");
              MessageBox.abort(LocalResources.Instance.GetString("FEAX_ALERT_AREA_LOAD_DIVISION_FAILED"));
              return Result.Failed;
            }
              
            projectedLoops.Add(projectedLoop);
            
          }
          modelCurveLoops.Clear();
          modelCurveLoops.AddRange(projectedLoops);
        }

        List<CurveLoop> simpleLoops = new List<CurveLoop>();
        foreach (CurveLoop loop in modelCurveLoops)
        {
          //Split self-intersections into two loops
          try
          {
            // If splitting a loop throws, the exception is only logged and that loop is left out;
            // the other loops still take part in the split.
            simpleLoops.AddRange(LoopSplitter.SplitSelfIntersectingLoop(loop));
          }
          catch (Exception)
          {
            Application.Instance.logWarning("LoadDivisionCmd: Exception while splitting loop with selfintersections");
          }
        }
        modelCurveLoops.Clear();
        modelCurveLoops.AddRange(simpleLoops);


        //Split face and divide load
        List<Face> newFaces = loadFace.Split(modelCurveLoops);

        // The split counts as failed when it returns nothing, or one face with the same number of
        // holes as the original. One face with one more inner loop than the original, as from a
        // closed curve lying inside the load, still passes.
        if (newFaces == null || newFaces.Count == 0 || (newFaces.Count==1 && newFaces.First().InnerLoops.Count == loadFace.InnerLoops.Count))
        {
          Application.Instance.logWarning("LoadDivisionCmd: AreaLoad could not be devided. Exiting.");
          MessageBox.abort(LocalResources.Instance.GetString("FEAX_ALERT_AREA_LOAD_DIVISION_FAILED"));
          // Failure to divide is reported to the user and then returned as Cancelled, not Failed.
          return Result.Cancelled;
        }

        //Open a dialog where the user can choose the starting load case number and load case name
        
        int proposedLoadCaseNumber = getStartLoadcaseNumber(101, newFaces.Count);
        LoadDivisionDlgData data = new LoadDivisionDlgData() { StartLoadCase = proposedLoadCaseNumber, LoadCaseCount = newFaces.Count, LoadCaseNamePrefix = loadCaseName };
        LoadDivisionDlg dlg = new LoadDivisionDlg(data);
        RevitProcess.instance().setMainWindowAsOwner(dlg);
        BrareRio.WPF.WindowPlacingManager.Instance.Manage(dlg);

        // ShowDialog returns a nullable bool, so both false and null count as a cancel.
        if (dlg.ShowDialog() != true)
          return Result.Cancelled;

        // The check runs again because the user may have typed a start number whose range collides
        // with existing load cases.
        int validLoadCaseNumber = getStartLoadcaseNumber((int)data.StartLoadCase, newFaces.Count);
        if (validLoadCaseNumber != (int)data.StartLoadCase)
        {
          ResourceProvider resourceProvider = ResourceMgr.instance().getProvider();
          // Example: a start of 101 with 3 faces gives the range 101 to 103, shown next to the
          // adjusted start; declining the prompt cancels the command.
          int min = (int)data.StartLoadCase;
          int max = min + newFaces.Count - 1;
          if (!MessageBox.question(LocalResources.Instance.GetString("LOAD_DIVISION_START_NUMBER_ADJUSTED_TITLE"),string.Format(LocalResources.Instance.GetString("LOAD_DIVISION_START_NUMBER_ADJUSTED_TEXT"),min,max,validLoadCaseNumber)))
            return Result.Cancelled;
        }

        //Create new AreaLoads and LoadCases for each split face

        //Check LoadCase and LoadCombination names
        string loadCaseNamePrefix = data.LoadCaseNamePrefix;
        loadCaseNamePrefix = loadCaseNamePrefix.Trim();
        // An empty or whitespace prefix is rejected along with clashing names. The check uses the
        // adjusted start number, which the loop below also uses.
        if (string.IsNullOrWhiteSpace(loadCaseNamePrefix) || !checkLoadcaseNames(loadCaseNamePrefix, validLoadCaseNumber, newFaces.Count))
        {
          Application.Instance.logWarning("LoadDivisionCmd: Name of a new LoadCase/LoadCombination already exists. Exiting.");
          MessageBox.abort("LoadDivisionCmd: Name of a new LoadCase/LoadCombination already exists. Exiting.");
          return Result.Cancelled;
        }

        // Single-element arrays left at zero, passed to AreaLoad.Create together with the single
        // force vector.
        int[] ARR = new int[1];
        int[] CIRC = new int[1];
        List<XYZ> forceVectors = new List<XYZ>();
        // Only ForceVector1 is carried over, so each divided load gets the original's first force
        // vector.
        forceVectors.Add(load.ForceVector1);

        // Remembers the first load created; after commit it stands in for all new loads in the
        // visibility check.
        AreaLoad temp = null;
        using (Autodesk.Revit.DB.Transaction t = new Autodesk.Revit.DB.Transaction(RevitDocument))
        {
          // Because the catch below rethrows, an error on any face leaves t uncommitted, and
          // disposing it discards every load created so far.
          t.Start("Dividing load");

          int currentLoadCaseNumber = validLoadCaseNumber;
          foreach (Face face in newFaces)
          {
            using (SubTransaction subT = new SubTransaction(RevitDocument))
            {
              try
              {
                // Face loops are read before the subtransaction starts, so only element creation
                // and parameter writes run inside it.
                var loops = face.GetLoops(true);
                subT.Start();
                AreaLoad divLoad = AreaLoad.Create(RevitDocument, loops, forceVectors, ARR, CIRC, loadType);

                //Set option for projection back to its base
                Parameter projectionPar = divLoad.get_Parameter(BuiltInParameter.AREA_LOAD_PROJECTION_DIRECTION);
                projectionPar.Set(0);	//0=along load direction 1 = project to host elements

                //New LoadCase
                string newLoadCaseName = loadCaseNamePrefix + "_" + currentLoadCaseNumber.ToString();
                LoadCase newLoadCase = LoadCase.Create(RevitDocument, newLoadCaseName, loadCaseNature.Id, loadCaseSubCategoryId);
                Debug.rvt_assert(newLoadCase != null);
                // The number is set explicitly so it equals the name suffix and stays inside the
                // reserved range.
                newLoadCase.Number = currentLoadCaseNumber;

                //Assign divided AreaLoad to the new LoadCase
                Parameter iLoadParameter = divLoad.get_Parameter(BuiltInParameter.AREA_LOAD_CASE_PARAM);
                Debug.rvt_assert(iLoadParameter != null);
                iLoadParameter.Set(newLoadCase.Id);

                // May add the shared parameter to area loads on first use, in a nested
                // subtransaction.
                Parameter divParameter = getLoadDivisionParameter(divLoad);
                if (divParameter != null)
                  divParameter.Set("divided");

                //Save the first AreaLoad to see which AreaLoad is still drawn in the view at the end of the process
                if (temp == null)
                  temp = divLoad;

                // The counter moves on only after a successful commit, so numbers stay consecutive
                // across faces.
                subT.Commit();

                //Increase counter for LoadCase number
                currentLoadCaseNumber++;
              }
              catch
              {
                Debug.rvt_assert(false);
                if (subT.HasStarted())
                  subT.RollBack();
                // Rethrowing sends the error to the outer catch, which returns Failed and leaves
                // the outer transaction uncommitted.
                throw;
              }
            }
          }

          // The picked load is marked as original once every face has been divided.
          Parameter parameter = getLoadDivisionParameter(load);
          if (parameter != null)
            parameter.Set("original");

          // Marking the original and creating all divided loads are committed together as one
          // undoable step.
          t.Commit();
        }

        if (temp != null)
        {
          //Check if the AreaLoads are visible in the current view          
          FilterRule filterRule = ParameterFilterRuleFactory.CreateEqualsRule(new ElementId(BuiltInParameter.ID_PARAM), temp.Id);
          ElementParameterFilter elementParameterFilter = new ElementParameterFilter(filterRule);
          FilteredElementCollector elementCollector = new FilteredElementCollector(revit.View.Document, revit.View.Id).WherePasses(elementParameterFilter);
          bool result = elementCollector.Any();

          if (!result)
          {
            MessageBox.warning(LocalResources.Instance.GetString("WARNING_LOAD_DIVISION_DIVIDED_LOAD_NOT_VISIBLE"));
          }
        }

        return Result.Succeeded;
      }
      catch (Exception ex)
      {
        // The stack trace is appended so the failure message Revit shows carries the location of
        // the error.
        message = ex.Message;
        message += ex.StackTrace;
        return Result.Failed;
      }
    }



    /// <summary>
    /// Lets the user multi-pick model curves only. It returns null on cancel or empty selection.
    /// References that do not resolve to a ModelCurve are skipped, so the list can be shorter than
    /// the selection, and even empty.
    /// </summary>
    private List<Curve> pickCurves()
    {
      SelectionFilterByClass<ModelCurve> selFilter = new SelectionFilterByClass<ModelCurve>();
      IList<Reference> modelCurveRefs = null;
      try
      {
        modelCurveRefs = RevitUIDocument.Selection.PickObjects(ObjectType.Element, selFilter, LocalResources.Instance.GetString("PROMPT_PICK_MODEL_CURVES"));
      }
      catch (Autodesk.Revit.Exceptions.OperationCanceledException)
      {
        return null;
      }
      Debug.rvt_assert(modelCurveRefs != null);
      if (modelCurveRefs == null || !modelCurveRefs.Any())
      {
        return null;
      }

      List<Curve> modelCurves = new List<Curve>();
      foreach (Reference modelCurveRef in modelCurveRefs)
      {
        ModelCurve modelCurve = DocumentHelper.getElement<ModelCurve>(RevitDocument, modelCurveRef);
        if (modelCurve == null)
        {
          Debug.rvt_assert(false);
          continue;
        }
        modelCurves.Add(modelCurve.GeometryCurve);
      }

      return modelCurves;
    }


    /// <summary>
    /// Lets the user pick one area load; returns null when the pick is cancelled or the reference
    /// cannot be resolved.
    /// </summary>
    private AreaLoad pickLoad()
    {
      Reference areaLoadRef = null;
      SelectionFilterByClass<AreaLoad> selFilter = new SelectionFilterByClass<AreaLoad>();
      try
      {
         areaLoadRef = RevitUIDocument.Selection.PickObject(ObjectType.Element, selFilter, LocalResources.Instance.GetString("PROMPT_PICK_AREA_LOAD"));
      }
      catch (Autodesk.Revit.Exceptions.OperationCanceledException)
      {
        return null;
      }
      Debug.rvt_assert(areaLoadRef != null);
      if (areaLoadRef == null)
      {
        return null;
      }

      AreaLoad areaLoad = DocumentHelper.getElement<AreaLoad>(RevitDocument, areaLoadRef);
      Debug.rvt_assert(areaLoad != null);
      return areaLoad;
    }



    /// <summary>
    /// Finds the first start at or above proposal where loadCaseCount consecutive numbers are all
    /// unused. Example: existing {101,102,105}, proposal 101, count 3: 101 and 102 are taken so
    /// start moves to 103; 105 is taken so start moves to 106; 106 to 108 are free, so 106 is
    /// returned. A count of zero returns proposal unchanged.
    /// </summary>
    private int getStartLoadcaseNumber(int proposal, int loadCaseCount)
    {
      SortedSet<int> existingLoadCaseNumbers = new SortedSet<int>();
      FilteredElementCollector collector = new FilteredElementCollector(RevitDocument);
      IList<Element> loadCases = collector.OfClass(typeof(LoadCase)).ToElements();

      foreach (Element element in loadCases)
      {
        // The cast is safe because OfClass already limits the collector to LoadCase elements.
        int number = (element as LoadCase).Number;
        existingLoadCaseNumbers.Add(number);
      }

      int start = proposal;
      int idx = start;
      // When a taken number is hit, the scan restarts just after it with an empty run.
      while (idx - start < loadCaseCount)
      {
        if (existingLoadCaseNumbers.Contains(idx))
        {
          start = idx + 1;
          idx = start;
          continue;
        }
        else
          idx++;
      }
      return start;
    }



    /// <summary>
    /// Returns false as soon as any of the names prefix_start to prefix_(start+count-1) matches an
    /// existing load case or load combination name. Example: "Snow", 106 and 3 check Snow_106,
    /// Snow_107 and Snow_108.
    /// </summary>
    private bool checkLoadcaseNames(string lcNamePrefix, int startLoadCase, int loadCaseCount)
    {
      SortedSet<string> existingNames = new SortedSet<string>();
      FilteredElementCollector collector = new FilteredElementCollector(RevitDocument);
      IList<Element> loadCases = collector.OfClass(typeof(LoadCase)).ToElements();
      IList<Element> loadCombinations = new FilteredElementCollector(RevitDocument).OfClass(typeof(LoadCombination)).ToElements();
      
      List<Element> allLoadCasesAndCombinations = new List<Element>();
      allLoadCasesAndCombinations.AddRange(loadCases);
      allLoadCasesAndCombinations.AddRange(loadCombinations);

      foreach (Element element in allLoadCasesAndCombinations)
      {
        string name = null;

        if (element is LoadCase)
          name = (element as LoadCase).Name;

        if (element is LoadCombination)
          name = (element as LoadCombination).Name;

        if (name != null)
          existingNames.Add(name);
      }

      for (int i = 0; i < loadCaseCount; i++)
      {
        string newName = lcNamePrefix + "_" + (startLoadCase + i).ToString();

        if (existingNames.Contains(newName))
          return false;

      }

      return true;
    }


    /// <summary>
    /// Copies the name, nature and subcategory of the load's load case for the new cases. All out
    /// values are set first, so callers see defaults on any false return; the name is assigned
    /// before the checks and may be set even when false is returned.
    /// </summary>
    private bool readLoadCaseInformation(AreaLoad load, out LoadNature loadCaseNature, out ElementId subCategoryId, out string loadCaseName, out string message)
    {
      loadCaseNature = null;
      subCategoryId = ElementId.InvalidElementId;
      loadCaseName = string.Empty;
      message = string.Empty;

      try
      {

        loadCaseName = load.LoadCaseName;
        ElementId loadCaseNatureId = load.LoadCase.NatureId;
        loadCaseNature = DocumentHelper.getElement<LoadNature>(RevitDocument, loadCaseNatureId);
        if (loadCaseNature == null)
        {
          message = LocalResources.Instance.GetString("FEAX_ALERT_DETERMINE_LOAD_NATURE");
          return false;
        }

        subCategoryId = load.LoadCase.SubcategoryId;
        // An invalid subcategory is treated as missing data, because LoadCase.Create needs a valid
        // one.
        if (subCategoryId == ElementId.InvalidElementId)
        {
          message = LocalResources.Instance.GetString("FEAX_ALERT_DETERMINE_LOAD_CATEGORY");
          return false;

        }
      }
      catch (Exception ex)
      {
        // Any exception while reading is logged and turned into a generic localized message
        // instead of propagating.
        Debug.rvt_assert(false);
        Application.Instance.logError("Failed to determine load case information.", ex);
        message = LocalResources.Instance.GetString("ALERT_UNEXSPECTED_ERROR_OCCURRED");
        return false;
      }

      return true;

    }

    /// <summary>
    /// Makes sure the shared parameter exists for area load instances, adding it in a
    /// SubTransaction. That needs an open transaction, and every call here happens inside one.
    /// </summary>
    private Parameter getLoadDivisionParameter(AreaLoad load)
    {
      SharedParameter loadDivisionSharedParameter = new SharedParameter(RevitDocument, SharedParameter.Parameter.LoadDivision);
      if (!loadDivisionSharedParameter.exists())
      {
        using (SubTransaction t = new SubTransaction(RevitDocument))
        {
          t.Start();
          loadDivisionSharedParameter.addForInstances(BuiltInCategory.OST_AreaLoads);
          t.Commit();
        }
      }
      Parameter loadDivisionParameter = loadDivisionSharedParameter.getElementParameter(load);
      // The assert does not stop a null return, so callers check for null before setting the
      // value.
      Debug.rvt_assert(loadDivisionParameter != null);
      
      return loadDivisionParameter;
    }

    /// <summary>
    /// Resolves references to model curves and projects them onto the load plane only when every
    /// curve is a Line. If any projection fails, the loop stops and the counts differ, so the
    /// unprojected curves come back. Example: with 4 lines and a failure on the third, 2 projected
    /// curves exist, so the original 4 are returned.
    /// </summary>
    private IList<Curve> getModelCurves(IList<Reference> modelCurveRefs, AreaLoad load)
    {

      List<Curve> modelCurves = new List<Curve>();

      #region GET LINES

      foreach (Reference lineRef in modelCurveRefs)
      {
        ModelCurve modelCurve = DocumentHelper.getElement<ModelCurve>(RevitDocument, lineRef);

        if (modelCurve == null)
        {
          Debug.rvt_assert(false);
          continue;
        }
        Curve curve = (modelCurve as CurveElement).GeometryCurve;
        modelCurves.Add(curve);
      }

      #endregion GET LINES

      #region LINES TO PLANE
      bool allLines = true;
      foreach (Curve curve in modelCurves)
      {
        if (!(curve is Line))
          allLines = false;
      }

      List<Curve> projectedCurve = new List<Curve>();

      if (allLines)
      {
        XYZ normal = LoadHelper.getNormalOfAreaLoad(load);
        // The plane passes through the start point of the first curve of the load's first loop,
        // with the load normal.
        XYZ point = load.GetLoops()[0].First().GetEndPoint(0);
        Plane outputPlane = Plane.CreateByNormalAndOrigin(normal, point);

        foreach (Curve curve in modelCurves)
        {
          #region PROJECT
          try
          {
            var v = CurveGeometryHelper.orthoProjectIntoPlane(curve, outputPlane);

            if (v == null)
            {
              Debug.rvt_assert(false);
              Application.Instance.logWarning("LoadDivisionCmd: Failed to project model curve into load plane.");
              break;
            }
            projectedCurve.Add(v);
          }
          catch (Exception ex)
          {
            Debug.rvt_assert(false);
            Application.Instance.logError("LoadDivisionCmd: Failed to project model curve into load plane.", ex);
            break;
          }

          #endregion PROJECT

        }
      }



      bool usedProjection = projectedCurve.Count == modelCurves.Count;

      if (!usedProjection)
        return modelCurves;
      else
        return projectedCurve;

      #endregion LINES TO PLANE
    }

    /// <summary>
    /// Each cycle entry pairs a curve with two parameters; they are ordered before MakeBound, so
    /// (0.8, 0.2) bounds the clone to 0.2 to 0.8. Zero-length segments are skipped. If the pieces
    /// do not join into a loop, the thrown ArgumentException is caught per cycle in subExecuteOld,
    /// which skips that cycle.
    /// </summary>
    private CurveLoop createLoadBoundaries(List<KeyValuePair<Curve, KeyValuePair<double, double>>> cycle)
    {

      List<Curve> boundaries = new List<Curve>();

      foreach (var cutCurveElem in cycle)
      {
        //create boundary
        Curve baseCurve = cutCurveElem.Key;
        KeyValuePair<double, double> curveParameters = cutCurveElem.Value;

        double lBound = Math.Min(curveParameters.Key, curveParameters.Value);
        double rBound = Math.Max(curveParameters.Key, curveParameters.Value);

        Debug.rvt_assert(!BrareRio.Utils.Math.isEqual(lBound, rBound), "Curve segment has zero length.");

        if (!BrareRio.Utils.Math.isEqual(lBound, rBound))
        {
          Curve boundary = baseCurve.Clone();
          boundary.MakeBound(lBound, rBound);
          boundaries.Add(boundary);
        }
      }

      CurveLoop cl = CurveGeometryHelper.toCurveLoop(boundaries);
      if (cl == null)
        throw new ArgumentException("Loading pattern does not form a closed loop");

      return cl;
    }

    /// <summary>
    /// Discard this loop if it is the original area load cycle
    /// </summary>
    private bool isOuterBoundsAndDiscard(CurveLoop boundary, List<Curve> originalBoundary)
    {

      // Returns true as soon as one curve fails isCurveInPlanarRegion against the original largest
      // loop at tolerance 1e-08; false only when every curve passes.
      foreach (Curve curve in boundary)
      {
        if (!CurveGeometryHelper.isCurveInPlanarRegion(curve, originalBoundary, null, 1e-08))
          return true;
      }

      return false;
    }


    #region REVIT PASS THROUGH

    /// <summary>
    /// Shows the dialog before any picking, then builds a graph from the load's largest loop plus
    /// the picked curves and creates one load per elementary cycle. Names use the original load
    /// case name, and a failing cycle is skipped instead of aborting.
    /// </summary>
    private Autodesk.Revit.UI.Result subExecuteOld(ExternalCommandData revit, ref string message, ElementSet elements)
    {
      try
      {
        #region USER CANCEL
        LoadDivisionDlgData data = new LoadDivisionDlgData() { StartLoadCase = 101 };
        LoadDivisionDlg dlg = new LoadDivisionDlg(data);
        RevitProcess.instance().setMainWindowAsOwner(dlg);
        BrareRio.WPF.WindowPlacingManager.Instance.Manage(dlg);

        if (dlg.ShowDialog() != true)
          return Result.Cancelled;
        #endregion //USER CANCEL


        #region PICK LOAD
        AreaLoad load = pickLoad();
        if (load == null)
        {
          Application.Instance.logMessage("LoadDivisionCmd: User canceled picking of load.");
          return Result.Cancelled;
        }
        #endregion //PICK LOAD


        #region LOAD CASE INFORMATION

        LoadNature loadCaseNature;
        ElementId loadCaseSubCategoryId;
        string loadCaseName = string.Empty;
        if (!readLoadCaseInformation(load, out loadCaseNature, out loadCaseSubCategoryId, out loadCaseName, out message))
          return Result.Failed;

        AreaLoadType loadType = DocumentHelper.getElement<AreaLoadType>(RevitDocument, load.GetTypeId());
        if (loadType == null)
        {
          Debug.rvt_assert(false);
          return Result.Failed;
        }

        #endregion //LOAD CASE INFORMATION



        // The largest loop goes into both lists: one feeds the cycle search, the other is kept for
        // the discard test.
        List<Curve> loadingPatternBoundaries = new List<Curve>();
        CurveArrArray loopArray = LoadHelper.extractAndReorderLoops(load);
        CurveArray largestLoop = GeometryHelper.determineLargestAreaLoop(loopArray);
        
        List<Curve> originalBoundingLoop = new List<Curve>();
        foreach (Curve c in largestLoop)
        {
          loadingPatternBoundaries.Add(c);
          originalBoundingLoop.Add(c);
        }

        #region PICK MODEL LINES

        // get model lines
        SelectionFilterByClass<ModelCurve> selFilter = new SelectionFilterByClass<ModelCurve>();
        IList<Reference> modelCurveRefs = null;
        try
        {
          modelCurveRefs = RevitUIDocument.Selection.PickObjects(ObjectType.Element, selFilter, LocalResources.Instance.GetString("PROMPT_PICK_MODEL_CURVES"));
        }
        catch (Autodesk.Revit.Exceptions.OperationCanceledException)
        {
          Application.Instance.logMessage("LoadDivisionCmd: User canceled picking of model curves.");
          return Result.Cancelled;
        }
        Debug.rvt_assert(modelCurveRefs != null);
        if (modelCurveRefs == null)
          return Result.Failed;
        // An empty selection returns Failed here, where the active path treats it as a cancel.
        if (modelCurveRefs.Count <= 0)
          return Result.Failed;

        IList<Curve> modelCurves = getModelCurves(modelCurveRefs, load);
        loadingPatternBoundaries.AddRange(modelCurves);
        #endregion //PICK MODEL LINES

        # region CALCULATE MODEL LINE INTERSECTIONS

        IList<List<KeyValuePair<Curve, KeyValuePair<double, double>>>> resultCycles =
            BrareRio.Utils.GraphHelper.findElementaryCycles(loadingPatternBoundaries);

        // At least two cycles are required before any load is created.
        if (resultCycles.Count <= 1)
        {
          Application.Instance.logWarning("LoadDivisionCmd: No elementary cycles found. Exiting.");
          MessageBox.abort(LocalResources.Instance.GetString("FEAX_ALERT_AREA_LOAD_DIVISION_FAILED"));
          return Result.Cancelled;

          #endregion CALCULATE MODEL LINE INTERSECTIONS
        }

        #region CHECK LOADNAMES, LOADTYPES and LOADNUMBERS

        // The range is reserved for every cycle found, including cycles later discarded, so fewer
        // numbers than reserved may be used.
        int number = getStartLoadcaseNumber((int)data.StartLoadCase, resultCycles.Count);
        if (number != (int)data.StartLoadCase)
        {

          ResourceProvider resourcProvider = ResourceMgr.instance().getProvider();
          int min = (int)data.StartLoadCase;
          int max = min + resultCycles.Count - 1;

          if (!MessageBox.question(LocalResources.Instance.GetString("LOAD_DIVISION_START_NUMBER_ADJUSTED_TITLE"), string.Format(LocalResources.Instance.GetString("LOAD_DIVISION_START_NUMBER_ADJUSTED_TEXT"),min,max,number)))
          {
            return Result.Cancelled;
          }
        }

        #endregion CHECK LOADNAMES, LOADTYPES and LOADNUMBERS

        #region PROCESSING

        // preparation to create area load caused by the dividing process
        int[] ARR = new int[1];
        int[] CIRC = new int[1];

        List<XYZ> forceVectors = new List<XYZ>();

        #region FORCES

        forceVectors.Add(load.ForceVector1);

        #endregion //FORCES


        using (Autodesk.Revit.DB.Transaction t = new Autodesk.Revit.DB.Transaction(RevitDocument))
        {
          t.Start("Dividing load");


          int currentLoadCaseNumber = number;

          foreach (var cycle in resultCycles)
          {
            using (SubTransaction subT = new SubTransaction(RevitDocument))
            {
              try
              {
                CurveLoop loop = createLoadBoundaries(cycle);
                // A discarded cycle is skipped before its subtransaction starts, and the load case
                // number does not advance.
                if (isOuterBoundsAndDiscard(loop, originalBoundingLoop))
                  continue;

                subT.Start();

                //Create the area load
                List<CurveLoop> loops = new List<CurveLoop>(1) { loop };
                AreaLoad newAreaLoad = AreaLoad.Create(RevitDocument, loops, forceVectors, ARR, CIRC, loadType);
                // A null load rolls back only this subtransaction and moves on to the next cycle.
                if (newAreaLoad == null)
                {
                  subT.RollBack();
                  continue;
                }

                //Set option for projection back to its base
                Parameter projectionPar = newAreaLoad.get_Parameter(BuiltInParameter.AREA_LOAD_PROJECTION_DIRECTION);
                projectionPar.Set(0);

                //New LoadCase
                string newLoadCaseName = loadCaseName + "_" + currentLoadCaseNumber.ToString();
                LoadCase newLoadCase = LoadCase.Create(RevitDocument, newLoadCaseName, loadCaseNature.Id, loadCaseSubCategoryId);
                Debug.rvt_assert(newLoadCase != null);
                newLoadCase.Number = currentLoadCaseNumber;

                //Assign divided AreaLoad to the new LoadCase
                Parameter iLoadParameter = newAreaLoad.get_Parameter(BuiltInParameter.AREA_LOAD_CASE_PARAM);
                Debug.rvt_assert(iLoadParameter != null);
                iLoadParameter.Set(newLoadCase.Id);

                Parameter divParameter = getLoadDivisionParameter(newAreaLoad);
                if (divParameter != null)
                  divParameter.Set("divided");

                subT.Commit();

                //Increase counter for LoadCase number
                currentLoadCaseNumber++;
              }
              catch
              {
                Debug.rvt_assert(false);
                if (subT.HasStarted())
                  subT.RollBack();

                // Errors skip just this cycle; the number is not advanced, so the next load reuses
                // it.
                continue;
              }


            }
          }

          Parameter parameter = getLoadDivisionParameter(load);
          if (parameter != null)
            parameter.Set("original");

          t.Commit();

          // Returns from inside the using block after commit, so disposal happens on an already
          // committed transaction.
          return Result.Succeeded;
        }

        #endregion //PROCESSING
      }
      catch (Exception ex)
      {
        message = ex.Message;
        message += ex.StackTrace;
        return Result.Failed;
      }
    }
    #endregion //REVIT PASS THROUGH
  }
}
