using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System.Windows.Media;
using BrareRio.WPF;
using Autodesk.Revit.UI.Events;
using BrareRio.Analysis.Properties;
using BrareRio.DBUtils;
using Transaction = Autodesk.Revit.DB.Transaction;
using BrareRio.Revit.Supplements;
using static BrareRio.Revit.Supplements.FailureHandler;
using Autodesk.Revit.Attributes;
using System.Diagnostics;
using BrareRio.Threading;

namespace BrareRio.Analysis
{
    [TransactionAttribute(TransactionMode.Manual)]
    class StructuralPropertiesEdgeReleaseCmd : AnalysisCommand
    {
        /// <summary>
        /// Information about the position and size of the properties dialog
        /// </summary>
        private static double winxpos = 150;
        private static double winypos = 100;
        private static double winwidth = 300;
        private static double winheight = 420;
        private static bool firstcall = true;

        private Category auxLineHingedCategory;
        private Category auxLineRegidCategory;
        private Category auxLineFreeCategory;
        private Category auxLineCustomCategory;

        /// <summary>
        /// Gives the appropriate graphics style for the given hinge condition
        /// </summary>
        /// <param name="hingecondition"></param>
        /// <returns></returns>
        private GraphicsStyle GetCurveStyleByHingeCondition(int hingecondition)
        {
            // Hinge condition 0 uses the rigid style, 7 the hinged style, 63 the all-released
            // style, and any other value the custom style.
            if (hingecondition == 0)
                return this.auxLineRegidCategory.GetGraphicsStyle(GraphicsStyleType.Projection);
            else if (hingecondition == 7)
                return this.auxLineHingedCategory.GetGraphicsStyle(GraphicsStyleType.Projection);
            else if (hingecondition == 63)
                return this.auxLineFreeCategory.GetGraphicsStyle(GraphicsStyleType.Projection);
            return this.auxLineCustomCategory.GetGraphicsStyle(GraphicsStyleType.Projection);
        }

        /// <summary>
        /// Gets the structural properties via a dialog and assigns these to the selected 
        /// elements.
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        protected override Autodesk.Revit.UI.Result subExecute(ExternalCommandData cmdData,
                                                               ref string message,
                                                               ElementSet elements)
        {

#region Trying to find the title bar of Revit
            /// Get current Position of Revit Window
            if (firstcall)
            {
                BrareRio.WPF.ResolutionAdapter resAdapter = BrareRio.WPF.ResolutionAdapter.Instance;
                if ((resAdapter.DpiX > 0) && (resAdapter.DpiY > 0))
                {
                    // MainWindowExtents are in device pixels, while WPF positions are in 96-dpi
                    // units. For example, Left = 1920 at 144 dpi adds 1920 × 96/144 = 1280. This
                    // runs only on the first call, because the position is kept in static fields
                    // afterwards.
                    winxpos += ((double)cmdData.Application.MainWindowExtents.Left)  * (96.0 / (double)resAdapter.DpiX);
                    winypos += ((double)cmdData.Application.MainWindowExtents.Top)   * (96.0 / (double)resAdapter.DpiY);
                }
                firstcall = false;
            }
#endregion

            // Find Revit Document and Active View
            UIApplication uiapp = cmdData.Application;
            Document revitdoc = uiapp.ActiveUIDocument.Document;
            View view = uiapp.ActiveUIDocument.ActiveGraphicalView;

            // Determine the view to be used for visibility checks
            View visCtrlView = view;
            // When a view template is applied, visibility is governed by the template, so all
            // visibility reads and writes go to the template view.
            if (view.ViewTemplateId != ElementId.InvalidElementId)
            {
                visCtrlView = (revitdoc.GetElement(view.ViewTemplateId) as View);
            }

            // Somethings gone wrong. Pass this to Revit, so it's forgotten as fast as possible.
            if (visCtrlView == null)
            {
                return Autodesk.Revit.UI.Result.Failed;
            }

            //find or create Graphics styles
            try
            {
                // The categories are cached on the command instance. They are looked up, or
                // created, only while the field is still null.
                if (this.auxLineHingedCategory == null)
                {
                    this.auxLineHingedCategory = CategoryHelper.GetLineCategory(Resources.AuxLineHingedStyleName,
                                                                                Resources.AuxLineHingedColor(),
                                                                                6,
                                                                                revitdoc);
                }
                if (this.auxLineRegidCategory == null)
                {
                    this.auxLineRegidCategory = CategoryHelper.GetLineCategory(Resources.AuxLineRegidStyleName,
                                                                               Resources.AuxLineRegidColor(),
                                                                               6,
                                                                               revitdoc);
                }
                if (this.auxLineFreeCategory == null)
                {
                    this.auxLineFreeCategory = CategoryHelper.GetLineCategory(Resources.AuxLineAllReleasedStyleName,
                                                                              Resources.AuxLineAllReleasedColor(),
                                                                              6,
                                                                              revitdoc);
                }
                if (this.auxLineCustomCategory == null)
                {
                    this.auxLineCustomCategory = CategoryHelper.GetLineCategory(Resources.AuxLineCustomReleasesStyleName,
                                                                                Resources.AuxLineCustomReleasesColor(),
                                                                                6,
                                                                                revitdoc);
                }
            }
            catch (Exception e)
            {
                message = e.ToString();
                return Autodesk.Revit.UI.Result.Failed;
            }

            // determine which elements should have their edge properties modified
            // if AnalyticalModelCategories are hidden we can skip this command
            if (visCtrlView.AreAnalyticalModelCategoriesHidden)
            {
                MessageBox.notification("STR_ERROR_MESSAGE", "ANALYTICAL_MODEL_CATEGORIES_HIDDEN_INVIEW");
                return Autodesk.Revit.UI.Result.Failed;
            }

            // Find out the if all category is hidden
            bool noCategoriesHidden = visCtrlView.AreModelCategoriesHidden;
            List<Category> categoriesTurnedOff = new List<Category>();
            // Find out if the lines are visible
            Category aall = Category.GetCategory(revitdoc, BuiltInCategory.OST_Lines);
            bool allaeHidden = !aall.get_Visible(visCtrlView);
            List<bool> subcategoryVisibility = null;

            using (Transaction vminnit = new Transaction(revitdoc))
            {
                if (vminnit.Start("AnalysisEdgeVisibility") == TransactionStatus.Started)
                {
                    // When the view reports model categories as hidden, the global switch is
                    // turned off and every visible parent model category except Lines is hidden
                    // one by one. The result is that only lines show. Each category turned off is
                    // recorded, so the cleanup shows exactly those again.
                    if (noCategoriesHidden == true)
                    {
                        // Make all parent categories invisible, but lines
                        visCtrlView.AreModelCategoriesHidden = false;
                        var catEnumerator = revitdoc.Settings.Categories.GetEnumerator();
                        List<Category> modelCatList = new List<Category>();
                        //Copy all the cathegories to a list, so we are able to remove elements without altering the enumerator
                        while (catEnumerator.MoveNext())
                        {
                            if ((catEnumerator.Current as Category).CategoryType == Autodesk.Revit.DB.CategoryType.Model)
                            {
                                modelCatList.Add(catEnumerator.Current as Category);
                            }
                        }
                        foreach (Category en in modelCatList)
                        {
                            //Only parent categories
                            if (en.Parent == null)
                            {
                                //remember hosts
                                if (aall.Id != en.Id)
                                {
                                    if (en.get_Visible(visCtrlView) == true
                                    && en.get_AllowsVisibilityControl(visCtrlView) == true)
                                    {
                                        en.set_Visible(visCtrlView, false);
                                        categoriesTurnedOff.Add(en);
                                    }
                                }
                                //else do nothing, we want lines visible
                            }
                        }
                    }
                    // When Lines were hidden, the category is shown but every controllable
                    // subcategory is hidden. The four aux line subcategories are then re-enabled
                    // below, so only the temporary lines appear.
                    if (allaeHidden == true)
                    {
                        aall.set_Visible(visCtrlView,true);

                        // Save state of each subcategory, so we can rever it afterwards
                        subcategoryVisibility = new List<bool>(aall.SubCategories.Size);
                        foreach(Category cat in aall.SubCategories)
                        {
                            if(cat.get_AllowsVisibilityControl(visCtrlView))
                            {
                                bool subcatvisible = cat.get_Visible(visCtrlView);
                                subcategoryVisibility.Add(subcatvisible);
                                if (subcatvisible == true)
                                {
                                    cat.set_Visible(visCtrlView, false);
                                }
                            }
                        }
                    }
                    // Lines are visible for sure now
                    // We need to check if our subcategories are too
                    Category lineHingedCategory = aall.SubCategories[Resources.AuxLineHingedStyleName];
                    if (lineHingedCategory != null)
                    {
                        if (!lineHingedCategory.get_Visible(visCtrlView))
                        {
                            lineHingedCategory.set_Visible(visCtrlView, true);
                        }
                    }
                    Category lineRegidCategory = aall.SubCategories[Resources.AuxLineRegidStyleName];
                    if (lineRegidCategory != null)
                    {
                        if (!lineRegidCategory.get_Visible(visCtrlView))
                        {
                            lineRegidCategory.set_Visible(visCtrlView, true);
                        }
                    }
                    Category lineAllReleasedCategory = aall.SubCategories[Resources.AuxLineAllReleasedStyleName];
                    if (lineAllReleasedCategory != null)
                    {
                        if (!lineAllReleasedCategory.get_Visible(visCtrlView))
                        {
                            lineAllReleasedCategory.set_Visible(visCtrlView, true);
                        }
                    }
                    Category lineCustomReleasesCategory = aall.SubCategories[Resources.AuxLineCustomReleasesStyleName];
                    if (lineCustomReleasesCategory != null)
                    {
                        if (!lineCustomReleasesCategory.get_Visible(visCtrlView))
                        {
                            lineCustomReleasesCategory.set_Visible(visCtrlView, true);
                        }
                    }
                    vminnit.Commit();
                }
            }

            // Save the Number of elements in the document before doing anything
            int numOfElements = (from e in new FilteredElementCollector(revitdoc, (view as Element).Id).OfCategory(BuiltInCategory.OST_Lines) select e).Count();

            // Creating dictionary for aux line and put the inpur parameter in order
            // of name, the [0] will have the name of selected element and [1][2]
            // will store input parameter values (String, nodeOffsets)
            Dictionary<ElementId, Tuple<string, ESAreaEdgeProperties>> auxModelCurvesDictionary =
                    new Dictionary<ElementId, Tuple<string, ESAreaEdgeProperties>>();

            // Add Aux lines
            PropertyManager propMgr = new PropertyManager(revitdoc);

            Transaction transaction = null;

            Result result = Autodesk.Revit.UI.Result.Failed;

            // Disable messagebox for temporary Transactions
            // we expect warnings!
            FailureHandler.PushMessages();
            bool failedtochangeproperty = false;

            try
            {
                // Put all modifications of the elements in a transaction
                transaction = new Transaction(revitdoc);
                if (transaction.Start(Resources.CreateAuxLineTransactionName) == TransactionStatus.Started)
                {
                    /*update selection*/
                    ICollection<ElementId> selectionElements = uiapp.ActiveUIDocument.Selection.GetElementIds();

                    ICollection<Element> elementCollector = null;

                    if (selectionElements.Count > 0)
                    {
                        /**
                         * Edit the selected elements 
                         */
                        elementCollector = new List<Element>(selectionElements.Count);

                        foreach (ElementId id in selectionElements)
                        {
                            var selectedElement = base.RevitDocument.GetElement(id);
                            if (selectedElement != null)
                            {
                                // A selected analytical surface is used directly. Any other
                                // element is replaced by its analytical model, but only if that
                                // model is a surface. Duplicate picks are not filtered.
                                if (selectedElement is AnalyticalModelSurface)
                                {
                                    elementCollector.Add(selectedElement);
                                    continue;
                                }
                                var parentElement = selectedElement.GetAnalyticalModel();
                                if (parentElement != null && parentElement is AnalyticalModelSurface)
                                {
                                    elementCollector.Add(parentElement);    
                                }
                            }
                        }
                    }

                    // If nothing usable was selected, every analytical surface in the active view
                    // is processed.
                    if (elementCollector == null || elementCollector.Count == 0)
                    {
                        // no selection or no analytical model in selection so fall back to all analytical surfaces in view
                        elementCollector = new FilteredElementCollector(revitdoc, (view as Element).Id).OfClass(typeof(AnalyticalModelSurface)).ToElements();
                    }

                    /**
                     * Sets the FailureHandler to ignore Inaccuracies in Revit, since some
                     * element are not supported by the Dialog of edge release properties.
                     */
                    FailureHandlingOptions failHandlingOptions = transaction.GetFailureHandlingOptions();
                    // The inaccuracy warnings raised while creating curves on unsupported geometry
                    // are suppressed for this transaction only.
                    failHandlingOptions.SetFailuresPreprocessor(new InaccuraciesWarningSwallower());
                    transaction.SetFailureHandlingOptions(failHandlingOptions);

                    bool failedToCreateAuxLine = false;
                    int elementsEdited = 0;

                    // Iterate through every element in elementCollevtor 
                    // and find out it's properties
                    foreach (Element el in elementCollector)
                    {
                        // Elements that are not analytical models, or that have no area
                        // properties, are reported and skipped. The loop goes on with the rest.
                        if (!(el is AnalyticalModel))
                        {
                            Debug.rvt_assert(false, "Element is not of type Analytical Model");
                            FailureHandler.AddMessage(FailureCode.AmbiguousPropertiesSettings, el.Id, "Element is not of type Analytical Model");
                            continue;
                        }

                        ESAreaProperties ap = propMgr.getProperties(el) as ESAreaProperties;
                        if (ap == null)
                        {
                            Debug.rvt_assert(false, "Element has no Analytical Properties");
                            FailureHandler.AddMessage(FailureCode.AmbiguousPropertiesSettings, el.Id, "Element has no Analytical Properties");
                            continue;
                        }

                        // Find the Element's GeometryReference in PROJECTION && line segments
                        Options geomOptions = new Options
                        {
                            ComputeReferences = true,
                            DetailLevel = ViewDetailLevel.Fine
                        };

                        // Do not have to calculate aux line if it's impossible to graphically 
                        // display the hinge condition
                        bool skipElement = false;

                        // Drawing the new Element properties using Geometry element of the selected element
                        // every solid of element's geometry
                        GeometryElement geomElem = el.get_Geometry(geomOptions);
                        foreach (GeometryObject geomSolid in geomElem)
                        {
                            Solid solid = geomSolid as Solid;
                            if (solid == null)
                                continue;

                            // For each face of Solid
                            foreach (Face solidFaces in solid.Faces)
                            {
                                //dictionary for all edges in a Face, it will be provided to faces 
                                //if there are available edges found. These edges will be stored in
                                //a dictionary providing the start points of edges as "Unique identifier"
                                Dictionary<string, Tuple<XYZ, ESAreaEdgeProperties>> validEdges =
                                    new Dictionary<string, Tuple<XYZ, ESAreaEdgeProperties>>();

                                // Get all EdgeLoops
                                foreach (EdgeArray edgeLoop in solidFaces.EdgeLoops)
                                {
                                    // Get all the edges in face
                                    foreach (Edge edgeInFace in edgeLoop)
                                    {
                                        // Get the curve from edges
                                        Autodesk.Revit.DB.Curve curve = edgeInFace.AsCurve();

                                        // Display the hinge condition at the Start Points of cures
                                        // Unidentified geometry for Curve in case we implemented all constructors
                                        XYZ startPoint = curve?.GetEndPoint(0);
                                        if (startPoint == null)
                                        {
                                            Debug.rvt_assert(false, "Unhandled curve in edge loop");
                                            continue;
                                        }

                                        // The stable reference string is the edge identity. The
                                        // same strings are used as the keys of ap.edges, which is
                                        // how stored properties are matched to edges below.
                                        string identifiedKey = edgeInFace.Reference.ConvertToStableRepresentation(revitdoc);
                                        // The same edge appearing twice on one face means the
                                        // geometry cannot be mapped one-to-one. The whole element
                                        // is then reported and skipped, and the break cascades out
                                        // of the edge, loop, face and solid iterations.
                                        if (validEdges.ContainsKey(identifiedKey))
                                        {
                                            Application.Instance.logError(string.Format("Edge release modification not possible for element \"{0}\"", el.Id.IntegerValue));
                                            List<ElementId> unsupportedIds = new List<ElementId>();
                                            unsupportedIds.Add((el as AnalyticalModel).GetElementId());
                                            unsupportedIds.Add(el.Id);
                                            FailureHandler.AddMessage(FailureCode.AmbiguousPropertiesSettings, unsupportedIds, LocalResources.Instance.GetString("FEAX_ALERT_UNSUPPORTED_GEOMETRY"));
                                            skipElement = true;
                                            break;
                                        }
                                        // The properties are filled in below.
                                        validEdges.Add(identifiedKey, new Tuple<XYZ, ESAreaEdgeProperties>(startPoint, new ESAreaEdgeProperties()));
                                    } // foreach (Edge edgeInFace in edgeLoop)

                                    if (skipElement)
                                    {
                                        break;
                                    }
                                } // foreach(EdgeArray edgeLoop in solidFaces.EdgeLoops)

                                if (skipElement)
                                {
                                    break;
                                }

                                // replace tuple entries for edges of the current analytical element
                                if (ap != null)
                                {
                                    Tuple<XYZ, ESAreaEdgeProperties> tmp;
                                    // Only edges that exist on the current face take over stored
                                    // properties. Stored keys for other faces are ignored here.
                                    foreach (KeyValuePair<string, ESAreaEdgeProperties> pair in ap.edges)
                                    {
                                        if (validEdges.TryGetValue(pair.Key, out tmp))
                                        {
                                            validEdges[pair.Key] = new Tuple<XYZ, ESAreaEdgeProperties>(tmp.Item1, pair.Value);
                                        }
                                    }
                                }

                                // Create a CurveLoop at the given length of aux line from the element
                                // (the assumption is that the analytical elements only have planar or
                                //  cylindrical faces and that the inner curve loops are only holes or
                                //  cylindrical rings in the geometry)
                                if (solidFaces is CylindricalFace)
                                {
                                    PrepareCylindricalFace(revitdoc, solidFaces, Resources.AuxLineOffet, validEdges, auxModelCurvesDictionary);
                                }
                                else if (solidFaces is PlanarFace)
                                {
                                    // The flag is overwritten on every planar or unsupported face
                                    // but not on cylindrical ones, so its final value reflects the
                                    // last such face. Each failing face is reported on its own
                                    // just below.
                                    failedToCreateAuxLine = !PreparePlaneFace(revitdoc, solidFaces, Resources.AuxLineOffet, validEdges, auxModelCurvesDictionary);
                                }
                                else
                                {
                                    failedToCreateAuxLine = true;
                                }

                                if (failedToCreateAuxLine)
                                {
                                    List<ElementId> failedIds = new List<ElementId>();
                                    failedIds.Add((el as AnalyticalModel).GetElementId());
                                    failedIds.Add(el.Id);
                                    FailureHandler.AddMessage(FailureCode.AmbiguousPropertiesSettings, failedIds, LocalResources.Instance.GetString("FEAX_ALERT_UNSUPPORTED_GEOMETRY"));
                                }
                            }

                            if (skipElement)
                            {
                                break;
                            }
                        } // EdgeLoop feeding, (coloring) of faces

                        // Prepare to select model curve
                        if (!skipElement)
                        {
                            // Only elements that were not skipped count. If the count is zero, the
                            // transaction is rolled back and no aux lines remain.
                            elementsEdited++;
                        }
                    }

                    // In Line-Curveloop-case, offset can fail when curve loop consists only of one curve. For this case you need
                    // either a new creation method or don't allow single line analytical elements in model at all. In Structure context this would
                    // be the case for restrained slabs and Eigenplattensteifigkeit plates
                    // All other faces would need a multiline or arc curve loops
                    Debug.rvt_assert(!failedToCreateAuxLine, "Some creations of CurveLoop with offset failed!");

                    // Any collected message, including ones from skipped elements, triggers the
                    // warning. Choosing anything but continue sets the count of edited elements to
                    // zero, so the aux lines are rolled back and the messages are shown at the
                    // end.
                    if (FailureHandler.CountMessages() > 0)
                    {
                        var result2 = ShowEdgeReleasesImpossibleWarning();
                        if (!(result2 == true))
                        {
                            // set variable to show the errors to the user afterwards
                            failedtochangeproperty = true;
                            // Preview wanted or ignore warning wanted
                            // cleanup transaction and remove temporary lines
                            elementsEdited = 0;
                        }
                    }

                    // remove temporary lines 
                    // All the bugged things are not in this dictionary - so they won't be deleted
                    if (0 < elementsEdited && transaction.Commit() == TransactionStatus.Committed)
                    {
                        int intermediateNumOfElements = (from e in
                                                             new FilteredElementCollector(revitdoc, (view as Element).Id)
                                                         .OfCategory(BuiltInCategory.OST_Lines)
                                                         select e).Count();


                        // If the line count did not grow, none of the created aux lines are
                        // visible in this view, so picking would be pointless and only a notice is
                        // shown.
                        if (intermediateNumOfElements > numOfElements)
                        {
                            #region do
                            UIDocument ui = uiapp.ActiveUIDocument;

                            //continue selecting until no more Support Lines are selected, or the selection was escaped
                            ISelectionFilter sf = new HingeEdgeReleasesFilter();
                            IList<Reference> selectedLines = null;
                            bool again = false;

                            try
                           {
                                //loop until user escapes, by pressing cancel the loop will end as well
                                //(because if the selection is cancelled, later methods break up the function/method
                                //and makes the method not to loop to the "do" (See exception for this reason below)
                                do
                                {
                                    // PickObjects throws OperationCanceledException on Escape, and
                                    // the catch below handles that as a normal end of the loop.
                                    selectedLines = ui.Selection.PickObjects(ObjectType.Element, sf, LocalResources.Instance.GetString("PROMPT_PICK_MODEL_CURVES"));

                                    //if no support lines were selected the selection ends
                                    if (selectedLines.Count == 0)
                                        break;

                                    /*
                                    * Prepare Dialog for Edge Releases and Support Conditions
                                    */
                                    Tuple<string, ESAreaEdgeProperties> n;
                                    // The merged values start as null and are seeded from the
                                    // first picked line that has a dictionary entry. Picks not
                                    // present in the dictionary are ignored.
                                    int[] commonreleases = null;
                                    double[] commonspringcoeff = null;
                                    foreach (Reference r in selectedLines)
                                    {
                                        if (auxModelCurvesDictionary.TryGetValue(r.ElementId, out n))
                                        {
                                            if (commonreleases == null)
                                            {
                                                commonreleases = n.Item2.HingeConditionToArray();
                                            }
                                            else
                                            {
                                                // We have a set of values. If we don't find a difference, we fill the common released.
                                                int[] crtmp = n.Item2.HingeConditionToArray();
                                                for (int index = 0, indexv = commonreleases.Length; index < indexv; index++)
                                                {
                                                    if (crtmp[index] != commonreleases[index])
                                                    {
                                                        // A value of -1 marks a release position where the
                                                        // picked lines disagree; the dialog receives -1 for
                                                        // "mixed". For example, releases [1,0,1] and [1,1,1]
                                                        // merge to [1,-1,1].
                                                        commonreleases[index] = -1;
                                                    }
                                                }
                                            }
                                            if (commonspringcoeff == null)
                                            {
                                                commonspringcoeff = n.Item2.SpringCoefficientToArray();
                                            }
                                            else
                                            {
                                                // We have a set of values. If we don't find a difference, we fill the common coefficients.
                                                double[] cstmp = n.Item2.SpringCoefficientToArray();
                                                for (int index = 0, indexv = cstmp.Length; index < indexv; index++)
                                                {
                                                    // Spring coefficients count as equal within 1e-7, so
                                                    // rounding noise does not mark them as mixed. A
                                                    // differing position is set to -1, which works the
                                                    // same way as in the release array.
                                                    if (Math.Abs(cstmp[index] - commonspringcoeff[index]) > 0.0000001)
                                                    {
                                                        commonspringcoeff[index] = -1;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    DocumentUnitHelper.DockDocument(revitdoc);

                                    bool? dialog = ShowEdgeReleaseDialog(commonreleases, commonspringcoeff, out again, out int[] newProperties, out double[] newCoefficients);

                                    if (dialog.HasValue && dialog.Value)
                                    {
                                        // The release and coefficient arrays are indexed together
                                        // below, so their lengths have to match.
                                        if (newProperties.Count() != newCoefficients.Count())
                                        {
                                            throw new Exception("Data error in edge release properties");
                                        }

                                        bool changed = false;

                                        // The loop walks the merged arrays from the picked lines.
                                        // If nothing differs from what was shown in the dialog, no
                                        // transaction is opened and the document stays unchanged.
                                        for (int i = 0; i < commonreleases.Length; i++)
                                        {
                                            if ((commonreleases[i] != newProperties[i]) ||
                                                (Math.Abs(commonspringcoeff[i] - newCoefficients[i]) > 0.0000001))
                                            {
                                                changed = true;
                                                break;
                                            }
                                        }

                                        // The same Transaction object is restarted for each edit.
                                        // Each round commits on its own, so the edits stay even
                                        // when later cleanup fails.
                                        if (changed && transaction.Start() == TransactionStatus.Started)
                                        {
                                            foreach (Reference re in selectedLines)
                                            {
                                                if (auxModelCurvesDictionary.TryGetValue(re.ElementId, out n))
                                                {
                                                    int[] oldvalues = n.Item2.HingeConditionToArray();
                                                  
                                                    for (int index = 0, indexv = newProperties.Length; index < indexv; index++)
                                                    {
                                                        // Only non-negative dialog values overwrite the
                                                        // stored ones, so a position left at -1 ("mixed")
                                                        // keeps each line's own release value.
                                                        if (newProperties[index] >= 0)
                                                            oldvalues[index] = newProperties[index];
                                                    }

                                                    n.Item2.HingeConditionFromArray(oldvalues);

                                                    // The entry is written back through the dictionary,
                                                    // so later picks of the same line in this session
                                                    // start from the edited values.
                                                    auxModelCurvesDictionary[re.ElementId].Item2.HingeCondition = n.Item2.HingeCondition;
                                                    // Spring coefficients are merged per position as well,
                                                    // so a position the dialog returned as -1 keeps each
                                                    // line's own coefficient.
                                                    double[] oldcoefficients = n.Item2.SpringCoefficientToArray();
                                                    for (int index = 0, indexv = newCoefficients.Length; index < indexv; index++)
                                                    {
                                                        if (newCoefficients[index] != -1)
                                                            oldcoefficients[index] = newCoefficients[index];
                                                    }
                                                    auxModelCurvesDictionary[re.ElementId].Item2.SpringCoefficientFromArray(oldcoefficients);

                                                    //select aux Line
                                                    ModelCurve element = revitdoc.GetElement(re) as ModelCurve;
                                                    // Recolouring the picked line right away makes it
                                                    // show its new condition while the user keeps
                                                    // picking.
                                                    if (element != null)
                                                        element.LineStyle = GetCurveStyleByHingeCondition(n.Item2.HingeCondition);

                                                    //Modify the Elements' edge releases and support condition
                                                    string[] names = n.Item1.Split(new char[] { ':' });
                                                    Element edief = revitdoc.GetElement(names[0]);

                                                    ESAreaProperties esareaproperties = propMgr.getProperties(edief) as ESAreaProperties;

                                                    if (esareaproperties != null)
                                                    {
                                                        foreach (KeyValuePair<string, ESAreaEdgeProperties> pair in esareaproperties.edges)
                                                        {
                                                            // The surrounding colons stop one token from
                                                            // matching inside a longer one. For example, ":1:"
                                                            // does not match ":11:".
                                                            if (!pair.Key.Contains(":" + names[1] + ":"))
                                                                continue;

                                                            pair.Value.HingeCondition = n.Item2.HingeCondition;
                                                            pair.Value.SpringCoefficientFromArray(oldcoefficients);
                                                        }

                                                        propMgr.StoreProperties(edief, esareaproperties);
                                                    }
                                                }
                                            }
                                            transaction.Commit();
                                        }
                                    }
                                    // Reaching this point once is enough to report success.
                                    result = Autodesk.Revit.UI.Result.Succeeded;
                                    //after a new selected element was elidible the dialog shows again until no elements are selected (see below)
                                } while (again);
                            }
                            //if user presses "ESC" while the its supposed to select an element, the method is ended and goes to the method below
                            //this means that to the User the transaction successfull.
                            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                            {
                            }


                            #endregion
                        }
                        else
                        {
                            MessageBox.notification("STR_ERROR_MESSAGE", "STR_PROPS_EDGE_NOT_VISIBLE_MSG");
                        }

                        // Delete the model curves - we do not want to keep them.
                        if (result != Result.Cancelled)
                        {
                            if (transaction.Start() == TransactionStatus.Started)
                            {
                                foreach (KeyValuePair<ElementId, Tuple<string, ESAreaEdgeProperties>> pair in auxModelCurvesDictionary)
                                {
                                    revitdoc.Delete(pair.Key);
                                }
                                // If deleting the aux lines does not commit, the result becomes
                                // Cancelled.
                                if (transaction.Commit() != TransactionStatus.Committed)
                                {
                                    result = Result.Cancelled;
                                }
                            }
                        }
                        // The cleanup runs in the reverse order of setup. The global hide switch
                        // goes back on first, and the parent categories hidden earlier are shown
                        // again, so their individual settings match how they were before.
                        if (noCategoriesHidden == true)
                        {
                            using (Transaction vminnit = new Transaction(revitdoc))
                            {
                                if (vminnit.Start("Turn off temporary visibility") == TransactionStatus.Started)
                                {
                                    visCtrlView.AreModelCategoriesHidden = true;
                                    categoriesTurnedOff.ForEach(c => c.set_Visible(visCtrlView, true));
                                    vminnit.Commit();
                                }
                            }
                        }
                        // The subcategory flags are re-applied in the same enumeration order and
                        // with the same visibility-control filter used when they were saved. Lines
                        // is then hidden again.
                        if (allaeHidden == true && subcategoryVisibility != null)
                        {
                            using (Transaction vminnit = new Transaction(revitdoc))
                            {
                                if (vminnit.Start("AnalysisEdgeVisibility") == TransactionStatus.Started)
                                {
                                    int subcvi = 0;
                                    foreach(Category cat in aall.SubCategories)
                                    {
                                        if(cat.get_AllowsVisibilityControl(visCtrlView))
                                        {
                                            if (subcategoryVisibility[subcvi++] == true)
                                            {
                                                cat.set_Visible(visCtrlView, true);
                                            }
                                        }
                                    }
                                    aall.set_Visible(visCtrlView, false);

                                    vminnit.Commit();
                                }
                            }
                        }
                    }
                    else
                    {
                        // End transaction - we are not going to create something here!
                        transaction.RollBack();
                    }
                }
            }
            catch (Exception e)
            {
                message = "Exception: " + e.Message;
                result = Autodesk.Revit.UI.Result.Failed;
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Dispose();
                }
                // The & is non-short-circuit, but both operands are plain values, so the outcome
                // matches &&. When the user chose to see the problems, the stacked messages are
                // cleared and treated, and the command reports success.
                if (FailureHandler.CountMessages() > 0 & failedtochangeproperty)
                {
                    FailureHandler.ClearStackedMessages();
                    FailureHandler.TreatFailures(cmdData.Application.ActiveUIDocument);
                    result = Autodesk.Revit.UI.Result.Succeeded;
                }
                else
                {
                    FailureHandler.PopMessages();
                }
            }

            return result;
        }

        /// <summary>
        /// The warning that the edge releases of some elements cannot be changed: true to continue
        /// with the others (a window of its own, so the command's other steps need no WPF).
        /// </summary>
        private static bool? ShowEdgeReleasesImpossibleWarning()
        {
            WarningBox warning = new WarningBox(LocalResources.Instance.GetString("STR_WARNING"),
                                                LocalResources.Instance.GetString("FEAX_ALERT_EDGE_RELEASES_IMPOSSIBLE"),
                                                true)
            {
                ContinueButtonText = LocalResources.Instance.GetString("STR_IGNORE"),
                AbortButtonText = LocalResources.Instance.GetString("STR_SHOW")
            };

            // Window owner should be the main window and it need to be positioned freely
            RevitProcess.instance().setMainWindowAsOwner(warning);
            WindowPlacingManager.Instance.Manage(warning);

            return warning.ShowDialog();
        }

        /// <summary>
        /// The properties window for the picked lines' releases and spring coefficients, fed the
        /// merged arrays; gives its result, whether another pick round follows and the new values.
        /// </summary>
        private static bool? ShowEdgeReleaseDialog(int[] commonreleases, double[] commonspringcoeff, out bool again, out int[] newProperties, out double[] newCoefficients)
        {
            System.Windows.Window winProperties = new System.Windows.Window();
            winProperties.Width = winwidth;
            winProperties.Height = winheight;
            winProperties.Left = winxpos;
            winProperties.Top = winypos;
            winProperties.Title = LocalResources.Instance.GetString("STR_PROPS_EDGE_TITLE");
            System.Windows.Controls.Frame frame = new System.Windows.Controls.Frame();
            frame.IsTabStop = false;
            winProperties.Content = frame;
            // The dialog is fed the merged arrays, so -1 entries appear as
            // undetermined fields.
            StructuralPropertiesEdgeReleaseDlg propertiesPage = new StructuralPropertiesEdgeReleaseDlg(commonreleases, commonspringcoeff);
            frame.Navigate(propertiesPage);

            // Window owner should be the main window and it need to be positioned freely
            RevitProcess.instance().setMainWindowAsOwner(winProperties);

            bool? dialog = winProperties.ShowDialog();

            // Again decides whether another pick round follows, and it is
            // read whether or not the dialog was confirmed.
            again = propertiesPage.Again;

            // Size and position are stored back into the static fields, so
            // the next dialog, in this or a later command run, reopens
            // where the user left it.
            winwidth = winProperties.Width;
            winheight = winProperties.Height;
            winxpos = winProperties.Left;
            winypos = winProperties.Top;
            newProperties = propertiesPage.PropertyValues.AsArray();
            newCoefficients = propertiesPage.SpringCoefficients.AsArray();
            return dialog;
        }

        /// <summary>
        /// Method to create support lines at a given length(offset)
        /// </summary>
        /// <param name="doc">The parent document for the element</param>
        /// <param name="face">The face where the aux lines need to be created</param>
        /// <param name="offset">The distance of the aux line from the element</param>
        /// <param name="edgeDictionary">Dictionary for support conditions</param>
        /// <param name="auxModelCurvesDictionary">Dictionary for all support lines</param> 
        private void PrepareCylindricalFace(Document doc,
                                            Face face,
                                            double offset,
                                            Dictionary<String, Tuple<XYZ, ESAreaEdgeProperties>> edgeDictionary,
                                            Dictionary<ElementId, Tuple<string, ESAreaEdgeProperties>> auxModelCurvesDictionary)
        {
           // Any exception is asserted and swallowed. Curves already created stay in
           // auxModelCurvesDictionary, so they are still deleted by the caller.
           try
            {
                List<ModelCurve> tempAuxLines = new List<ModelCurve>();

                // Find out all the edge loops of this curveloop
                foreach (EdgeArray loop in face.EdgeLoops)
                {
                    // Make a list of curves from the edges and hope you can differentiated
                    // by Curve type
                    List<Curve> curveList = new List<Autodesk.Revit.DB.Curve>();
                    // Some values for the radial offset
                    Arc arcfound = null;
                    double radius;
                    XYZ normalN = null;
                    XYZ arccenter = null;
                    XYZ arcstartdir = null;
                    
                    foreach (Edge ed in loop)
                    {
                        // The curves follow the face orientation, so start points line up with the
                        // edge start points stored in edgeDictionary.
                        Autodesk.Revit.DB.Curve c = ed.AsCurveFollowingFace(face);
                        if(c is Arc)
                        {
                            arcfound = c as Arc;
                        }
                        if (c is Line || c is Arc)
                        {
                            curveList.Add(c);
                            continue;
                        }
                        // We should not have relevant Splines for edge curvesloops as far as 
                        // I understood the logic (at least if they are based on the cuboids that can 
                        // be transformed into FEMs)
                    }

                    if(curveList.Count == 0)
                    {
                        continue;
                    }

                    // Without an arc the radius defaults to 1.0, so the line rotation below equals
                    // the offset value read as radians.
                    radius = (arcfound != null ) ? arcfound.Radius : 1.0;
                    normalN = (arcfound != null) ? arcfound.Normal : null;
                    arccenter = (arcfound != null) ? arcfound.Center : null;
                    arcstartdir = (arcfound != null) ? (arcfound.GetEndPoint(1) - arcfound.Center) : null;

                    Queue<Tuple<string, ESAreaEdgeProperties>> auxLinesContent = new Queue<Tuple<string, ESAreaEdgeProperties>>();
                    List<Curve> offsetCurves = new List<Curve>();

                    // The line offset is applied as a rotation angle about the arc axis,
                    // offset/radius radians. For example, offset 0.5 with radius 5 rotates a line
                    // by 0.1 rad, which moves it about 0.5 along the surface.
                    double moffset = (offset / radius);
                    double extend = 2.0;
                    // Arcs are lengthened by this angle at each end, matching the way lines are
                    // lengthened by extend. This leaves overlap for the trimming pass.
                    double angleadapt = 0.2617993877991494; // atan(0.250) - quarter angle 

                    //create endless CurveLoop from connected Lines and Arcs
                    foreach (Curve c1 in curveList)
                    {
                        // find the Support conditions for the start point of all the edges
                        ESAreaEdgeProperties edgeProperties = null;
                        string identifiedKey = string.Empty;
                        // Edge properties are found by start point proximity, not by reference.
                        // One queue entry is added per curve, in curveList order, and that order
                        // is relied on when the model curves are dequeued.
                        XYZ startPoint = c1.GetEndPoint(0);
                        foreach (KeyValuePair<string, Tuple<XYZ, ESAreaEdgeProperties>> auxedge in edgeDictionary)
                        {
                            if (startPoint.IsAlmostEqualTo(auxedge.Value.Item1))
                            {
                                edgeProperties = auxedge.Value.Item2;
                                identifiedKey = auxedge.Key;
                                break;
                            }
                        }
                        Debug.rvt_assert(identifiedKey != string.Empty, "Unknown Hinge Condition for curve");
                        auxLinesContent.Enqueue(new Tuple<string, ESAreaEdgeProperties>(identifiedKey, edgeProperties));

                        // Provide the offset for the aux lines
                        if (c1 is Line)
                        {
                            Line origline = (c1 as Line);
                            // The rotation sign follows the line's Z direction, and the axis is
                            // forced to point up. Together they turn lines running opposite ways
                            // toward the same side.
                            double tmpoffset = (origline.Direction.Z < 0.0) ? moffset : -moffset;
                            if (normalN.Z < 0.0)
                                normalN = normalN.Negate();
                            // while we have UnitVectors, that would be clever, they are read only and point exactly in the opposite direction
                            Autodesk.Revit.DB.Transform trafo = Autodesk.Revit.DB.Transform.CreateRotationAtPoint(normalN, tmpoffset, arccenter);
                            Line auxl = c1.CreateTransformed( trafo ) as Line;
                            // the aux lines are extended to guarantee reliable support definition in analysis

                            auxl.MakeBound(auxl.GetEndParameter(0) - extend,
                                           auxl.GetEndParameter(1) + extend);
                            offsetCurves.Add(auxl);
                        }
                        else if (c1 is Arc)
                        {
                            Arc origline = (c1 as Arc);
                            // Arcs are moved along their normal, that is along the cylinder axis,
                            // by the full offset.
                            Autodesk.Revit.DB.Transform trafo = Autodesk.Revit.DB.Transform.CreateTranslation(origline.Normal.Multiply(offset));
                            Arc auxa = c1.CreateTransformed(trafo) as Arc;
                            // the aux lines are extended to guarantee reliable support exchange in analysis
                            auxa.MakeBound(auxa.GetEndParameter(0) - angleadapt,
                                           auxa.GetEndParameter(1) + angleadapt);
                            offsetCurves.Add(auxa);
                            // only for updating values for the next line
                            radius = origline.Radius;
                            normalN = origline.Normal;
                            arccenter = origline.Center;
                            arcstartdir = (origline.GetEndPoint(1) - origline.Center);
                        }
                    }

                    // Create the section of lines fitting together
                    Autodesk.Revit.DB.Curve lastcurve = offsetCurves.Last();

                    // Now these lines overlap. The task is cutting at this point.
                    // The last part is done similarily. I tried to complete the work in one part,
                    // but it was too complicated (at least I did not succeed).
                    foreach (Curve tru in offsetCurves)
                    {
                        IntersectionResultArray inre;
                        SetComparisonResult result = tru.Intersect(lastcurve, out inre);
                        // At an intersection, the start of the current curve and the end of the
                        // previous curve are both cut back to the intersection point.
                        if (inre != null)
                        {
                            IntersectionResult ip = inre[0];
                            if (tru is Line)
                            {
                                Line ltru = (tru as Line);
                                double reduce = Math.Abs(ltru.GetEndPoint(0).DistanceTo(ip.XYZPoint));
                                ltru.MakeBound(ltru.GetEndParameter(0) + reduce,
                                               ltru.GetEndParameter(1));
                            }
                            else if (tru is Arc)
                            {
                                // expect offset in circles, so we need to keep the reference system, calculation of angles between is necessary
                                Arc ltru = (tru as Arc);
                                XYZ o1 = ltru.GetEndPoint(0) - ltru.Center;
                                XYZ o2 = ip.XYZPoint - ltru.Center;
                                // For arcs the cut is an angle between radius vectors, which
                                // matches arc parameters measured in radians.
                                double angle = o1.AngleTo(o2);
                                ltru.MakeBound(ltru.GetEndParameter(0) + angle,
                                               ltru.GetEndParameter(1));
                            }
                            if (lastcurve is Line)
                            {
                                Line lastl = (lastcurve as Line);
                                double reduce = Math.Abs(lastl.GetEndPoint(1).DistanceTo(ip.XYZPoint));
                                lastl.MakeBound(lastl.GetEndParameter(0),
                                                lastl.GetEndParameter(1) - reduce);
                            }
                            else if (lastcurve is Arc)
                            {
                                // expect offset in circles, so we need to keep the reference system, calculation of angles between is necessary
                                Arc lastl = (lastcurve as Arc);
                                XYZ o1 = lastl.GetEndPoint(1) - lastl.Center;
                                XYZ o2 = ip.XYZPoint - lastl.Center;
                                double angle = o1.AngleTo(o2);
                                lastl.MakeBound(lastl.GetEndParameter(0),
                                                lastl.GetEndParameter(1) - angle);
                            }
                        }
                        else
                        {
                            if (tru is Line)
                            {
                                Line ltru = (tru as Line);
                                // While the trimmed curves have already been reduced by halv of the angle, extend by extend+offset
                                ltru.MakeBound(ltru.GetEndParameter(0) + extend + offset,
                                               ltru.GetEndParameter(1));
                            }
                            else if (tru is Arc)
                            {
                                // expect offset in circles, so we need to keep the reference system
                                Arc ltru = (tru as Arc);
                                ltru.MakeBound(ltru.GetEndParameter(0) + angleadapt + offset / ltru.Radius,
                                               ltru.GetEndParameter(1));
                                // while the lastcurve has not yet been modified
                            }
                            if (lastcurve is Line)
                            {
                                Line lastl = (lastcurve as Line);
                                lastl.MakeBound(lastl.GetEndParameter(0),
                                                lastl.GetEndParameter(1) - (extend + offset));
                            }
                            else if (lastcurve is Arc)
                            {
                                // expect offset in circles, so we need to keep the reference system
                                Arc lastl = (lastcurve as Arc);
                                lastl.MakeBound(lastl.GetEndParameter(0),
                                                lastl.GetEndParameter(1) - (angleadapt + offset / lastl.Radius));
                            }
                        }
                        // Each curve is trimmed at its start against the previous curve and at its
                        // end when it becomes lastcurve, so every curve is bounded on both sides.
                        lastcurve = tru;
                    }

                    // offsetCurves
                    foreach (Curve aplcurve in offsetCurves)
                    {
                        ModelCurve useModelCurve = null;

                        if (aplcurve is Arc)
                        {
                            Arc arcofset = (aplcurve as Arc);
                            Plane a1plane = Plane.CreateByNormalAndOrigin(arcofset.Normal, arcofset.Center);
                            SketchPlane sketch = SketchPlane.Create(doc, a1plane);
                            tempAuxLines.Add(doc.Create.NewModelCurve(aplcurve, sketch));
                        }
                        else if (aplcurve is Line)
                        {
                            Line line = (aplcurve as Line);

                            // For unbound lines the plane origin is taken from a temporary bound
                            // copy. Note that the lambda binds and unbinds the captured line and
                            // not its argument.
                            Func<Line, Plane> calcplane = l =>
                            {
                                line.MakeBound(0, 1);
                                Plane a1plane = Plane.CreateByNormalAndOrigin(normalN, l.GetEndPoint(0));
                                line.MakeUnbound();
                                return a1plane;
                            };
                            // A bound line is sketched on a plane whose normal is the last arc
                            // start direction.
                            Plane basePlane = line.IsBound ? 
                                Plane.CreateByNormalAndOrigin(arcstartdir, line.GetEndPoint(0)) :
                                calcplane(line);

                            SketchPlane sketch = SketchPlane.Create(doc, basePlane);
                            tempAuxLines.Add(doc.Create.NewModelCurve(aplcurve, sketch));
                        }

                        // Each model curve takes the next queue entry. This relies on offsetCurves
                        // being in curveList order, one entry per curve.
                        ModelCurve auxline = tempAuxLines.Last();
                        Tuple<string, ESAreaEdgeProperties> tempstring = auxLinesContent.Dequeue();
                        
                        auxline.LineStyle = GetCurveStyleByHingeCondition(tempstring.Item2.HingeCondition);

                        auxModelCurvesDictionary.Add(auxline.Id, tempstring);
                    }
                }
            }
           catch (Exception e)
            {
                Debug.rvt_assert(false, "Exception occured: " + e.Message);
            }
        }

        /// <summary>
        /// Method to create an AuxLine set at a given length(offset) from the
        /// Analytical Element, for Analytical Elements having only planar faces
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="face"></param>
        /// <param name="offset"></param>
        /// <param name="edgeDictionary"></param>
        /// <param name="auxModelCurvesDictionary"></param>
        /// <returns></returns>
        private bool PreparePlaneFace(Document doc, Face face, double offset,
                                        Dictionary<String, Tuple<XYZ, ESAreaEdgeProperties>> edgeDictionary,
                                        Dictionary<ElementId, Tuple<string, ESAreaEdgeProperties>> auxModelCurvesDictionary)
        {
            BoundingBoxUV facebb = face.GetBoundingBox();
            // The normal is taken at the centre of the UV bounding box. For a planar face it is
            // the same everywhere.
            UV face_mid = 0.5 * (facebb.Min + facebb.Max);
            XYZ normalN = face.ComputeNormal(face_mid);

            // The sign is flipped before the first attempt. Further flips below persist into the
            // next loops, since offset is shared across them.
            offset = -offset;
            bool result = true;

            // Get all edge loops and handle them seperately. If offset was negative
            // and the curveloop fails, we change the operation to add for the next
            // curveloop.
            IList<CurveLoop> edges = face.GetEdgesAsCurveLoops();
            foreach (CurveLoop loop in edges)
            {

                // Properties are collected per original curve, in loop order, before the offset is
                // applied. The offset loop is expected to yield its curves in the same order.
                Queue<Tuple<string, ESAreaEdgeProperties>> auxLinesInformation = new Queue<Tuple<string, ESAreaEdgeProperties>>();

                // Calculate the hinge condition  
                // We need to do this before the loop changes, because we need to be forward or backward oriented
                // The properties (in the end) need to be the same, so we select them here.
                // We prepare a queue, because the number of model curves to resolve equals the number of points
                // in the original loop
                foreach(Curve tinaLine in loop)
                {
                    ESAreaEdgeProperties edgeProperties = null;
                    string identifiedKey = string.Empty;
                    XYZ startPoint = tinaLine.GetEndPoint(0);
                    foreach (KeyValuePair<string, Tuple<XYZ, ESAreaEdgeProperties>> auxedge in edgeDictionary)
                    {
                        if (startPoint.IsAlmostEqualTo(auxedge.Value.Item1))
                        {
                            edgeProperties = auxedge.Value.Item2;
                            identifiedKey = auxedge.Key;
                            break;
                        }
                    }
                    Debug.rvt_assert(identifiedKey != string.Empty, "Unknown Hinge Condition for curve");
                    auxLinesInformation.Enqueue(new Tuple<string, ESAreaEdgeProperties>(identifiedKey, edgeProperties));
                }

                CurveLoop fileloop = null;

                // The error happens especially for curveloops that have only one curve. Of course,
                // offsets w.r.t. different sides result in different lengths, but that should not matter.
                Debug.rvt_assert(!loop.IsOpen(), "Original CurveLoop of face is open!");
                // There are up to three attempts, and each failure halves the offset. For example,
                // 0.5 becomes 0.25 and then 0.125. If all three fail, fileloop may stay null or
                // hold an unusable loop.
                for (int c = 0; c < 3; c++)
                {
                    // This might throw exceptions from time to time.
                    try
                    {
                        // Create an offset CurveLoop and see it as a "try"
                        fileloop = CurveLoop.CreateViaOffset(loop, offset, normalN);
                        // Verify that it actually crops into the element
                        bool projection = false;
                        // The offset side is accepted once any offset curve's start point projects
                        // onto the face. Otherwise the offset is recomputed with the opposite
                        // sign.
                        foreach (Curve cu in fileloop)
                        {
                            SetComparisonResult res = face.Intersect(cu);

                            IntersectionResult pro = face.Project(cu.GetEndPoint(0));
                            projection = (pro != null);
                            if(projection)
                            {
                                break;
                            }
                        }
                        if(!projection)
                        {
                            offset = -offset;
                            fileloop = CurveLoop.CreateViaOffset(loop, offset, normalN);
                        }
                        // We need the same number of offset curves as we have original curves.
                        if(fileloop.Count() != loop.Count())
                        {
                            throw new InvalidOperationException();
                        }
                        break;
                    }
                    catch (Exception)
                    {
                        // If the offset failed, halve it
                        offset *= 0.5;
                    }
                }

                //verify if offset was obtained and a planar CurveLoop is in place and
                // equal_nr_of_hingeconditions is a sanity check since we just created the
                // queue with the same number of objects as the loop that made the offset have
                if( (fileloop != null) &&
                    (fileloop.IsValidObject) &&
                    (fileloop.HasPlane()) &&
                    (fileloop.Count() == auxLinesInformation.Count)
                    )
                {
                    Plane auxplane = fileloop.GetPlane();
                    SketchPlane ske = SketchPlane.Create(doc, auxplane);

                    /*
                     * Create AuxLine object and add to dictionary to give the element as a reference
                     */
                    // Create Aux Lines from the new curve loop. So far they are distinct, but we call that "FEM"-housing
                    foreach (Curve curve in fileloop)
                    {
                        Tuple<string, ESAreaEdgeProperties> tempstring = auxLinesInformation.Dequeue();
                        if (tempstring.Item2 == null)
                        {
                            result = false;
                            continue;
                        }

                        ModelCurve auxline = doc.Create.NewModelCurve(curve, ske);
                        auxline.LineStyle = GetCurveStyleByHingeCondition(tempstring.Item2.HingeCondition);

                        auxModelCurvesDictionary.Add(auxline.Id, tempstring);
                    }
                    continue;
                }

                // Any unusable loop makes the method return false. Lines already created for other
                // loops of the face remain.
                result = false;
            }

            return result;
        }
    }
}
