/*
 * Turns a single Revit element into a PDF 3D solid, or, for annotation elements, into 3D tags. The
 * constructor stores the element, a 3D view and the export settings. generateU3Dobject then
 * dispatches on the element's exact type to collect solids and meshes into shared lists,
 * triangulates them at a detail level, and packs every triangle into one indexed vertex buffer in
 * the document's display length unit. The same call colors the solid from view filters, overrides
 * or materials, may attach a PNG texture, and attaches parameter values either as one XML-like
 * string or as key/value attributes. scanTags separately builds Tag3d entries that insertTags
 * hands to a U3DManager, and since the geometry and name lists are only appended to, nothing
 * clears them between calls.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Autodesk.Revit.DB;

using DBB = BrareRio.DBUtils;
using DBU = BrareRio.Utils;
using DBBD = BrareRio.Reinforcement3D;
using RBD = Autodesk.Revit.DB.Structure;
using ARD = Autodesk.Revit.DB.Architecture;
using PDF = elbenor.pdf3d.wrapper;

using rui = Autodesk.Revit.UI;


namespace BrareRio.Rvt2pdf
{
    using DB = Autodesk.Revit.DB;
    /// <summary>
    /// Holds the export state for the one element given to the constructor. The geometry collectors
    /// fill m_rvtSolid, m_transMat, m_rvtMesh and m_parentName, and the later steps read those
    /// lists back.
    /// </summary>
    class SolidMaker
    {
        private Element m_baseElem;
        private Options m_geoOptions;
        private Document m_revitDocument;
        /// <summary>
        /// Holds one transform per entry of m_rvtSolid. Each transform is added together with its
        /// solid, so both lists keep matching indexes.
        /// </summary>
        private List<Transform> m_transMat;
        /// <summary>
        /// Solids gathered from the element's geometry; getTrinaglesInSolid triangulates their
        /// faces.
        /// </summary>
        private List<Solid> m_rvtSolid;
        /// <summary>
        /// Transform handed to getGeometry for the base element; it stays identity until
        /// generateU3Dobject sets one.
        /// </summary>
        private Transform m_xForm;
        /// <summary>
        /// Meshes taken directly from the geometry, for topography surfaces or for elements where
        /// no solid was collected. They are appended after the triangulated solid faces.
        /// </summary>
        private List<Mesh> m_rvtMesh;
        private PDF.Solid3d m_u3dSolid;
        /// <summary>
        /// Triangulation level for every element except Rebar, AreaReinforcement and
        /// PathReinforcement, which use m_detailLevel_reinforcement instead. Both values go
        /// straight to Face.Triangulate.
        /// </summary>
        private double m_detailLevel_overall;
        private double m_detailLevel_reinforcement;
        /// <summary>
        /// View that decides the geometry options, category visibility, graphic overrides and
        /// display style. The reinforcement collectors replace it with a generated view when it is
        /// null.
        /// </summary>
        private View3D m_workView;
        /// <summary>
        /// Names collected during getGeometry and passed to setNodeName. A family instance adds its
        /// own names only after its sub-components have added theirs, so nested names come before
        /// their parent's.
        /// </summary>
        private List<string> m_parentName;
        /// <summary>
        /// Neutral grey, with red, green and blue each at 127. AssignMatColor falls back to it when
        /// no override, material or category material gives a color.
        /// </summary>
        private Color m_defaultColor;
        /// <summary>
        /// When true, reinforcement is switched to solid display in the work view. Hidden-category
        /// filtering and view overrides are skipped, and the view transparency is not added to the
        /// material transparency.
        /// </summary>
        private bool m_rfcAsSolid;
        /// <summary>
        /// Tags built by scanTags; HasTags and insertTags read them.
        /// </summary>
        private List<PDF.Tag3d> m_tags;
        /// <summary>
        /// Parameter names looked up on the element with LookupParameter. When this is null,
        /// property export logs a warning and writes neither parameter items nor the URL.
        /// </summary>
        private List<string> m_exportParam;
        /// <summary>
        /// When true, a non-blank URL from HyperlinksHandler.tryGetElementURL is added as a "URL"
        /// item.
        /// </summary>
        private bool m_includeURL;
        /// <summary>
        /// MODEL_WITH_TOOLTIP selects the single XML-like string; every other value selects
        /// key/value attributes.
        /// </summary>
        private PdfFormat m_expFormat;

        /// <summary>
        /// Cache behind LengtUnits; null until the property is first read.
        /// </summary>
        private ForgeTypeId m_lengtUnits;

        /// <summary>
        /// Stores its arguments and prepares the geometry Options. No geometry is read until
        /// generateU3Dobject or scanTags runs.
        /// </summary>
        public SolidMaker(Element mElement, View3D rfcView, double LoD_gen, double LoD_rfc, bool rfcSolid, List<string> expParam, bool withURL, PdfFormat format)
        {
            m_baseElem = mElement;
            m_revitDocument = mElement.Document;
            m_rvtSolid = new List<Solid>();
            m_rvtMesh = new List<Mesh>();
            m_transMat = new List<Transform>();
            m_parentName = new List<string>();
            m_workView = rfcView;
            m_rfcAsSolid = rfcSolid;

            m_geoOptions = new Options();
            // References make each face carry a Reference. collectRawGeometry reads the one on
            // solid.Faces[0] to find the owning element when a solid has no graphics style.
            m_geoOptions.ComputeReferences = true;
            // Geometry is taken as it appears in the work view, so the view's detail level
            // applies.
            m_geoOptions.View = m_workView;

            m_detailLevel_overall = LoD_gen;
            m_detailLevel_reinforcement = LoD_rfc;
            m_defaultColor = new Color(127, 127, 127);
            m_tags = new List<PDF.Tag3d>();
            m_exportParam = expParam;
            m_includeURL = withURL;

            m_xForm = Transform.Identity;
            m_expFormat = format;
        }

        /// <summary>
        /// True once scanTags has produced at least one tag.
        /// </summary>
        public bool HasTags { get { return m_tags.Count > 0; } }

        /// <summary>
        /// Reads the document's display format for length on first use and caches its unit id, so
        /// every coordinate conversion uses the same unit. For example, a project set to
        /// millimeters turns an internal value of 1.0 foot into 304.8.
        /// </summary>
        private ForgeTypeId LengtUnits
        {
            get
            {
                if (m_lengtUnits == null)
                {
                    Units u = m_revitDocument.GetUnits();
                    FormatOptions fOption = u.GetFormatOptions(SpecTypeId.Length);
                    m_lengtUnits = fOption.GetUnitTypeId();
                }
                return m_lengtUnits;
            }
        }
        /// <summary>
        /// The order of steps matters: geometry must be collected before triangulation, and the
        /// solid must exist before color, texture and properties are set on it. Returns false when
        /// the element yields no geometry or no triangles; otherwise the result is available
        /// through getU3Dsolid.
        /// </summary>
        public bool generateU3Dobject(Transform oXform = null)
        {
            // A null argument means no transform; the value is kept in m_xForm.
            m_xForm = oXform ?? Transform.Identity;
            bool hasGeometry = getGeometry(m_baseElem, m_xForm);
            if (!hasGeometry)
                return false;

            // Null here means that neither a solid face nor a direct mesh produced a triangle
            // mesh.
            m_u3dSolid = assemblyU3Dsolid(solidName());
            if(m_u3dSolid != null)
            {
                m_u3dSolid.setNodeName(m_parentName);

                AssignMatColor();

                // Textures are considered only when reinforcement is not forced to solid and the
                // view shows materials, which means Realistic or FlatColors display style.
                if (!m_rfcAsSolid)
                {
                    if (m_workView.DisplayStyle == DB.DisplayStyle.Realistic || m_workView.DisplayStyle == DB.DisplayStyle.FlatColors)
                    {
                        assignMatTexture();
                    }

                }
                // The tooltip format gets one XML-like string; other formats get one attribute per
                // exported value.
                if (m_expFormat == PdfFormat.MODEL_WITH_TOOLTIP)
                {
                    setPropertiesAsString();
                }
                else
                {
                    setPropertiesAsAttributes();
                }


            }

            return m_u3dSolid != null;
        }

        /// <summary>
        /// Joins the element name and id with an underscore. For example, name "Basic Wall" and id
        /// 1234 give "Basic Wall_1234".
        /// </summary>
        public string solidName()
        {
            return m_baseElem.Name + "_" + m_baseElem.Id.ToString();
        }

        /// <summary>
        /// Dispatches on the element's exact runtime type. Because it tests GetType() == typeof,
        /// subclasses fall through to later branches; only GenericForm is matched with is. Each
        /// branch collects geometry into the shared lists and then appends names: usually the
        /// element name and "Element_&lt;id&gt;"; for reinforcement the host's name,
        /// "Element_&lt;hostId&gt;" and "Reinforcement_&lt;hostId&gt;"; for parts the original
        /// element's names plus "Parts_&lt;id&gt;". Returns false when there is no geometry
        /// element, for DisplacementElement, and when the generic fallback finds nothing.
        /// </summary>
        private bool getGeometry(Element rvtObject, Transform xForm = null)
        {
            GeometryElement geoElement = rvtObject.get_Geometry(m_geoOptions);
            if (geoElement == null)
                return false;

            // The transform is applied once to the whole geometry element; an identity transform
            // leaves it as returned.
            if (xForm != null && xForm.IsIdentity == false)
                geoElement = geoElement.GetTransformed(xForm);
            // Family instances collect their own geometry and then walk their nested
            // sub-components.
            if (rvtObject.GetType() == typeof(FamilyInstance))
            {
                getGeometryInstance(geoElement, rvtObject);

                // Sub-components are walked recursively with the same transform, and their names go into
                // m_parentName after their own geometry is collected.
                ICollection<ElementId> subComponetIds = (rvtObject as FamilyInstance).GetSubComponentIds();
                if (subComponetIds.Count != 0)
                {
                    foreach (ElementId eId in subComponetIds)
                    {
                        // Sub-components are looked up in the base element's document.
                        Element subElem = DBB.DocumentHelper.getElement(m_baseElem.Document, eId);
                        getGeometry(subElem, xForm);
                    }
                }
                m_parentName.Add(rvtObject.Name);
                m_parentName.Add("Element_" + rvtObject.Id);
            }
            else if (rvtObject.GetType() == typeof(DisplacementElement))
            {
                // Displacement elements are excluded from export before any geometry is collected.
                return false;
            }
            else if (rvtObject.GetType() == typeof(Floor))
            {
                // Floors, walls, roofs, face walls, mullions, panels, ceilings, pads, slab edges,
                // model text and direct shapes all share the same solid collection and naming;
                // only the type test differs.
                getGeometryInstance(geoElement, null);
                m_parentName.Add(rvtObject.Name);
                m_parentName.Add("Element_" + rvtObject.Id);
            }
            else if (rvtObject.GetType() == typeof(Wall))
            {

                getGeometryInstance(geoElement, null);
                m_parentName.Add(rvtObject.Name);
                m_parentName.Add("Element_" + rvtObject.Id);
            }
            else if (rvtObject.GetType() == typeof(RoofBase) 
                || rvtObject.GetType() == typeof(WallFoundation) 
                || rvtObject.GetType() == typeof(FootPrintRoof) 
                || rvtObject.GetType() == typeof(ExtrusionRoof))
            {

                getGeometryInstance(geoElement, null);
                m_parentName.Add(rvtObject.Name);
                m_parentName.Add("Element_" + rvtObject.Id);
            }
            else if (rvtObject.GetType() == typeof(FaceWall))
            {
                getGeometryInstance(geoElement, null);
                m_parentName.Add(rvtObject.Name);
                m_parentName.Add("Element_" + rvtObject.Id);
            }

            else if (rvtObject.GetType() == typeof(ARD.Railing))
            {

                // Railings go through getGeometryRailing, which expands nested instance levels
                // before collecting.
                getGeometryRailing(geoElement);
                m_parentName.Add(rvtObject.Name);
                m_parentName.Add("Element_" + rvtObject.Id);
            }
            else if (rvtObject.GetType() == typeof(DB.Mullion))
            {
                getGeometryInstance(geoElement, null);
                m_parentName.Add(rvtObject.Name);
                m_parentName.Add("Element_" + rvtObject.Id);
            }
            else if (rvtObject.GetType() == typeof(DB.Panel))
            {
                getGeometryInstance(geoElement, null);
                m_parentName.Add(rvtObject.Name);
                m_parentName.Add("Element_" + rvtObject.Id);
            }
            else if (rvtObject.GetType() == typeof(Ceiling))
            {
                getGeometryInstance(geoElement, null);
                m_parentName.Add(rvtObject.Name);
                m_parentName.Add("Element_" + rvtObject.Id);
            }
            else if (rvtObject.GetType() == typeof(ARD.BuildingPad))
            {
                getGeometryInstance(geoElement, null);
                m_parentName.Add(rvtObject.Name);
                m_parentName.Add("Element_" + rvtObject.Id);
            }
            else if (rvtObject.GetType() == typeof(ARD.TopographySurface))
            {
                // Topography is read as meshes rather than solids.
                getGeometryTopographySurface(geoElement);
                m_parentName.Add(rvtObject.Name);
                m_parentName.Add("Element_" + rvtObject.Id);
            }
            else if (rvtObject.GetType() == typeof(SlabEdge))
            {
                getGeometryInstance(geoElement, null);
                m_parentName.Add(rvtObject.Name);
                m_parentName.Add("Element_" + rvtObject.Id);
            }
            else if (rvtObject.GetType() == typeof(RBD.Truss))
            {
                // Truss and beam-system geometry comes from their member elements. Each member is
                // read fresh with m_geoOptions instead of coming from the transformed geoElement.
                getGeometryTruss();
                m_parentName.Add(rvtObject.Name);
                m_parentName.Add("Element_" + rvtObject.Id);
            }
            else if (rvtObject.GetType() == typeof(BeamSystem))
            {
                getGeometryBeamSystem();
                m_parentName.Add(rvtObject.Name);
                m_parentName.Add("Element_" + rvtObject.Id);
            }
            else if (rvtObject.GetType() == typeof(RBD.Rebar))
            {
                // Rebar geometry is read with its own Options. The names come from the host
                // element, not from the rebar.
                getGeometryRebar();
                Element host = DBB.DocumentHelper.getElement(m_revitDocument, (rvtObject as RBD.Rebar).GetHostId());

                m_parentName.Add(host.Name);
                m_parentName.Add("Element_" + host.Id);
                m_parentName.Add("Reinforcement_" + host.Id);
            }
            else if (rvtObject.GetType() == typeof(RBD.AreaReinforcement))
            {
                getGeometryAreaReinforcement();
                Element host = DBB.DocumentHelper.getElement(m_revitDocument, (rvtObject as RBD.AreaReinforcement).GetHostId());

                m_parentName.Add(host.Name);
                m_parentName.Add("Element_" + host.Id);
                m_parentName.Add("Reinforcement_" + host.Id);
            }
            else if (rvtObject.GetType() == typeof(RBD.PathReinforcement))
            {
                getGeometryPathReinforcement();
                Element host = DBB.DocumentHelper.getElement(m_revitDocument, (rvtObject as RBD.PathReinforcement).GetHostId());

                m_parentName.Add(host.Name);
                m_parentName.Add("Element_" + host.Id);
                m_parentName.Add("Reinforcement_" + host.Id);
            }
            else if (rvtObject.GetType() == typeof(RBD.RebarContainer))
            {
                getGeometryRebarContainer();
                Element host = DBB.DocumentHelper.getElement(m_revitDocument, (rvtObject as RBD.RebarContainer).GetHostId());

                m_parentName.Add(host.Name);
                m_parentName.Add("Element_" + host.Id);
                m_parentName.Add("Reinforcement_" + host.Id);
            }
            else if (rvtObject != null && rvtObject.Category != null && (rvtObject.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Stairs ||
                rvtObject.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Ramps))
            {
                // Stairs and ramps are matched by category rather than by type. The recursive walk
                // keeps every positive-volume solid at any nesting depth.
                getAllGeometryInstances(geoElement);
                m_parentName.Add(rvtObject.Name);
                m_parentName.Add("Element_" + rvtObject.Id);
            }
            else if (rvtObject.GetType() == typeof(Part))
            {
                // Parts are named after the element they were cut from when a single source chain
                // leads back to it.
                getGeometryInstance(geoElement, rvtObject);
                Part part = rvtObject as Part;
                Element origin = getOriginalElement(part);
                if (origin != null)
                {
                    m_parentName.Add(origin.Name);
                    m_parentName.Add("Element_" + origin.Id);
                    m_parentName.Add("Parts_" + origin.Id);
                }
                else
                {
                    m_parentName.Add(rvtObject.Name);
                    m_parentName.Add("Element_" + rvtObject.Id);
                }
            }
            else if (rvtObject.GetType() == typeof(DB.Plumbing.Pipe) ||
                    rvtObject.GetType() == typeof(DB.Mechanical.Duct) ||
                    rvtObject.GetType() == typeof(DB.Mechanical.FlexDuct) ||
                    rvtObject.GetType() == typeof(DB.Electrical.Conduit) ||
                    rvtObject.GetType() == typeof(DB.Electrical.CableTray))
            {
                getGeometryInstance(geoElement, rvtObject);
                m_parentName.Add(rvtObject.Name);
                m_parentName.Add("Element_" + rvtObject.Id);
            }
            else if (rvtObject.GetType() == typeof(ModelText))
            {
                getGeometryInstance(geoElement, null);
                m_parentName.Add(rvtObject.Name);
                m_parentName.Add("Element_" + rvtObject.Id);
            }
            else if (rvtObject.GetType() == typeof(DirectShape) || rvtObject is GenericForm)
            {
                getGeometryInstance(geoElement, null);
                m_parentName.Add(rvtObject.Name);
                m_parentName.Add("Element_" + rvtObject.Id);
            }
            else
            {
                // The fallback keeps only what SolidCollector returns with instance geometry, and
                // records those solids with the identity transform.
                DBB.SolidCollector solidCollector = new DBB.SolidCollector();
                solidCollector.UseInstanceGeometry = true;
                IList<GeometryObject> geometryObjects = solidCollector.collectGeometryObjects(geoElement);
                if (!geometryObjects.Any()) //no geo available in standard generic elements when the family is not defined as needed
                    return false;
                collectRawGeometry(geometryObjects, Transform.Identity);
                m_parentName.Add(rvtObject.Name);
                m_parentName.Add("Element_" + rvtObject.Id);
            }
            return true;
        }
        /// <summary>
        /// Follows a part back to its source. With exactly one source id, it resolves that id and
        /// recurses if the result is itself a Part; for example, Part B cut from Part A cut from
        /// wall W returns W. Parts merged from several sources, or with no source, return null, and
        /// getGeometry then names the part itself.
        /// </summary>
        private Element getOriginalElement(Part part)
        {
            ICollection<LinkElementId> ids = part.GetSourceElementIds();
            if (ids.Count == 1)
            {
                ElementId eId = ids.First().HostElementId;

                Element origin = DBB.DocumentHelper.getElement(m_revitDocument, eId);
                if (origin != null && origin.GetType() == typeof(Part))
                    return getOriginalElement(origin as Part);
                else
                    return origin;
            }

            return null;

        }
        /// <summary>
        /// Scans the document's categories linearly, comparing display names, and returns the first
        /// match or null. It maps a category from another document onto the work view's document.
        /// </summary>
        private Category getCategoryByName(Document rvtDoc, string name)
        {
            var catSet = rvtDoc.Settings.Categories;
            foreach (Category item in catSet)
            {
                if (item != null && item.Name == name)
                    return item;
            }
            return null;
        }
        /// <summary>
        /// Collects solids converted from symbol to instance coordinates and records the
        /// symbol-to-instance transform with each one. When no solid is found, it falls back to
        /// meshes.
        /// </summary>
        private void getGeometryInstance(GeometryElement geoObjArray, Element mElement = null)
        {
            DBB.SolidCollector solidCollector = new DBB.SolidCollector();
            solidCollector.setConvertFromSymbolToInstanceCoordinates(true);
            IList<GeometryObject> geometryObjects = solidCollector.collectGeometryObjects(geoObjArray);
            Transform InstTransform = DBB.ElementGeometry.getSymbolToInstanceTransformation(geoObjArray);

            collectRawGeometry(geometryObjects, InstTransform);
            // Geometry made only of meshes, or of zero-volume sheets, yields no collected solids
            // and is picked up here.
            if (geometryObjects.Count == 0)
            {
                getGeometryMesh(geoObjArray);
            }



        }
        /// <summary>
        /// Each entry of geoSolids must be a Solid, because the foreach casts every element.
        /// Outside forced-solid mode, a solid is dropped when its category is hidden in the work
        /// view, cannot be mapped into the view's document, or its lookup throws. The category
        /// comes from the solid's graphics style or, without one, from the element behind its first
        /// face reference. A solid whose category cannot be found this way is kept.
        /// </summary>
        private void collectRawGeometry(IList<GeometryObject> geoSolids, Transform Xform)
        {
            foreach (Solid solid in geoSolids)
            {
                if (!m_rfcAsSolid)
                {
                    // Comparing document hash codes tells whether the style lives in the view's
                    // own document or in another one.
                    int gglDocCode = m_workView.Document.GetHashCode();
                    DB.ElementId graphicsStyleId = solid.GraphicsStyleId;
                    if (graphicsStyleId != null && graphicsStyleId != ElementId.InvalidElementId)
                    {
                        DB.GraphicsStyle gs = DBB.DocumentHelper.getElement<DB.GraphicsStyle>(m_revitDocument, graphicsStyleId);
                        if (gs != null)
                        {
                            try
                            {
                                ElementId catId;
                                // In the same document, the category id is used as is. Otherwise a
                                // negative id is a built-in category, valid in any document. A
                                // positive id belongs to the other document, so it is replaced by
                                // the same-named category in the view's document, else by the
                                // source category's parent id; failing both, the solid is dropped.
                                if (gglDocCode == gs.Document.GetHashCode())
                                    catId = gs.GraphicsStyleCategory.Id;
                                else if (gs.GraphicsStyleCategory.Id.IntegerValue < 0)
                                    catId = gs.GraphicsStyleCategory.Id;
                                else
                                {
                                    Category newCat = getCategoryByName(m_workView.Document, gs.GraphicsStyleCategory.Name);
                                    if (newCat != null)
                                        catId = newCat.Id;
                                    else if(gs.GraphicsStyleCategory.Parent != null)
                                    {
                                        catId = gs.GraphicsStyleCategory.Parent.Id;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                if (m_workView.GetCategoryHidden(catId))
                                {
                                    continue;
                                }
                            }
                            catch (Exception eErr)
                            {
                                // A failing lookup is logged and only that solid is dropped; the
                                // rest of the element continues.
                                Application.Instance.logWarning(eErr.Message + "\n" + eErr.StackTrace);
                                continue;
                            }
                        }
                    }
                    else if (solid.Faces.Size > 0 && solid.Faces[0].Reference != null)
                    {
                        // Without a graphics style, the owning element of the first face supplies
                        // the category instead.
                        DB.Element element = DBB.DocumentHelper.getElement(m_revitDocument, solid.Faces[0].Reference);
                        if(element != null && element.Category != null)
                        {
                            ElementId catId;
                            // Here the element's own document is compared with the view's, then
                            // the same mapping as above applies.
                            if (gglDocCode == m_revitDocument.GetHashCode())
                                catId = element.Category.Id;
                            else if (element.Category.Id.IntegerValue < 0)
                                catId = element.Category.Id;
                            else
                            {
                                Category newCat = getCategoryByName(m_workView.Document, element.Category.Name);
                                if (newCat != null)
                                    catId = newCat.Id;
                                else if (element.Category.Parent != null)
                                {
                                    catId = element.Category.Parent.Id;
                                }
                                else
                                {
                                    continue;
                                }

                            }
                            if (m_workView.GetCategoryHidden(catId))
                            {
                                continue;
                            }
                        }
                    }
                }
                // Transform and solid are added together so their indexes stay aligned.
                m_transMat.Add(Xform);
                m_rvtSolid.Add(solid);

            }
        }

        /// <summary>
        /// A railing whose top level holds no GeometryInstance contributes nothing here. Each
        /// expanded geometry element is collected separately through getGeometryInstance.
        /// </summary>
        private void getGeometryRailing(GeometryElement geoElement)
        {
            List<GeometryElement> subGeoElements = new List<GeometryElement>();
            foreach (GeometryObject geomObj in geoElement)
            {
                // The first GeometryInstance at the top level expands the whole geoElement once.
                if (geomObj.GetType() == typeof(GeometryInstance))
                {
                    subGeoElements.AddRange(getSubGeoElements(geoElement));
                    break;
                }
            }
            foreach (GeometryElement subElement in subGeoElements)
            {
                getGeometryInstance(subElement);
            }
        }
        /// <summary>
        /// Returns geoElem followed, depth first, by the symbol geometry of every nested
        /// GeometryInstance, each fetched with its own instance transform. For example, a root
        /// holding a rail instance that itself holds a post instance gives [root, rail geometry,
        /// post geometry].
        /// </summary>
        private List<GeometryElement> getSubGeoElements(GeometryElement geoElem)
        {
            List<GeometryElement> subElem = new List<GeometryElement>() { geoElem };
            foreach (GeometryObject geomObj in geoElem)
            {
                if (geomObj.GetType() == typeof(GeometryInstance))
                {
                    GeometryInstance geoInst = geomObj as GeometryInstance;
                    subElem.AddRange(getSubGeoElements(geoInst.GetSymbolGeometry(geoInst.Transform)));
                }
            }
            return subElem;
        }
        /// <summary>
        /// Builds a solid with one independent face per triangle, converting each vertex
        /// separately. Returns null when no mesh is available.
        /// </summary>
        private PDF.Solid3d createU3DGeom(string geomName)
        {
            List<Mesh> meshList = getTrinaglesInSolid();

            if (meshList.Count != 0)
                return (createU3Dsolid(meshList, geomName));
            else return null;
        }
        /// <summary>
        /// Follows the same null rule as createU3DGeom, but packs the triangles into a shared
        /// vertex buffer and index buffer.
        /// </summary>
        private PDF.Solid3d assemblyU3Dsolid(string geomName)
        {
            List<Mesh> meshList = getTrinaglesInSolid();

            if (meshList.Count != 0)
                return (assemblyU3DMatrix(meshList, geomName));
            else return null;
        }

        /// <summary>
        /// Picks the reinforcement detail level for Rebar, AreaReinforcement and PathReinforcement
        /// base elements; RebarContainer uses the overall level. It then triangulates every face of
        /// every collected solid and appends the directly collected meshes. Null solids, faces and
        /// meshes are skipped.
        /// </summary>
        private List<Mesh> getTrinaglesInSolid()
        {
            double detailLevel;
            if (m_baseElem.GetType() == typeof(RBD.Rebar) || m_baseElem.GetType() == typeof(RBD.AreaReinforcement) || m_baseElem.GetType() == typeof(RBD.PathReinforcement))
            {
                detailLevel = m_detailLevel_reinforcement;
            }
            else
            {
                detailLevel = m_detailLevel_overall;
            }
            List<Mesh> meshList = new List<Mesh>();
            for (int i = 0; i < m_rvtSolid.Count; i++)
            {
                if (m_rvtSolid[i] != null)
                {
                    IEnumerator iterator = m_rvtSolid[i].Faces.GetEnumerator();
                    // Reset positions the enumerator before the first face.
                    iterator.Reset();
                    while (iterator.MoveNext())
                    {
                        Face bFace = (iterator.Current as Face);
                        if (bFace != null)
                        {
                            Mesh mesh = bFace.Triangulate(detailLevel);
                            if (mesh != null)
                                meshList.Add(mesh);
                        }
                    }
                }
            }
            if (m_rvtMesh.Count > 0)
                meshList.AddRange(m_rvtMesh);
            return meshList;
        }
        /// <summary>
        /// Converts a length in Revit internal units (feet) into the unit cached by LengtUnits.
        /// </summary>
        private double Convert(double internValue)
        {
            return UnitUtils.ConvertFromInternalUnits(internValue, LengtUnits);
        }
        private PDF.Point3d Convert(XYZ pt)
        {
            double x = Convert(pt.X);
            double y = Convert(pt.Y);
            double z = Convert(pt.Z);
            PDF.Point3d pt3d = PDF.Point3d.create(x, y, z);
            
            return pt3d;
        }
        /// <summary>
        /// Vertices are not shared, so a mesh with 2 triangles produces 6 converted points.
        /// </summary>
        private PDF.Solid3d createU3Dsolid(List<Mesh> meshList, string SolidName)
        {
            PDF.Solid3d u3dSolid = PDF.Solid3d.create(SolidName);
            for (int item = 0; item < meshList.Count; item++)
            {
                for (int itmT = 0; itmT < meshList[item].NumTriangles; itmT++)
                {
                    MeshTriangle meshTriangle = meshList[item].get_Triangle(itmT);
                    PDF.Point3d[] meshPts = new PDF.Point3d[3];
                    for (int v = 0; v < 3; v++)
                    {
                        XYZ mPoint = meshTriangle.get_Vertex(v);
                        meshPts[v] = Convert(mPoint);
                    }
                    PDF.Face face = PDF.Face.create(meshPts[0], meshPts[1], meshPts[2]);
                    u3dSolid.addFace(face);
                }
            }

            return u3dSolid;
        }

        /// <summary>
        /// Writes one flat position array, with x, y and z for each vertex, and one index array,
        /// with three indices per triangle, covering all meshes. Each mesh's indices are shifted by
        /// the number of vertices written before it. For example, if mesh A has 4 vertices, mesh
        /// B's local index 0 becomes 4 and its index 2 becomes 6.
        /// </summary>
        private PDF.Solid3d assemblyU3DMatrix(List<Mesh> meshList, string SolidName)
        {
            PDF.Solid3d u3dSolid = PDF.Solid3d.create(SolidName);
            // These capacities are only initial sizes; the lists grow as items are added.
            var indices = new List<int>(meshList.Sum(mesh => mesh.NumTriangles));
            var positions = new List<float>(indices.Count * 3);
            int offset = 0;
            foreach (var mesh in meshList)
            {
                positions.AddRange(mesh.Vertices.SelectMany(item => t(item)));
                for (int v = 0; v < mesh.NumTriangles; v++)
                {
                    MeshTriangle meshTriangle = mesh.get_Triangle(v);
                    int[] face_ = new int[3] {(int)meshTriangle.get_Index(0) + offset,
                        (int)meshTriangle.get_Index(1)+offset,
                        (int)meshTriangle.get_Index(2)+ offset
                    };
                    indices.AddRange(face_);
                }
                // The offset is raised only after this mesh's triangles are written, so they use
                // the position of this mesh's first vertex.
                offset += mesh.Vertices.Count;
            }
            u3dSolid.setPositions(positions.ToArray());
            u3dSolid.setMeshFaces(indices.ToArray());
            return u3dSolid;
        }
        /// <summary>
        /// Null until generateU3Dobject succeeds.
        /// </summary>
        public PDF.Solid3d getU3Dsolid()
        {
            return m_u3dSolid;
        }
        /// <summary>
        /// Reads m_baseElem's member list and collects each member's geometry as separate instance
        /// geometry.
        /// </summary>
        private void getGeometryTruss()
        {
            RBD.Truss tmpTruss = m_baseElem as RBD.Truss;
            ICollection<ElementId> set = tmpTruss.Members;
            foreach (ElementId eId in set)
            {
                Element ln = DBB.DocumentHelper.getElement(m_revitDocument, eId);
                GeometryElement geoElement = ln.get_Geometry(m_geoOptions);
                getGeometryInstance(geoElement);
            }
        }
        private void getGeometryTopographySurface(GeometryElement geoElement)
        {
            getGeometryMesh(geoElement);
        }
        /// <summary>
        /// Walks one level of geometry. The first Mesh found is kept and ends the walk of that
        /// level, so later items on the level are not visited. Zero-volume solids with surface area
        /// are kept as solids with the identity transform, and nested instances are walked
        /// recursively through their instance geometry. Each call adds at most one mesh, after the
        /// loop.
        /// </summary>
        private void getGeometryMesh(GeometryElement geoElement)
        {
            Mesh tmpMesh = null;
            foreach (GeometryObject item in geoElement)
            {
                Mesh mesh = item as Mesh;
                if (mesh != null)
                {
                    tmpMesh = mesh;
                    break;
                }
                if (item.GetType() == typeof(Solid))
                {
                    Solid solid = item as Solid;
                    // Zero volume with positive area marks an open surface, which has faces to
                    // triangulate but no volume.
                    if (DBU.Math.isEqual(solid.Volume, 0.0) && DBU.Math.isGreater(solid.SurfaceArea, 0.0))
                    {
                        m_rvtSolid.Add(solid);
                        m_transMat.Add(Transform.Identity);
                    }
                } else if (item.GetType() == typeof(GeometryInstance))
                {
                    getGeometryMesh((item as GeometryInstance).GetInstanceGeometry());
                }
              
            }
            if (tmpMesh != null)
                m_rvtMesh.Add(tmpMesh);
        }
        /// <summary>
        /// Keeps every solid with positive volume at any nesting depth, each with the identity
        /// transform. Zero-volume sheets are skipped.
        /// </summary>
        private void getAllGeometryInstances(GeometryElement geoElement)
        {
            foreach (GeometryObject item in geoElement)
            {
                if(item.GetType() == typeof(Solid))
                {
                    Solid solid = item as Solid;
                    if (DBU.Math.isGreater(solid.Volume, 0.0))
                    {
                        m_rvtSolid.Add(solid);
                        m_transMat.Add(Transform.Identity);
                    }
                }
                else if (item.GetType() == typeof(GeometryInstance))
                {
                    getAllGeometryInstances((item as GeometryInstance).GetInstanceGeometry());
                }
            }
        }

        /// <summary>
        /// Each beam's geometry is collected in turn with m_geoOptions.
        /// </summary>
        private void getGeometryBeamSystem()
        {
            BeamSystem bsys = m_baseElem as BeamSystem;
            ICollection<ElementId> set = bsys.GetBeamIds();
            foreach (ElementId eId in set)
            {
                Element ln = DBB.DocumentHelper.getElement(m_revitDocument, eId);
                getGeometryInstance(ln.get_Geometry(m_geoOptions), ln);
            }
        }
        /// <summary>
        /// Reads rebar geometry with fresh Options that follow the work view, creating that view if
        /// none was given. In forced-solid mode the bar is first set to display as solid in the
        /// view and the document is regenerated, so the geometry read afterwards reflects that
        /// setting. This changes the model and therefore needs an open transaction.
        /// </summary>
        private void getGeometryRebar()
        {
            RBD.Rebar tmpRbr = m_baseElem as RBD.Rebar;

            Options miOption = m_baseElem.Document.Application.Create.NewGeometryOptions();
            miOption.ComputeReferences = true; ;
            if (m_workView == null)
                m_workView = generate3dView();

            miOption.View = m_workView;
            if (m_rfcAsSolid)
            {
                tmpRbr.SetSolidInView(m_workView, true);
                m_revitDocument.Regenerate();
            }


            GeometryElement geoElement = m_baseElem.get_Geometry(miOption);
            getGeometryInstance(geoElement);
        }
        /// <summary>
        /// Collects each bar set of the area reinforcement as its own element, skipping ids that do
        /// not resolve to a RebarInSystem. In forced-solid mode each bar is set to solid and the
        /// document is regenerated before its geometry is read, one regeneration per bar.
        /// </summary>
        private void getGeometryAreaReinforcement()
        {
            RBD.AreaReinforcement areaRfc = m_baseElem as RBD.AreaReinforcement;

            Options miOption = new Options();
            miOption.ComputeReferences = true; ;
            if (m_workView == null)
                m_workView = generate3dView();

            miOption.View = m_workView;



            IList<ElementId> ids = areaRfc.GetRebarInSystemIds();
            foreach (ElementId eId in ids)
            {
                RBD.RebarInSystem rbr = DBB.DocumentHelper.getElement<RBD.RebarInSystem>(m_revitDocument, eId);
                if (rbr != null)
                {
                    if (m_rfcAsSolid)
                    {
                        rbr.SetSolidInView(m_workView, true);
                        m_revitDocument.Regenerate();
                    }

                    GeometryElement geoElement = rbr.get_Geometry(miOption);
                    getGeometryInstance(geoElement);
                }
            }
        }
        /// <summary>
        /// Applies the same procedure as the area reinforcement collector to the path
        /// reinforcement's bar sets.
        /// </summary>
        private void getGeometryPathReinforcement()
        {
            RBD.PathReinforcement areaRfc = m_baseElem as RBD.PathReinforcement;

            Options miOption = new Options();
            miOption.ComputeReferences = true; ;
            if (m_workView == null)
                m_workView = generate3dView();

            miOption.View = m_workView;

            IList<ElementId> ids = areaRfc.GetRebarInSystemIds();
            foreach (ElementId eId in ids)
            {
                RBD.RebarInSystem rbr = DBB.DocumentHelper.getElement<RBD.RebarInSystem>(m_revitDocument, eId);
                if (rbr != null)
                {
                    if (m_rfcAsSolid)
                    {
                        rbr.SetSolidInView(m_workView, true);
                        m_revitDocument.Regenerate();
                    }

                    GeometryElement geoElement = rbr.get_Geometry(miOption);
                    getGeometryInstance(geoElement);
                }
            }
        }
        /// <summary>
        /// The container is read as one geometry element. Unlike the other reinforcement
        /// collectors, it does not switch bars to solid display.
        /// </summary>
        private void getGeometryRebarContainer()
        {
            RBD.RebarContainer areaRfc = m_baseElem as RBD.RebarContainer;

            Options miOption = new Options();
            miOption.ComputeReferences = true; ;
            if (m_workView == null)
                m_workView = generate3dView();

            miOption.View = m_workView;
            GeometryElement geoElement = areaRfc.get_Geometry(miOption);

            getGeometryInstance(geoElement);
        }

        /// <summary>
        /// True when the filter's element rules accept the base element.
        /// </summary>
        private bool passesRules(ParameterFilterElement filter)
        {
            return filter.GetElementFilter().PassesFilter(m_baseElem);
        }
        /// <summary>
        /// Counts as a color override only when the foreground pattern color is valid, the pattern
        /// is visible, a pattern id is set, and that pattern is a solid fill. Hatched or missing
        /// overrides return false, with col set to null and trans to 0.
        /// </summary>
        private bool overridesGraphics(OverrideGraphicSettings settings, out Color col, out int trans)
        {
            if (settings.SurfaceForegroundPatternColor.IsValid &&
                settings.IsSurfaceForegroundPatternVisible &&
                settings.SurfaceForegroundPatternId != ElementId.InvalidElementId)
            {
                FillPatternElement fillPattern = DBB.DocumentHelper.getElement<FillPatternElement>(m_revitDocument, settings.SurfaceForegroundPatternId);
                if (fillPattern != null && fillPattern.GetFillPattern().IsSolidFill)
                {
                    col = settings.SurfaceForegroundPatternColor;
                    trans = settings.Transparency;
                    return true;
                }
            }
            col = null;
            trans = 0;
            return false;

        }
        /// <summary>
        /// Shows a dialog with the graphics style id and its category name and id. Returns silently
        /// for an invalid id or for an element that is not a GraphicsStyle.
        /// </summary>
        private void ShowGraphicsStyleCategory(Document d, GeometryObject geomObj, string label)
        {
            ElementId id = geomObj.GraphicsStyleId;
            if (id == ElementId.InvalidElementId)
            {
                return;
            }

            // Look up the graphics style element from its id.

            Element e = d.GetElement(id);

            GraphicsStyle gs = e as GraphicsStyle;

            if (gs == null)
            {
                return;
            }

            Category cat = gs.GraphicsStyleCategory;

            string desc = string.Format(
              "Graphics style id {0} Category {1} - {2}",
              id.IntegerValue, cat.Name, cat.Id.IntegerValue);
            rui.TaskDialog.Show(label, desc);
        }
        /// <summary>
        /// Returns the complement of a percentage; for example, a transparency of 30 becomes 70 for
        /// the PDF color.
        /// </summary>
        private int getTransparencyForU3D(int tr)
        {
            return (100 - tr);
        }

        /// <summary>
        /// Sets the solid's color by priority. Outside forced-solid mode it tries the view filters
        /// in their order, then the element override, then the category override; if none gives a
        /// solid-fill color and the view is wireframe or hidden-line, the solid is white. After
        /// that, reinforcement uses its own material lookup, and other elements use their material,
        /// then a material stored under ELEM_CATEGORY_PARAM, then the category material, and
        /// finally the default grey.
        /// </summary>
        private void AssignMatColor()
        {
            ViewDisplayModel vdm = m_workView.GetViewDisplayModel();
            if (!m_rfcAsSolid)
            {
                Color matCol = null;
                int transparency = 0;
                IList<DB.ElementId> filterIDs = m_workView.GetOrderedFilters();
                // Filters are tried only when the view has any and the element has a category.
                if (filterIDs.Any() && m_baseElem.Category != null)
                {
                    foreach (ElementId filterID in filterIDs)
                    {
                        ParameterFilterElement filtEleme = DBB.DocumentHelper.getElement<ParameterFilterElement>(m_revitDocument, filterID);
                        if (filtEleme != null)
                        {
                            ICollection<ElementId> catIds = filtEleme.GetCategories();
                            ElementFilter elemFilter = filtEleme.GetElementFilter();

                            // A filter applies when it covers the element's category and either
                            // has no rule filter or its rules accept the element. The first
                            // applicable filter with a solid-fill override wins.
                            if (catIds.Contains(m_baseElem.Category.Id))
                            {
                                if (elemFilter == null || elemFilter.PassesFilter(m_baseElem))
                                {
                                    OverrideGraphicSettings filterSetting = m_workView.GetFilterOverrides(filterID);
                                    if (overridesGraphics(filterSetting, out matCol, out transparency))
                                        break;
                                }
                            }
                        }
                    }
                }
                if (matCol == null)
                {
                    OverrideGraphicSettings elementSetting = m_workView.GetElementOverrides(m_baseElem.Id);
                    if (!overridesGraphics(elementSetting, out matCol, out transparency))
                    {
                        // The category override is checked only if the element override gives no
                        // solid fill.
                        elementSetting = m_workView.GetCategoryOverrides(m_baseElem.Category.Id);
                        overridesGraphics(elementSetting, out matCol, out transparency);

                    }
                }
                if (matCol != null)
                {
                    // A non-zero view transparency replaces the override's own transparency.
                    if (vdm.Transparency > 0)
                        transparency = vdm.Transparency;
                    m_u3dSolid.setColor(matCol.Red, matCol.Green, matCol.Blue, getTransparencyForU3D(transparency));
                    return;
                }
                else if (matCol == null && (m_workView.DisplayStyle == DB.DisplayStyle.Wireframe || m_workView.DisplayStyle == DB.DisplayStyle.HLR))
                {
                    transparency = vdm.Transparency;
                    // Wireframe and hidden-line views without a color override fall back to white
                    // with the view transparency.
                    m_u3dSolid.setColor(255, 255, 255, getTransparencyForU3D(transparency));
                    return;
                }
            }
            // The reinforcement branches and the fallback chain below run in forced-solid mode and
            // whenever the override checks above did not return.
            if (m_baseElem.GetType() == typeof(RBD.Rebar))
            {
                RBD.Rebar rfcBar = m_baseElem as RBD.Rebar;
                Material rebarMat = getRebarMaterial(rfcBar);
                if (rebarMat != null)
                {
                    // Forced-solid mode ignores the view's transparency; otherwise the two add up.
                    // For example, material 10 plus view 30 gives 40, which is sent as 60.
                    int alpha = m_rfcAsSolid ? rebarMat.Transparency : rebarMat.Transparency + vdm.Transparency;
                    m_u3dSolid.setColor(rebarMat.Color.Red, rebarMat.Color.Green, rebarMat.Color.Blue, getTransparencyForU3D(alpha));

                    return;
                }
            }
            else if (m_baseElem.GetType() == typeof(RBD.AreaReinforcement))
            {
                RBD.AreaReinforcement areaRfc = m_baseElem as RBD.AreaReinforcement;
                Material rebarMat = getAreaReinforcementMaterial(areaRfc);

                if (rebarMat != null)
                {
                    int alpha = m_rfcAsSolid ? rebarMat.Transparency : rebarMat.Transparency + vdm.Transparency;
                    m_u3dSolid.setColor(rebarMat.Color.Red, rebarMat.Color.Green, rebarMat.Color.Blue, getTransparencyForU3D(alpha));
                    return;
                }
            }
            else if (m_baseElem.GetType() == typeof(RBD.PathReinforcement))
            {
                RBD.PathReinforcement areaRfc = m_baseElem as RBD.PathReinforcement;
                Material rebarMat = getPathReinforcementMaterial(areaRfc);

                if (rebarMat != null)
                {
                    int alpha = m_rfcAsSolid ? rebarMat.Transparency : rebarMat.Transparency + vdm.Transparency;
                    m_u3dSolid.setColor(rebarMat.Color.Red, rebarMat.Color.Green, rebarMat.Color.Blue, getTransparencyForU3D(alpha));
                    return;
                }
            }
            else
            {
                // For elements with materials, MaterialHelper's choice is used, or the first
                // material id when MaterialHelper gives none.
                if (m_baseElem.GetMaterialIds(false).Count > 0)
                {
                    bool hasRfc = false;
                    // Host detection runs only in forced-solid mode with structural analysis
                    // enabled. A host holding any rebar, area reinforcement or path reinforcement
                    // is then drawn with transparency 70, sent as 30.
                    if (m_rfcAsSolid && Application.Instance.RevitUIApplication.Application.IsStructuralAnalysisEnabled)
                    {

                        RBD.RebarHostData host = RBD.RebarHostData.GetRebarHostData(m_baseElem);

                        if (host != null)
                        {
                            IList<RBD.Rebar> rebars = host.GetRebarsInHost();
                            IList<RBD.AreaReinforcement> arlRebars = host.GetAreaReinforcementsInHost();
                            IList<RBD.PathReinforcement> pathRebars = host.GetPathReinforcementsInHost();
                            hasRfc = rebars.Count > 0 || arlRebars.Count > 0 || pathRebars.Count > 0;
                        }
                    }
                    ElementId elemId = DBB.MaterialHelper.getElementMaterial(m_baseElem);
                    if (elemId == null || elemId == ElementId.InvalidElementId)
                        elemId = m_baseElem.GetMaterialIds(false).FirstOrDefault();

                    Material elemMat = DBB.DocumentHelper.getElement<Material>(m_revitDocument, elemId);
                    if (hasRfc)
                    {
                        m_u3dSolid.setColor(elemMat.Color.Red, elemMat.Color.Green, elemMat.Color.Blue, getTransparencyForU3D(70));
                        return;
                    }
                    else
                    {
                        int alpha = m_rfcAsSolid ? elemMat.Transparency : elemMat.Transparency + vdm.Transparency;
                        m_u3dSolid.setColor(elemMat.Color.Red, elemMat.Color.Green, elemMat.Color.Blue, getTransparencyForU3D(alpha));
                        return;
                    }
                }
                else
                {
                    bool hasRfc = false;
                    if (m_rfcAsSolid && Application.Instance.RevitUIApplication.Application.IsStructuralAnalysisEnabled)
                    {
                        RBD.RebarHostData host = RBD.RebarHostData.GetRebarHostData(m_baseElem);

                        if (host != null)
                        {
                            IList<RBD.Rebar> rebars = host.GetRebarsInHost();
                            IList<RBD.AreaReinforcement> arlRebars = host.GetAreaReinforcementsInHost();
                            IList<RBD.PathReinforcement> pathRebars = host.GetPathReinforcementsInHost();
                            hasRfc = rebars.Count > 0 || arlRebars.Count > 0 || pathRebars.Count > 0;
                        }
                    }

                    // Without materials, the id stored in ELEM_CATEGORY_PARAM is tried as a
                    // Material, then the category's material, then the default grey.
                    Parameter catID = m_baseElem.get_Parameter(BuiltInParameter.ELEM_CATEGORY_PARAM);
                    if (catID != null)
                    {
                        Material elemMat = DBB.DocumentHelper.getElement<Material>(m_revitDocument, catID.AsElementId());
                        if (elemMat != null)
                        {
                            if (hasRfc)
                            {
                                m_u3dSolid.setColor(elemMat.Color.Red, elemMat.Color.Green, elemMat.Color.Blue, getTransparencyForU3D(70));
                                return;
                            }
                            else
                            {
                                int alpha = m_rfcAsSolid ? elemMat.Transparency : elemMat.Transparency + vdm.Transparency;
                                m_u3dSolid.setColor(elemMat.Color.Red, elemMat.Color.Green, elemMat.Color.Blue, getTransparencyForU3D(alpha));
                                return;
                            }
                        }
                        else if (m_baseElem.Category != null && m_baseElem.Category.Material != null)
                        {
                            if (hasRfc)
                            {
                                m_u3dSolid.setColor(m_baseElem.Category.Material.Color.Red, m_baseElem.Category.Material.Color.Green, m_baseElem.Category.Material.Color.Blue, getTransparencyForU3D(70));
                                return;
                            }
                            else
                            {
                                int alpha = m_rfcAsSolid ? m_baseElem.Category.Material.Transparency : m_baseElem.Category.Material.Transparency + vdm.Transparency;
                                m_u3dSolid.setColor(m_baseElem.Category.Material.Color.Red, m_baseElem.Category.Material.Color.Green, m_baseElem.Category.Material.Color.Blue, getTransparencyForU3D(alpha));
                                return;
                            }
                        }
                        // This value goes to setColor directly, without the complement conversion.
                        m_u3dSolid.setColor(m_defaultColor.Red, m_defaultColor.Green, m_defaultColor.Blue, 100);
                        return;


                    }
                    else if (m_baseElem.Category != null && m_baseElem.Category.Material != null)
                    {
                        if (hasRfc)
                        {
                            m_u3dSolid.setColor(m_baseElem.Category.Material.Color.Red, m_baseElem.Category.Material.Color.Green, m_baseElem.Category.Material.Color.Blue, getTransparencyForU3D(70));
                            return;
                        }
                        else
                        {
                            int alpha = m_rfcAsSolid ? m_baseElem.Category.Material.Transparency : m_baseElem.Category.Material.Transparency + vdm.Transparency;
                            m_u3dSolid.setColor(m_baseElem.Category.Material.Color.Red, m_baseElem.Category.Material.Color.Green, m_baseElem.Category.Material.Color.Blue, getTransparencyForU3D(alpha));
                            return;
                        }
                    }
                    else
                    {
                        if (hasRfc)
                        {
                            m_u3dSolid.setColor(m_defaultColor.Red, m_defaultColor.Green, m_defaultColor.Blue, getTransparencyForU3D(70));
                            return;
                        }
                        else
                        {
                            // Forced-solid mode uses 0, which is sent as 100; otherwise the view
                            // transparency is used.
                            int alpha = m_rfcAsSolid ? 0 : vdm.Transparency;
                            m_u3dSolid.setColor(m_defaultColor.Red, m_defaultColor.Green, m_defaultColor.Blue, getTransparencyForU3D(alpha));
                            return;
                        }
                    }
                }
            }


        }

        /// <summary>
        /// The test is inclusive on all three axes, so a point lying exactly on a face of the box
        /// counts as inside.
        /// </summary>
        private static bool BboxContains(BoundingBoxXYZ Bbox, XYZ p1)
        {
            bool order = (Bbox.Min.X <= p1.X && Bbox.Max.X >= p1.X) &&
                 (Bbox.Min.Y <= p1.Y && Bbox.Max.Y >= p1.Y) &&
                 (Bbox.Min.Z <= p1.Z && Bbox.Max.Z >= p1.Z);
            return order;
        }

        /// <summary>
        /// Chooses the createInfo overload by exact runtime type; RebarContainer, Part and every
        /// other type use the Element overload. The resulting string is passed to setSolidInfo.
        /// </summary>
        private void setPropertiesAsString()
        {
            string info = "None";
            if (m_baseElem.GetType() == typeof(RBD.Rebar))
            {
                info = createInfo(m_baseElem as RBD.Rebar);
            }
            else if (m_baseElem.GetType() == typeof(RBD.AreaReinforcement))
            {
                info = createInfo(m_baseElem as RBD.AreaReinforcement);
            }
            else if (m_baseElem.GetType() == typeof(RBD.PathReinforcement))
            {
                info = createInfo(m_baseElem as RBD.PathReinforcement);
            }
            else if (m_baseElem.GetType() == typeof(FamilyInstance))
            {
                info = createInfo(m_baseElem as FamilyInstance);
            }
            else
            {
                info = createInfo(m_baseElem);
            }

            m_u3dSolid.setSolidInfo(info);
        }
        /// <summary>
        /// Collects the exported parameter values, then adds the material name under "Material
        /// Name", overwriting a parameter of the same name. Each pair is passed to addSolidInfo;
        /// values here are not XML-escaped.
        /// </summary>
        private void setPropertiesAsAttributes()
        {
            Dictionary<string, string> kvDict = getPropertiesFromParameters();

            ICollection<ElementId> matIds = m_baseElem.GetMaterialIds(false);
            if (matIds.Any())
            {
                ElementId elemId = DBB.MaterialHelper.getElementMaterial(m_baseElem);
                if (elemId == null || elemId == ElementId.InvalidElementId)
                    elemId = matIds.FirstOrDefault();
                Material elemMat = DBB.DocumentHelper.getElement<Material>(m_revitDocument, elemId);
                // The material is resolved the same way as in AssignMatColor.
                kvDict["Material Name"] = elemMat.Name;
            }
            foreach (var itm in kvDict)
            {
                m_u3dSolid.addSolidInfo(itm.Key, itm.Value);
            }
        }

        /// <summary>
        /// Output looks like &lt;namespace name="id"&gt; items… &lt;/namespace&gt;. Parameter
        /// values are XML-escaped.
        /// </summary>
        private string createInfo(Element elemInstance)
        {
            string main_00 = "<namespace name=\"{0}\"> ";
            string str_02 = "<item name=\"{0}\" value=\"{1}\"/>";
            string end_div = "</namespace>";
            StringWriter info = new StringWriter();
            info.Write(main_00, elemInstance.Id.ToString());
            appendPropertiesAllParameters(str_02, ref info);

            // Only the first material id is written, because the loop breaks after one.
            ICollection<ElementId> matIds = elemInstance.GetMaterialIds(false);
            foreach (ElementId mElementId in matIds)
            {
                Material material = DBB.DocumentHelper.getElement<Material>(m_revitDocument, mElementId);

                DBB.MaterialProperties mProperties = new DBB.MaterialProperties();
                bool hasMatProps = DBB.MaterialHelper.getMaterialProperties(material, out mProperties);

                info.Write(str_02, "Material Name", material.Name);
                break;
            }



            info.Write(end_div);
            // StringWriter keeps its text after Close, so ToString still returns the full string.
            info.Close();
            return info.ToString();
        }

        /// <summary>
        /// For each exported name, the first matching parameter that has a value is written as an
        /// item; missing or empty parameters are skipped. Doubles use the display string with
        /// units, ElementIds become "name / id", integers and strings are written raw, and every
        /// value is escaped with SecurityElement.Escape. The URL item, if any, comes last.
        /// </summary>
        private void appendPropertiesAllParameters(string str_02, ref StringWriter info)
        {
            if (m_exportParam == null)
            {
                Application.Instance.logWarning("No export parameters selected for element " + m_baseElem.Id.IntegerValue.ToString());
                return;
            }

            foreach (var itm in m_exportParam)
            {
                Parameter sop = m_baseElem.LookupParameter(itm);
                if (sop != null && sop.HasValue)
                {
                    string writtenPropertie = string.Empty;
                    switch (sop.StorageType)
                    {
                        case StorageType.Double:
                            writtenPropertie = sop.AsValueString();
                            break;
                        case StorageType.ElementId:
                            // For the "Category" parameter, the stored id is read as a
                            // BuiltInCategory, which works because built-in category ids equal the
                            // enum values.
                            if (itm == "Category")
                            {
                                Category propertieCat = m_revitDocument.Settings.Categories.get_Item((BuiltInCategory)sop.AsElementId().IntegerValue);
                                if(propertieCat != null)
                                {
                                    writtenPropertie = propertieCat.Name + " / " + propertieCat.Id.IntegerValue.ToString();
                                }

                            }
                            else
                            {
                                // Any other id is resolved as an element; for example, a level
                                // gives "Level 1 / 311". An id that does not resolve leaves the
                                // value empty.
                                Element propertieElement = m_revitDocument.GetElement(sop.AsElementId());
                                if (propertieElement != null)
                                {
                                    writtenPropertie = propertieElement.Name + " / " + propertieElement.Id.IntegerValue.ToString();
                                }
                            }
                            
                            break;
                        case StorageType.Integer:
                            writtenPropertie = sop.AsInteger().ToString();
                            break;
                        case StorageType.String:
                            writtenPropertie = sop.AsString();
                            break;
                        default:
                            writtenPropertie = sop.AsValueString();
                            break;
                    }
                    // Escaping turns characters such as & < > and double quotes into entities, so
                    // the value fits inside the double-quoted attribute.
                    info.Write(str_02, itm, System.Security.SecurityElement.Escape(writtenPropertie));
                }
            }

            if(m_includeURL)
            {
                string url = HyperlinksHandler.tryGetElementURL(m_baseElem);
                if (!string.IsNullOrWhiteSpace(url))
                {
                    info.Write(str_02, "URL", System.Security.SecurityElement.Escape(url));
                }
            }
        }

        /// <summary>
        /// Uses the same lookup and formatting as appendPropertiesAllParameters, but writes into a
        /// dictionary without escaping. A repeated name in m_exportParam overwrites its earlier
        /// entry.
        /// </summary>
        private Dictionary<string, string> getPropertiesFromParameters()
        {
            Dictionary<string, string> kvDict = new Dictionary<string, string>();
            if (m_exportParam == null)
            {
                Application.Instance.logWarning("No export parameters selected for element " + m_baseElem.Id.IntegerValue.ToString());
                return kvDict;
            }

            foreach (var itm in m_exportParam)
            {
                Parameter sop = m_baseElem.LookupParameter(itm);
                if (sop != null && sop.HasValue)
                {
                    string writtenPropertie = string.Empty;
                    switch (sop.StorageType)
                    {
                        case StorageType.Double:
                            writtenPropertie = sop.AsValueString();
                            break;
                        case StorageType.ElementId:
                            if (itm == "Category")
                            {
                                Category propertieCat = m_revitDocument.Settings.Categories.get_Item((BuiltInCategory)sop.AsElementId().IntegerValue);
                                if (propertieCat != null)
                                {
                                    writtenPropertie = propertieCat.Name + " / " + propertieCat.Id.IntegerValue.ToString();
                                }

                            }
                            else
                            {
                                Element propertieElement = m_revitDocument.GetElement(sop.AsElementId());
                                if (propertieElement != null)
                                {
                                    writtenPropertie = propertieElement.Name + " / " + propertieElement.Id.IntegerValue.ToString();
                                }
                            }
                            break;
                        case StorageType.Integer:
                            writtenPropertie = sop.AsInteger().ToString();
                            break;
                        case StorageType.String:
                            writtenPropertie = sop.AsString();
                            break;
                        default:
                            writtenPropertie = sop.AsValueString();
                            break;
                    }
                    kvDict[itm] = writtenPropertie;
                }
            }
            if (m_includeURL)
            {
                string url = HyperlinksHandler.tryGetElementURL(m_baseElem);
                if (!string.IsNullOrWhiteSpace(url))
                {
                    kvDict["URL"] = url;
                }
            }
            return kvDict;
        }
        /// <summary>
        /// Writes the same items as the Element overload.
        /// </summary>
        private string createInfo(FamilyInstance elemInstance)
        {
            string main_00 = "<namespace name=\"{0}\"> ";
            string str_02 = "<item name=\"{0}\" value=\"{1}\"/>";
            string end_div = "</namespace>";
            StringWriter info = new StringWriter();
            info.Write(main_00, elemInstance.Id.ToString());
            appendPropertiesAllParameters(str_02, ref info);

            ICollection<ElementId> matIds = elemInstance.GetMaterialIds(false);
            foreach (ElementId mElementId in matIds)
            {
                Material material = DBB.DocumentHelper.getElement<Material>(m_revitDocument, mElementId);

                DBB.MaterialProperties mProperties = new DBB.MaterialProperties();
                bool hasMatProps = DBB.MaterialHelper.getMaterialProperties(material, out mProperties);

                info.Write(str_02, "Material Name", material.Name);

                break;
            }



            info.Write(end_div);
            info.Close();
            return info.ToString();
        }
        /// <summary>
        /// Writes the exported parameters and then the rebar data: type, diameter in mm, layout
        /// rule, bar positions, total length in m, and single-bar area in cm². Lengths and areas
        /// are rounded to 3 decimals. The Area/Length, Spacing and Total Area items appear only for
        /// a non-single layout on a bar that is not free form.
        /// </summary>
        private string createInfo(RBD.Rebar rfcBar)
        {
            RBD.RebarBarType rfcType = DBB.DocumentHelper.getElement<RBD.RebarBarType>(m_revitDocument, rfcBar.GetTypeId());

            int numRound = 3;
            string main_00 = "<namespace name=\"{0}\"> ";
            string str_02 = "<item name=\"{0}\" value=\"{1}\"/>";
            string end_div = "</namespace>";
            double diameter = DBU.Units.ft2mm(rfcType.BarDiameter);
            // The radius in cm is the diameter in mm divided by 20. For example, a 12 mm bar gives
            // 0.6 cm, and π·0.36 ≈ 1.131 cm².
            double singleArea = Math.PI * Math.Pow(diameter / 20, 2);
            // For example, 10 positions of the 12 mm bar give 11.31 cm².
            double totalrfcArea = singleArea * rfcBar.NumberOfBarPositions;


            StringWriter info = new StringWriter();
            info.Write(main_00, rfcBar.Id.ToString());
            appendPropertiesAllParameters(str_02, ref info);
            info.Write(str_02, "Rebar Type", rfcType.Name);
            info.Write(str_02, "Diameter", diameter.ToString() + " mm");
            info.Write(str_02, "Layout Rule", rfcBar.LayoutRule.ToString());
            info.Write(str_02, "Number of bar positions", rfcBar.NumberOfBarPositions.ToString());
            info.Write(str_02, "Total Length", Math.Round(DBU.Units.ft2m(rfcBar.TotalLength), numRound).ToString() + " m");
            info.Write(str_02, "Area", Math.Round(singleArea, numRound).ToString() + " cm\u00B2");
            if (rfcBar.LayoutRule != RBD.RebarLayoutRule.Single && rfcBar.IsRebarFreeForm() == false)
            {
                // The total area is divided by the distribution path length in m; for example,
                // 11.31 cm² over 1.5 m gives 7.54 cm²/m.
                info.Write(str_02, "Area/Length", Math.Round(totalrfcArea / DBU.Units.ft2m(rfcBar.GetShapeDrivenAccessor().GetDistributionPath().ApproximateLength), numRound).ToString() + " cm\u00B2/m");
                info.Write(str_02, "Spacing", Math.Round(DBU.Units.ft2m(rfcBar.MaxSpacing), numRound).ToString() + " m");
                info.Write(str_02, "Total Area", Math.Round(totalrfcArea, numRound).ToString() + " cm\u00B2");
            }

            Material material = getRebarMaterial(rfcBar);
            if (material != null)
            {
                string matName = material.Name;
                // Double quotes are removed because the name goes inside a double-quoted attribute
                // value.
                if (matName.Contains("\""))
                {
                    matName = matName.Replace("\"", "");
                }
                info.Write(str_02, "Material Name", matName);
            }
            info.Write(end_div);
            info.Close();
            return info.ToString();
        }

        /// <summary>
        /// Returns 0 when the parameter is missing.
        /// </summary>
        private int getNumberOfLinesFromParameter(Parameter par_01)
        {
            int numberOfLines = 0;
            if (par_01 != null)
            {
                numberOfLines = par_01.AsInteger();
            }
            return numberOfLines;
        }

        /// <summary>
        /// Converts the feet value to meters; returns 0 when the parameter is missing.
        /// </summary>
        private double getSpacingFromParameter_m(Parameter par_01)
        {
            double spacing = 0;
            if (par_01 != null)
            {
                spacing = DBU.Units.ft2m(par_01.AsDouble());
            }
            return spacing;
        }

        /// <summary>
        /// Reads the parameter as a RebarBarType id and returns that type's bar diameter in mm.
        /// Returns 0 when the parameter or the type is missing.
        /// </summary>
        private double getDiameterFromParameter_mm(Parameter par_01)
        {
            double diameter = 0;
            if (par_01 != null)
            {
                RBD.RebarBarType barType = DBB.DocumentHelper.getElement<RBD.RebarBarType>(m_revitDocument, par_01.AsElementId());
                if (barType != null)
                {
                    diameter = DBU.Units.ft2mm(barType.BarDiameter);
                }
            }

            return diameter;
        }

        /// <summary>
        /// Uses the same formula as the rebar overload. For example, 10 mm gives π·0.5² ≈ 0.785
        /// cm², and 0 mm gives 0.
        /// </summary>
        private double calculateArea_cm2(double diameter)
        {
            return Math.PI * Math.Pow(diameter / 20, 2);
        }

        /// <summary>
        /// A positive integer value counts as included; a missing parameter counts as excluded.
        /// </summary>
        private bool isLayerIncluded(Parameter par_01)
        {
            bool s = false;
            if (par_01 != null)
            {
                s = par_01.AsInteger() > 0;
            }
            return s;
        }

        /// <summary>
        /// Gathers diameter, bar area, line count, spacing and inclusion into PlateLayers, one
        /// value per field. Each field is filled from the matching parameters: aso from the major
        /// top ones, asoq from minor top, asu from major bottom, asuq from minor bottom. It then
        /// writes the exported parameters, one block per included layer in the order top major, top
        /// minor, bottom major, bottom minor, and the material name.
        /// </summary>
        private string createInfo(RBD.AreaReinforcement areaRfc)
        {
            int numRound = 3;
            string main_00 = "<namespace name=\"{0}\"> ";
            string str_02 = "<item name=\"{0}\" value=\"{1}\"/>";
            string end_div = "</namespace>";


            PlateLayers<double> diameter_mm;
            diameter_mm.asu = getDiameterFromParameter_mm(areaRfc.get_Parameter(BuiltInParameter.AREA_RNFRC_MAJOR_BOT_REBAR_DIA_PARAM));
            diameter_mm.asuq = getDiameterFromParameter_mm(areaRfc.get_Parameter(BuiltInParameter.AREA_RNFRC_MINOR_BOT_REBAR_DIA_PARAM));
            diameter_mm.aso = getDiameterFromParameter_mm(areaRfc.get_Parameter(BuiltInParameter.AREA_RNFRC_MAJOR_TOP_REBAR_DIA_PARAM));
            diameter_mm.asoq = getDiameterFromParameter_mm(areaRfc.get_Parameter(BuiltInParameter.AREA_RNFRC_MINOR_TOP_REBAR_DIA_PARAM));

            PlateLayers<double> area_cm2;
            area_cm2.aso = calculateArea_cm2(diameter_mm.aso);
            area_cm2.asoq = calculateArea_cm2(diameter_mm.asoq);
            area_cm2.asu = calculateArea_cm2(diameter_mm.asu);
            area_cm2.asuq = calculateArea_cm2(diameter_mm.asuq);

            PlateLayers<int> numberOfLines;
            numberOfLines.asu = getNumberOfLinesFromParameter(areaRfc.get_Parameter(BuiltInParameter.AREA_RNFRC_MAJOR_BOT_NUMBERS_REBAR_PARAM));
            numberOfLines.asuq = getNumberOfLinesFromParameter(areaRfc.get_Parameter(BuiltInParameter.AREA_RNFRC_MINOR_BOT_NUMBERS_REBAR_PARAM));
            numberOfLines.aso = getNumberOfLinesFromParameter(areaRfc.get_Parameter(BuiltInParameter.AREA_RNFRC_MAJOR_TOP_NUMBER_REBAR_PARAM));
            numberOfLines.asoq = getNumberOfLinesFromParameter(areaRfc.get_Parameter(BuiltInParameter.AREA_RNFRC_MINOR_TOP_NUMBER_REBAR_PARAM));

            PlateLayers<double> reinforcementArea_cm2;
            // The total area is the bar area times the number of lines; for example, 0.785 cm² ×
            // 20 = 15.708 cm².
            reinforcementArea_cm2.aso = area_cm2.aso * numberOfLines.aso;
            reinforcementArea_cm2.asoq = area_cm2.asoq * numberOfLines.asoq;
            reinforcementArea_cm2.asu = area_cm2.asu * numberOfLines.asu;
            reinforcementArea_cm2.asuq = area_cm2.asuq * numberOfLines.asuq;

            PlateLayers<double> spacing_m;
            spacing_m.asu = getSpacingFromParameter_m(areaRfc.get_Parameter(BuiltInParameter.AREA_RNFRC_MAJOR_BOT_SPACING_PARAM));
            spacing_m.asuq = getSpacingFromParameter_m(areaRfc.get_Parameter(BuiltInParameter.AREA_RNFRC_MINOR_BOT_SPACING_PARAM));
            spacing_m.aso = getSpacingFromParameter_m(areaRfc.get_Parameter(BuiltInParameter.AREA_RNFRC_MAJOR_TOP_SPACING_PARAM));
            spacing_m.asoq = getSpacingFromParameter_m(areaRfc.get_Parameter(BuiltInParameter.AREA_RNFRC_MINOR_TOP_SPACING_PARAM));

            PlateLayers<bool> layerInclusion;
            layerInclusion.aso = isLayerIncluded(areaRfc.get_Parameter(BuiltInParameter.AREA_RNFRC_TOP_MAJOR_DIRECTION_PARAM));
            layerInclusion.asoq = isLayerIncluded(areaRfc.get_Parameter(BuiltInParameter.AREA_RNFRC_TOP_MINOR_DIRECTION_PARAM));
            layerInclusion.asu = isLayerIncluded(areaRfc.get_Parameter(BuiltInParameter.AREA_RNFRC_BOT_MAJOR_DIRECTION_PARAM));
            layerInclusion.asuq = isLayerIncluded(areaRfc.get_Parameter(BuiltInParameter.AREA_RNFRC_BOT_MINOR_DIRECTION_PARAM));

            StringWriter info = new StringWriter();
            info.Write(main_00, areaRfc.Id.ToString());
            appendPropertiesAllParameters(str_02, ref info);

            if (layerInclusion.aso)
            {
                info.Write(str_02, "Top major direction diameter", diameter_mm.aso.ToString() + " mm");
                info.Write(str_02, "Top major direction positions", numberOfLines.aso.ToString());
                info.Write(str_02, "Top major direction spacing", Math.Round(spacing_m.aso, numRound).ToString() + " m");
                info.Write(str_02, "Top major direction total area", Math.Round(reinforcementArea_cm2.aso, numRound).ToString() + " cm\u00B2");
                // The area per meter is one bar's area over the spacing; for example, 0.785 cm² at
                // 0.15 m gives 5.236 cm²/m.
                info.Write(str_02, "Top major direction Area/Length", Math.Round(area_cm2.aso / spacing_m.aso, numRound).ToString() + " cm\u00B2/m");
            }

            if (layerInclusion.asoq)
            {
                info.Write(str_02, "Top minor direction diameter", diameter_mm.asoq.ToString() + " mm");
                info.Write(str_02, "Top minor direction positions", numberOfLines.asoq.ToString());
                info.Write(str_02, "Top minor direction spacing", Math.Round(spacing_m.asoq, numRound).ToString() + " m");
                info.Write(str_02, "Top minor direction total area", Math.Round(reinforcementArea_cm2.asoq, numRound).ToString() + " cm\u00B2");
                info.Write(str_02, "Top minor direction Area/Length", Math.Round(area_cm2.asoq / spacing_m.asoq, numRound).ToString() + " cm\u00B2/m");
            }
            if (layerInclusion.asu)
            {
                info.Write(str_02, "Bottom major direction diameter", diameter_mm.asu.ToString() + " mm");
                info.Write(str_02, "Bottom major direction positions", numberOfLines.asu.ToString());
                info.Write(str_02, "Bottom major direction spacing", Math.Round(spacing_m.asu, numRound).ToString() + " m");
                info.Write(str_02, "Bottom major direction total area", Math.Round(reinforcementArea_cm2.asu, numRound).ToString() + " cm\u00B2");
                info.Write(str_02, "Bottom major direction Area/Length", Math.Round(area_cm2.asu / spacing_m.asu, numRound).ToString() + " cm\u00B2/m");
            }
            if (layerInclusion.asuq)
            {
                info.Write(str_02, "Bottom minor direction diameter", diameter_mm.asuq.ToString() + " mm");
                info.Write(str_02, "Bottom minor direction positions", numberOfLines.asuq.ToString());
                info.Write(str_02, "Bottom minor direction spacing", Math.Round(spacing_m.asuq, numRound).ToString() + " m");
                info.Write(str_02, "Bottom minor direction total area", Math.Round(reinforcementArea_cm2.asuq, numRound).ToString() + " cm\u00B2");
                info.Write(str_02, "Bottom minor direction Area/Length", Math.Round(area_cm2.asuq / spacing_m.asuq, numRound).ToString() + " cm\u00B2/m");
            }


            Material material = getAreaReinforcementMaterial(areaRfc);
            if (material != null)
            {
                string matName = material.Name;
                if (matName.Contains("\""))
                {
                    matName = matName.Replace("\"", "");
                }
                info.Write(str_02, "Material Name", matName);
            }
            info.Write(end_div);
            info.Close();
            return info.ToString();
        }

        /// <summary>
        /// Writes the exported parameters, the spacing and the number of primary bars. It adds the
        /// primary bar data when its type resolves, and the alternating bar data when the
        /// alternating counter is non-zero and that type resolves. The material name comes last.
        /// </summary>
        private string createInfo(RBD.PathReinforcement pathRfc)
        {
            int numRound = 3;
            string main_00 = "<namespace name=\"{0}\"> ";
            string str_02 = "<item name=\"{0}\" value=\"{1}\"/>";
            string end_div = "</namespace>";


            StringWriter info = new StringWriter();
            info.Write(main_00, pathRfc.Id.ToString());
            appendPropertiesAllParameters(str_02, ref info);

            // The spacing parameter is read as a double in feet and reported in meters.
            Parameter spaceParameter = pathRfc.get_Parameter(BuiltInParameter.PATH_REIN_SPACING_STRING);
            double spacing = 0;
            if (spaceParameter != null)
            {
                spacing = spaceParameter.AsDouble();
            }
            info.Write(str_02, "Spacing", Math.Round(DBU.Units.ft2m(spacing), numRound).ToString() + " m");

            Parameter layerParameter = pathRfc.get_Parameter(BuiltInParameter.PRIMARY_BARS_COUNTER);
            int layerCount = 0;
            if (layerParameter != null)
                layerCount = layerParameter.AsInteger();
            info.Write(str_02, "Number of bar positions", layerCount.ToString());

            Parameter mainRbrTypeParm = pathRfc.get_Parameter(BuiltInParameter.PATH_REIN_BAR_TYPE);
            ElementId mainElemId = mainRbrTypeParm.AsElementId();
            RBD.RebarBarType mainRfcType = DBB.DocumentHelper.getElement<RBD.RebarBarType>(m_revitDocument, mainElemId);
            if (mainRfcType != null)
            {
                double diameter = DBU.Units.ft2mm(mainRfcType.BarDiameter);
                // For example, a 16 mm bar gives π·0.8² ≈ 2.011 cm², and at 0.2 m spacing its
                // Area/Length is 10.053 cm²/m.
                double singleArea = Math.PI * Math.Pow(diameter / 20, 2);

                Parameter mainRdbLngtParm = pathRfc.get_Parameter(BuiltInParameter.PRIMARY_REBAR_LENGTH);
                double mainLength = 0;
                if (mainRdbLngtParm != null)
                    mainLength = mainRdbLngtParm.AsDouble();

                info.Write(str_02, "Primary Rebar Type", mainRfcType.Name);
                info.Write(str_02, "Primary bar Diameter", diameter.ToString() + " mm");
                info.Write(str_02, "Primary bar Length", Math.Round(DBU.Units.ft2m(mainLength), numRound).ToString() + " m");
                info.Write(str_02, "Primary bar Area", Math.Round(singleArea, numRound).ToString() + " cm\u00B2");
                info.Write(str_02, "Primary Area/Length", Math.Round(singleArea / DBU.Units.ft2m(spacing), numRound).ToString() + " cm\u00B2/m");
            }

            Parameter AlterCountParm = pathRfc.get_Parameter(BuiltInParameter.ALTERNATING_BARS_COUNTER);
            if (AlterCountParm != null && AlterCountParm.AsInteger() != 0)
            {


                Parameter alterRbrTypeParm = pathRfc.get_Parameter(BuiltInParameter.PATH_REIN_ALT_BAR_TYPE);
                ElementId alterElemId = alterRbrTypeParm.AsElementId();
                RBD.RebarBarType alterRfcType = DBB.DocumentHelper.getElement<RBD.RebarBarType>(m_revitDocument, alterElemId);
                if (alterRfcType != null)
                {
                    double diameter = DBU.Units.ft2mm(alterRfcType.BarDiameter);
                    double singleArea = Math.PI * Math.Pow(diameter / 20, 2);

                    Parameter mainRdbLngtParm = pathRfc.get_Parameter(BuiltInParameter.ALTERNATING_REBAR_LENGTH);
                    double mainLength = 0;
                    if (mainRdbLngtParm != null)
                        mainLength = mainRdbLngtParm.AsDouble();
                    info.Write(str_02, "Alternating Rebar Type", alterRfcType.Name);
                    info.Write(str_02, "Alternating bar Diameter", diameter.ToString() + " mm");
                    info.Write(str_02, "Alternating bar Length", Math.Round(DBU.Units.ft2m(mainLength), numRound).ToString() + " m");
                    info.Write(str_02, "Alternating bar Area", Math.Round(singleArea, numRound).ToString() + " cm\u00B2");
                    info.Write(str_02, "Alternating Area/Length", Math.Round(singleArea / DBU.Units.ft2m(spacing), numRound).ToString() + " cm\u00B2/m");


                }
            }


            Material material = getPathReinforcementMaterial(pathRfc);
            if (material != null)
            {
                string matName = material.Name;
                if (matName.Contains("\""))
                {
                    matName = matName.Replace("\"", "");
                }
                info.Write(str_02, "Material Name", matName);
            }
            info.Write(end_div);
            info.Close();
            return info.ToString();
        }

        /// <summary>
        /// Tries the bar's own material ids, then a Material under the bar type's
        /// ELEM_CATEGORY_PARAM id, then the category material. The first non-null result wins.
        /// </summary>
        private Material getRebarMaterial(RBD.Rebar bar)
        {
            ICollection<ElementId> matIds = bar.GetMaterialIds(false);

            foreach (ElementId matId in matIds)
            {
                Material mat = DBB.DocumentHelper.getElement<Material>(m_revitDocument, matId);
                if (mat != null)
                {
                    return mat;
                }
            }


            RBD.RebarBarType bType = DBB.DocumentHelper.getElement<RBD.RebarBarType>(m_revitDocument, bar.GetTypeId());
            Parameter matParm = bType.get_Parameter(BuiltInParameter.ELEM_CATEGORY_PARAM);
            ElementId typeMatId = matParm.AsElementId();
            Material matType = DBB.DocumentHelper.getElement<Material>(m_revitDocument, typeMatId);

            if (matType != null)
            {
                return matType;
            }

            return bar.Category.Material;
        }

        /// <summary>
        /// Searches in this order: the element's materials, its AreaReinforcementType's materials,
        /// the first RebarInSystem's materials and category material, and finally the area
        /// reinforcement's category material.
        /// </summary>
        private Material getAreaReinforcementMaterial(RBD.AreaReinforcement areaRfc)
        {
            ICollection<ElementId> elemIds = areaRfc.GetMaterialIds(false);

            Material mat = findFirstMaterial(elemIds);
            if (mat != null)
            {
                return mat;
            }

            RBD.AreaReinforcementType aType = DBB.DocumentHelper.getElement<RBD.AreaReinforcementType>(m_revitDocument, areaRfc.GetTypeId());
            elemIds = aType.GetMaterialIds(false);

            mat = findFirstMaterial(elemIds);
            if (mat != null)
            {
                return mat;
            }

            IList<DB.ElementId> rbrIds = areaRfc.GetRebarInSystemIds();
            if (rbrIds.Count > 0)
            {
                RBD.RebarInSystem rbr = DBB.DocumentHelper.getElement<RBD.RebarInSystem>(m_revitDocument, rbrIds.First());
                elemIds = rbr.GetMaterialIds(false);
                mat = findFirstMaterial(elemIds);
                if (mat != null)
                {
                    return mat;
                }

                mat = rbr.Category.Material;
                if (mat != null)
                {
                    return mat;
                }
            }

            return areaRfc.Category.Material;
        }

        /// <summary>
        /// Uses the same search order as for area reinforcement, with PathReinforcementType in
        /// place of the area type.
        /// </summary>
        private Material getPathReinforcementMaterial(RBD.PathReinforcement pathRfc)
        {
            ICollection<ElementId> elemIds = pathRfc.GetMaterialIds(false);

            Material mat = findFirstMaterial(elemIds);
            if (mat != null)
            {
                return mat;
            }

            elemIds = pathRfc.PathReinforcementType.GetMaterialIds(false);

            mat = findFirstMaterial(elemIds);
            if (mat != null)
            {
                return mat;
            }

            IList<DB.ElementId> rbrIds = pathRfc.GetRebarInSystemIds();
            if (rbrIds.Count > 0)
            {
                RBD.RebarInSystem rbr = DBB.DocumentHelper.getElement<RBD.RebarInSystem>(m_revitDocument, rbrIds.First());
                elemIds = rbr.GetMaterialIds(false);
                mat = findFirstMaterial(elemIds);
                if (mat != null)
                {
                    return mat;
                }

                mat = rbr.Category.Material;
                if (mat != null)
                {
                    return mat;
                }
            }

            return pathRfc.Category.Material;
        }
        /// <summary>
        /// Returns the first id that resolves to a Material. Returns null for an empty set or when
        /// no id resolves.
        /// </summary>
        private Material findFirstMaterial(ICollection<ElementId> MatSet)
        {
            foreach (ElementId item in MatSet)
            {
                Material mat = DBB.DocumentHelper.getElement<Material>(m_revitDocument, item);
                if (mat != null)
                    return mat;

            }

            return null;
        }
     
        /// <summary>
        /// Obtains the view named "tempRFCview" from ReinforcementView.getAnalysisView and sets its
        /// detail level to Fine.
        /// </summary>
        private View3D generate3dView()
        {
            View3D view = DBBD.ReinforcementView.getAnalysisView(m_revitDocument, "tempRFCview") as View3D;
            view.DetailLevel = ViewDetailLevel.Fine;
            return view;
        }
        
        /// <summary>
        /// Adds the tags in the order scanTags created them.
        /// </summary>
        public void insertTags(ref PDF.U3DManager u3dObj)
        {
            foreach (var item in m_tags)
            {
                u3dObj.addTag(item);
            }
        }
        
        /// <summary>
        /// Matches IndependentTag, TextNote and SpotDimension by exact type; any other element
        /// yields false and no tag.
        /// </summary>
        public bool scanTags()
        {

            if (m_baseElem.GetType() == typeof(IndependentTag))
            {
                return parseIndependentTag();
            }
            else if (m_baseElem.GetType() == typeof(TextNote))
            {
                return parseTextNote();
            }
            else if (m_baseElem.GetType() == typeof(SpotDimension))
            {
                return parseSpotDimension();
            }
            return false;
        }
        
        /// <summary>
        /// Returns false without a tag unless the work view is locked. The leader point depends on
        /// the leader type. A free leader end is projected along the view direction onto the tagged
        /// element's surface. An attached leader points at the centre of the tagged element's
        /// bounding box in the view. Without a leader, both the leader and the text use the tag
        /// head position.
        /// </summary>
        private bool parseIndependentTag()
        {
            if (m_workView.IsLocked == false)
                return false;
            IndependentTag tmpTag = m_baseElem as IndependentTag;
            string tagId = tmpTag.Id.ToString();

            Plane norPlane = null;
            XYZ leaderXYZ;
            if (tmpTag.HasLeader && tmpTag.LeaderEndCondition == LeaderEndCondition.Free)
            {
                ElementId taggedElemId = tmpTag.TaggedLocalElementId;
                if (taggedElemId != null && taggedElemId != DB.ElementId.InvalidElementId)
                {
                    Element taggedElem = DBB.DocumentHelper.getElement(m_revitDocument, taggedElemId);
                    XYZ leadEnd = tmpTag.LeaderEnd;
                    XYZ viewDir = m_workView.ViewDirection;
                    // A segment 20000 internal units long, centred on the leader end and parallel
                    // to the view direction, is intersected with the tagged element's solids.
                    DB.Line dirLine = DB.Line.CreateBound(leadEnd - viewDir * 10000, leadEnd + viewDir * 10000);

                    BrareRio.DBUtils.SolidCollector solidCollector = new BrareRio.DBUtils.SolidCollector();
                    solidCollector.setConvertFromSymbolToInstanceCoordinates(true);
                    Options miOption = new Options();
                    IList<GeometryObject> geometryObjects = solidCollector.collectGeometryObjects(taggedElem.get_Geometry(miOption));
                    SolidCurveIntersectionOptions InterOptions = new SolidCurveIntersectionOptions();
                    InterOptions.ResultType = SolidCurveIntersectionMode.CurveSegmentsInside;
                    
                    leaderXYZ = null;
                    
                    // The start point of the first inside segment becomes the anchor. A plane
                    // through it, facing the view, is kept for the tag head.
                    foreach (Solid item in geometryObjects)
                    {
                        SolidCurveIntersection crv = item.IntersectWithCurve(dirLine, InterOptions);
                        for (int ii = 0; ii < crv.SegmentCount; ii++)
                        {
                            DB.Curve segment = crv.GetCurveSegment(ii);
                            if (segment != null)
                            {
                                leaderXYZ = segment.GetEndPoint(0);
                                norPlane = Plane.CreateByNormalAndOrigin(viewDir, leaderXYZ);
                                break;
                            }
                        }
                        if (leaderXYZ != null)
                            break;
                    }
                    // With no hit, the anchor stays at the free leader end.
                    if (leaderXYZ == null)
                    {
                        leaderXYZ = tmpTag.LeaderEnd;
                    }
                }
                else
                {
                    leaderXYZ = tmpTag.LeaderEnd;
                }
            }
            else if (tmpTag.HasLeader)
            {
                ElementId taggedElemId = tmpTag.TaggedLocalElementId;
                if (taggedElemId != null && taggedElemId != DB.ElementId.InvalidElementId)
                {
                    Element taggedElem = DBB.DocumentHelper.getElement(m_revitDocument, taggedElemId);
                    BoundingBoxXYZ boundingxyz = taggedElem.get_BoundingBox(m_workView);
                    // The centre of the box is the midpoint of its min and max corners.
                    XYZ boundCenter = (boundingxyz.Max + boundingxyz.Min) * 0.5;
                    leaderXYZ = boundCenter;
                }
                else
                {
                    leaderXYZ = tmpTag.TagHeadPosition;
                }
            }
            else
            {
                leaderXYZ = tmpTag.TagHeadPosition;
            }

            PDF.Point3d leaderPoint = Convert(leaderXYZ);
            XYZ tagHeadPosition = tmpTag.TagHeadPosition;
            // The tag head is projected onto the anchor's plane, so the text and the anchor lie on
            // the same plane normal to the view direction.
            if (norPlane != null)
                tagHeadPosition = DBB.GeometryHelper.projectIntoPlane(norPlane, tmpTag.TagHeadPosition, norPlane.Normal);

            PDF.Point3d textPoint = Convert(tagHeadPosition);

            int size = 100;
            float scale = 10;
            string text = tmpTag.TagText;
            PDF.Tag3d new3dTag = PDF.Tag3d.create(tagId, text, scale, size, size, leaderPoint, textPoint);
            m_tags.Add(new3dTag);
            return true;
        }

        /// <summary>
        /// Creates one tag per leader, all sharing the note's text and a text point at the note's
        /// Coord. With more than one leader, ids get "_0", "_1" suffixes; for example, note 555
        /// with two leaders gives "555_0" and "555_1". With one leader or none the id stays "555",
        /// and a note without leaders uses its Coord as the leader point too.
        /// </summary>
        private bool parseTextNote()
        {
            TextNote tmpText = m_baseElem as TextNote;
            string tagId = tmpText.Id.ToString();
            PDF.Point3d textPoint = Convert(tmpText.Coord);

            int size = 100;
            float scale = 10;
            string text = tmpText.Text;

            IList<Leader> leaders = tmpText.GetLeaders();

            List<XYZ> leadersXYZ = new List<DB.XYZ>();

            if (leaders != null && leaders.Count > 0)
            {
                foreach (Leader item in leaders)
                {
                    leadersXYZ.Add(item.End);
                }
            }
            else
            {
                leadersXYZ.Add(tmpText.Coord);
            }

            for (int ii = 0; ii < leadersXYZ.Count; ii++)
            {
                var lCoord = leadersXYZ[ii];
                PDF.Point3d leaderPoint = Convert(lCoord);
                string subID = leadersXYZ.Count > 1 ? "_" + ii.ToString() : string.Empty;
                PDF.Tag3d new3dTag = PDF.Tag3d.create(tagId + subID, text, scale, size, size, leaderPoint, textPoint);
                m_tags.Add(new3dTag);
            }

            return true;
        }

        /// <summary>
        /// Takes the leader point from the location point, or from the start of the location curve.
        /// The text is placed at the centre of the dimension's bounding box in the work view. The
        /// label is the prefix, value and suffix joined without separators, each only when present;
        /// for example, prefix "EL " and value "3.000" give "EL 3.000".
        /// </summary>
        private bool parseSpotDimension()
        {
            SpotDimension tmpDimension = m_baseElem as SpotDimension;
            string tagId = tmpDimension.Id.ToString();
            Location dLocation = tmpDimension.Location;
            XYZ leaderXYZ;
            if (dLocation is LocationPoint)
            {
                LocationPoint lPoint = dLocation as LocationPoint;
                leaderXYZ = lPoint.Point;
            }
            else
            {
                // Any location that is not a LocationPoint is read as a LocationCurve.
                LocationCurve lCrv = dLocation as LocationCurve;
                Curve crv = lCrv.Curve;
                leaderXYZ = crv.GetEndPoint(0);
            }
            PDF.Point3d leaderPoint = Convert(leaderXYZ);

            int size = 100;
            float scale = 10;
            string text = string.Empty;
            Parameter param = tmpDimension.get_Parameter(BuiltInParameter.INDEX_PREFIX_PARAM);
            if(param != null && param.HasValue)
            {
                text += param.AsValueString();
            }
            Parameter param1 = tmpDimension.get_Parameter(BuiltInParameter.SPOT_ELEV_VALUE);
            if (param1 != null && param1.HasValue)
            {
                text += param1.AsValueString();
            }
            Parameter param2 = tmpDimension.get_Parameter(BuiltInParameter.INDEX_SUFFIX_PARAM);
            if (param2 != null && param2.HasValue)
            {
                text += param2.AsValueString();
            }
            BoundingBoxXYZ boundingxyz = tmpDimension.get_BoundingBox(m_workView);
            XYZ boundCenter = (boundingxyz.Max + boundingxyz.Min) * 0.5;


            PDF.Point3d textPoint = Convert(boundCenter);
            PDF.Tag3d new3dTag = PDF.Tag3d.create(tagId, text, scale, size, size, leaderPoint, textPoint);
            m_tags.Add(new3dTag);
            return true;
        }

        /// <summary>
        /// Collects the name and value of every property of the material's rendering asset into one
        /// message and shows it in a message box. Nothing is returned or stored.
        /// </summary>
        private void materialTextureTest(Material tmpMat)
        {
            string matN = tmpMat.Name;
            AppearanceAssetElement match = m_revitDocument.GetElement(tmpMat.AppearanceAssetId) as AppearanceAssetElement;
            if (match != null)
            {
                DB.Visual.Asset assetMat = match.GetRenderingAsset();
                string AssetN = assetMat.Name;
                string AssetLN = assetMat.LibraryName;
                string AssetTitle = assetMat.Title;

                IList<DB.Visual.AssetProperty> connProperties = assetMat.GetAllConnectedProperties();
                Parameter ap = tmpMat.get_Parameter(BuiltInParameter.MATERIAL_ASSET_ID);
                Parameter amop = match.get_Parameter(BuiltInParameter.MATERIAL_ASSET_ID);

                List<string> myconnprops = new List<string>();
                foreach (DB.Visual.AssetProperty item in connProperties)
                {
                    myconnprops.Add(item.Name);
                }
                string debugMessage = assetMat.Size.ToString() + "\n";

                for (int ii = 0; ii < assetMat.Size; ii++)
                {
                    DB.Visual.AssetProperty assetProperty = assetMat.Get(ii);
                    switch (assetProperty.Type)
                    {
                        case DB.Visual.AssetPropertyType.String:
                            DB.Visual.AssetPropertyString texturePath = assetMat.Get(ii) as DB.Visual.AssetPropertyString;
                            debugMessage += assetProperty.Name + ": " + texturePath.Value + "\n";
                            break;
                        case DB.Visual.AssetPropertyType.Boolean:
                            DB.Visual.AssetPropertyBoolean texturePath01 = assetMat.Get(ii) as DB.Visual.AssetPropertyBoolean;
                            debugMessage += assetProperty.Name + ": " + texturePath01.Value.ToString() + "\n";
                            break;
                        case DB.Visual.AssetPropertyType.Float:
                            DB.Visual.AssetPropertyFloat texturePath02 = assetMat.Get(ii) as DB.Visual.AssetPropertyFloat;
                            debugMessage += assetProperty.Name + ": " + texturePath02.Value.ToString() + "\n";
                            break;
                        case DB.Visual.AssetPropertyType.Double:
                            DB.Visual.AssetPropertyDouble texturePath03 = assetMat.Get(ii) as DB.Visual.AssetPropertyDouble;
                            debugMessage += assetProperty.Name + ": " + texturePath03.Value.ToString() + "\n";
                            break;
                        case DB.Visual.AssetPropertyType.Distance:
                            DB.Visual.AssetPropertyDistance texturePath04 = assetMat.Get(ii) as DB.Visual.AssetPropertyDistance;
                            debugMessage += assetProperty.Name + ": " + texturePath04.Value.ToString() + "\n";
                            break;
                        case DB.Visual.AssetPropertyType.Asset:
                            DB.Visual.Asset texturePath05 = assetMat.Get(ii) as DB.Visual.Asset;
                            debugMessage += assetProperty.Name + ": " + texturePath05.Name + "\t" + texturePath05.Size.ToString() + "\n";

                            break;
                        case DB.Visual.AssetPropertyType.Integer:
                            DB.Visual.AssetPropertyInteger texturePath06 = assetMat.Get(ii) as DB.Visual.AssetPropertyInteger;
                            debugMessage += assetProperty.Name + ": " + texturePath06.Value.ToString() + "\n";
                            break;
                        case DB.Visual.AssetPropertyType.Time:
                            DB.Visual.AssetPropertyTime texturePath07 = assetMat.Get(ii) as DB.Visual.AssetPropertyTime;
                            debugMessage += assetProperty.Name + ": " + texturePath07.Value.ToString() + "\n";
                            break;
                        case DB.Visual.AssetPropertyType.Reference:
                            DB.Visual.AssetPropertyReference texturePath08 = assetMat.Get(ii) as DB.Visual.AssetPropertyReference;
                            debugMessage += assetProperty.Name + ": " + texturePath08.Name + "\n";
                            break;
                        case DB.Visual.AssetPropertyType.DoubleArray2d:
                            DB.Visual.AssetPropertyDoubleArray2d texturePath09 = assetMat.Get(ii) as DB.Visual.AssetPropertyDoubleArray2d;
                            debugMessage += assetProperty.Name + ": " + texturePath09.Value.ToString() + "\n";
                            break;
                        case DB.Visual.AssetPropertyType.DoubleArray3d:
                            DB.Visual.AssetPropertyDoubleArray3d texturePath10 = assetMat.Get(ii) as DB.Visual.AssetPropertyDoubleArray3d;
                            debugMessage += assetProperty.Name + ": " + texturePath10.GetValueAsDoubles().ToString() + "\n";
                            break;
                        case DB.Visual.AssetPropertyType.DoubleArray4d:
                            DB.Visual.AssetPropertyDoubleArray4d texturePath11 = assetMat.Get(ii) as DB.Visual.AssetPropertyDoubleArray4d;
                            debugMessage += assetProperty.Name + ": " + texturePath11.GetValueAsDoubles().ToString() + "\n";
                            break;
                        case DB.Visual.AssetPropertyType.DoubleMatrix44:
                            DB.Visual.AssetPropertyDoubleMatrix44 texturePath12 = assetMat.Get(ii) as DB.Visual.AssetPropertyDoubleMatrix44;
                            debugMessage += assetProperty.Name + ": " + texturePath12.Value.ToString() + "\n";
                            break;
                        default:
                            debugMessage += assetProperty.Name + ": Unknown Type 000";
                            break;
                    }
                    if (assetProperty.NumberOfConnectedProperties > 0)
                    {
                        debugMessage += "with connected Properties: " + assetProperty.NumberOfConnectedProperties.ToString() + "\n";

                    }
                }
                System.Windows.Forms.MessageBox.Show(debugMessage);
                ElementId id = match.Id;


            }
        }

        /// <summary>
        /// Searches depth first for an image file. For each property, its connected assets are
        /// searched first; then a string property whose value is an existing file path is returned
        /// after normalisation. Yields the first path found, otherwise null or the blank value
        /// returned by the last nested search.
        /// </summary>
        private string findAssetSource(DB.Visual.Asset asset)
        {
            string imagePath = null;
            for (int ii = 0; ii < asset.Size; ii++)
            {
                DB.Visual.AssetProperty assetProperty = asset.Get(ii);

                if (assetProperty.NumberOfConnectedProperties > 0)
                {
                    IList<DB.Visual.AssetProperty> connectedASS = assetProperty.GetAllConnectedProperties();
                    // Only connected properties whose exact type is Asset are searched.
                    var oi = from pr in connectedASS where pr.GetType() == typeof(DB.Visual.Asset) select pr;
                    foreach (DB.Visual.Asset asV in oi)
                    {
                        imagePath = findAssetSource(asV);
                        if (string.IsNullOrWhiteSpace(imagePath) == false)
                        {
                            return imagePath;
                        }

                    }
                }

                switch (assetProperty.Type)
                {
                    case DB.Visual.AssetPropertyType.String:
                        DB.Visual.AssetPropertyString texturePath = asset.Get(ii) as DB.Visual.AssetPropertyString;
                        if (isValidFileName(texturePath.Value))
                        {
                            imagePath = purgeFileName(texturePath.Value);
                            return imagePath;
                        }
                        break;
                    default:
                        break;
                }
            }
            return imagePath;
        }
        /// <summary>
        /// Only paths containing "/" change. Forward slashes become backslashes, then each pair of
        /// backslashes is collapsed; for example, "C:/tex//a.png" becomes "C:\tex\a.png".
        /// </summary>
        private string purgeFileName(string path)
        {
            if (path.Contains("/"))
            {
                path = path.Replace("/", @"\");
                path = path.Replace(@"\\", @"\");
            }
            return path;
        }
        /// <summary>
        /// True only for a non-empty path that has no invalid path characters and names an existing
        /// file.
        /// </summary>
        private bool isValidFileName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            if (path.IndexOfAny(System.IO.Path.GetInvalidPathChars()) != -1)
            {
                return false;
            }
            if (System.IO.File.Exists(path))
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Resolves the material's appearance asset. When its rendering asset has no properties,
        /// the application's appearance library is searched for an asset with the same name.
        /// Returns null when the material has no appearance asset element or the library is empty;
        /// otherwise returns the result of findAssetSource.
        /// </summary>
        private string getMaterialTextureSourcePath(Material tmpMat)
        {
            string imageSource = null;
            AppearanceAssetElement match = m_revitDocument.GetElement(tmpMat.AppearanceAssetId) as AppearanceAssetElement;
            if (match == null)
                return imageSource;
            DB.Visual.Asset assetMat = match.GetRenderingAsset();
            if (assetMat.Size == 0)
            {
                IList<DB.Visual.Asset> rebarAsset = Application.Instance.RevitUIApplication.Application.GetAssets(DB.Visual.AssetType.Appearance);
                if (!rebarAsset.Any())
                    return imageSource;

                foreach (DB.Visual.Asset asset in rebarAsset)
                {
                    if (asset.Name == assetMat.Name)
                    {
                        assetMat = asset;
                        break;
                    }
                }
            }

            imageSource = findAssetSource(assetMat);

            return imageSource;

        }
        /// <summary>
        /// Attaches a texture only when the element's material leads to an existing PNG file. The
        /// extension check is case-insensitive, so ".png" and ".PNG" both pass.
        /// </summary>
        private void assignMatTexture()
        {
            ElementId matId = DBB.MaterialHelper.getElementMaterial(m_baseElem);
            if (ElementId.InvalidElementId == matId)
                return;

            Material tmpMat = DBB.DocumentHelper.getElement<Material>(m_revitDocument, matId);
            string imagePath = getMaterialTextureSourcePath(tmpMat);
            if (string.IsNullOrWhiteSpace(imagePath))
                return;
            string ext = System.IO.Path.GetExtension(imagePath).ToUpper();

            if (ext != ".PNG")
                return;

            m_u3dSolid.setTextureSource(imagePath);
        }
        /// <summary>
        /// Converts a point to three floats in the document's length unit, in x, y, z order, for
        /// the flat position buffer.
        /// </summary>
        private IEnumerable<float> t(XYZ item)
        {
            double x = Convert(item.X);
            double y = Convert(item.Y);
            double z = Convert(item.Z);
            return new[] { System.Convert.ToSingle(x), System.Convert.ToSingle(y), System.Convert.ToSingle(z) };
        }
        /// <summary>
        /// Holds four values of one type, one per reinforcement layer of an area reinforcement; it
        /// is used only inside createInfo(AreaReinforcement).
        /// </summary>
        private struct PlateLayers<T1>
        {
            public T1 aso;
            public T1 asoq;
            public T1 asu;
            public T1 asuq;

        }
    }
}
