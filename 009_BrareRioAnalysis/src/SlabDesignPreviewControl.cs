/*
 * Builds a temporary Revit floor plan that shows only the given floors, adds span-direction arrows
 * and dimensions, and hosts the plan in a preview control for a WPF dialog. The constructor opens
 * a transaction group that stays open for the object's whole life. Inside it, one transaction
 * creates and configures the plan, and a second hides unrelated floors, draws the symbols and
 * dimensions, and crops the view. The show and hide methods then run their own small transactions
 * inside the same group, tracking symbol visibility in two flags. Dispose restores the previous
 * view and commits or rolls back the group, so everything created here is kept or discarded
 * together.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.ExtensionMethods;
using BrareRio.RevitExtensions;
using BrareRio.Analysis.UI;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Owns the preview plan view and the transaction group that holds it, so it must be disposed
    /// to close the group.
    /// </summary>
    public class SlabDesignPreviewControl : ISlabPreviewInteractive, IDisposable
    {
        #region data
        private PreviewControl _previewControl;
        #endregion

        #region properties
        /// <summary>
        /// Null when construction failed before a valid plan view existed.
        /// </summary>
        public System.Windows.Controls.UserControl UserControl { get { return _previewControl; } }
        #endregion


        #region construction and disposal

        /// <summary>
        /// Returns null instead of throwing, so callers must check the result; argument errors from
        /// the constructor end up here as logged exceptions.
        /// </summary>
        public static SlabDesignPreviewControl Create(UIDocument uiDoc, IEnumerable<Floor> floors)
        {
            try
            {
                return new SlabDesignPreviewControl(uiDoc, floors);
            }
            catch (Exception e) 
            {
                string info = string.Format("Exception: {0}\nSource: {1}\nTrace: {2}", e.Message, e.Source, e.StackTrace);
                Application.Instance.logError(info);
            }

            // Reached only after an exception was logged.
            return null;
        }

        /// <summary>
        /// An empty floor set is rejected with the same ArgumentNullException as a null one.
        /// </summary>
        SlabDesignPreviewControl(UIDocument uiDoc, IEnumerable<Floor> floors)
        {
            if (uiDoc == null)
            {
                throw new ArgumentNullException("uiDoc");
            }

            if (floors == null || floors.Count() == 0)
            {
                throw new ArgumentNullException("floors");
            }

            _uiDoc = uiDoc;
            _doc = uiDoc.Document;
            _activeView = uiDoc.ActiveGraphicalView;
            _floors = floors.Select(f => f.Id).ToArray();

            try
            {
                // level
                var levelId = floors.FirstOrDefault()?.LevelId;
                // The level of the first floor is used for the whole view, so all floors are
                // treated as if they share that level.
                var level = _doc.GetElement(levelId) as Level;
                var levels = new FilteredElementCollector(_doc).OfClass(typeof(Level)).Cast<Level>().ToList();
                // Sorting by elevation puts the levels in ascending order, which lets the Find
                // below return the nearest level above rather than any higher level.
                levels.Sort((a, b) => a.Elevation.FeetToMeter().CompareRoughlyTo(b.Elevation.FeetToMeter()));
                // Null when the floors sit on the highest level; the underlay range then falls
                // back to an invalid id.
                var viewBottom = levels.Find(l => l.Elevation > level.Elevation);

                // PlanViewType
                var planViewTypes = new FilteredElementCollector(_doc).OfClass(typeof(ViewFamilyType))
                    .Cast<ViewFamilyType>()
                    .Where(v => v.ViewFamily == ViewFamily.FloorPlan)
                    .ToList();

                // A plan type that looks down is preferred; otherwise the type with the smallest
                // integer id is used.
                var defaultView = planViewTypes.Find(f => f.PlanViewDirection == PlanViewDirection.Down);
                if (defaultView == null)
                {
                    defaultView = planViewTypes.MinBy(t => t.Id.IntegerValue);
                }

                // Records the direction of the chosen type; it is reset to false below whenever
                // the type can be duplicated and forced to look down.
                _isViewDirectionUp = defaultView.PlanViewDirection != PlanViewDirection.Down;

                // BrareRio TransactionGroup
                _transactionGroup = new TransactionGroup(_doc);
                // This group stays open until Dispose, so every later transaction in this class,
                // including the symbol toggles, is committed or rolled back with it.
                _transactionGroup.Start("Slab Design PlanView");

                // create PlanView
                using (Transaction t = new Transaction(_doc, "Slab Design PlanView"))
                {
                    if (t.Start() == TransactionStatus.Started)
                    {
                        // A copy of the type is changed, not the type itself, and its default
                        // template is cleared so a template cannot override the range and
                        // visibility set below.
                        if (defaultView.CanBeCopied)
                        {
                            var defaultViewDuplicate = defaultView.Duplicate("BrareRio_SlabDesignView") as ViewFamilyType;
                            defaultViewDuplicate.PlanViewDirection = PlanViewDirection.Down;
                            _isViewDirectionUp = false;
                            defaultViewDuplicate.DefaultTemplateId = ElementId.InvalidElementId;
                            defaultView = defaultViewDuplicate;
                        }

                        // The plan is created on the floors' level using the possibly duplicated
                        // type.
                        _viewPlan = ViewPlan.Create(_doc, defaultView.Id, levelId);
                        _viewPlan.Name = "PlanView for Slab Design Dialog";
                        // Starts at 1:200; it is changed to 1:100 below for small floor sets.
                        _viewPlan.Scale = 200;
                        _viewPlan.DetailLevel = ViewDetailLevel.Medium;
                        _viewPlan.Discipline = ViewDiscipline.Structural;
                        // The underlay covers the span from the floor level up to the next level.
                        _viewPlan.SetUnderlayRange(levelId, viewBottom?.Id ?? ElementId.InvalidElementId);
                        _viewPlan.SetUnderlayOrientation(UnderlayOrientation.LookingDown);

                        // Offsets are in meters relative to the floor level and are converted to
                        // feet in SetViewRange: top 1.0 m above, cut 0.3 m above, bottom and depth
                        // 1.0 m below.
                        const double topOffset = 1.0;
                        const double cutOffset = 0.3;
                        const double bottomOffset = -1.0;
                        const double depthOffset = -1.0;

                        PlanViewRange viewRange = _viewPlan.GetViewRange();
                        SetViewRange(viewRange, levelId, topOffset, cutOffset, bottomOffset, depthOffset);

                        // A non-empty result lists the planes that conflict; in that case a second
                        // set of offsets is tried.
                        var invalid = _viewPlan.CheckPlanViewRangeValidity(viewRange);
                        if (invalid.Count > 0)
                        {
                            const double topOffset2 = 1.0;
                            const double cutOffset2 = -1.5;
                            const double bottomOffset2 = -1.5;
                            const double depthOffset2 = 1.0;

                            SetViewRange(viewRange, levelId, topOffset2, cutOffset2, bottomOffset2, depthOffset2);
                            invalid = _viewPlan.CheckPlanViewRangeValidity(viewRange);
                        }

                        // If the second set is also rejected, the plan keeps the default range of
                        // its type.
                        if (invalid.Count == 0)
                        {
                            _viewPlan.SetViewRange(viewRange);
                        }

                        // Must run inside this open transaction because it changes view settings.
                        AdjustVisibilityOfCategories();
                        

                        // The view settings are committed before the view-scoped collector below
                        // runs, so that it works against the finished plan.
                        if (t.Commit() == TransactionStatus.Committed)
                        {
                            // create floor representation
                            var floorViewElements = new FilteredElementCollector(_doc, _viewPlan.Id).OfClass(typeof(Floor));
                            // Finds floors visible in the plan that are not among the input
                            // floors, compared with FloorEqualityComparer, so they can be hidden.
                            var floorViewElementIds = floorViewElements.Cast<Floor>().Where(f => !floors.Contains(f, new FloorEqualityComparer())).Select(f => f.Id).ToList();

                            // The same Transaction object is started again for the second step
                            // after its first commit.
                            if (t.Start() == TransactionStatus.Started)
                            {
                                // hide floors in view, which are out of scope
                                if (floorViewElementIds.Count > 0)
                                {
                                    _viewPlan.HideElements(floorViewElementIds);
                                }

                                // bbAll collects the union of all floor boxes and later becomes
                                // the crop box and the reference for the overall dimensions.
                                BoundingBoxXYZ bbAll = null;
                                foreach (var floor in floors)
                                {
                                    var bb = floor.get_BoundingBox(_viewPlan);

                                    if (bbAll == null)
                                    {
                                        // bbAll is the same object as the first floor's box, so
                                        // the Z change below and later merges also affect that
                                        // box.
                                        bbAll = bb;

                                        // Check bbAll Max Z against floor level
                                        if (bbAll.Max.Z < level.Elevation)
                                        {
                                            // Example: a slab whose box top lies 0.2 ft below its
                                            // level is raised so the box top reaches the level
                                            // elevation.
                                            bb.Max = new XYZ(bb.Max.X, bb.Max.Y, level.Elevation);
                                        }
                                    }
                                    else
                                    {
                                        bbAll.Merge(bb);
                                    }

                                    var angle = floor.SpanDirectionAngle;
                                    // Each floor gets a major symbol along its span direction
                                    // angle and a minor symbol at right angles to it; both start
                                    // visible, so the hidden flags are cleared.
                                    _majorSpanSymbol.AddRange(CreateSpanDirection(angle, bb));        // major span-direction-symbol
                                    _isMajorSpanSymbolHidden = false;

                                    _minorSpanSymbol.AddRange(CreateSpanDirection(angle + Math.PI / 2, bb, true));   // minor span-direction-symbol
                                    _isMinorSpanSymbolHidden = false;
                                }

                                if (bbAll != null)
                                {
                                    foreach (var f in floors)
                                    {
                                        // Every floor is dimensioned against the combined box, so
                                        // the overall lines use the outer extents of all floors.
                                        CreateDimension(f, bbAll);
                                    }

                                    // The crop is active but its frame is not drawn, so the
                                    // preview shows only the floors' area.
                                    _viewPlan.CropBox = bbAll;
                                    _viewPlan.CropBoxActive = true;
                                    _viewPlan.CropBoxVisible = false;

                                    // Example: a floor set 15 m by 8 m has a larger side of 15 m,
                                    // under 20 m, so the scale becomes 1:100.
                                    if (Math.Max(bbAll.Max.X - bbAll.Min.X, bbAll.Max.Y - bbAll.Min.Y) < 20.0.MeterToFeet())
                                    {
                                        _viewPlan.Scale = 100;
                                    }
                                }

                                t.Commit();

                                // select view and create preview
                                _uiDoc.ActiveView = _viewPlan;

                                _uiDoc.ActiveView = _activeView;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is only logged, so the object can still be built with no preview
                // control while the transaction group stays open.
                Application.Instance.logError("SlabDesignPreviewControl", e);
            }

            // The preview is created only when the plan exists and is still valid in the document.
            if (_viewPlan != null && _viewPlan.IsValidObject)
            {
                _previewControl = new PreviewControl(_doc, _viewPlan.Id);
            }
        }

        /// <summary>
        /// Must be called to end the transaction group started in the constructor.
        /// </summary>
        public void Dispose()
        {
            if (_previewControl != null)
            {
                // The earlier active view is restored before the preview is disposed.
                _uiDoc.ActiveView = _activeView;
                _previewControl.Dispose();
                _previewControl = null;
            }

            if (_transactionGroup != null)
            {
                // Only a group that is still open can be committed or rolled back.
                if (_transactionGroup.GetStatus() == TransactionStatus.Started)
                {
                    // LetViewAlive starts false and decides whether the plan and all its content
                    // stay in the model or are undone.
                    if (LetViewAlive)
                    {
                        _transactionGroup.Commit();

                        Application.Instance.RevitUIDocument.ActiveView = _viewPlan;
                    }
                    else
                    {
                        // Rolling back removes the plan view, the duplicated types, symbols and
                        // dimensions made inside the group.
                        _transactionGroup.RollBack();
                    }
                }

                _transactionGroup.Dispose();
                _transactionGroup = null;
            }
        }
        #endregion

        public void ShowFloors()
        {
            // Does nothing when there is no preview control.
            _previewControl?.UIView.ZoomToFit();
        }

        public void ShowSpanSymbols()
        {
            // Skips the transaction when both symbol sets are already visible.
            if (_isMajorSpanSymbolHidden || _isMinorSpanSymbolHidden)
            {
                using (Transaction t = new Transaction(_doc, "Slab Design PlanView"))
                {
                    if (t.Start() == TransactionStatus.Started)
                    {
                        if (_majorSpanSymbol != null && _majorSpanSymbol.Count() > 0)
                        {
                            _viewPlan.UnhideElements(_majorSpanSymbol);
                        }

                        if (_minorSpanSymbol != null && _minorSpanSymbol.Count() > 0)
                        {
                            _viewPlan.UnhideElements(_minorSpanSymbol);
                        }

                        t.Commit();

                        // The flags are updated only when the transaction started, so they stay
                        // unchanged if Start fails.
                        _isMajorSpanSymbolHidden = false;
                        _isMinorSpanSymbolHidden = false;
                    }
                }
            }
        }

        public void ShowMajorSpanSymbolOnly()
        {
            // Returns early when the major symbols are already visible and the minor ones already
            // hidden.
            if (!_isMajorSpanSymbolHidden && _isMinorSpanSymbolHidden)
            {
                return;
            }

            using (Transaction t = new Transaction(_doc, "Slab Design PlanView"))
            {
                if (t.Start() == TransactionStatus.Started)
                {
                    if (_majorSpanSymbol != null && _majorSpanSymbol.Count() > 0)
                    {
                        _viewPlan.UnhideElements(_majorSpanSymbol);
                    }

                    if (_minorSpanSymbol != null && _minorSpanSymbol.Count() > 0)
                    {
                        _viewPlan.HideElements(_minorSpanSymbol);
                    }

                    t.Commit();

                    _isMajorSpanSymbolHidden = false;
                    _isMinorSpanSymbolHidden = true;
                }
            }
        }

        public void ShowMinorSpanSymbolOnly()
        {
            // Returns early when only the minor symbols are already visible.
            if (_isMajorSpanSymbolHidden && !_isMinorSpanSymbolHidden)
            {
                return;
            }

            using (Transaction t = new Transaction(_doc, "Slab Design PlanView"))
            {
                if (t.Start() == TransactionStatus.Started)
                {
                    if (_majorSpanSymbol != null && _majorSpanSymbol.Count() > 0)
                    {
                        _viewPlan.HideElements(_majorSpanSymbol);
                    }

                    if (_minorSpanSymbol != null && _minorSpanSymbol.Count() > 0)
                    {
                        _viewPlan.UnhideElements(_minorSpanSymbol);
                    }

                    t.Commit();

                    _isMajorSpanSymbolHidden = true;
                    _isMinorSpanSymbolHidden = false;
                }
            }
        }

        public void HideSpanSymbols()
        {
            // Returns early when both sets are already hidden.
            if (_isMajorSpanSymbolHidden && _isMinorSpanSymbolHidden)
            {
                return;
            }

            using (Transaction t = new Transaction(_doc, "Slab Design PlanView"))
            {
                if (t.Start() == TransactionStatus.Started)
                {
                    if (_majorSpanSymbol != null && _majorSpanSymbol.Count() > 0)
                    {
                        _viewPlan.HideElements(_majorSpanSymbol);
                    }

                    if (_minorSpanSymbol != null && _minorSpanSymbol.Count() > 0)
                    {
                        _viewPlan.HideElements(_minorSpanSymbol);
                    }

                    t.Commit();

                    _isMajorSpanSymbolHidden = true;
                    _isMinorSpanSymbolHidden = true;
                }
            }
        }

        public void SelectFloor(int id)
        {
            // A positive id selects that single element; zero or a negative id clears the
            // selection.
            if (id > 0)
            {
                _uiDoc.Selection.SetElementIds(new List<ElementId>() { new ElementId(id) });
            }
            else
            {
                _uiDoc.Selection.SetElementIds(new List<ElementId>());
            }
        }
        
        /// <summary>
        /// Lists the preview's zoom corners in meters with three decimals; it reads the preview
        /// control directly, so it needs one to exist.
        /// </summary>
        public string InspectControl()
        {
            UIView uiView = _previewControl.UIView;
            Rectangle rect = uiView.GetWindowRectangle();
            IList<XYZ> zoomCorners = uiView.GetZoomCorners();

            StringBuilder strBld = new StringBuilder(128);
            strBld.Append("Zoom Corners:").AppendLine();
            foreach (XYZ zc in zoomCorners)
            {
                strBld.AppendFormat("x={0:F3}, y={1:F3}, z={2:F3}", zc.X.FeetToMeter(), zc.Y.FeetToMeter(), zc.Z.FeetToMeter()).AppendLine();
            }

            return strBld.ToString();
        }

        #region implementation
        /// <summary>
        /// Hides clutter categories, keeps floors, walls and columns visible, hides imports and
        /// shades floors with a light blue solid halftone fill.
        /// </summary>
        private void AdjustVisibilityOfCategories()
        {
            if (_viewPlan == null)
            {
                return;
            }

            var catIds = new BuiltInCategory[]
            {
                BuiltInCategory.OST_Cornices,
                BuiltInCategory.OST_Doors,
                BuiltInCategory.OST_Fascia,
                BuiltInCategory.OST_Reveals,
                BuiltInCategory.OST_Rooms,
                BuiltInCategory.OST_Furniture,
                BuiltInCategory.OST_FurnitureSystems,
                BuiltInCategory.OST_PlumbingFixtures,
                BuiltInCategory.OST_LightingFixtures,
                BuiltInCategory.OST_Gutter,
                BuiltInCategory.OST_EdgeSlab,
                BuiltInCategory.OST_Planting,
                BuiltInCategory.OST_Entourage,
                BuiltInCategory.OST_CurtainWallPanels,
                BuiltInCategory.OST_RoofSoffit,
                BuiltInCategory.OST_CurtainWallMullions,
                BuiltInCategory.OST_Topography,
            };

            foreach (var catId in catIds)
            {
                var cat = Category.GetCategory(_doc, catId);
                // Categories missing from the document or not hideable in this view are skipped.
                if (cat != null && _viewPlan.CanCategoryBeHidden(cat.Id))
                {
                    _viewPlan.SetCategoryHidden(cat.Id, true);
                }
            }

            // Model and annotation categories are switched on as a whole so the per-category
            // settings above take effect.
            if (_viewPlan.AreModelCategoriesHidden)
            {
                _viewPlan.AreModelCategoriesHidden = false;
            }

            if (_viewPlan.AreAnnotationCategoriesHidden)
            {
                _viewPlan.AreAnnotationCategoriesHidden = false;
            }

            if (!_viewPlan.AreImportCategoriesHidden)
            {
                _viewPlan.AreImportCategoriesHidden = true;
            }

            // explicitly show categories
            var explCatIds = new BuiltInCategory[]
            {
                BuiltInCategory.OST_Floors,
                BuiltInCategory.OST_Walls,
                BuiltInCategory.OST_Columns,
            };

            foreach (var catId in explCatIds)
            {
                var cat = Category.GetCategory(_doc, catId);
                // Makes sure these structural categories are visible even if the view type hid
                // them.
                if (cat != null && _viewPlan.CanCategoryBeHidden(cat.Id))
                {
                    _viewPlan.SetCategoryHidden(cat.Id, false);
                }
            }

            // use blue halftone output for floor category
            var fillPatternElem = DBUtils.DocumentHelper.GetSolidFillPattern(_doc);
            // Without a solid fill pattern the floor override is not applied.
            if (fillPatternElem != null)
            {
                var ogs = new OverrideGraphicSettings();
                ogs.SetHalftone(true);
                ogs.SetSurfaceForegroundPatternId(fillPatternElem.Id);

                var surfaceForegroundPatternColor = new Color(206, 230, 240);
                ogs.SetSurfaceForegroundPatternColor(surfaceForegroundPatternColor);

                _viewPlan.SetCategoryOverrides(Category.GetCategory(_doc, BuiltInCategory.OST_Floors).Id, ogs);
            }
        }

        private FamilySymbol GetSpanDirectionSymbol()
        {
            var filteredElementCollector = new FilteredElementCollector(_doc).WhereElementIsElementType();
            var symbols = filteredElementCollector.OfClass(typeof(FamilySymbol)).ToElements();
            var genericAnot = filteredElementCollector.OfClass(typeof(FamilySymbol)).OfCategory(BuiltInCategory.OST_SpanDirectionSymbol).ToElements();

            var elements2 = symbols.Where(e => e.Category.CategoryType == Autodesk.Revit.DB.CategoryType.Annotation && e.Name.Contains("zweiachsig")).Cast<FamilySymbol>().ToList();

            return elements2.FirstOrDefault();
        }

        /// <summary>
        /// Draws one arrow through the centre of the box along the angle: a detail line with a
        /// filled triangle at each end, all colored by GraphicSettings.
        /// </summary>
        private ICollection<ElementId> CreateSpanDirection(double angle, BoundingBoxXYZ bb, bool IsMinor = false)
        {
            var elements = new List<Element>();

            try
            {
                double inset = 100.0;
                // The line is placed 100 internal units (feet) above the top of the box.
                double alt = bb.Max.Z + inset;
                var min2 = new XYZ(0.5 * (bb.Min.X + bb.Max.X), 0.5 * (bb.Min.Y + bb.Max.Y), 0.0);

                var sx = bb.Max.X - bb.Min.X;
                var sy = bb.Max.Y - bb.Min.Y;

                var ct = Math.Cos(angle);
                var st = Math.Sin(angle);

                // The arrow length is 30 percent of the shorter box side but at least 6 ft; a 100
                // by 50 ft box gives 15 ft, a 10 by 10 ft box gives 6 ft.
                var size = Math.Max(0.3 * Math.Min(sx, sy), 6.0);

                var vf = new XYZ(size * ct, size * st, 0.0);

                // The major arrow runs half its length each way from the centre, for a full length
                // of size; the minor arrow uses 0.33 each way, for about two thirds of it.
                XYZ start2D = IsMinor ? vf * 0.33 : vf * 0.5;

                var start = min2 - start2D + (XYZ.BasisZ * alt);
                var end = min2 + start2D + XYZ.BasisZ * alt;

                Line geomLine = Line.CreateBound(start, end);
                elements.Add(_doc.Create.NewDetailCurve(_viewPlan, geomLine));

                if (elements.Last() is DetailCurve)
                {
                    // The line takes the projection style of the hidden lines category when that
                    // category exists.
                    var elem = _doc.Settings.Categories[BuiltInCategory.OST_LinesHiddenLines];

                    if (elem != null)
                    {
                        var dc = elements.Last() as DetailCurve;
                        dc.LineStyle = elem.GetGraphicsStyle(GraphicsStyleType.Projection);
                    }
                }

                _viewPlan.SetElementOverrides(elements.Last().Id, GraphicSettings);


                // decorate
                var v0 = vf * 0.2;
                var v1 = new XYZ(-v0.Y * 0.3, v0.X * 0.3, 0.0);

                var curveLoop = new CurveLoop();
                {
                    var pt0 = start + v0;
                    var pt1 = pt0 + v1;
                    curveLoop.Append(Line.CreateBound(start, pt0));
                    curveLoop.Append(Line.CreateBound(pt0, pt1));
                    curveLoop.Append(Line.CreateBound(pt1, start));
                    var curveLoops = new List<CurveLoop> { curveLoop };
                    // The triangle uses the filled region type returned by SolidFillPattern.
                    elements.Add(FilledRegion.Create(_doc, SolidFillPattern, _viewPlan.Id, new List<CurveLoop> { curveLoop }));
                }

                _viewPlan.SetElementOverrides(elements.Last().Id, GraphicSettings);


                curveLoop = new CurveLoop();
                {
                    // The second head mirrors the first at the other end, so the arrow points both
                    // ways.
                    var pt0 = end - v0;
                    var pt1 = pt0 - v1;
                    
                    curveLoop.Append(Line.CreateBound(end, pt0));
                    curveLoop.Append(Line.CreateBound(pt0, pt1));
                    curveLoop.Append(Line.CreateBound(pt1, end));

                    elements.Add(FilledRegion.Create(_doc, SolidFillPattern, _viewPlan.Id, new List<CurveLoop> { curveLoop }));
                }

                _viewPlan.SetElementOverrides(elements.Last().Id, GraphicSettings);
            }

            catch (Exception e)
            {
                // Failures are only asserted, so the ids of elements created before the failure
                // are still returned.
                Debug.rvt_assert(false, e.Message);
            }

            return elements.Where(e => e != null).Select(e => e.Id).ToArray();
        }

        /// <summary>
        /// Finds a filled region type with a black solid foreground, caches it, and falls back to
        /// the first filled region type if no such type exists.
        /// </summary>
        ElementId SolidFillPattern
        {
            get
            {
                if (_solidFillPattern != null)
                {
                    return _solidFillPattern.Id;
                }

                var elements = new FilteredElementCollector(_doc).OfClass(typeof(FilledRegionType)).ToElements();

                try
                {
                    // First throws when nothing matches; the catch then takes the first type of
                    // any kind.
                    _solidFillPattern = elements.First(up);
                }
                catch (Exception)
                {
                    _solidFillPattern = elements.First();
                }

                return _solidFillPattern?.Id ?? ElementId.InvalidElementId;

                // Matches a filled region type whose foreground pattern is a solid fill and whose
                // valid foreground color is pure black (0,0,0).
                bool up(Element e)
                {
                    if (!(e is FilledRegionType filledRegionType))
                    {
                        return false;
                    }

                    if (!(_doc.GetElement(filledRegionType.ForegroundPatternId) is FillPatternElement fillPat))
                    {
                        return false;
                    }

                    if (fillPat.GetFillPattern()?.IsSolidFill == true && filledRegionType.ForegroundPatternColor.IsValid)
                    {
                        var filledRegionBackgroundColor = filledRegionType.ForegroundPatternColor;

                        if (filledRegionBackgroundColor.Red == 0
                            && filledRegionBackgroundColor.Green == 0
                            && filledRegionBackgroundColor.Blue == 0)
                        {
                            return true;
                        }
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Red override for projection lines and surface patterns, created once and reused for
        /// every symbol element.
        /// </summary>
        OverrideGraphicSettings GraphicSettings
        {
            get
            {
                if (_graphicSettings != null)
                {
                    return _graphicSettings;
                }

                Color highlightColor = new Color(255, 0, 0);
                _graphicSettings = new OverrideGraphicSettings();
                _graphicSettings.SetProjectionLineColor(highlightColor);
                _graphicSettings.SetProjectionLineColor(highlightColor);
                _graphicSettings.SetSurfaceBackgroundPatternColor(highlightColor);
                _graphicSettings.SetSurfaceForegroundPatternColor(highlightColor);

                return _graphicSettings;
            }

        }

        /// <summary>
        /// Draws the overall top and right dimensions of the combined box and one dimension for
        /// each distinct edge length of the floor's first face.
        /// </summary>
        private ICollection<ElementId> CreateDimension(Floor floor, BoundingBoxXYZ bbAll)
        {
            try
            {
                var dimlines = new List<ElementId>();

                var level = _doc.GetElement(floor.LevelId) as Level;
                var opt = new Options { DetailLevel = ViewDetailLevel.Medium, ComputeReferences = true };
                var geom = floor.get_Geometry(opt);
                // First throws if no geometry object is a solid with faces; the catch then logs it
                // and returns an empty list.
                var solid = geom?.First(g => (g as Solid)?.Faces.Size > 0) as Solid;
                var face = solid?.Faces[0];

                if (face == null)
                {
                    return dimlines;
                }

                var bb = face.GetBoundingBox();

                // The centre of the face's UV box is evaluated to get a point on the face; only
                // its X and Y are used.
                UV mid = new UV(0.5 * (bb.Max.U + bb.Min.U), 0.5 * (bb.Max.V + bb.Min.V));
                var unitZ = XYZ.BasisZ;
                var pt = face.Evaluate(mid);
                // All dimension geometry sits at the level elevation, or at the top of the
                // combined box when the level cannot be found.
                var pt1 = new XYZ(pt.X, pt.Y, level?.Elevation ?? bbAll.Max.Z);

                Plane plane = Plane.CreateByNormalAndOrigin(unitZ, pt1);
                SketchPlane sketchplane = SketchPlane.Create(_doc, plane);

                var dimensionTypes = new FilteredElementCollector(_doc);
                dimensionTypes.OfClass(typeof(DimensionType));
                // The first linear dimension type found is the source for the duplicate below.
                var dimesionType = dimensionTypes.Cast<DimensionType>().ToList().FirstOrDefault(s => s.StyleType == DimensionStyleType.Linear);
                // A new linear dimension type is duplicated on the first call and reused by later
                // floors. It is removed when the group rolls back.
                var newdimesionType = dimensionTypes.Cast<DimensionType>().FirstOrDefault(s => s.Name == "new dimesionType") ?? dimesionType?.Duplicate("new dimesionType") as DimensionType;
                // Sets the line color parameter on the type used for all of these dimensions.
                newdimesionType.get_Parameter(BuiltInParameter.LINE_COLOR)?.Set(15532032);

                var hiddenLineStyle = _doc.Settings.Categories[BuiltInCategory.OST_LinesHiddenLines];

                // Draws the measured segment as a model line on the sketch plane, then places a
                // dimension between its two end references along a copy of the line moved sideways
                // by off in the horizontal plane.
                void CreateDimensionInternal(Curve boundaryCurve, double off)
                {
                    if (boundaryCurve == null)
                    {
                        return;
                    }

                    // Non-straight boundary curves are measured as the straight chord between
                    // their end points.
                    var line = boundaryCurve as Line ?? Line.CreateBound(boundaryCurve.GetEndPoint(0), boundaryCurve.GetEndPoint(1));
                    var modelLine = _doc.Create.NewModelCurve(line, sketchplane);

                    if (hiddenLineStyle != null)
                    {
                        modelLine.LineStyle = hiddenLineStyle.GetGraphicsStyle(GraphicsStyleType.Projection);
                    }

                    var line2 = line.CreateOffset(off, unitZ) as Line;
                    ReferenceArray refOfLine = new ReferenceArray();
                    refOfLine.Append(modelLine.GeometryCurve.GetEndPointReference(0));
                    refOfLine.Append(modelLine.GeometryCurve.GetEndPointReference(1));

                    if (newdimesionType != null)
                    {
                        dimlines.Add(_doc.Create.NewDimension(_viewPlan, line2, refOfLine, newdimesionType).Id);
                    }
                    else
                    {
                        // Uses the document's default dimension type when no linear type was
                        // found.
                        dimlines.Add(_doc.Create.NewDimension(_viewPlan, line2, refOfLine).Id);
                    }
                    

                }

                // top major dimension
                var offset = _isViewDirectionUp ? 2.0 : -2.5;
                var topHorLine = Line.CreateBound(new XYZ(bbAll.Min.X, bbAll.Max.Y, pt1.Z), new XYZ(bbAll.Max.X, bbAll.Max.Y, pt1.Z));
                CreateDimensionInternal(topHorLine, 0.8 * offset);

                // right direction
                var rightVertLine = Line.CreateBound(new XYZ(bbAll.Max.X, bbAll.Min.Y, pt1.Z), new XYZ(bbAll.Max.X, bbAll.Max.Y, pt1.Z));
                CreateDimensionInternal(rightVertLine, -1.5 * offset);

                // Edges shorter than 0.1 m are not dimensioned.
                var minSingleLength = 0.1.MeterToFeet();
                var intList = new SortedSet<int>();

                foreach (EdgeArray edgeArray in face.EdgeLoops)
                {
                    foreach (Edge edge in edgeArray)
                    {

                        var start = edge.AsCurve()?.GetEndPoint(0) ?? new XYZ();
                        var end = edge.AsCurve()?.GetEndPoint(1) ?? new XYZ();

                        // enforce same elevation for all dimensions
                        start = new XYZ(start.X, start.Y, pt1.Z);
                        end = new XYZ(end.X, end.Y, pt1.Z);

                        var line = Line.CreateBound(start, end);

                        // Edges as long as the overall width or depth are skipped because the
                        // overall dimensions already show them.
                        if (!Utils.Math.isEqual(line.Length, topHorLine.Length) 
                            && !Utils.Math.isEqual(line.Length, rightVertLine.Length)
                            && !(line.Length < minSingleLength))
                        {

                            // do not add dimensions with identical length, e.g. top and bottom of top-aligned Slab
                            if (intList.Add((int)(Math.Round(line.Length.FeetToMeter(), 3) * 1000.0)))
                            {
                                CreateDimensionInternal(line, -1.0 * offset);
                            }
                        }
                    }
                }

                return dimlines;
            }
            catch (Exception e)
            {
                string info = string.Format("Exception: {0}\nSource: {1}\nTrace: {2}", e.Message, e.Source, e.StackTrace);
                Debug.rvt_assert(false, info);
                Application.Instance.logError(info);
                return new List<ElementId>();
            }
        }

        /// <summary>
        /// Ties all four view range planes to the same level and converts the meter offsets to
        /// feet.
        /// </summary>
        private static void SetViewRange(PlanViewRange viewRange, ElementId levelId, double topOffset, double cutOffset, double bottomOffset, double depthOffset)
        {
            viewRange.SetLevelId(PlanViewPlane.TopClipPlane, levelId);
            viewRange.SetOffset(PlanViewPlane.TopClipPlane, topOffset.MeterToFeet());

            viewRange.SetLevelId(PlanViewPlane.CutPlane, levelId);
            viewRange.SetOffset(PlanViewPlane.CutPlane, cutOffset.MeterToFeet());

            viewRange.SetLevelId(PlanViewPlane.BottomClipPlane, levelId);
            viewRange.SetOffset(PlanViewPlane.BottomClipPlane, bottomOffset.MeterToFeet());

            viewRange.SetLevelId(PlanViewPlane.ViewDepthPlane, levelId);
            viewRange.SetOffset(PlanViewPlane.ViewDepthPlane, depthOffset.MeterToFeet());
        }
        #endregion

        #region data

        private UIDocument _uiDoc { get; set; }
        private Document _doc { get; set; }
        private View _activeView { get; set; }
        private ViewPlan _viewPlan;
        private ICollection<ElementId> _floors;
        /// <summary>
        /// True only when a fallback plan type that does not look down could not be duplicated; it
        /// sets the sign of the dimension offsets.
        /// </summary>
        private readonly bool _isViewDirectionUp;
        /// <summary>
        /// Ids of the major arrow lines and heads of all floors, three per floor when creation
        /// succeeds.
        /// </summary>
        private List<ElementId> _majorSpanSymbol = new List<ElementId>();
        private List<ElementId> _minorSpanSymbol = new List<ElementId>();
        /// <summary>
        /// Both flags start true and are cleared once symbols are created; the show and hide
        /// methods keep them in step with the view.
        /// </summary>
        private bool _isMajorSpanSymbolHidden = true;
        private bool _isMinorSpanSymbolHidden = true;
        private TransactionGroup _transactionGroup;
        /// <summary>
        /// Dispose commits the transaction group only when this is true; otherwise it rolls the
        /// group back.
        /// </summary>
        private bool LetViewAlive = false;

        /// <summary>
        /// Cached result of SolidFillPattern, so the search runs only once.
        /// </summary>
        private Element _solidFillPattern = null;

        /// <summary>
        /// Cached red override built on first use of GraphicSettings.
        /// </summary>
        private OverrideGraphicSettings _graphicSettings = null;
        #endregion
    }
}
