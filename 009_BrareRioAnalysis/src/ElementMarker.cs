using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.Analysis
{
    /// <summary>
    /// This class used to mark elements in Revit views based on results data
    /// from BrareRio analysis and to change the view to expose them. The
    /// original view properties are restored when this instance is disposing,
    /// unless the changes are committed.
    /// </summary>
    public class ElementMarker : IDisposable
    {
        #region members
        protected UIDocument _uiDoc;
        protected Document _doc;
        private TransactionGroup _transactionGroup;
        private ElementId _currentViewId;
        private UIView _currentUIView;
        private BoundingBoxXYZ _sectionBox0;
        private bool _sectionBox0Active;
        private BoundingBoxXYZ _cropBox0;
        private bool _cropBox0Active;
        private bool _viewPropertiesChanged;
        public bool CommitChangesOnDispose {get;set;}
        public ElementId OnExposeVisibilityFalseFilterId { get; set; } = ElementId.InvalidElementId;
        #endregion
        #region constructor / destructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ui_doc">The Revit user interface document. Must not be null.</param>
        public ElementMarker(UIDocument ui_doc)
        {
            if (ui_doc == null)
                throw new ArgumentNullException("ui_doc", "Revit user interface may not be null!");
            _uiDoc = ui_doc;
            _doc = ui_doc.Document;
            _currentViewId = _uiDoc.ActiveGraphicalView.Id;
            _transactionGroup = new TransactionGroup(ui_doc.Document);
            // Every later view change runs as a Transaction inside this group, so Dispose can keep
            // or discard all of them together. Construction throws if the group cannot start.
            if (_transactionGroup.Start("Mark Elements") != TransactionStatus.Started)
                throw new Exception("ElementMarker can't start transaction!");
            // The section box is captured only for 3D views; other views leave it null, and
            // ResetViewProperties then skips restoring it.
            _sectionBox0 = (_uiDoc.ActiveGraphicalView as View3D)?.GetSectionBox();
            _sectionBox0Active = (_uiDoc.ActiveGraphicalView as View3D)?.IsSectionBoxActive ?? false;
            _cropBox0 = _uiDoc.ActiveGraphicalView.CropBox;
            _cropBox0Active = _uiDoc.ActiveGraphicalView.CropBoxActive;
        }
        /// <summary>
        /// Dispose this object.
        /// </summary>
        public void Dispose()
        {
            // The status check makes a second Dispose call do nothing, because the group is nulled
            // after it is assimilated or rolled back.
            if (_transactionGroup != null && _transactionGroup.GetStatus() == TransactionStatus.Started)
            {
                // Assimilate merges every committed inner transaction into one undo entry.
                // RollBack discards all of them, which also undoes the crop, section box and
                // filter changes.
                if (CommitChangesOnDispose)
                    _transactionGroup.Assimilate();
                else
                    _transactionGroup.RollBack();
                _transactionGroup = null;
            }
        } // Dispose()
        #endregion
        #region methods
        /// <summary>
        /// Gets the currently active UIView.
        /// </summary>
        /// <returns>The active UIView.</returns>
        public UIView GetCurrentUIView()
        {
            // get the current UIView
            if (_currentUIView == null || _currentViewId != _uiDoc.ActiveGraphicalView.Id)
            {
                _currentViewId = _uiDoc.ActiveGraphicalView.Id;
                _currentUIView = _uiDoc.GetOpenUIViews().FirstOrDefault(uiv => uiv.ViewId == _currentViewId);
            }
            return _currentUIView;
        }
        /// <summary>
        /// Reset the view properties.
        /// </summary>
        protected void ResetViewProperties()
        {
            // Nothing is restored unless ExposeElements committed a change since the last reset,
            // which avoids an empty transaction.
            if (!_viewPropertiesChanged)
                return;

            using (var t = new Transaction(_uiDoc.Document))
            {
                if (t.Start("Reset View") == TransactionStatus.Started)
                {
                    View view = _uiDoc.ActiveGraphicalView;
                    View3D view3D = view as View3D;
                    // A section box is restored only when one was captured at construction. The
                    // captured boxes belong to the view that was active then, not necessarily the
                    // current one.
                    if (view3D != null && _sectionBox0 != null)
                    {
                        view3D.SetSectionBox(_sectionBox0);
                        view3D.IsSectionBoxActive = _sectionBox0Active;
                    }
                    if (_cropBox0 != null)
                    {
                        view.CropBox = _cropBox0;
                        view.CropBoxActive = _cropBox0Active;
                    }
                    // The filter is only made visible again, not removed, so it stays applied to
                    // the view after the reset.
                    if (OnExposeVisibilityFalseFilterId != ElementId.InvalidElementId && view.IsFilterApplied(OnExposeVisibilityFalseFilterId))
                    {
                        view.SetFilterVisibility(OnExposeVisibilityFalseFilterId, true);
                    }
                    // Regenerate runs before Commit so that ZoomToFit works from the restored
                    // geometry.
                    _uiDoc.Document.Regenerate();
                    t.Commit();
                    GetCurrentUIView()?.ZoomToFit();
                    // The flag is cleared only when the reset transaction started, so a failed
                    // start leaves it set and the reset is tried again next time.
                    _viewPropertiesChanged = false;
                }
            }
        } // ResetViewProperties()
        /// <summary>
        /// Mark the Revit elements corresponding to the provided unique ids in the
        /// currently active view. And remove current selection if any.
        /// </summary>
        /// <param name="uniqueIds">A non-empty enumeration of unique ids. May not be null.</param>
        /// <remarks>
        /// Elements that are not part of the Revit model will not be marked.
        /// If there are no elements to mark, then the current selection will be
        /// cleared.
        /// </remarks>
        public void MarkElements(IEnumerable<string> uniqueIds)
        {
            if (uniqueIds == null)
                throw new ArgumentNullException("uniqueIds");
            try
            {
                // Any earlier crop or section box is reset first, so marking always works on the
                // original view extents.
                ResetViewProperties();
                List<ElementId> markedIds = new List<ElementId>();
                if (uniqueIds.Count() > 0)
                {
                    // Unknown unique ids are mapped to InvalidElementId, not dropped. If
                    // SetElementIds rejects them, the catch below clears the whole selection.
                    markedIds.AddRange(uniqueIds.Select(id => _doc.GetElement(id)?.Id ?? ElementId.InvalidElementId));
                }
                _uiDoc.Selection.SetElementIds(markedIds);
            }
            catch (Exception) // no element marked!
            {
                _uiDoc.Selection.SetElementIds(new List<ElementId>());
            }
        } // MarkElements()
        /// <summary>
        /// Exposes the Revit elements related to the given unique ids in the
        /// currently active view.
        /// </summary>
        /// <param name="uniqueIds">A non-empty enumeration of unique ids. May not be null.</param>
        /// <remarks>
        /// If there are no elements to expose, then the original view properties
        /// are restored. If exposing fails, the current selection will be cleared.
        /// </remarks>
        public void ExposeElements(IEnumerable<string> uniqueIds)
        {
            if (uniqueIds == null)
                throw new ArgumentNullException("uniqueIds");
            try
            {
                var view = _uiDoc.ActiveGraphicalView;
                if (uniqueIds.Count() > 0 && view != null)
                {
                    // GetElement returns null for an unknown id, and get_BoundingBox can return
                    // null for an element with no box in this view. Either way the
                    // NullReferenceException is caught below and the selection is cleared.
                    List<Element> elements = uniqueIds.Select(uid => _doc.GetElement(uid)).ToList();
                    // targetBB starts as the first element's box and is grown in place into the
                    // union of all boxes, axis by axis.
                    BoundingBoxXYZ targetBB = elements.First().get_BoundingBox(view);
                    foreach (var e in elements.Skip(1))
                    {
                        var eBB = e.get_BoundingBox(view);
                        var vMin = targetBB.Min;
                        var bbMin = eBB.Min;
                        targetBB.Min = new XYZ(Math.Min(vMin.X, bbMin.X), Math.Min(vMin.Y, bbMin.Y), Math.Min(vMin.Z, bbMin.Z));
                        var vMax = targetBB.Max;
                        var bbMax = eBB.Max;
                        targetBB.Max = new XYZ(Math.Max(vMax.X, bbMax.X), Math.Max(vMax.Y, bbMax.Y), Math.Max(vMax.Z, bbMax.Z));
                    }
                    var v = targetBB.Min;
                    // The union is padded by 2.0 internal units (feet) on every side, so the
                    // marked elements are not cut at the crop edge. For example, a Min of (10, 0,
                    // 3) becomes (8, -2, 1).
                    targetBB.Min = new XYZ(v.X -2.0, v.Y - 2.0, v.Z - 2.0);
                    v = targetBB.Max;
                    targetBB.Max = new XYZ(v.X + 2.0, v.Y + 2.0, v.Z + 2.0);
                    using (var t = new Transaction(_uiDoc.Document))
                    {
                        if (t.Start("Crop elements") == TransactionStatus.Started)
                        {
                            View3D view3D = view as View3D;
                            // 3D views get a section box. Other views get a crop box made from the
                            // same bounds, expressed in the crop box's own coordinates.
                            if (view3D != null)
                            {
                                view3D.SetSectionBox(targetBB);
                                view3D.IsSectionBoxActive = true;
                            }
                            else
                            {
                                BoundingBoxXYZ cropBB = view.CropBox;
                                Transform toView = cropBB.Transform.Inverse.Multiply(targetBB.Transform);
                                var pts = (from x in new[] { targetBB.Min.X, targetBB.Max.X }
                                           from y in new[] { targetBB.Min.Y, targetBB.Max.Y }
                                           from z in new[] { targetBB.Min.Z, targetBB.Max.Z }
                                           select toView.OfPoint(new XYZ(x, y, z))).ToList();
                                cropBB.Min = new XYZ(pts.Min(p => p.X), pts.Min(p => p.Y), pts.Min(p => p.Z));
                                cropBB.Max = new XYZ(pts.Max(p => p.X), pts.Max(p => p.Y), pts.Max(p => p.Z));
                                view.CropBox = cropBB;
                                view.CropBoxActive = true;
                            }
                            // The filter is hidden inside the same transaction as the crop, so
                            // ResetViewProperties can make it visible again as part of one reset.
                            if (OnExposeVisibilityFalseFilterId != ElementId.InvalidElementId)
                            {
                                if (!view.IsFilterApplied(OnExposeVisibilityFalseFilterId))
                                    view.AddFilter(OnExposeVisibilityFalseFilterId);
                                view.SetFilterVisibility(OnExposeVisibilityFalseFilterId, false);
                                _doc.Regenerate();
                            }
                            t.Commit();
                            // Set only after a successful commit, so a reset is attempted only
                            // when a change was actually made.
                            _viewPropertiesChanged = true;
                        }
                    }
                    var targets = elements.Select(e => e.Id).ToArray();
                    _uiDoc.Selection.SetElementIds(targets);
                    GetCurrentUIView()?.ZoomToFit();
                }
                else
                {
                    // An empty id list, or no active view, restores the original view without
                    // changing the selection.
                    ResetViewProperties();
                }
            } // try
            catch (Exception e) // something went wrong, so we deselect everything
            {
                Debug.rvt_assert(false, e.Message);
                _uiDoc.Selection.SetElementIds(new List<ElementId>());
            }
        } // ExposeElements()
        #endregion
    }
}
