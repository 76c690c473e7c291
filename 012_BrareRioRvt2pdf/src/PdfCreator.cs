/*
 * Exports a set of Revit elements, including ones reached through links, to a 3D PDF. The
 * constructor resolves element identifiers into two parallel lists, one of elements and one of
 * link transforms, and copies the dialog settings into fields. create3dPdf then picks the active
 * 3D view or makes a temporary one. It turns each element into a solid in a U3DManager model,
 * computes a bounding box in the document's length units, and writes U3D or PRC data. Finally it
 * adds optional displacement and hyperlink JavaScript and writes the PDF. A temporary view is
 * deleted once the bounding box no longer needs it.
 */
namespace BrareRio.Rvt2pdf
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.DB.Visual;    // Appearance asset definitions
    using Autodesk.Revit.UI;
    using BrareRio.DBUtils;

    internal class PdfCreator
    {
        private Document m_revitDocument;

        /// <summary>
        /// m_elementSet and m_elemXform are parallel: index i of both belongs to the same element,
        /// because preprocessElements appends to both together and create3dPdf zips them back into
        /// pairs.
        /// </summary>
        private List<Element> m_elementSet;
        private List<Transform> m_elemXform;
        /// <summary>
        /// Created in create3dPdf from the output path; solids, tags and the final U3D/PRC and PDF
        /// output all go through this one object.
        /// </summary>
        private elbenor.pdf3d.wrapper.U3DManager m_objModel = null;
        private string m_modelName;
        private double m_LoD_overall;
        /// <summary>
        /// Both detail levels are the dialog percentages divided by 100, so a setting of 75 becomes
        /// 0.75.
        /// </summary>
        private double m_LoD_reinforcement;

        private bool m_deleteU3D;
        private bool m_includeJavaScript;
        private bool m_incHeader;
        private string m_JSpath;
        private int[] m_backgoundColor;
        private bool m_useAcvtiveView;
        private elbenor.pdf3d.wrapper.PDFpageSize m_pdfPageCode;
        private elbenor.pdf3d.wrapper.PDFpageOrientation m_pdfOrientation;
        private string m_pathLogo;
        private bool m_optiFileSz;
        /// <summary>
        /// Keyed by a category id's integer value and holding the parameter names to export;
        /// categories without an entry export an empty list.
        /// </summary>
        private Dictionary<int, List<string>> m_exportParameters;
        private bool m_includeUrls;
        private bool m_writeInternJs;
        private PdfFormat m_format;

        private ForgeTypeId m_lengtUnits;
        /// <summary>
        /// Reads the document's display unit for length on first use and caches it, so
        /// m_revitDocument must already be set when this is first read.
        /// </summary>
        private ForgeTypeId LengtUnits
        {
            get
            {
                if (m_lengtUnits == null)
                {
                    Units revUnits = m_revitDocument.GetUnits();
                    m_lengtUnits = revUnits.GetFormatOptions(SpecTypeId.Length).GetUnitTypeId();
                }
                return m_lengtUnits;
            }
        }
        /// <summary>
        /// Turns a length in Revit's internal units (feet) into the document's display unit; with
        /// millimetres as display unit, 1.0 becomes 304.8.
        /// </summary>
        private double Convert(double internValue)
        {
            return UnitUtils.ConvertFromInternalUnits(internValue, LengtUnits);
        }
        /// <summary>
        /// For U3D the factor is 1.0; otherwise it is how many millimetres one display length unit
        /// holds, e.g. 1000 when the document shows metres. It is only passed to createPRC.
        /// </summary>
        private double ModelUnitsFactor
        {
            get 
            {
                if (m_format == PdfFormat.U3D)
                    return 1.0; // U3d always in mm
                else
                {
                    double convertedVal = UnitUtils.Convert(1.0, LengtUnits, UnitTypeId.Millimeters);
                    return convertedVal;
                }
            }
        }

        /// <summary>
        /// m_revitDocument is assigned before preprocessElements runs because that method and the
        /// transform lookup it calls read the document. A null settings object is replaced by
        /// Initialize's settings for this document.
        /// </summary>
        public PdfCreator(ICollection<ElementIdentifier> elementList, Document revitDoc, Dialog.SettingsData settings)
        {

            m_revitDocument = revitDoc;
            preprocessElements(elementList, out m_elementSet, out m_elemXform);

            if (settings == null)
            {
                settings = Dialog.SettingsData.Initialize(revitDoc);
            }

            m_modelName = settings.PdfFileLocation;
            m_LoD_overall = settings.OverallDetail / 100.0;
            m_LoD_reinforcement = settings.ReinforcementDetail / 100.0;
            m_deleteU3D = settings.Delete3DModel;
            m_includeJavaScript = settings.IncludeJavaScriptFile;
            m_JSpath = settings.JsFileLocation;
            m_backgoundColor = new int[] { settings.BackgroundColor.Color.R, settings.BackgroundColor.Color.G, settings.BackgroundColor.Color.B };
            m_pdfPageCode = settings.SelectedPaperSize;
            m_incHeader = settings.IncludeHeader;

            // Any orientation other than Landscape maps to Portrait.
            m_pdfOrientation = settings.PageOrientation == BrareRio.Rvt2pdf.Dialog.PageOrientation.Landscape ? elbenor.pdf3d.wrapper.PDFpageOrientation.Landscape : elbenor.pdf3d.wrapper.PDFpageOrientation.Portrait;
            m_useAcvtiveView = settings.UseActiveViewSettings;
            m_pathLogo = settings.LogoFileLocation;
            m_optiFileSz = settings.OptimizeFileSize;
            m_exportParameters = settings.ExportParams;
            m_includeUrls = settings.AttachObjectTypeUrl;
            // Set to false here, so the handlers' write calls in create3dPdf are not reached.
            m_writeInternJs = false;
            m_format = settings.PdfFormat;
        }

        /// <summary>
        /// Starts from identity and, for each link in the chain, multiplies that link's total
        /// transform onto the left of the running result, so links later in the loop are applied
        /// later to a point. A null chain means the element is not linked and identity is returned.
        /// </summary>
        private Transform defineElementTransform(ElementIdentifier elementId)
        {
            Transform xform = Transform.Identity;
            var pathToElement = BrareRio.DBUtils.DocumentHelper.getElementLinkChain(m_revitDocument, elementId);
            if (pathToElement != null)
            {
                // found linked element, must apply link transform
                pathToElement.Reverse();
                foreach (var link in pathToElement)
                    xform = link.GetTotalTransform().Multiply(xform);
            }
            return xform;
        }

        /// <summary>
        /// Resolves each identifier and keeps an element only if it is found, passes the category
        /// filter, and either has geometry or is a DisplacementElement. Tags and text notes are
        /// also kept when the active view is a locked 3D view. Each kept element gets its link
        /// transform at the same index.
        /// </summary>
        private void preprocessElements(ICollection<ElementIdentifier> elementList, out List<Element> selectedElements, out List<Transform> xFormSet)
        {
            Options L_opt = new Options();
            selectedElements = new List<Element>();
            xFormSet = new List<Transform>();

            // filter for reinforcement bars and cages
            List<ElementFilter> filterRules = new List<ElementFilter>();
            // The true argument inverts the filter, so elements of the rebar category are the ones
            // rejected; the LogicalAndFilter wraps this single rule.
            ElementCategoryFilter catFilter = new ElementCategoryFilter(BrareRio.Reinforcement3D.RebarHelper.RebarBuiltInCategory, true);
            filterRules.Add(catFilter);
            LogicalAndFilter totalFilter = new LogicalAndFilter(filterRules);
            // The result is true only when the active view is a View3D whose IsLocked is true.
            bool isLockedView = m_revitDocument.ActiveView is View3D && (m_revitDocument.ActiveView as View3D).IsLocked == true;
            foreach (ElementIdentifier elemId in elementList)
            {
                Element elemObj = DocumentHelper.getElement(m_revitDocument, elemId);
                Type type = elemObj?.GetType();

                if (elemObj != null && totalFilter.PassesFilter(elemObj)) // filter for reinforcement bars and cages
                {
                    if (elemObj.get_Geometry(L_opt) != null || type == typeof(DisplacementElement) || (isLockedView && (type == typeof(IndependentTag) || type == typeof(TextNote))))
                    {
                        // Rebar, area, path and system reinforcement types are checked here, after
                        // the inverted category filter has already let the element pass.
                        Debug.rvt_assert(type != typeof(AreaReinforcement) &&
                                         type != typeof(PathReinforcement) &&
                                         type != typeof(Rebar) &&
                                         type != typeof(RebarInSystem) , type.ToString() +" must be exported elsehow");

                        Transform xform = defineElementTransform(elemId);

                        selectedElements.Add(elemObj);
                        xFormSet.Add(xform);
                    }
                }
            }
        }
        /// <summary>
        /// Resolves identifiers to elements in input order, dropping any that are not found; unlike
        /// preprocessElements it applies no filter and computes no transforms.
        /// </summary>
        private List<Element> elementId2element(ICollection<ElementIdentifier> elementList)
        {
            List<Element> selectedElements = new List<Element>();
            foreach (ElementIdentifier elemId in elementList)
            {
                Element elemObj = DocumentHelper.getElement(m_revitDocument, elemId);
                if (elemObj != null)
                {
                    selectedElements.Add(elemObj);
                }
            }
            return selectedElements;
        }

        /// <summary>
        /// Returns false when the output path is not writable, when no element yields a solid, or
        /// when the PDF is missing after writing. On success it shows a summary and opens the file.
        /// </summary>
        public bool create3dPdf()
        {
            Debug.rvt_assert(!string.IsNullOrEmpty(m_modelName));

            if (!FileSystem.Utils.hasWriteAccess(m_modelName))
                return false; // no write access
            

            View3D visibleView = null;
            // The cast gives null when the active view is not a View3D, so this path expects a 3D
            // active view.
            if (m_useAcvtiveView)
            {
                visibleView = m_revitDocument.ActiveView as View3D;
            }
            else
            {
                visibleView = generate3dView();
            }

            // The model's base path is the output path without its extension, e.g. out\model.pdf
            // gives out\model.
            m_objModel = elbenor.pdf3d.wrapper.U3DManager.create(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(m_modelName), System.IO.Path.GetFileNameWithoutExtension(m_modelName)));

            List<Tuple<Element, Transform>> createdElements = new List<Tuple<Element, Transform>>();

            foreach (var (elemObj, xForm) in m_elementSet.Zip<Element, Transform, (Element elemObj, Transform xForm) >(m_elemXform, (elemObj, xForm) => ( elemObj, xForm )) )
            {
                try
                {
                    List<string> exportParamsForElement;
                    // An element without a category, or whose category has no entry, gets an empty
                    // parameter list.
                    if (elemObj.Category == null || !m_exportParameters.TryGetValue(elemObj.Category.Id.IntegerValue, out exportParamsForElement))
                        exportParamsForElement = new List<string>();

                    // The fourth argument is true only when a generated view is used instead of
                    // the active view's settings.
                    SolidMaker solidMaker = new SolidMaker(elemObj, visibleView, m_LoD_overall, m_LoD_reinforcement, !m_useAcvtiveView, exportParamsForElement, m_includeUrls, m_format);
                    // Only elements whose solid was generated are counted; their transform is kept
                    // for the bounding box.
                    bool result = solidMaker.generateU3Dobject(xForm);
                    if (result)
                    {
                        m_objModel.addSolid(solidMaker.getU3Dsolid());
                        createdElements.Add(Tuple.Create(elemObj, xForm));
                    }
                    // scanTags runs first for every element; tags are only inserted when active
                    // view settings are used and the element has tags.
                    if (solidMaker.scanTags() && m_useAcvtiveView && solidMaker.HasTags)
                    {
                        solidMaker.insertTags(ref m_objModel);
                    }
                }
                catch (Exception ex)
                {
                    Debug.rvt_assert(false, "Transaction failed: ElementID_" + elemObj.Id.ToString() + "\n" + ex.Message + "\n" + ex.StackTrace);
                    BrareRio.Application.Instance.logError("PDF Export: Transaction failed: ElementID_" + elemObj.Id.ToString() + "\n" + ex.Message + "\n" + ex.StackTrace);
                }
            }

            if (createdElements.Count == 0)
            {
                // A generated view is deleted here too, so it does not stay in the document when
                // the export ends early.
                if (visibleView.Id != m_revitDocument.ActiveView.Id)
                {
                    m_revitDocument.Delete(visibleView.Id);
                }
                TaskDialog info = new TaskDialog("BrareRio: Export Process completed")
                {
                    MainIcon = TaskDialogIcon.TaskDialogIconWarning,
                    TitleAutoPrefix = false,
                    AllowCancellation = true,
                    MainInstruction = "No valid objects were found!",
                    CommonButtons = TaskDialogCommonButtons.Ok
                };
                info.Show();
                return false;
            }

            // The box uses the transforms of the created elements; with the active view it is
            // enlarged by 1.2, otherwise kept as is.
            double[][] boundingBox = createBoudingBox2(createdElements, visibleView, m_useAcvtiveView ? 1.2 : 1.0);
            // The view is deleted only after the bounding box is computed, because
            // createBoudingBox2 queries element boxes in this view.
            if (visibleView.Id != m_revitDocument.ActiveView.Id)
            {
                m_revitDocument.Delete(visibleView.Id);
            }

            if (m_format == PdfFormat.U3D)
                m_objModel.createU3D(boundingBox, m_optiFileSz);
            else
                m_objModel.createPRC(boundingBox, m_optiFileSz, ModelUnitsFactor);

            bool foundJS = false;
            string addJsFct = string.Empty;
            // viewDir stays all zeros unless the active view's direction is copied in below.
            double[] viewDir = new double[3];

            List<Element> allCreatedElements = createdElements.Select(e => e.Item1).ToList();
            if (m_useAcvtiveView)
            {
                // Dislay Dileations
                DiplacementsHandler dispHandler = new DiplacementsHandler(m_revitDocument, allCreatedElements, m_revitDocument.ActiveView);

                if (dispHandler.HasDisplacedElements)
                {
                    addJsFct = dispHandler.getDisplacementJS();
                    foundJS = true;
                    if (m_writeInternJs)
                    {
                        dispHandler.wrriteDisplacementJS(append: false);
                    }
                }
                XYZ viewDirection = m_revitDocument.ActiveView.ViewDirection;
                viewDir[0] = viewDirection.X;
                viewDir[1] = viewDirection.Y;
                viewDir[2] = viewDirection.Z;
            }

            if (m_includeUrls)
            {
                HyperlinksHandler hyperlinksHandler = new HyperlinksHandler(m_revitDocument, allCreatedElements, format: m_format);
                if (hyperlinksHandler.HasHyperlinks)
                {
                    // closeScript is true only when no displacement script came first; the scripts
                    // are joined in displacement-then-hyperlink order.
                    string hyperlinkJS = hyperlinksHandler.getHyperlinksJS(closeScript: !foundJS);
                    addJsFct += hyperlinkJS;
                    foundJS = true;
                    if (m_writeInternJs)
                    {
                        hyperlinksHandler.writeHyperlinksJS(append: false);
                    }
                }
            }

            string path2logo = m_pathLogo;
            m_objModel.createPDFdoc(m_backgoundColor, viewDir, m_pdfPageCode, m_pdfOrientation, m_incHeader, m_deleteU3D, m_includeJavaScript, m_JSpath, path2logo, foundJS, addJsFct);



            // Success is judged only by whether the PDF file exists after createPDFdoc returns.
            if (!System.IO.File.Exists(m_modelName))
            {
                TaskDialog message = new TaskDialog("BrareRio: Export Process failed")
                {
                    MainIcon = TaskDialogIcon.TaskDialogIconError,
                    TitleAutoPrefix = false,
                    AllowCancellation = true,
                    MainInstruction = string.Format("The File {0} could not be created.", m_modelName),
                    CommonButtons = TaskDialogCommonButtons.Ok
                };
                message.Show();
                return false;
            }
            else
            {
                TaskDialog message = new TaskDialog("BrareRio: Export Process completed")
                {
                    MainIcon = TaskDialogIcon.TaskDialogIconInformation,
                    TitleAutoPrefix = false,
                    AllowCancellation = true,
                    MainInstruction = string.Format("A 3D-PDF file has been created including {0} objects.", createdElements.Count.ToString()),
                    CommonButtons = TaskDialogCommonButtons.Ok
                };
                message.Show();
                // Opens the created PDF with the system's associated program.
                System.Diagnostics.Process.Start(m_modelName);
                return true;
            }

        }

        /// <summary>
        /// Seeds min and max from the first element's box minimum in the active view, then widens
        /// them with each element's box corners after the box's own Transform. Values stay in
        /// internal units, link transforms are ignored, and an empty list throws on index 0.
        /// </summary>
        private double[][] createBoudingBox(List<Element> createdElements)
        {
            double[][] boundingBox = new double[2][];
            boundingBox[0] = new double[3];
            boundingBox[1] = new double[3];
            XYZ tmp = createdElements[0].get_BoundingBox(createdElements[0].Document.ActiveView).Min;
            boundingBox[0][0] = tmp.X;
            boundingBox[1][0] = tmp.X;
            boundingBox[0][1] = tmp.Y;
            boundingBox[1][1] = tmp.Y;
            boundingBox[0][2] = tmp.Z;
            boundingBox[1][2] = tmp.Z;

            for (int i = 0; i < createdElements.Count; i++)
            {
                XYZ min = createdElements[i].get_BoundingBox(createdElements[i].Document.ActiveView).Min;
                XYZ max = createdElements[i].get_BoundingBox(createdElements[i].Document.ActiveView).Max;
                Transform trans = createdElements[i].get_BoundingBox(createdElements[i].Document.ActiveView).Transform;
                min = trans.OfPoint(min);
                max = trans.OfPoint(max);

                if (min.X < boundingBox[0][0]) { boundingBox[0][0] = min.X; }
                if (min.Y < boundingBox[0][1]) { boundingBox[0][1] = min.Y; }
                if (min.Z < boundingBox[0][2]) { boundingBox[0][2] = min.Z; }

                if (max.X > boundingBox[1][0]) { boundingBox[1][0] = max.X; }
                if (max.Y > boundingBox[1][1]) { boundingBox[1][1] = max.Y; }
                if (max.Z > boundingBox[1][2]) { boundingBox[1][2] = max.Z; }
            }

            return boundingBox;
        }

        /// <summary>
        /// Seeds an Outline with a single point, the first element's transformed box minimum, then
        /// adds every element's box. The result is optionally scaled by fac and converted to
        /// display units, giving [0] = min x,y,z and [1] = max x,y,z. First() throws on an empty
        /// list, which create3dPdf prevents by returning earlier.
        /// </summary>
        private double[][] createBoudingBox2(List<Tuple<Element, Transform>> createdElements, View view, double fac = 1.0)
        {
            double[][] boundingBox = new double[2][];
            boundingBox[0] = new double[3];
            boundingBox[1] = new double[3];

            Tuple<Element, Transform> source = createdElements.First();

            BoundingBoxXYZ box = source.Item1.get_BoundingBox(view);
            Outline outline = new Outline(source.Item2.OfPoint(box.Min), source.Item2.OfPoint(box.Min));

            foreach (var tuple in createdElements)
            {
                BoundingBoxXYZ otherBox = tuple.Item1.get_BoundingBox(view);
                if (!tuple.Item2.IsIdentity)
                {
                    // A turned link moves all eight corners, so each is taken in.
                    for (int i = 0; i < 8; i++)
                    {
                        // Bits of i select each coordinate: i = 5 (binary 101) gives Max.X, Min.Y,
                        // Max.Z, so i from 0 to 7 covers all eight corners.
                        outline.AddPoint(tuple.Item2.OfPoint(new XYZ((i & 1) == 0 ? otherBox.Min.X : otherBox.Max.X, (i & 2) == 0 ? otherBox.Min.Y : otherBox.Max.Y, (i & 4) == 0 ? otherBox.Min.Z : otherBox.Max.Z)));
                    }
                }
                else
                {
                    // With an identity transform only the two extreme corners are needed, since no
                    // rotation can move another corner outside them.
                    outline.AddPoint(otherBox.Max);
                    outline.AddPoint(otherBox.Min);
                }
            }

            // When IsScaleValid rejects the factor, the outline is left unscaled.
            if (outline.IsScaleValid(fac))
            {
                outline.Scale(fac);
            }

            // Each coordinate goes through Convert, so an internal 10 ft becomes 3048 when the
            // document shows millimetres.
            boundingBox[0][0] = Convert(outline.MinimumPoint.X) ;
            boundingBox[1][0] = Convert(outline.MaximumPoint.X);
            boundingBox[0][1] = Convert(outline.MinimumPoint.Y);
            boundingBox[1][1] = Convert(outline.MaximumPoint.Y);
            boundingBox[0][2] = Convert(outline.MinimumPoint.Z);
            boundingBox[1][2] = Convert(outline.MaximumPoint.Z);


            return boundingBox;
        }


        /// <summary>
        /// Gets a view named tempRFCview from the reinforcement helper and sets its detail level to
        /// Fine; create3dPdf deletes it after use because its Id differs from the active view's.
        /// </summary>
        private View3D generate3dView()
        {
            View3D new3Dview = BrareRio.Reinforcement3D.ReinforcementView.getAnalysisView(m_revitDocument, "tempRFCview") as View3D;

            new3Dview.DetailLevel = ViewDetailLevel.Fine; // fine lod
            return new3Dview;
        }

        /// <summary>
        /// Opens the existing file for writing with no sharing and closes it at once. Any
        /// exception, including a missing file under FileMode.Open, yields false.
        /// </summary>
        private static bool IsFileAvailable(string sFileFullPath)
        {
            try
            {
                // Try to open the file. If the file can be opened, then it releases immediately when execute done.  
                using (System.IO.FileStream uiInputStream = new System.IO.FileStream(sFileFullPath,
                       System.IO.FileMode.Open, System.IO.FileAccess.Write, System.IO.FileShare.None))
                { }
                return true;
            }
            catch
            { }
            return false;
        }

        /// <summary>
        /// Writes and deletes a GUID-named file in the path's folder to test write access. Any
        /// exception yields false, and if the delete is what fails, the test file is left behind.
        /// </summary>
        private static bool IsFolderAvailable(string sFileFullPath)
        {
            try
            {
                string filename = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(sFileFullPath), System.Guid.NewGuid().ToString());

                System.IO.TextWriter testWriter = new System.IO.StreamWriter(filename);
                testWriter.WriteLine(DateTime.Now.ToString());
                testWriter.Close();

                System.IO.File.Delete(filename);

                return true;
            }
            catch
            { }
            return false;
        }



    }
}
