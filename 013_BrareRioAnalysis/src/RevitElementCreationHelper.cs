namespace BrareRio.Analysis
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Analysis;
    using System.Windows.Media.Media3D;
    using System.Collections.Generic;
    using System.Linq;
    using Texts;
    using System;

    /// <summary>
    /// Helpers that find or create Revit elements for result display. Each create method opens its
    /// own Transaction, so callers must not already hold an open transaction on the document.
    /// </summary>
    public static class RevitElementCreationHelper
    {
        /// <summary>
        /// Creates an AnalysisDisplayStyle
        /// </summary>
        /// <param name="doc">The Revit document</param>
        /// <param name="path">The path of the analysis</param>
        /// <returns>AnalysisDisplayStyle</returns>
        public static AnalysisDisplayStyle CreateAnalysisDisplayStyleIfNecessary(Document doc, (CategoryType, ResultType, DisplayType, DisplayValue) path)
        {
            DisplayStyle displayStyle = ResultsProvider.MapPathToDisplayStyleType(path);
            // The style name is built only from the display style and the display value, so paths
            // that differ in category, result type or display type but map to the same style share
            // one AnalysisDisplayStyle. Renaming this pattern makes styles already saved in
            // documents unreachable and creates duplicates.
            string name = "BrareRio " + displayStyle.ToString() + " " + path.Item4.ToString();

            // The lookup by name comes first so that repeated calls reuse the style instead of
            // starting a new transaction each time.
            AnalysisDisplayStyle style = getAnalysisDisplayStyle(doc, name);

            if (style == null)
            {
                style = createAnalysisDisplayStyle(doc, name, displayStyle, path.Item4);
            }

            return style;
        }

        /// <summary>
        /// Retrieves an existing AnalysisDisplayStyle with a given name from a document, or returns null if none is found.
        /// </summary>
        /// <param name="doc">The Revit document in which to search for the AnalysisDisplayStyle</param>
        /// <param name="name">The name of the AnalysisDisplayStyle to retrieve</param>
        /// <returns>The AnalysisDisplayStyle with the given name in the given document, or null if none was found</returns>
        private static AnalysisDisplayStyle getAnalysisDisplayStyle(Document doc, string name)
        {
            AnalysisDisplayStyle style = null;

            FilteredElementCollector collector = new FilteredElementCollector(doc);
            ICollection<Element> elements = collector.OfClass(typeof(AnalysisDisplayStyle)).ToElements();
            // The match is exact and case-sensitive. When several styles share the name, the first
            // one the collector returns is used.
            IEnumerable<Element> enumerable = elements.Where((Element element) => { return element.Name.Equals(name); });

            if (enumerable.Count() != 0)
            {
                style = enumerable.Cast<AnalysisDisplayStyle>().ElementAt(0);
            }

            return style;
        }

        /// <summary>
        /// Creates an AnalysisDisplayStyle based on user input in a new Transaction.
        /// </summary>
        /// <param name="doc">The Revit document in which to create the AnalysisDisplayStyle.</param>
        /// <param name="name">The name of the AnalysisDisplayStyle to create.</param>
        /// <param name="displayStyle">The style of the AnalysisDisplayStyle to create.</param>
        /// <param name="displayValue">The value of the AnalysisDisplayStyle to create.</param>
        /// <returns>The newly created AnalysisDisplayStyle.</returns>
        private static AnalysisDisplayStyle createAnalysisDisplayStyle(Document doc, string name, DisplayStyle displayStyle, DisplayValue displayValue)
        {
            AnalysisDisplayStyle style = null;

            // If the transaction does not start, the method returns null, so callers must handle a
            // null style.
            using (Transaction t = new Transaction(doc))
            {
                if (t.Start("Create AnalysisDisplayStyle") == TransactionStatus.Started)
                {
                    // Any DisplayStyle value outside these three branches leaves style null, but
                    // the empty transaction is still committed.
                    if (displayStyle == DisplayStyle.Diagram)
                    {
                        style = AnalysisDisplayStyle.CreateAnalysisDisplayStyle(doc, name, getDefaultDiagramSettings(), getDefaultDiagramColorSettings(displayValue), getDefaultLegendSettings(displayValue));
                    }
                    else if (displayStyle == DisplayStyle.Colored_Surface)
                    {
                        style = AnalysisDisplayStyle.CreateAnalysisDisplayStyle(doc, name, getDefaultColoredSurfaceSettings(), getDefaultColoredSurfaceColorSettings(), getDefaultLegendSettings(displayValue));
                    }
                    else if (displayStyle == DisplayStyle.Vector)
                    {
                        // Vector styles reuse the diagram colour settings, so vectors get the same
                        // blue or green maximum and red zero entry as diagrams.
                        style = AnalysisDisplayStyle.CreateAnalysisDisplayStyle(doc, name, getDefaultVectorSettings(displayValue), getDefaultDiagramColorSettings(displayValue), getDefaultLegendSettings(displayValue));
                    }

                    // A failed commit is reported only in debug mode, and the style reference
                    // created inside the transaction is still returned.
                    if (TransactionStatus.Committed != t.Commit() && ResultsVisualiser.DEBUGMODE)
                        System.Windows.MessageBox.Show("Transaction to create AnalysisDisplayStyle could not be committed");
                }
            }

            return style;
        }

        /// <summary>
        /// Sets an AnalysisDisplayStyle to its default settings.
        /// </summary>
        /// <param name="doc">The Revit document containing the AnalysisDisplayStyle.</param>
        /// <param name="style">The AnalysisDisplayStyle to reset.</param>
        /// <param name="displayValue">The value of the AnalysisDisplayStyle to reset.</param>
        public static void SetDefault(Document doc, AnalysisDisplayStyle style, DisplayValue displayValue)
        {
            using (Transaction t = new Transaction(doc))
            {
                if (t.Start("Resetting AnalysisDisplayStyle") == TransactionStatus.Started)
                {
                    // The branch follows the settings the style already has rather than the
                    // display value passed in, so the style keeps its kind. A style with none of
                    // the three settings is left unchanged.
                    if (style.HasDiagramSettings())
                    {
                        style.SetDiagramSettings(getDefaultDiagramSettings());
                        style.SetColorSettings(getDefaultDiagramColorSettings(displayValue));
                        style.SetLegendSettings(getDefaultLegendSettings(displayValue));
                    }
                    else if (style.HasVectorSettings())
                    {
                        style.SetVectorSettings(getDefaultVectorSettings(displayValue));
                        style.SetColorSettings(getDefaultDiagramColorSettings(displayValue));
                        style.SetLegendSettings(getDefaultLegendSettings(displayValue));
                    }
                    else if (style.HasColoredSurfaceSettings())
                    {
                        style.SetColoredSurfaceSettings(getDefaultColoredSurfaceSettings());
                        style.SetColorSettings(getDefaultColoredSurfaceColorSettings());
                        style.SetLegendSettings(getDefaultLegendSettings(displayValue));
                    }

                    if (TransactionStatus.Committed != t.Commit() && ResultsVisualiser.DEBUGMODE)
                        System.Windows.MessageBox.Show("Transaction to change AnalysisDisplayStyle could not be committed");
                }
            }

        }

        /// <summary>
        /// Gets the default diagram settings for an AnalysisDisplayStyle object.
        /// </summary>
        /// <returns>An AnalysisDisplayDiagramSettings object with the default settings.</returns>
        private static AnalysisDisplayDiagramSettings getDefaultDiagramSettings()
        {
            // Values here must stay valid for Revit's diagram settings. Transparency is a
            // percentage from 0 to 100.
            AnalysisDisplayDiagramSettings settings = new AnalysisDisplayDiagramSettings();

            // Setting the transparency to 100% causes the deformations to be displayed invisible.
            settings.Transparency = 62;
            settings.OutlineColor = new Autodesk.Revit.DB.Color(184, 255, 164);

            return settings;
        }

        /// <summary>
        /// Gets the default colored surface settings for an AnalysisDisplayStyle object.
        /// </summary>
        /// <returns>An AnalysisDisplayColoredSurfaceSettings object with the default settings.</returns>
        private static AnalysisDisplayColoredSurfaceSettings getDefaultColoredSurfaceSettings()
        {
            AnalysisDisplayColoredSurfaceSettings settings = new AnalysisDisplayColoredSurfaceSettings();

            settings.Transparency = 20;

            return settings;
        }

        /// <summary>
        /// Gets the default vector settings for an AnalysisDisplayStyle object.
        /// </summary>
        /// <param name="displayValue">The <see cref="DisplayValue"/> corresponding to a display value</param>
        /// <returns>An AnalysisDisplayVectorSettings object with the default settings.</returns>
        private static AnalysisDisplayVectorSettings getDefaultVectorSettings(DisplayValue displayValue)
        {
            AnalysisDisplayVectorSettings settings = new AnalysisDisplayVectorSettings();

            // The first two underscore-separated parts of the enum name are tested for "area". For
            // example, area_VX gives "area" at index 0 and reinforcement_area_Shear gives it at
            // index 1. Every DisplayValue name contains an underscore, so index 1 always exists; a
            // new name without one would throw IndexOutOfRangeException.
            if (displayValue.ToString().Split('_')[0].Equals("area") || displayValue.ToString().Split('_')[1].Equals("area"))
                settings.ArrowheadScale = AnalysisDisplayStyleVectorArrowheadScale.Largest;

            return settings;
        }

        /// <summary>
        /// Gets the default legend settings for an AnalysisDisplayStyle object.
        /// </summary>
        /// <param name="displayValue">The <see cref="DisplayValue"/> corresponding to a display value</param>
        /// <returns>An AnalysisDisplayLegendSettings object with the default settings.</returns>
        private static AnalysisDisplayLegendSettings getDefaultLegendSettings(DisplayValue displayValue)
        {
            AnalysisDisplayLegendSettings settings = new AnalysisDisplayLegendSettings();

            settings.NumberOfSteps = 10;
            // The legend shows 10 steps, with values rounded to multiples of 0.05.
            settings.Rounding = 0.05;
            settings.ShowDataDescription = false;
            settings.ShowLegend = true;

            // area_MESH shows the mesh rather than a value range, so no legend is drawn for it.
            if (displayValue == DisplayValue.area_MESH) settings.ShowLegend = false;

            return settings;
        }

        /// <summary>
        /// Gets the default color settings for an AnalysisDisplayStyle object for use in diagram and vector display styles.
        /// </summary>
        /// <param name="displayValue">The <see cref="DisplayValue"/> corresponding to a display value</param>
        /// <returns>An AnalysisDisplayColorSettings object with the default settings.</returns>
        private static AnalysisDisplayColorSettings getDefaultDiagramColorSettings(DisplayValue displayValue)
        {
            AnalysisDisplayColorSettings settings = new AnalysisDisplayColorSettings();
            settings.ColorSettingsType = AnalysisDisplayStyleColorSettingsType.SolidColorRanges;

            // MinColor is left at its default. Non-shear values run to blue at the maximum and
            // shear values to green, with red pinned at the value 0 as the only intermediate
            // entry.
            settings.MaxColor = new Autodesk.Revit.DB.Color(0, 0, 255);

            // The check is a case-insensitive substring match, so any new DisplayValue whose name
            // contains "shear" also gets green.
            if (displayValue.ToString().ToLower().Contains("shear"))
            {
                settings.MaxColor = new Autodesk.Revit.DB.Color(0, 255, 0);
            }

            List<AnalysisDisplayColorEntry> middleColors = new List<AnalysisDisplayColorEntry>();
            middleColors.Add(new AnalysisDisplayColorEntry(new Autodesk.Revit.DB.Color(255, 0, 0), 0));
            settings.SetIntermediateColors(middleColors);

            return settings;
        }

        /// <summary>
        /// Gets the default color settings for an AnalysisDisplayStyle object for use in colored surface display style.
        /// </summary>
        /// <returns>An AnalysisDisplayColorSettings object with the default settings.</returns>
        private static AnalysisDisplayColorSettings getDefaultColoredSurfaceColorSettings()
        {
            int numberOfBins = 32;

            AnalysisDisplayColorSettings settings = new AnalysisDisplayColorSettings();
            settings.ColorSettingsType = AnalysisDisplayStyleColorSettingsType.SolidColorRanges;

            settings.MinColor = new Autodesk.Revit.DB.Color(0, 0, 255);
            settings.MaxColor = new Autodesk.Revit.DB.Color(255, 0, 0);

            List<AnalysisDisplayColorEntry> intermediateColors = new List<AnalysisDisplayColorEntry>();

            // The hue goes from 240 (blue) down toward 0 (red) in 32 equal steps of 240 / 32 =
            // 7.5. The entries are 240, 232.5, and so on down to 7.5; the final decrement to 0 is
            // never added, and red comes from MaxColor.
            double hue = 240f/*Blue*/;
            double hueDeltaPerBin = (double)hue / numberOfBins;

            for (int i = 0; i < numberOfBins; i++)
            {
                // The saturation and value have no effect on the image, so the maximum value is set for both
                intermediateColors.Add(new AnalysisDisplayColorEntry(CaseResults.HsvToColor(hue, 1.0, 1.0)));
                hue -= hueDeltaPerBin;
            }

            settings.SetIntermediateColors(intermediateColors);
            return settings;
        }

        /// <summary>
        /// Obtains an existing or creates a new result view template 3D.
        /// </summary>
        /// <param name="doc">The Revit document.</param>
        /// <returns>The element id of the result view template.</returns>
        public static ElementId GetResultViewTemplate3D(Document doc)
        {
            ElementId templateId = ElementId.InvalidElementId;
            // The template is found by its localized name. A document opened under another
            // language will not find a template created under the first, and a second one is
            // created.
            string templateName = TextResources.Instance.GetString("TXT_RESULTVIEW_TEMPLATE_NAME") + " 3D";

            var views = new FilteredElementCollector(doc)
                .OfClass(typeof(View))
                .OfType<View>()
                .Where(v => v.Name == templateName);

            // Any View with this name counts as a match, including one that is not a template.
            if (views.Any())
            {
                templateId = views.First().Id;
            }
            else
            {
                // This can return InvalidElementId when no 3D view family type exists or the
                // creation fails.
                templateId = createResultViewTemplate3D(doc, templateName);
            }

            return templateId;
        }

        /// <summary>
        /// Obtains an existing or creates a new result view template 2D.
        /// </summary>
        /// <param name="doc">The Revit document.</param>
        /// <returns>The element id of the result view template.</returns>
        public static ElementId GetResultViewTemplate2D(Document doc)
        {
            ElementId templateId = ElementId.InvalidElementId;
            string templateName = TextResources.Instance.GetString("TXT_RESULTVIEW_TEMPLATE_NAME") + " 2D";

            var views = new FilteredElementCollector(doc)
                .OfClass(typeof(View))
                .OfType<View>()
                .Where(v => v.Name == templateName);

            if (views.Any())
            {
                templateId = views.First().Id;
            }
            else
            {
                templateId = createResultViewTemplate2D(doc, templateName);
            }

            return templateId;
        }

        /// <summary>
        /// Creates a new result view template 3D.
        /// </summary>
        /// <param name="doc">The Revit document.</param>
        /// <param name="templateName">Name of the template.</param>
        /// <returns>The element id of the result view template.</returns>
        private static ElementId createResultViewTemplate3D(Document doc, string templateName)
        {
            ElementId resultId = ElementId.InvalidElementId;

            var viewFamilies = new FilteredElementCollector(doc)
                    .OfClass(typeof(ViewFamilyType))
                    .OfType<ViewFamilyType>()
                    .Where(vf => vf.ViewFamily == ViewFamily.ThreeDimensional);

            if (!viewFamilies.Any())
            {
                return resultId;
            }

            ViewFamilyType viewFamily = viewFamilies.First();

            using (Transaction t = new Transaction(doc))
            {
                bool success = false;
                View viewTemplate = null;
                try
                {
                    t.Start("Creating BrareRio result view template");
                    // Revit creates a template only from an existing view, so a temporary
                    // isometric view is made. It is deleted in the same transaction and never
                    // reaches the document.
                    View3D defaultIsometricView = View3D.CreateIsometric(doc, viewFamily.Id);
                    viewTemplate = defaultIsometricView.CreateViewTemplate();
                    doc.Delete(defaultIsometricView.Id);


                    viewTemplate.Name = templateName;
                    viewTemplate.Discipline = ViewDiscipline.Structural;
                    viewTemplate.DisplayStyle = Autodesk.Revit.DB.DisplayStyle.ShadingWithEdges;
                    var background = new Color(255, 255, 255);
                    // The same colour for all three gradient stops gives a plain white background.
                    viewTemplate.SetBackground(ViewDisplayBackground.CreateGradient(background, background, background));

                    adjustResultViewTemplate(viewTemplate);

                    // The Id is read only after a successful commit. If any step throws, the whole
                    // transaction rolls back, including the deleted temporary view.
                    success = t.Commit() == TransactionStatus.Committed;
                }
                catch (Exception)
                {
                    success = false;
                }

                // A commit that returned a status other than Committed may leave the transaction
                // started, so it is rolled back here.
                if (!success && t.HasStarted()) t.RollBack();

                if (success) resultId = viewTemplate.Id;
            }

            return resultId;
        }

        /// <summary>
        /// Creates a new result view template 2D.
        /// </summary>
        /// <param name="doc">The Revit document.</param>
        /// <param name="templateName">Name of the template.</param>
        /// <returns>The element id of the result view template.</returns>
        private static ElementId createResultViewTemplate2D(Document doc, string templateName)
        {
            ElementId resultId = ElementId.InvalidElementId;

            var viewFamilies = new FilteredElementCollector(doc)
                    .OfClass(typeof(ViewFamilyType))
                    .OfType<ViewFamilyType>()
                    .Where(vf => vf.ViewFamily == ViewFamily.FloorPlan);

            if (!viewFamilies.Any())
            {
                return resultId;
            }

            ViewFamilyType viewFamily = viewFamilies.First();

            using (Transaction t = new Transaction(doc))
            {
                bool success = false;
                ViewPlan viewtemplate = null;
                try
                {
                    t.Start("Creating BrareRio result view template");
                    // ViewPlan.Create needs a level, so a temporary level at elevation 0 is
                    // created. It is deleted together with the temporary plan once the template
                    // exists.
                    Level level = Level.Create(doc, 0);
                    ViewPlan viewPlan = ViewPlan.Create(doc, viewFamily.Id, level.Id);
                    viewtemplate = viewPlan.CreateViewTemplate() as ViewPlan;
                    doc.Delete(viewPlan.Id);
                    doc.Delete(level.Id);
                    // A null template means the cast to ViewPlan failed. The transaction is then
                    // rolled back below.
                    if (viewtemplate == null)
                    {
                        success = false;
                    }
                    else
                    {
                        viewtemplate.Name = templateName;
                        viewtemplate.Discipline = ViewDiscipline.Architectural;
                        viewtemplate.DisplayStyle = Autodesk.Revit.DB.DisplayStyle.ShadingWithEdges;

                        adjustResultViewTemplate(viewtemplate);

                        var builtInCategories = new List<BuiltInCategory>()
                        {
                            (BuiltInCategory)(-2009639),
                            (BuiltInCategory)(-2009643),
                            (BuiltInCategory)(-2009640)
                        };

                        // If a category id is not present in the document, GetCategory can return
                        // null and the loop throws. The catch then rolls back the whole template
                        // creation.
                        var categoryIds = builtInCategories.Select(c => Category.GetCategory(doc, c));
                        foreach (Category categoryId in categoryIds)
                        {
                            OverrideGraphicSettings ogs = viewtemplate.GetCategoryOverrides(categoryId.Id);
                            // A surface transparency of 50 percent applies to these three
                            // categories in the plan template only.
                            ogs.SetSurfaceTransparency(50);
                            viewtemplate.SetCategoryOverrides(categoryId.Id, ogs);
                        }

                        success = t.Commit() == TransactionStatus.Committed;
                    }
                }
                catch (Exception)
                {
                    success = false;
                }

                if (!success && t.HasStarted()) t.RollBack();
                if (success) resultId = viewtemplate.Id;
            }
            return resultId;
        }

        /// <summary>
        /// Adjusts a result view template for display of result values.
        /// </summary>
        /// <param name="viewTemplate">The result view template.</param>
        private static void adjustResultViewTemplate(View viewTemplate)
        {
            // The project parameter is created before the template is adjusted. This runs inside
            // the caller's open transaction.
            ProjectParameterFactory.CreateSubsystemPropertiesParameter(viewTemplate.Document);

            // Not controlled Template Parameters
            var params_not_controlled = new List<ElementId>();
            params_not_controlled.Add(new ElementId((BuiltInParameter)(-1006967)));
            params_not_controlled.Add(new ElementId((BuiltInParameter)(-1006961)));
            params_not_controlled.Add(new ElementId((BuiltInParameter)(-1005137)));
            params_not_controlled.Add(new ElementId((BuiltInParameter)(-1005135)));
            params_not_controlled.Add(new ElementId((BuiltInParameter)(-1005133)));
            params_not_controlled.Add(new ElementId((BuiltInParameter)(-1005132)));
            params_not_controlled.Add(new ElementId((BuiltInParameter)(-1005131)));
            params_not_controlled.Add(new ElementId((BuiltInParameter)(-1154615)));
            params_not_controlled.Add(new ElementId((BuiltInParameter)(-1005124)));
            params_not_controlled.Add(new ElementId((BuiltInParameter)(-1005150)));
            params_not_controlled.Add(new ElementId((BuiltInParameter)(-1005151)));
            params_not_controlled.Add(new ElementId((BuiltInParameter)(-1005152)));
            params_not_controlled.Add(new ElementId((BuiltInParameter)(-1005163)));


            // Every template parameter except those listed above stays controlled by the template.
            // The listed ids are left for each view to set.
            var param_ids = viewTemplate.GetTemplateParameterIds();
            var new_params = new List<ElementId>();
            foreach (var param in param_ids)
            {
                if (params_not_controlled.Contains(param)) new_params.Add(param);
            }
            viewTemplate.SetNonControlledTemplateParameterIds(new_params);

            viewTemplate.AreModelCategoriesHidden = false;
            viewTemplate.AreAnalyticalModelCategoriesHidden = false;

            // BrareRio categories to be visible
            List<BuiltInCategory> builtInCategoriesToBeVisible = new List<BuiltInCategory>
            {
                BuiltInCategory.OST_Floors,
                BuiltInCategory.OST_GenericModel,
                BuiltInCategory.OST_Lines,
                BuiltInCategory.OST_Site,
                (BuiltInCategory)(-2001327),
                (BuiltInCategory)(-2001322),
                BuiltInCategory.OST_StructuralColumns,
                (BuiltInCategory)(-2009030),
                BuiltInCategory.OST_StructuralFoundation,
                BuiltInCategory.OST_StructuralFraming,
                (BuiltInCategory)(-2001354),
                (BuiltInCategory)(-2001336),
                BuiltInCategory.OST_Walls
            };

            // BrareRio categories in general
            List<BuiltInCategory> builtInCategoriesModelIdentifiers = new List<BuiltInCategory>
            {
                (BuiltInCategory)(-2005200)
            };

            // Override graphics for FEA model
            OverrideGraphicSettings ogsResults = new OverrideGraphicSettings();
            ogsResults.SetSurfaceTransparency(90);
            ogsResults.SetHalftone(true);

            // All BuiltInCategory values are walked because the template must state its visibility
            // for each category. Model categories outside the visible list are hidden, and
            // analytical categories are shown unless they are in the model-identifier list.
            foreach (var item in Enum.GetValues(typeof(BuiltInCategory)).Cast<BuiltInCategory>())
            {
                if (Category.IsBuiltInCategoryValid(item))
                {
                    Category category = null;
                    try
                    {
                        // GetCategory can throw for some built-in categories, and those categories
                        // are skipped.
                        category = Category.GetCategory(viewTemplate.Document, item);
                    }
                    catch { }
                    if (category != null && category.Id != null && category.Id != ElementId.InvalidElementId)
                    {
                        if (viewTemplate.CanCategoryBeHidden(category.Id))
                        {
                            if (category.CategoryType == Autodesk.Revit.DB.CategoryType.Model)
                            {
                                if (builtInCategoriesToBeVisible.Contains(item))
                                {
                                    viewTemplate.SetCategoryHidden(category.Id, false);
                                    // Shown model categories receive 90 percent transparency and
                                    // halftone, so the analysis results drawn over them stay
                                    // readable.
                                    viewTemplate.SetCategoryOverrides(category.Id, ogsResults);
                                }
                                else
                                {
                                    viewTemplate.SetCategoryHidden(category.Id, true);
                                }
                            }
                            if (category.CategoryType == Autodesk.Revit.DB.CategoryType.AnalyticalModel)
                            {
                                if (builtInCategoriesModelIdentifiers.Contains(item))
                                {
                                    viewTemplate.SetCategoryHidden(category.Id, true);
                                }
                                else
                                {
                                    viewTemplate.SetCategoryHidden(category.Id, false);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
