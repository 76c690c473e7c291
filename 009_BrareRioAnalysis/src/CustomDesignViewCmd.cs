/*
 * Builds a 3D view for showing design groups. It takes the current selection and clears it. It
 * finds a view and a selection filter by fixed names, and picks the first solid fill pattern. It
 * also collects the distinct design-group values of the structural columns. Inside one transaction
 * it creates any of these that are missing, sets category visibility and transparency, and fills
 * the filter with the selected elements. It then opens a modal dialog with the collected data, and
 * if that dialog returns false it deletes the view in a second transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace BrareRio.Analysis
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class CustomDesignViewCmd : AnalysisCommand
    {
        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet element_set)
        {
            CustomDesignViewDlgData data = new CustomDesignViewDlgData();

            // The ids are kept here before the selection is cleared, and at 116 they decide
            // whether the filter gets new elements.
            List<ElementId> selectionSetIds = RevitUIDocument.Selection.GetElementIds().ToList();

            if (selectionSetIds.Count > 0)
            {
                RevitUIDocument.Selection.SetElementIds(new List<ElementId>());
            }

            FilteredElementCollector viewCollector = new FilteredElementCollector(RevitDocument)
                .OfClass(typeof(View3D));

            // FirstOrDefault gives null when no 3D view has exactly this name, and that null makes
            // the transaction below create the view.
            data.View = viewCollector.FirstOrDefault(v => (v as View3D)?.Name == "BrareRio Design Group View") as View3D;

            FilteredElementCollector selectionFilterCollector = new FilteredElementCollector(RevitDocument)
                .OfClass(typeof(SelectionFilterElement));

            SelectionFilterElement selectionFilter = selectionFilterCollector.FirstOrDefault(vf => (vf as SelectionFilterElement)?.Name == "BrareRio Design Group Filter") as SelectionFilterElement;

            FilteredElementCollector solidFillPatternCollector = new FilteredElementCollector(RevitDocument)
                .OfClass(typeof(FillPatternElement));

            // This is the first fill pattern whose pattern is solid fill; if there is none,
            // SolidFillPatternId keeps whatever value data starts with.
            Element solidFillElement = solidFillPatternCollector.FirstOrDefault(fp => (fp as FillPatternElement)?.GetFillPattern()?.IsSolidFill == true);

            if (solidFillElement != null)
            {
                data.SolidFillPatternId = solidFillElement.Id;
            }       
            
            FilteredElementCollector elementCollector = new FilteredElementCollector(RevitDocument)
                .OfCategory(BuiltInCategory.OST_StructuralColumns);
            
            foreach (Element element in elementCollector)
            {
                // The parameter is looked up by its shared-parameter GUID; a column without it
                // yields null, and the ?. check then skips that column.
                Parameter designGroupParam = element.get_Parameter(BrareRio.SharedParameter.getParameterGUID(BrareRio.SharedParameter.Parameter.BrareRio_DesignGroup));
                
                if(designGroupParam?.HasValue == true)
                {
                    string designGroup = designGroupParam.AsString();

                    // The Contains check keeps the list distinct in first-seen order, so columns
                    // with groups "A", "B", "A" give ["A", "B"].
                    if(!data.DesignGroups.Contains(designGroup))
                    {
                        data.DesignGroups.Add(designGroup);

                    }
                }
            }

            using (Transaction t = new Transaction(RevitDocument, "Create Custom View"))
            {
                t.Start();

                if (data.View == null)
                {
                    FilteredElementCollector viewFamilyTypeCollector = new FilteredElementCollector(RevitDocument)
                        .OfClass(typeof(ViewFamilyType));

                    Element viewFamilyType = viewFamilyTypeCollector.FirstOrDefault(ft => (ft as ViewFamilyType)?.ViewFamily == ViewFamily.ThreeDimensional);

                    if (viewFamilyType == null)
                    {
                        // Returning here leaves the started transaction uncommitted, so disposing
                        // it in the using block rolls it back.
                        return Result.Failed;
                    }

                    data.View = View3D.CreateIsometric(RevitDocument, viewFamilyType.Id);
                    
                    // The name must match the lookup at 27, so that later runs reuse this view
                    // instead of creating another one.
                    data.View.Name = "BrareRio Design Group View";
                    data.View.DisplayStyle = Autodesk.Revit.DB.DisplayStyle.ShadingWithEdges;
                }


                // In spite of the name, the loop passes false to SetCategoryHidden, so these five
                // categories are made visible, each with the same override.
                BuiltInCategory[] hideCategories =
                {
                    BuiltInCategory.OST_Floors,
                    BuiltInCategory.OST_Walls,
                    BuiltInCategory.OST_StructuralColumns,
                    BuiltInCategory.OST_StructuralFoundation,
                    BuiltInCategory.OST_StructuralFraming
                };

                OverrideGraphicSettings ogs = new OverrideGraphicSettings();
                // Surfaces of every listed category are drawn 30 percent transparent in this view.
                ogs.SetSurfaceTransparency(30);

                foreach (BuiltInCategory blt in hideCategories)
                {
                    Category category = Category.GetCategory(RevitDocument, blt);
                    data.View.SetCategoryHidden(category.Id, false);
                    data.View.SetCategoryOverrides(category.Id, ogs);
                }

                if (selectionFilter == null)
                {
                    // The filter is created empty; it only gets elements at 118 when something was
                    // selected.
                    selectionFilter = SelectionFilterElement.Create(RevitDocument, "BrareRio Design Group Filter");
                }

                // AddFilter runs only when the filter is not already on the view.
                if (!data.View.GetFilters().Contains(selectionFilter.Id))
                {
                    data.View.AddFilter(selectionFilter.Id);
                }

                if (selectionSetIds.Count > 0)
                {
                    // This replaces the filter's elements with the captured selection; when
                    // nothing was selected, the filter keeps its earlier ids.
                    selectionFilter.SetElementIds(selectionSetIds);
                    // The override starts from the view's existing settings for this filter, so
                    // only the surface pattern and color are changed.
                    OverrideGraphicSettings filterOgs = data.View.GetFilterOverrides(selectionFilter.Id);

                    if (data.SolidFillPatternId != null)
                    {
                        filterOgs.SetSurfaceForegroundPatternId(data.SolidFillPatternId);
                        filterOgs.SetSurfaceForegroundPatternColor(data.SolidFillColor);
                    }

                    data.View.SetFilterOverrides(selectionFilter.Id, filterOgs);
                }

                t.Commit();
            }

            CustomDesignViewDlg dlg = new CustomDesignViewDlg(RevitDocument, data);

            BrareRio.Threading.RevitProcess.instance().setMainWindowAsOwner(dlg);
            BrareRio.WPF.WindowPlacingManager.Instance.Manage(dlg);
            bool? dialogResult = dlg.ShowDialog();
            
            // Only an explicit false deletes data.View, and that happens whether this run found
            // the view or created it.
            if (dialogResult == false)
            {
                using (Transaction t = new Transaction(RevitDocument, "Create Custom View"))
                {
                    t.Start();
                    RevitDocument.Delete(data.View.Id);
                    t.Commit();
                }
            }

            return Result.Succeeded;
        }
    }
}
