/*
 * Provides a dialog that previews a 3D view, highlights structural columns by design group and can
 * export the view as a JPEG. A shared data object carries the view, the group names behind the
 * combo box, and the fill pattern and colour used for highlighting. Choosing a group rewrites the
 * element list of the view's named selection filter inside a transaction and applies the fill
 * override. It then rebuilds the preview control so it shows the changed view. OK and Cancel only
 * set the dialog result and close.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BrareRio;

using System;
using System.IO;
using System.Windows;
using BrareRio.Geometry;
using System.Windows.Controls;
using BrareRio.DB;
using System.Collections.Generic;
using System.Linq;
using BrareRio.Threading;


namespace BrareRio.Analysis
{
    /// <summary>
    /// Input for the dialog: View must be set before construction, and FilterName identifies the
    /// selection filter looked up on that view; while SolidFillPatternId is invalid, no fill
    /// override is applied.
    /// </summary>
    public class CustomDesignViewDlgData
    {
        public const string ViewName = "BrareRio Design Group View";
        public const string FilterName = "BrareRio Design Group Filter";

        public View3D View;

        public List<string> DesignGroups { get; set; } = new List<string>();

        public ElementId SolidFillPatternId = ElementId.InvalidElementId;
        public Color SolidFillColor = new Color(255, 0, 128);
    }

    public partial class CustomDesignViewDlg : Window
    {
        private Document _revit_document;
        private CustomDesignViewDlgData _data;

        private Autodesk.Revit.UI.PreviewControl _preview;


        /// <summary>
        /// Throws when the document, the data or its view is missing; the preview control is added
        /// to the panel only after InitializeComponent has created it.
        /// </summary>
        public CustomDesignViewDlg(Document doc, CustomDesignViewDlgData data)
        {
            if (doc == null || data == null || data.View == null)
            {
                throw new ArgumentNullException();
            }

            this._revit_document = doc;
            this._data = data;


            WPF.OverrideCulture.InitializeComponent(this, InitializeComponent);
            this.DataContext = data;

            BrareRio.Debug.rvt_assert(this.GridPreviewPanel.Children.Count == 0);
            this._preview = new Autodesk.Revit.UI.PreviewControl(doc, data.View.Id);
            this.GridPreviewPanel.Children.Add(_preview);
        }

        private void BtnExportImage_Click(object sender, RoutedEventArgs e)
        {
            string sMainPathName = BrareRio.Application.Instance.MainSystemPathName(this._revit_document);
            if (CheckAndNotify.IsInvalidPathName(sMainPathName))
            {
                return;
            }

            string mainExportFileName = System.IO.Path.GetFileNameWithoutExtension(sMainPathName);
            string mainExportPath = System.IO.Path.GetDirectoryName(sMainPathName);

            // Revit builds the written file name from FilePath plus a part specific to the view,
            // so the path that is opened is rebuilt below with GetFileName.
            var options = new ImageExportOptions
            {
                FilePath = Path.Combine(mainExportPath, mainExportFileName + ".jpg"),
                FitDirection = FitDirectionType.Vertical,
                HLRandWFViewsFileType = ImageFileType.JPEGMedium,
                ImageResolution = ImageResolution.DPI_300,
                ShouldCreateWebSite = false,
                ZoomType = ZoomFitType.FitToPage,
            };

            var ids = new List<ElementId>
            {
                this._data.View.Id,
            };
            // Only the dialog's own view is exported.
            options.SetViewsAndSheets(ids);
            options.ExportRange = ExportRange.SetOfViews;

            try
            {
                this._revit_document.ExportImage(options);

                var reference_part = ImageExportOptions.GetFileName(this._revit_document, this._data.View.Id);
                var fileName = System.IO.Path.Combine(mainExportPath, mainExportFileName + reference_part + ".jpg");
                // Opens the image with the program the system associates with .jpg; any export or
                // launch error is shown as a warning instead of being passed on.
                System.Diagnostics.Process.Start(fileName);
            }
            catch (Exception ex)
            {
                MessageBox.warning("Unable to create image: " + ex.Message);
            }


        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs ev)
        {
            System.Windows.Controls.ComboBox combo_box = sender as System.Windows.Controls.ComboBox;
            if (combo_box == null || combo_box.SelectedIndex < 0)
            {
                return;
            }

            // The index is used directly, so this relies on the combo box items being in the same
            // order as DesignGroups.
            string grp_name = this._data.DesignGroups[combo_box.SelectedIndex];

            // If the design group shared parameter is not in the document, nothing is changed.
            var param = SharedParameterElement.Lookup(this._revit_document, SharedParameter.getParameterGUID(SharedParameter.Parameter.BrareRio_DesignGroup));
            if (param == null)
            {
                return;
            }

            // Matches the group name exactly and case-sensitively, and only structural columns are
            // collected.
            var rule = new FilterStringRule(new ParameterValueProvider(param.Id), new FilterStringEquals(), grp_name, true);
            var filter = new ElementParameterFilter(rule);

            var collector = new FilteredElementCollector(this._revit_document).OfCategory(BuiltInCategory.OST_StructuralColumns).WherePasses(filter);
            var ids = collector.ToElementIds();

            // The filter is found by name among the filters applied to the view.
            var selection_filter_elem = this._data.View.GetFilters().
                Select(e_id => this._revit_document.GetElement(e_id)).
                Where(e => (e as SelectionFilterElement)?.Name == CustomDesignViewDlgData.FilterName).
                FirstOrDefault() as SelectionFilterElement;

            using (Transaction transaction = new Transaction(this._revit_document, "Change Filter Elements"))
            {
                transaction.Start();

                // Replacing the filter's element set drops the columns of the group chosen before.
                selection_filter_elem.SetElementIds(ids);

                var ogs_overrides = this._data.View.GetFilterOverrides(selection_filter_elem.Id);

                // set solid fill
                if (this._data.SolidFillPatternId != ElementId.InvalidElementId)
                {
                    ogs_overrides.SetSurfaceForegroundPatternId(this._data.SolidFillPatternId);
                    ogs_overrides.SetSurfaceForegroundPatternColor(this._data.SolidFillColor);
                }

                this._data.View.SetFilterOverrides(selection_filter_elem.Id, ogs_overrides);

                // The model is regenerated inside the transaction before it commits.
                this._revit_document.Regenerate();

                transaction.Commit();
            }

            // The old preview is removed from the panel and disposed, then a new one is created
            // for the same view so it shows the updated filter result.
            GridPreviewPanel.Children.Clear();
            this._preview.Dispose();
            this._preview = new Autodesk.Revit.UI.PreviewControl(this._revit_document, this._data.View.Id);
            GridPreviewPanel.Children.Add(_preview);
        }
    }
}
