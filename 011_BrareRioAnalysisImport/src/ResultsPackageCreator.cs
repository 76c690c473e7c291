/*
 * Builds Revit results packages that carry analysis or design results for a set of structural
 * elements. A constructor fixes the element list, either from the current UI selection (screened
 * by category, with analytical models swapped for their hosts) or from a list the caller passes
 * in, and IsValid reports whether any elements remain. setDefaultinfo writes the package header
 * through m_resBuilder. mapResults2Rvt then walks the elements, each in its own SubTransaction,
 * and defineStructuralType routes each one to the abstract linear or surface writer of a derived
 * class. Static helpers list or look up packages already stored in a document, and convert points
 * from feet to meters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.ResultsBuilder;
using Autodesk.Revit.DB.ResultsBuilder.Storage;
using Autodesk.Revit.UI.Selection;
using BrareRio.DBUtils;
using BrareRio.Utils;

namespace BrareRio.Analysis.Import
{
    abstract public class ResultsPackageCreator
    {
        /// <summary>
        /// Limits interactive picking to the categories tested in isValidElement. Every reference
        /// passes, so the element test alone decides what can be picked.
        /// </summary>
        private class HostSelectionFilter : ISelectionFilter
        {
            public bool AllowElement(Element elem)
            {
                return isValidElement(elem);
            }

            public bool AllowReference(Reference r, XYZ p)
            {
                return true;
            }

            /// <summary>
            /// Builds a fresh OR of eight category filters on each call, so an element passes when
            /// its category is any one of the physical framing, column, wall or floor categories or
            /// their analytical counterparts. Used both by the pick dialog and to screen an
            /// existing selection.
            /// </summary>
            public static bool isValidElement(Element tmpElem)
            {
                var cats = new List<ElementFilter>();
                cats.Add(new ElementCategoryFilter(BuiltInCategory.OST_StructuralFraming));
                cats.Add(new ElementCategoryFilter(BuiltInCategory.OST_StructuralColumns));
                cats.Add(new ElementCategoryFilter(BuiltInCategory.OST_Walls));
                cats.Add(new ElementCategoryFilter(BuiltInCategory.OST_Floors));
                cats.Add(new ElementCategoryFilter(BuiltInCategory.OST_BeamAnalytical));
                cats.Add(new ElementCategoryFilter(BuiltInCategory.OST_ColumnAnalytical));
                cats.Add(new ElementCategoryFilter(BuiltInCategory.OST_WallAnalytical));
                cats.Add(new ElementCategoryFilter(BuiltInCategory.OST_FloorAnalytical));
                var catFilter = new LogicalOrFilter(cats);

                return catFilter.PassesFilter(tmpElem);
            }
        }

        /// <summary>
        /// Coarse element kind set by defineStructuralType. Undefined makes setResults report
        /// failure for that element.
        /// </summary>
        public enum StructuralDesignation
        {
            Undefined = 0,
            Bar = 1,
            Surface = 2
        }

        /// <summary>
        /// Values are distinct powers of two. localSurfRes2Rvt maps only the first four to Revit
        /// surface result types.
        /// </summary>
        public enum OtherResultsTypeSurface
        {
            Aso = 1,
            Asoq = 2,
            Asu = 4,
            Asuq = 8,
            Asoi = 16,
            Asui = 32,
            Ass = 64
        }

        /// <summary>
        /// nameOfReinforcementType uses these values as case labels in the same switch as
        /// LinearResultType members, so they must not equal any of the listed built-in values.
        /// </summary>
        public enum OtherResultsTypeLinear
        {
            AsbMax = 101045,
            Circumferential = 101046
        }

        // protected fields
        protected Autodesk.Revit.DB.Document m_revitDocument;
        protected Autodesk.Revit.UI.UIDocument m_UIDocument;
        /// <summary>
        /// Elements that results are written to. After filterElements, analytical models have been
        /// replaced by their host elements.
        /// </summary>
        protected List<Autodesk.Revit.DB.Element> m_elementSet;
        protected Guid m_guid;
        protected string m_modelName;
        protected string m_packageName;
        /// <summary>
        /// Never assigned in this class. setDefaultinfo dereferences it, so a derived class must
        /// create it before calling that method.
        /// </summary>
        protected ResultsPackageBuilder m_resBuilder;
        protected UnitsSystem m_unitSys;
        protected ResultsPackageTypes m_rpType;
        /// <summary>
        /// Set once in the constructor, from whether the element list is non-empty.
        /// </summary>
        protected bool m_isValid;
        protected ResourceProvider m_rp;
        #region Abstract methods
        /// <summary>
        /// Called once per element by setResults, inside that element's SubTransaction. Returning
        /// false rolls back the element's changes and records it in the error list.
        /// </summary>
        protected abstract bool setResultsLinearElements(Element tElement);
        protected abstract bool setResultsSurfaceElements(Element tElement);
        #endregion Abstract methods


        /// <summary>
        /// Takes the elements from the current UI selection, or prompts the user to pick when
        /// nothing is selected. Clears the selection as a side effect. For a document that has
        /// never been saved, PathName is empty, so the model name is empty.
        /// </summary>
        protected ResultsPackageCreator(Document revitDoc, Autodesk.Revit.UI.UIDocument uiDoc,
            ResultsPackageTypes type, UnitsSystem units, Guid resPackGuid, string name)
        {
            m_revitDocument = revitDoc;
            m_UIDocument = uiDoc;
            m_packageName = name;
            m_rpType = type;
            m_unitSys = units;

            m_modelName = Path.GetFileNameWithoutExtension(m_revitDocument.PathName);
            m_guid = resPackGuid;
            // select elements
            m_elementSet = filterElements(m_UIDocument.Selection.GetElementIds());
            m_isValid = m_elementSet.Count > 0;
            m_rp = ResourceProvider.create("BrareRio.Analysis.Import.Properties.Resources", GetType().Assembly,
                    ResourceProvider.RevitAddin.BrareRio_RevitAddin_Import_ResultPackages);
        }   // end ResultsPackageCreator


        /// <summary>
        /// Uses the given list as it is, with no category screening and no analytical-to-host
        /// resolution, and leaves the UI selection unchanged. The UI document comes from
        /// Application.Instance rather than from a parameter.
        /// </summary>
        protected ResultsPackageCreator(Document revitDoc, List<Autodesk.Revit.DB.Element> elements,
                                        ResultsPackageTypes type, UnitsSystem units, Guid resPackGuid, string name)
        {
            m_revitDocument = revitDoc;
            m_UIDocument = Application.Instance.RevitUIDocument;
            m_packageName = name;
            m_rpType = type;
            m_unitSys = units;

            m_modelName = Path.GetFileNameWithoutExtension(m_revitDocument.PathName);
            m_guid = resPackGuid;
            // select elements
            m_elementSet = elements;
            // An empty list makes IsValid false. Nothing here stops a derived class from going on
            // anyway.
            m_isValid = m_elementSet.Count > 0;
            m_rp = ResourceProvider.create("BrareRio.Analysis.Import.Properties.Resources", GetType().Assembly,
                    ResourceProvider.RevitAddin.BrareRio_RevitAddin_Import_ResultPackages);
        }   // end ResultsPackageCreator


        public bool IsValid
        {
            get { return m_isValid; }
        }


        /// <summary>
        /// Gets candidates from the given ids (keeping only valid categories) or from an
        /// interactive pick, then replaces each analytical model with its host element. Hosts
        /// reached through an analytical model are deduplicated with the element comparer, while
        /// physical elements are appended as they come. Finally it empties the given collection and
        /// applies it as the selection, which leaves nothing selected in the UI.
        /// </summary>
        protected List<Autodesk.Revit.DB.Element> filterElements(ICollection<ElementId> selectedElements)
        {
            List<Autodesk.Revit.DB.Element> preFilter;

            if (!selectedElements.Any())
            {
                // no model was selected
                // -> let user select the model
                preFilter = selectElements();
            }
            else
            {
                // model selected
                // -> accept model
                preFilter = new List<Autodesk.Revit.DB.Element>();
                foreach (var tmpId in selectedElements)
                {
                    var perElement = DocumentHelper.getElement(m_revitDocument, tmpId);
                    if (HostSelectionFilter.isValidElement(perElement))
                        preFilter.Add(perElement);
                }
            }

            var elements = new List<Autodesk.Revit.DB.Element>();
            var comparer = new BrareRio.Revit.ExtensionMethods.ElementEqualityComparer();
            foreach (var tmpElement in preFilter)
            {
                // Example: when the analytical model of a beam is picked, GetElementId resolves it
                // to the beam itself, which is added unless the comparer already finds it in the
                // list.
                if (tmpElement is AnalyticalModel) 
                {
                    var host = DocumentHelper.getElement(m_revitDocument,
                                     (tmpElement as AnalyticalModel).GetElementId());
                    Debug.rvt_assert(host != null);
                    if (host != null &&  // should not happen
                        !elements.Contains(host, comparer))
                        elements.Add(host);
                }
                else
                    elements.Add(tmpElement);  
            }

            selectedElements.Clear();
            m_UIDocument.Selection.SetElementIds(selectedElements);

            return elements;
        }   // end filterElement


        /// <summary>
        /// Any exception from PickObjects, including the user cancelling, yields an empty list, so
        /// the creator ends up with IsValid false rather than failing.
        /// </summary>
        private List<Autodesk.Revit.DB.Element> selectElements()
        {
            var tmpElem = new List<Autodesk.Revit.DB.Element>();
            var selFilter = new HostSelectionFilter();
            IList<Reference> references;

            try
            {
                references =
                    m_UIDocument.Selection.PickObjects(ObjectType.Element,
                    selFilter, "Select elements.");
            }
            catch (Exception)
            {
                // nothing selected
                return tmpElem;
            }

            foreach (var reference in references)
            {
                var tElement = DocumentHelper.getElement(m_revitDocument, reference);
                tmpElem.Add(tElement);
            }
            return tmpElem;

        }   // end selectElements


        /// <summary>
        /// Writes the package metadata: Design packages are labelled "Required Reinforcement",
        /// every other type "Structural Analysis". The creation time is the local time of this
        /// call.
        /// </summary>
        protected void setDefaultinfo(ResultsPackageTypes type)
        {
            string modelInfo;
            if (type == ResultsPackageTypes.Design)
                modelInfo = "Required Reinforcement";
            else
                modelInfo = "Structural Analysis";

            m_resBuilder.SetAnalysisName(m_packageName);
            m_resBuilder.SetAnalysisInfo(modelInfo);
            m_resBuilder.SetProviderName("BrareRio");
            m_resBuilder.SetVendorId("SOFI");
            m_resBuilder.SetVendorDescription("BrareRio_Description");
            m_resBuilder.SetCreationTime(new DateTimeOffset(DateTime.Now));
            m_resBuilder.SetDescription("BrareRio Analysis");
            m_resBuilder.SetResultsStatus(ResultsStatus.Converged);
            m_resBuilder.SetModelName(m_modelName);
            // The design option comes from the first element when that element belongs to one;
            // otherwise the active option is used. Example: a beam in the main model has a null
            // DesignOption, so the active option id is taken, and when that id is invalid
            // SetDesignOptionId is skipped.
            var firstElement = m_elementSet.FirstOrDefault();
            var optionId = (firstElement != null && firstElement.DesignOption != null)
                ? firstElement.DesignOption.Id
                : DesignOption.GetActiveDesignOptionId(m_revitDocument);
            if (optionId.IntegerValue != ElementId.InvalidElementId.IntegerValue)
            {
                // needs to be set, otherwise the model is not visible
                // although all elements have been selected
                m_resBuilder.SetDesignOptionId(optionId);
            }
        }   // end setDefaultinfo


        /// <summary>
        /// Maps each designation to a list of result types: Bar gets Main and AsMax, and Surface
        /// gets an empty list. Values are typed as object, so a reader must cast each one back to
        /// its own list type.
        /// </summary>
        private Dictionary<StructuralDesignation, object> getImportDynamicReinforcement()
        {
            var typesBar = new List<LinearResultType>();
            typesBar.Add(LinearResultType.Main);
            typesBar.Add(LinearResultType.AsMax);
            var typesSurf = new List<OtherResultsTypeSurface>();

            var types = new Dictionary<StructuralDesignation, object>();
            types[StructuralDesignation.Bar] = typesBar;
            types[StructuralDesignation.Surface] = typesSurf;

            return types;
        }   // end getImportDynamicReinforcmenet


        /// <summary>
        /// Each element gets its own SubTransaction, so a failure undoes only that element's writes
        /// and the loop goes on with the rest. SubTransactions need an open Transaction on the
        /// document. errorElem is always replaced with a new list, and the method returns false if
        /// any element failed.
        /// </summary>
        protected bool mapResults2Rvt(ref List<ElementId> errorElem)
        {
            var bSuccessful = true;
            errorElem = new List<ElementId>();
            for (var i = 0; i < m_elementSet.Count; i++)
            {
                using (var tra = new SubTransaction(m_revitDocument))
                {
                    tra.Start();
                    try
                    {
                        if (setResults(m_elementSet[i]))
                            tra.Commit();
                        else
                        {
                            Application.Instance.logMessage("Error writing results ar element: " + m_elementSet[i].Id.ToString());
                            errorElem.Add(m_elementSet[i].Id);
                            bSuccessful = false;
                            tra.RollBack();
                        }
                    }
                    catch (Exception e)
                    {
                        // Exceptions are only asserted and recorded. Unlike the false-return path,
                        // they are not logged through logMessage.
                        Debug.rvt_assert(false, e.Message);
                        errorElem.Add(m_elementSet[i].Id);
                        bSuccessful = false;
                        tra.RollBack();
                    }
                }
            }   // end for

            return bSuccessful;
        }   // end mapResults


        /// <summary>
        /// Undefined elements fail at once. Bar and Surface go to the matching abstract writer.
        /// </summary>
        private bool setResults(Element tElement)
        {
            StructuralDesignation design = defineStructuralType(tElement);
            if (design == StructuralDesignation.Undefined)
                return false;

            switch (design)
            {
                case (StructuralDesignation.Bar):
                    return setResultsLinearElements(tElement);

                case (StructuralDesignation.Surface):
                    return setResultsSurfaceElements(tElement);

                default:
                    Debug.rvt_assert(false, "Non supported Element");
                    return false;
            }
        }   // end setResults


        /// <summary>
        /// Decides by category id alone, except for foundations. Example: a foundation slab that is
        /// a Floor counts as Surface, while an isolated footing in the same category is Undefined.
        /// Analytical categories fall to Undefined. An element with no category throws here, and
        /// mapResults2Rvt catches that and records the element.
        /// </summary>
        protected StructuralDesignation defineStructuralType(Element tElement)
        {
            switch (tElement.Category.Id.IntegerValue)
            {
                //  IDs for different elements, which can be used in the analysis results
                case (int)BuiltInCategory.OST_StructuralFraming:
                case (int)BuiltInCategory.OST_StructuralColumns:
                    return StructuralDesignation.Bar;
                case (int)BuiltInCategory.OST_StructuralFoundation:
                    if (tElement is Floor)
                        return StructuralDesignation.Surface;
                    else
                        return StructuralDesignation.Undefined;
                case (int)BuiltInCategory.OST_Floors:
                case (int)BuiltInCategory.OST_Walls:
                    return StructuralDesignation.Surface;

                default:
                    return StructuralDesignation.Undefined;
            }
        }   // end defineStructuralType


        protected bool isBeam(Element tElement)
        {
            return (tElement.Category.Id.IntegerValue
                == (int)BuiltInCategory.OST_StructuralFraming);
        }   // end isBeam


        /// <summary>
        /// Also accepts the architectural Columns category, which defineStructuralType does not
        /// treat as Bar.
        /// </summary>
        protected bool isColumn(Element tElement)
        {
            return ((tElement.Category.Id.IntegerValue
                == (int)BuiltInCategory.OST_StructuralColumns) ||
                   (tElement.Category.Id.IntegerValue
                    == (int)BuiltInCategory.OST_Columns));
        }   // end isColumn


        /// <summary>
        /// Asoi, Asui and Ass, and any unknown value, return default(SurfaceResultType), which is
        /// the enum value zero. Callers cannot tell that apart from a real mapping to the member
        /// with that value.
        /// </summary>
        protected SurfaceResultType localSurfRes2Rvt(OtherResultsTypeSurface type)
        {
            switch (type)
            {
                case (OtherResultsTypeSurface.Aso):
                    return SurfaceResultType.TopMajorAxisRebar;
                case (OtherResultsTypeSurface.Asoq):
                    return SurfaceResultType.TopTransverseRebar;
                case (OtherResultsTypeSurface.Asu):
                    return SurfaceResultType.BottomMajorAxisRebar;
                case (OtherResultsTypeSurface.Asuq):
                    return SurfaceResultType.BottomTransverseRebar;
                case (OtherResultsTypeSurface.Asoi):
                case (OtherResultsTypeSurface.Asui):
                case (OtherResultsTypeSurface.Ass):
                    return default(SurfaceResultType);

                default:
                    Debug.rvt_assert(false, "Non supported ResultsTypeSurface");
                    return default(SurfaceResultType);
            }
        }   // end localSurfRes2Rvt


        /// <summary>
        /// Takes an int so that both LinearResultType and OtherResultsTypeLinear values can be
        /// named. Built-in members use their enum name, AsbMax gets a descriptive label, and any
        /// other value gives "Undefined".
        /// </summary>
        protected string nameOfReinforcementType(int resType)
        {
            switch (resType)
            {
                case ((int)LinearResultType.Main):
                    return LinearResultType.Main.ToString();
                case ((int)LinearResultType.AsMax):
                    return LinearResultType.AsMax.ToString();
                case ((int)LinearResultType.MinLongiSurface):
                    return LinearResultType.MinLongiSurface.ToString();
                case ((int)LinearResultType.ReqTransv):
                    return LinearResultType.ReqTransv.ToString();
                case ((int)LinearResultType.LongiC):
                    return LinearResultType.LongiC.ToString();
                case ((int)OtherResultsTypeLinear.AsbMax):
                    return "Shear reinforcement";        // not from the built-in enum
                case ((int)OtherResultsTypeLinear.Circumferential):
                    return OtherResultsTypeLinear.Circumferential.ToString();
                default:
                    return "Undefined";
            }
        }   // end nameOfReinforcementType

        /// <summary>
        /// Filters the document's packages to the requested type. The query runs only when ToList
        /// enumerates it.
        /// </summary>
        public static List<ResultsPackage> getResultsPackages(Document revitDoc, ResultsPackageTypes type)
        {
            var resultsAccess = ResultsAccess.CreateResultsAccess(revitDoc);
            var resultsPackages = from rp in resultsAccess.ResultsPackages
                                  where rp.ResultsPackageType == type
                                  select rp;

            if (resultsPackages == null)
                return new List<ResultsPackage>();

            return resultsPackages.ToList();
        }   // end getResultsPackages


        /// <summary>
        /// Returns an empty list instead of null when the document exposes no package collection.
        /// </summary>
        public static List<ResultsPackage> getResultsPackages(Document revitDoc)
        {
            var resultsAccess = ResultsAccess.CreateResultsAccess(revitDoc);

            if (resultsAccess.ResultsPackages == null)
                return new List<ResultsPackage>();

            return resultsAccess.ResultsPackages.ToList();
        }   // end getResultsPackages


        /// <summary>
        /// Returns whatever GetResultsPackage yields for the name, with no further check.
        /// </summary>
        public static ResultsPackage getResultsPackage(Document revitDoc, string name)
        {
            var resultsAccess = ResultsAccess.CreateResultsAccess(revitDoc);
            return resultsAccess.GetResultsPackage(name);
        }   // end getResultsPackage

        /// <summary>
        /// Returns whatever GetResultsPackage yields for the guid, with no further check.
        /// </summary>
        public static ResultsPackage getResultsPackage(Document revitDoc, Guid guid)
        {
            var resultsAccess = ResultsAccess.CreateResultsAccess(revitDoc);
            return resultsAccess.GetResultsPackage(guid);
        }   // end getResultsPackage

        /// <summary>
        /// Passes each coordinate through Units.ft2m and builds a new point, since Revit's internal
        /// length unit is feet.
        /// </summary>
        public static XYZ toMeters(XYZ pt)
        {
            return new XYZ(BrareRio.Utils.Units.ft2m(pt.X), BrareRio.Utils.Units.ft2m(pt.Y), BrareRio.Utils.Units.ft2m(pt.Z));
        }   // end toMeters

    }   // end class
}   // end namespace
