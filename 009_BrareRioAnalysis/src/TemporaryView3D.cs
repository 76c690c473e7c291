/*
 * Creates a throwaway isometric 3D view with the analytical model shown, for code that needs a 3D
 * view of the document. The constructor opens its own Transaction, or a SubTransaction when a
 * transaction is already running. It creates and configures the view inside that transaction and
 * leaves the transaction open. Dispose rolls the transaction back, which removes the view again,
 * so the view exists only until Dispose. View stays null when the document is read-only, has no 3D
 * view type, or view creation returns null.
 */
#region Using directives

using System;
using System.Linq;

using Autodesk.Revit.DB;

#endregion

namespace BrareRio.Analysis
{
    public class TemporaryView3D : IDisposable
    {
        private readonly Document _doc;
        private Transaction _transaction;
        private SubTransaction _sub_transaction;
        private View3D _view3D;

        public View3D View { get { return _view3D; } }

        public TemporaryView3D(Document doc)
        {
            _doc = doc;

            // The first three-dimensional view family type found is used; no particular type is
            // preferred.
            var analytical_view3D_family_type = new FilteredElementCollector(_doc).OfClass(typeof(ViewFamilyType))
                .Cast<ViewFamilyType>()
                .Where(ft => ft.ViewFamily == ViewFamily.ThreeDimensional).FirstOrDefault();
            
            // If no regular 3D view type exists, we won't be able to create a view.
            if (analytical_view3D_family_type == null)
            {
                Debug.rvt_assert(false, "Document contains no three dimension view family!");
                return;
            }

            // A read-only document gets no view and no transaction, and View stays null.
            if (!doc.IsReadOnly)
            {
                try
                {
                    bool started = false;

                    // IsModifiable is true while a transaction is already open, so a
                    // SubTransaction nested in it is used instead of a new Transaction.
                    if (doc.IsModifiable)
                    {
                        started = (_sub_transaction = new SubTransaction(doc)) != null && _sub_transaction?.Start() == TransactionStatus.Started;
                    }
                    else
                    {
                        started = (_transaction = new Transaction(doc)) != null && _transaction?.Start("With temporary view") == TransactionStatus.Started;
                    }

                    if (started)
                    {
                        _view3D = View3D.CreateIsometric(_doc, analytical_view3D_family_type.Id);
                        if(_view3D == null)
                        {
                            // Only the transaction that was started is non-null, so just one of
                            // these rollbacks takes effect.
                            _transaction?.RollBack();
                            _sub_transaction?.RollBack();
                            return;
                        }

                        _view3D.Name = "9EF9B02A-60ED-4325-92D3-C29F0ADB5F26"; // Fixed unique name that will not conflict with any user view name.

                        // Shows the analytical model categories as a group in the new view; the
                        // loop below then switches on single categories.
                        _view3D.AreAnalyticalModelCategoriesHidden = false;

                        foreach (var cat in _doc.Settings.Categories)
                        {
                            if (!(cat is Category) || (cat as Category).CategoryType != Autodesk.Revit.DB.CategoryType.AnalyticalModel)
                            {
                                continue;
                            }

                            switch ((cat as Category).Id.IntegerValue)
                            {
                                case (int)BuiltInCategory.OST_WallAnalytical:
                                case (int)BuiltInCategory.OST_WallFoundationAnalytical:
                                case (int)BuiltInCategory.OST_IsolatedFoundationAnalytical:
                                case (int)BuiltInCategory.OST_FoundationSlabAnalytical:
                                case (int)BuiltInCategory.OST_FloorAnalytical:
                                case (int)BuiltInCategory.OST_ColumnAnalytical:
                                case (int)BuiltInCategory.OST_BraceAnalytical:
                                case (int)BuiltInCategory.OST_BeamAnalytical:
                                case -2005200:
                                    var category = cat as Category;

                                    // A category is switched on only if it is hidden, the view
                                    // allows its visibility to be controlled and it is not
                                    // read-only. All others are left as they are.
                                    if (category.get_Visible(_view3D) == false && category.get_AllowsVisibilityControl(_view3D) == true && category.IsReadOnly == false)
                                    {
                                        category.set_Visible(_view3D, true);
                                    }

                                    break;
                            }
                        }

                        //removing potential view filters on the created 3D view
                        Parameter viewFilterParam = _view3D.get_Parameter(BuiltInParameter.VIEW_FILTER);
                        if (viewFilterParam != null && viewFilterParam.IsReadOnly == false)
                        {
                            viewFilterParam.Set(ElementId.InvalidElementId);
                        }

                        // Regenerates the document so that the new view and its visibility
                        // settings are up to date before a caller uses View.
                        _doc.Regenerate();
                    }

                }
                catch (Exception)
                {
                    // On any failure, the open transaction is rolled back before the exception
                    // propagates, so no half-built view is left in the document.
                    CloseTransaction();
                    throw;
                }
            }

        }

        public void Dispose()
        {
            CloseTransaction();
        }

        /// <summary>
        /// Only one of the two fields is ever set, so the early return after the Transaction branch
        /// skips nothing. Each transaction is rolled back only if it started, then disposed and
        /// cleared, so a second call does nothing.
        /// </summary>
        private void CloseTransaction()
        {
            if (_transaction != null)
            {
                if (_transaction.HasStarted()) _transaction.RollBack();
                _transaction.Dispose();
                _transaction = null;
                return;
            }

            if (_sub_transaction != null)
            {
                if (_sub_transaction.HasStarted()) _sub_transaction.RollBack();
                _sub_transaction.Dispose();
                _sub_transaction = null;
            }
        }
    }
}
