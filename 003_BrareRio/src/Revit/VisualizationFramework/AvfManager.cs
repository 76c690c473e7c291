/*
 * Wraps Revit's SpatialFieldManager for one host view so derived classes can register named result
 * schemas, measurement names and display styles. Constructors either obtain a manager through
 * getSpatialFieldManager, take an existing one, or copy another instance's fields; the protected
 * constructor sets only the document and view. getSpatialFieldManager reuses, clears or recreates
 * the view's manager depending on the requested measurement count. CreatedisplayStyle finds a
 * display style by name or builds one, routing through getDisplaySettings to one of four virtual
 * createDisplaySettings overloads meant for derived classes. resultsSchemaIndex finds a schema by
 * name or registers a new one whose units come from the virtual UnitsDefinition.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using BrareRio.DBUtils;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System.Windows.Media.Media3D;
using System.Linq;

namespace BrareRio.Revit.VisualizationFramework
{
    /// <summary>
    /// Spatial Field Manager
    /// </summary>
    public abstract class AvfManager
    {
        /// <summary> the active revit document </summary>
        protected Document m_revitDocument;

        /// <summary> Spatial Field Manager of the selected view</summary>
        protected SpatialFieldManager m_sFieldManager;

        /// <summary> The view we have in revit API</summary>
        protected View m_hostView;

        /// <summary> Number of data set that each point has </summary>
        protected int m_nDim;


        /// <summary>
        /// Construct new instance of this spatial field manager
        /// </summary>
        public AvfManager(Document revitDoc, int nDim, bool reBuild = true)
        {

            // A count below 1 asserts in debug builds and is raised to 1 so a manager can still be
            // created; m_nDim is then read back from the manager that was returned.
            if(nDim < 1)
            {
                Debug.rvt_assert(false, "The number of dimensions in the AVF is invalid");
                nDim = 1;
            }
            m_revitDocument = revitDoc;
            // The host is whichever view is active when the instance is built.
            m_hostView = m_revitDocument.ActiveView;

            m_sFieldManager = getSpatialFieldManager(nDim, m_hostView, reBuild);
            m_nDim = m_sFieldManager.NumberOfMeasurements;
        }

        /// <summary>
        /// Construct new instance of this spatial field manager
        /// </summary>
        public AvfManager(SpatialFieldManager sfm)
        {
            // Document, view and measurement count all come from the given manager; nothing is
            // created or cleared, and the view is looked up from the manager's owner view id.
            m_revitDocument = sfm.Document;
            m_hostView = m_revitDocument.getElement<View>(sfm.OwnerViewId);
            m_sFieldManager = sfm;
            m_nDim = m_sFieldManager.NumberOfMeasurements;
        }

        /// <summary>
        /// Construct new instance of this spatial field manager
        /// </summary>
        public AvfManager(Document revitDoc, int nDim, View otherView, bool reBuild = true)
        {
            // revit document
            m_revitDocument = revitDoc;

            // number of data sets at each point
            m_nDim = nDim;

            // view to use as host for spatial field manager
            m_hostView = otherView;

            // spatial field manager
            m_sFieldManager = getSpatialFieldManager(nDim, m_hostView, reBuild);
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public AvfManager(AvfManager other)
        {
            // The manager and view are shared, not duplicated, so clearing results through one
            // instance affects the other.
            m_revitDocument = other.m_revitDocument;
            m_nDim = other.m_nDim;
            m_hostView = other.m_hostView;
            m_sFieldManager = other.m_sFieldManager;
        }

        /// <summary>
        /// Leaves m_sFieldManager null and m_nDim zero; clear tolerates the null, but
        /// resultsSchemaIndex and setMeasurementsNames dereference it, so a derived class using
        /// this constructor must assign the manager first.
        /// </summary>
        protected AvfManager(Document revitDoc, View tView)
        {
            m_revitDocument = revitDoc;
            m_hostView = tView;
        }

        /// <summary>
        /// Clears the results of THIS instance of AVF in the given view
        /// </summary>
        public void clear()
        {
            // The null check covers instances built with the protected constructor.
            if (m_sFieldManager != null)
            {
                m_sFieldManager.Clear();
            }
        }

        /// <summary>
        /// Gets the spatial field manager
        /// </summary>
        /// <param name="dim"> Number of data sets at each point</param>
        /// <param name="SFMview"> Revit view host</param>
        /// <param name="delAlways"> delete existing AVF</param>
        public static SpatialFieldManager getSpatialFieldManager(int dim, View SFMview, bool delAlways = true)
        {
            // Looks up the manager already attached to the view. For example, with an existing
            // 2-measurement manager: dim 2 and delAlways false returns it untouched; dim 2 and
            // delAlways true only clears it; dim 3 clears it, deletes it and creates a new
            // 3-measurement manager.
            SpatialFieldManager m_sFieldManager = SpatialFieldManager.GetSpatialFieldManager(SFMview);
            Document m_revitDocument = SFMview.Document;

            if (m_sFieldManager == null)
            {
                // A view without a manager gets a new one with dim measurements, and its results
                // are made visible in the view.
                m_sFieldManager = SpatialFieldManager.CreateSpatialFieldManager(SFMview, dim);
                m_sFieldManager.ResultsVisibleInView = true;
            }
            else if (delAlways || m_sFieldManager.NumberOfMeasurements != dim)
            {
                m_sFieldManager.Clear();
                if (dim != m_sFieldManager.NumberOfMeasurements)
                {
                    // A different measurement count is handled by deleting the manager element and
                    // creating a replacement; deleting an element modifies the model and needs an
                    // open transaction.
                    m_revitDocument.Delete(m_sFieldManager.Id);
                    m_sFieldManager = SpatialFieldManager.CreateSpatialFieldManager(SFMview, dim);
                }

            }
            return m_sFieldManager;
        }

        /// <summary>
        /// Gets the spatial field manager
        /// </summary>
        /// <param name="SFMview"> Revit view host</param>
        public static SpatialFieldManager retriveSpatialFieldManager(View SFMview)
        {
            // Unlike getSpatialFieldManager, this never creates a manager; a view without one logs
            // a warning and returns null, so callers must check the result.
            SpatialFieldManager m_sFieldManager = SpatialFieldManager.GetSpatialFieldManager(SFMview);
            if (m_sFieldManager == null)
            {
                Application.Instance.logWarning("The selected view doesn't have a valid Spatial Field Manager");
            }
            return m_sFieldManager;
        }


        /// <summary>
        /// Creates and loads a display style into the model. 
        /// </summary>
        protected virtual AnalysisDisplayStyle GetDisplayStyle(string dispName, DisplayType dispType, int trans = 0, int colorCom = 99)
        {
            // The base version ignores trans and colorCom and always requests a green-to-green
            // style with 10 legend steps and no units, data description or legend; derived classes
            // override it to change the look.
            Color color0 = new Color(0, 255, 0);
            return CreatedisplayStyle(dispName, dispType, color0, color0, 10, false, false, 0, false);
        }

        /// <summary>
        /// Creates and loads a display style into the model. 
        /// </summary>
        protected AnalysisDisplayStyle CreatedisplayStyle(string dispStyleName, DisplayType distDispType, Color colMin, Color colMax,
            int stepNum, bool units, bool dataDes, int trans, bool legend, string legendDes = "Reinforcement Distribution", AnalysisDisplayStyleColorSettingsType colorType = AnalysisDisplayStyleColorSettingsType.GradientColor)
        {
            AnalysisDisplayStyle displayStyle = null;

            // A style that already exists under this name is returned as is, so later calls with
            // other colors or settings do not change it.
            ElementId displayStyleId = AnalysisDisplayStyle.FindByName(m_revitDocument, dispStyleName);

            // Not found is signalled by an invalid id, compared here by integer value.
            if (displayStyleId.IntegerValue == ElementId.InvalidElementId.IntegerValue)
            {

                // Create new display style
                AnalysisDisplayColorSettings colorSet = new AnalysisDisplayColorSettings();
                colorSet.ColorSettingsType = colorType;
                colorSet.MinColor = colMin;
                colorSet.MaxColor = colMax;

                AnalysisDisplayLegendSettings legendSettings = new AnalysisDisplayLegendSettings();
                legendSettings.NumberOfSteps = stepNum;
                legendSettings.Rounding = 0.05;
                legendSettings.ShowDataDescription = dataDes;
                legendSettings.ShowLegend = legend;
                legendSettings.ShowUnits = units;

                // OfClass narrows the collector to TextNoteType elements, and the Where reuses
                // that collector to find a text type named legendDes; if several match, the first
                // is used, and if none match, the legend keeps its default text type.
                FilteredElementCollector collector = new FilteredElementCollector(m_revitDocument);
                ICollection<Element> customTextNoteTypes = collector.OfClass(typeof(TextNoteType)).ToElements();
                IEnumerable<Element> wantedTextNoteType = collector.Where(element => element.Name == legendDes);
                if(wantedTextNoteType.Count() > 0)
                {
                    TextNoteType wantedTextNote = wantedTextNoteType.Cast<TextNoteType>().ElementAt(0);
                    legendSettings.TextTypeId = wantedTextNote.Id;
                }
                

                // Each branch casts the object from getDisplaySettings to the settings class
                // expected by that branch's CreateAnalysisDisplayStyle overload.
                switch (distDispType)
                {
                    case DisplayType.ColoredSurface:
                        displayStyle = AnalysisDisplayStyle.CreateAnalysisDisplayStyle(m_revitDocument, dispStyleName, getDisplaySettings(distDispType, 0) as AnalysisDisplayColoredSurfaceSettings, colorSet, legendSettings);
                        break;

                    case DisplayType.Diagram:
                        displayStyle = AnalysisDisplayStyle.CreateAnalysisDisplayStyle(m_revitDocument, dispStyleName, getDisplaySettings(distDispType, trans) as AnalysisDisplayDiagramSettings, colorSet, legendSettings);
                        break;
                    case DisplayType.PointText:
                        displayStyle = AnalysisDisplayStyle.CreateAnalysisDisplayStyle(m_revitDocument, dispStyleName, getDisplaySettings(distDispType, trans) as AnalysisDisplayMarkersAndTextSettings, colorSet, legendSettings);
                        break;
                    case DisplayType.Vector:
                        displayStyle = AnalysisDisplayStyle.CreateAnalysisDisplayStyle(m_revitDocument, dispStyleName, getDisplaySettings(distDispType, trans) as AnalysisDisplayVectorSettings, colorSet, legendSettings);
                        break;
                    default:
                        throw new System.Exception("Display Settings type is not supported.");
                }
            }
            else
            {
                displayStyle = m_revitDocument.getElement<AnalysisDisplayStyle>(displayStyleId);
            }

            return displayStyle;
        }

        /// <summary>
        /// Maps the display type to the matching createDisplaySettings overload, which overload
        /// resolution picks by parameter types; fixed argument values are passed, and trans is
        /// forwarded only for Diagram, PointText and Vector, with ColoredSurface ignoring it.
        /// </summary>
        private object getDisplaySettings(DisplayType distributionType, int trans = 0)
        {
            switch (distributionType)
            {
                case DisplayType.ColoredSurface:
                    return createDisplaySettings(new Color(0, 0, 0), false, 1, true);
                case DisplayType.Diagram:
                    return createDisplaySettings(new Color(0, 0, 0), trans, 1, (AnalysisDisplayStyleDiagramFenceType)2, (AnalysisDisplayStyleDiagramTextLabelType)2);
                case DisplayType.PointText:
                    return createDisplaySettings(true, (AnalysisDisplayStyleMarkerTextLabelType)2, (AnalysisDisplayStyleMarkerType)0, 0.005, 0.01);
                case DisplayType.Vector:
                    return createDisplaySettings((AnalysisDisplayStyleVectorTextType)2, (AnalysisDisplayStyleVectorPosition)1, (AnalysisDisplayStyleVectorOrientation)0, (AnalysisDisplayStyleVectorArrowheadScale)0, 6, 0.01);
                default:
                    throw new System.Exception("Display Settings type is not supported.");
            }


        }

        /// <summary>
        /// Creates the diagram display settings; derived classes may override this.
        /// </summary>
        protected virtual AnalysisDisplayDiagramSettings createDisplaySettings(Color outColor, int transp, int lineWeight, AnalysisDisplayStyleDiagramFenceType fenceType, AnalysisDisplayStyleDiagramTextLabelType textLabelType)
        {
            // Like the other three base overloads, this ignores every argument and returns default
            // settings.
            return new AnalysisDisplayDiagramSettings();
        }

        /// <summary>
        /// Creates the colored surface display settings; derived classes may override this.
        /// </summary>
        protected virtual AnalysisDisplayColoredSurfaceSettings createDisplaySettings(Color gridColor, bool gridLines, int lineWeight, bool contourLines)
        {
            return new AnalysisDisplayColoredSurfaceSettings();
        }

        /// <summary>
        /// Creates the markers and text display settings; derived classes may override this.
        /// </summary>
        protected virtual AnalysisDisplayMarkersAndTextSettings createDisplaySettings(bool text, AnalysisDisplayStyleMarkerTextLabelType txtType, AnalysisDisplayStyleMarkerType MarkType, double MarkerSize = 0.005, double Rounding = 0.01)
        {
            return new AnalysisDisplayMarkersAndTextSettings();
        }

        /// <summary>
        /// You need to implment this function in your derived class where you add type of distribution.
        /// </summary>
        protected virtual AnalysisDisplayVectorSettings createDisplaySettings(AnalysisDisplayStyleVectorTextType txtType, AnalysisDisplayStyleVectorPosition vecPos, AnalysisDisplayStyleVectorOrientation vecOrient, AnalysisDisplayStyleVectorArrowheadScale arrScale, int arrLineW = 6, double Rounding = 0.01)
        {
            return new AnalysisDisplayVectorSettings();
        }



        /// <summary>
        /// this functon retrun index of selected existing result \n
        /// if there was none of this name it will create new one
        /// </summary>
        /// <param name="name">result name</param>
        /// <returns> desired index</returns>
        protected int resultsSchemaIndex(string name, ElementId DisplayStyle = null, bool isVisible = true)
        {
            // Matches the schema name exactly and case-sensitively against each registered result;
            // after the loop, any index not found in the registered list is treated as missing.
            int resIndex = -1;
            IList<int> registeredResults = m_sFieldManager.GetRegisteredResults();
            foreach (int res in registeredResults)
            {
                if (m_sFieldManager.GetResultSchema(res).Name == name)
                {
                    resIndex = res;
                    break;
                }
            }

            if (!registeredResults.Contains(resIndex))
            {
                resIndex = -1;
            }

            if (resIndex == -1)
            {
                // A missing name gets a new schema whose units and scale come from the virtual
                // UnitsDefinition; the style is set only when DisplayStyle is given, and the
                // returned value is the index that RegisterResult assigns.
                AnalysisResultSchema resultSchema = new AnalysisResultSchema(name, "Reinforcement distribution");
                List<string> unitNames;
                List<double> unitFactors;
                double scale;
                UnitsDefinition(out unitNames, out unitFactors, out scale);

                resultSchema.SetUnits(unitNames, unitFactors);
                resultSchema.Scale = scale;

                if (DisplayStyle != null)
                {
                    resultSchema.AnalysisDisplayStyleId = DisplayStyle;
                }

                resultSchema.IsVisible = isVisible;
                resIndex = m_sFieldManager.RegisterResult(resultSchema);
            }
            return resIndex;
        }

        /// <summary>
        /// Static variant for callers without an instance: same name lookup, but a new schema gets
        /// a single "-" unit with factor unitScale, and the given scale and display style are set
        /// directly.
        /// </summary>
        public static int resultsSchemaIndex(SpatialFieldManager sFieldManager, string name, ElementId DisplayStyle, double scale, double unitScale, bool isVisible = true)
        {
            int resIndex = -1;
            IList<int> registeredResults = sFieldManager.GetRegisteredResults();
            foreach (int res in registeredResults)
            {
                if (sFieldManager.GetResultSchema(res).Name == name)
                {
                    resIndex = res;
                    break;
                }
            }

            if (!registeredResults.Contains(resIndex))
            {
                resIndex = -1;
            }

            if (resIndex == -1)
            {
                AnalysisResultSchema resultSchema = new AnalysisResultSchema(name, "AnalysisResultSchema");
                List<string> unitNames = new List<string> { "-" };
                List<double> unitFactors = new List<double> { unitScale };
                double sc = scale;

                resultSchema.SetUnits(unitNames, unitFactors);
                resultSchema.Scale = sc;

                resultSchema.AnalysisDisplayStyleId = DisplayStyle;
                resultSchema.IsVisible = isVisible;
                resIndex = sFieldManager.RegisterResult(resultSchema);
            }
            return resIndex;
        }

        /// <summary>
        /// unit define and scaling define
        /// overriden function of AVF class
        /// </summary>
        protected virtual void UnitsDefinition(out List<string> unitNames, out List<double> unitFactors, out double scale)
        {
            // Base units: one unit named "-" with factor 1, and scale 1.
            unitNames = new List<string> { "-" };
            unitFactors = new List<double> { 1 };
            scale = 1;
        }

        /// <summary>
        /// set measurments names for AVF grid
        /// </summary>
        protected bool setMeasurementsNames(List<string> names)
        {
            // Pads a short list with OtherData_1, OtherData_2 and so on to reach the manager's
            // measurement count; for example, one name on a 3-measurement manager becomes [name,
            // OtherData_1, OtherData_2]. The caller's list is changed in place, and a longer list
            // is passed on unchanged.
            if (names.Count != m_sFieldManager.NumberOfMeasurements)
            {
                int count = names.Count;
                for (int i = 0; i < m_sFieldManager.NumberOfMeasurements - count; i++)
                {
                    names.Add("OtherData_" + (i + 1).ToString());
                }
            }
            m_sFieldManager.SetMeasurementNames(names);

            return true;
        }



        /// <summary>
        /// DeformedShape has no branch in getDisplaySettings or CreatedisplayStyle, so requesting
        /// it reaches their default case and throws.
        /// </summary>
        protected enum DisplayType
        {
            Diagram,
            ColoredSurface,
            DeformedShape,
            Vector,
            PointText
        }
    }
}
