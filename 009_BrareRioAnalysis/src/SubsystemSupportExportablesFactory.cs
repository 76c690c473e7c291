/*
 * Builds boundary-support exportables for a subsystem of Revit elements. Walls, slabs, columns and
 * girders that touch the subsystem in the building graph become line or point supports, each
 * direction fixed, free or a spring. The constructor loads cross-section and material tables once
 * from the active database. CreateExportables collects the graph relations of the subsystem
 * elements and keeps those whose target and its analytical model are visible in the view. It then
 * hands each connector to the creator for the target's member type, linear connectors before point
 * connectors, and a shared set of handled keys stops duplicate supports on the same edge or point.
 * An optional last pass adds supports where a visible analytical model belongs to a hidden
 * element; each creator reads the element's ES property set to pick per-direction behaviour and
 * derives spring values from section or material data.
 */
using System.Collections.Generic;
using System.Linq;
using System;

using BrareRio.Utils;
using Math = System.Math;
using BrareRio.DBUtils;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis.Properties;
using BrareRio.Analysis.Exportables;
using BrareRio.Analysis.Data;
using static BrareRio.Analysis.BuildingGraph;

using Connector = BrareRio.Analysis.BuildingGraph.Connector;
using Material = BrareRio.Analysis.Data.Material;

namespace BrareRio.Analysis {

    /// <summary>
    /// Holds the document, graph access and lookup tables that every support creator reads, so one
    /// instance can serve repeated CreateExportables calls for the same document.
    /// </summary>
    public class SubsystemSupportExportablesFactory {

        private readonly Document _revitDocument;
        /// <summary>
        /// Gives access to the building graph; CreateExportables returns an empty list when it is
        /// null, since the constructor does not check it.
        /// </summary>
        private readonly BuildingManager _buildingManager;

        /// <summary>
        /// Supplies the ES line or area property sets. These decide, per support direction, whether
        /// the support is free, fixed or a spring, and which scaling factor the spring gets.
        /// </summary>
        private readonly PropertyManager _property_manager = null;
        /// <summary>
        /// Cross sections keyed by a structural line member's section id. They supply E, G, A, Iy,
        /// Iz and outline sizes for column and girder supports.
        /// </summary>
        private readonly CrossSectionDictionary _sections;
        /// <summary>
        /// Materials keyed by a structural area member's material id. They supply E and G for wall
        /// and floor springs.
        /// </summary>
        private readonly MaterialDictionary _materials;

        /// <summary>
        /// When true, CreateExportables runs a third pass over visible analytical models whose
        /// physical element is not visible in the view. Those supports keep only their in-plane or
        /// axial component.
        /// </summary>
        public bool CreateSupportsAtFreeEdges
        {
            get;
            set;
        }

        /// <summary>
        /// Throws ArgumentNullException when doc is null and also when CheckAndUpdateActiveSdb
        /// reports false, so a constructed factory always has both lookup tables. bmng is stored
        /// without a check.
        /// </summary>
        public SubsystemSupportExportablesFactory(Document doc, BuildingManager bmng)
        {

            if (doc == null)
            {
                throw new System.ArgumentNullException();
            }
            _revitDocument = doc;
            _buildingManager = bmng;

            _property_manager = new PropertyManager(_revitDocument);

            // data
            BrareRio.DB.ICdb sdb = CDBaseIntegration.CheckAndUpdateActiveSdb(doc, false) ?
                BrareRio.DB.BrarerioDB.Instance(doc).Work : null;
            if (sdb == null)
            {
                throw new System.ArgumentNullException();
            }
            // Both dictionaries are built here once from the database index and reused by every
            // later create call.
            _sections = CrossSectionDictionary.CreateFromCdb(sdb.Index);
            _materials = MaterialDictionary.CreateFromCdb(sdb.Index);
        }

        /// <summary>
        /// Instantiates the exportables from the given subsystem member elements.
        /// </summary>
        /// <param name="subsystem_elements">The elements.</param>
        /// <param name="active_view">The active view.</param>
        public ICollection<IExportable> CreateExportables(ICollection<ElementIdentifier> subsystem_elements, View active_view)
        {
            // Collects supports from up to three passes; a creator that returns null adds nothing.
            List<IExportable> result = new List<IExportable>();

            // Without a document or graph there is nothing to look up, so an empty list comes back
            // instead of an exception.
            if (_revitDocument == null ||
                _buildingManager == null)
            {
                return result;
            }

            // revit ids of the subsystem elements
            List<ElementId> subsystem_element_ids = subsystem_elements.Select(e => DocumentHelper.getElement(_revitDocument, e).Id).ToList();

            // find all involved elements as potential supports
            // union of relations of the subsystem element nodes
            List<Relation> support_relations = _buildingManager.BuildingGraph.AdjacentRelations(subsystem_element_ids, Relation.TypeEnum.ToAll);

            // Holds every non-type element the collector returns for the active view, keyed by id.
            // A key lookup here is the visibility test for relation targets, and the values feed
            // the free-edge pass.
            Dictionary<ElementId, Element> visible_elements = new FilteredElementCollector(_revitDocument, active_view.Id).WhereElementIsNotElementType().ToDictionary(e => e.Id);

            List<Relation> valid_support_relations = new List<Relation>();
            // Keeps a relation only if its target element exists and both that element and its
            // analytical model appear in the view. Hidden targets and targets without an
            // analytical model never become supports.
            foreach (Relation r in support_relations)
            {
                Element target_element = _revitDocument.GetElement(r.Target.Member);
                if (target_element == null)
                {
                    continue;
                }

                if (target_element == null || !visible_elements.ContainsKey(target_element.Id))
                {
                    continue;
                }
                AnalyticalModel am = target_element.GetAnalyticalModel();
                if (am == null || !visible_elements.ContainsKey(am.Id))
                {
                    continue;
                }
                valid_support_relations.Add(r);
            }

            // Keys are (connector id, target element id). A linear connector records its own id
            // plus its negated start and end point ids; a point connector records its negated id.
            // Example: a line with start 4 and end 9 on wall W adds (id,W), (-4,W) and (-9,W), so
            // a later point connector with id 9 on W is skipped.
            HashSet<Tuple<int, ElementId>> handled = new HashSet<Tuple<int, ElementId>>();

            // 2D nodes
            foreach (Relation r in valid_support_relations)
            {
                // Relations whose source element no longer resolves are skipped.
                Element subsystem_element = _revitDocument.GetElement(r.Source.Member);
                if (subsystem_element == null)
                {
                    continue;
                }

                // Only linear connectors are taken here; points wait for the next loop so every
                // edge end is already recorded when they are checked.
                foreach (Connector c in r.Connectors)
                {
                    if (!(c is ConnectorLinear))
                    {
                        continue;
                    }

                    // Skips a line edge already turned into a support for this target through
                    // another relation.
                    if (handled.Contains(new Tuple<int,ElementId>(c.StructuralElementId, r.Target.Member)))
                    {
                        continue;
                    }

                    // Wall targets must pass the relation check; slab targets are accepted without
                    // one.
                    if (r.Target.MemberType == Node.MemberTypeEnum.Wall)
                    {
                        if (CheckValidWallSupportRelation(r))
                        {
                            IExportable e = CreateWallSupport(r.Target, c);
                            if (e != null)
                            {
                                result.Add(e);
                            }
                        }
                    }
                    else if (r.Target.MemberType == Node.MemberTypeEnum.Slab)
                    {
                        IExportable e = CreateFloorSupport(r.Target, c);
                        if (e != null)
                        {
                            result.Add(e);
                        }
                    } else
                    {
                        // Other target types get no line support and record no keys.
                        continue;
                    }

                    // Keys are recorded after the wall or slab branch whatever its outcome,
                    // including a failed wall check or a null result. The edge and its endpoints
                    // are therefore not tried again for this target.
                    ConnectorLinear con = c as ConnectorLinear;
                    handled.Add(new Tuple<int, ElementId>(con.StructuralElementId, r.Target.Member));
                    handled.Add(new Tuple<int, ElementId>(-con.StartPointId, r.Target.Member));
                    handled.Add(new Tuple<int, ElementId>(-con.EndPointId, r.Target.Member));
                }
            }

            // 1D nodes
            foreach (Relation r in valid_support_relations)
            {
                Element subsystem_element = _revitDocument.GetElement(r.Source.Member);
                Debug.rvt_assert(subsystem_element != null);

                // Columns and girders only take point supports. Walls and slabs get a point
                // support only where no line edge on the same target already covers that point.
                foreach (Connector c in r.Connectors)
                {
                    if (!(c is ConnectorPoint))
                    {
                        continue;
                    }

                    // Matches keys added for the endpoints of handled line edges and for earlier
                    // point supports on the same target.
                    if (handled.Contains(new Tuple<int, ElementId>(-c.StructuralElementId, r.Target.Member)))
                    {
                        continue;
                    }

                    if (r.Target.MemberType == Node.MemberTypeEnum.Column)
                    {
                        IExportable e = CreateColumnSupport(r.Target, c);
                        if (e != null)
                        {
                            result.Add(e);
                        }
                    }
                    else if (r.Target.MemberType == Node.MemberTypeEnum.Girder)
                    {
                        IExportable e = CreateBeamSupport(r.Target, c);
                        if (e != null)
                        {
                            result.Add(e);
                        }
                    }
                    else if (r.Target.MemberType == Node.MemberTypeEnum.Wall)
                    {
                        if (CheckValidWallSupportRelation(r))
                        {
                            IExportable e = CreateWallSupport(r.Target, c);
                            if (e != null)
                            {
                                result.Add(e);
                            }
                        }
                    } else if (r.Target.MemberType == Node.MemberTypeEnum.Slab)
                    {
                        IExportable e = CreateFloorSupport(r.Target, c);
                        if (e != null)
                        {
                            result.Add(e);
                        }
                    }
                    else
                    {
                        continue;
                    }

                    ConnectorPoint con = c as ConnectorPoint;
                    // Recording the point keeps a second relation from adding another support at
                    // the same point and target.
                    handled.Add(new Tuple<int, ElementId>(-con.StructuralElementId, r.Target.Member));
                }
            }

            // free edges of sourrounding walls
            if(CreateSupportsAtFreeEdges)
            {
                // get all free edges of other elements
                foreach (Element elem in visible_elements.Values)
                {
                    // linear
                    if (elem is AnalyticalModel)
                    {
                        // Each visible analytical model is a candidate source of free edges; other
                        // visible elements are ignored in this pass.
                        AnalyticalModel ac = elem as AnalyticalModel;

                        // GetElementId on an analytical model gives the physical element it
                        // belongs to. That id is the graph lookup key and the target half of every
                        // handled key in this pass. Targets in the first two passes had to be
                        // visible and these parents are not, so keys here never collide with the
                        // earlier ones and only stop repeats within this pass.
                        ElementId edge_parent = ac.GetElementId();

                        // we consider free edge => parent not visible
                        if (visible_elements.ContainsKey(edge_parent))
                        {
                            continue;
                        }

                        // use the graph!
                        Node parent_node = _buildingManager.BuildingGraph.FindNode(edge_parent);
                        // Parents missing from the graph have no connectors to use and are
                        // skipped.
                        if (parent_node == null)
                        {
                            continue;
                        }
                        // Only ToActingElement relations of the hidden parent are used. Each
                        // linear connector becomes a line support, but only when the parent is a
                        // wall.
                        foreach (Relation r in parent_node.Relations)
                        {
                            if (r.Type != Relation.TypeEnum.ToActingElement)
                            {
                                continue;
                            }
                            foreach (Connector c in r.Connectors)
                            {
                                if ((c is ConnectorLinear))
                                {
                                    ConnectorLinear cl = c as ConnectorLinear;
                                    if (handled.Contains(new Tuple<int, ElementId>(cl.StructuralElementId, edge_parent)))
                                    {
                                        continue;
                                    }
                                    if (parent_node.MemberType == Node.MemberTypeEnum.Wall)
                                    {
                                        // Passing true frees bending, lateral and shear, leaving
                                        // only the in-plane component.
                                        IExportable e = CreateWallSupport(parent_node, c, true);
                                        if (e != null)
                                        {
                                            result.Add(e);
                                        }
                                    }
                                    // Edge keys are added for any parent type, which also blocks
                                    // point supports at that edge's ends in the loop below.
                                    handled.Add(new Tuple<int, ElementId>(cl.StructuralElementId, edge_parent));
                                    handled.Add(new Tuple<int, ElementId>(-cl.StartPointId, edge_parent));
                                    handled.Add(new Tuple<int, ElementId>(-cl.EndPointId, edge_parent));
                                }
                            }
                        }

                        // A second loop over the same relations handles point connectors after all
                        // edges of this parent are recorded. Columns and walls get a support;
                        // other types only record the key.
                        foreach (Relation r in parent_node.Relations)
                        {
                            if (r.Type != Relation.TypeEnum.ToActingElement)
                            {
                                continue;
                            }
                            foreach (Connector c in r.Connectors)
                            {
                                if (!(c is ConnectorPoint))
                                {
                                    continue;
                                }
                                ConnectorPoint cp = c as ConnectorPoint;
                                if (handled.Contains(new Tuple<int, ElementId>(-cp.StructuralElementId, edge_parent)))
                                {
                                    continue;
                                }
                                if (parent_node.MemberType == Node.MemberTypeEnum.Column)
                                {
                                    // Passing true frees bending and lateral, leaving only the
                                    // axial component.
                                    IExportable e = CreateColumnSupport(parent_node, c, true);
                                    if (e != null)
                                    {
                                        result.Add(e);
                                    }
                                }
                                else if (parent_node.MemberType == Node.MemberTypeEnum.Wall)
                                {
                                    IExportable e = CreateWallSupport(parent_node, c, true);
                                    if (e != null)
                                    {
                                        result.Add(e);
                                    }
                                }
                                handled.Add(new Tuple<int, ElementId>(-cp.StructuralElementId, edge_parent));
                            }

                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns false only for a wall source whose relation is not ToSupportingElement, so
        /// wall-to-wall contact counts only through that relation type. Any non-wall source passes
        /// with every relation type.
        /// </summary>
        private bool CheckValidWallSupportRelation(Relation r)
        {
            if(r.Source.MemberType == Node.MemberTypeEnum.Wall && 
                r.Type != Relation.TypeEnum.ToSupportingElement)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a line support for a linear connector or a point support for a point connector on
        /// a wall target. It returns null when the element is not a Wall, lacks a structural area
        /// member or area properties, or the connector is neither kind. In-plane, bending, lateral
        /// and shear are each made fixed, a spring or left unset from the ES support settings;
        /// vertical_supports_only first forces all but in-plane to Free.
        /// </summary>
        private IExportable CreateWallSupport(Node target, Connector c, bool vertical_supports_only = false)
        {
            Element e_target = _revitDocument.GetElement(target.Member);
            if (e_target == null)
            {
                return null;
            }
            if (e_target as Wall != null)
            {
                // Fallback height, E and G. The user height parameter and the wall material
                // replace them when found.
                double wall_height = 3.0;
                double ex = 20000;
                double gxy = 7000;

                // height
                double read_height;
                if(Parameters.readParameter(e_target, BuiltInParameter.WALL_USER_HEIGHT_PARAM, out read_height))
                {
                    wall_height = Utils.Units.ft2m(read_height);
                }

                // local transform
                Transform t = new Transform(Transform.Identity); 
                // The analytical surface's local Z becomes the support's Y axis below; without an
                // analytical surface the identity transform supplies global Z.
                AnalyticalModelSurface am_surface = e_target.GetAnalyticalModel() as AnalyticalModelSurface;
                if(am_surface != null)
                {
                    t = am_surface.GetLocalCoordinateSystem();
                }

                // material
                StructuralAreaMember wall = target.StructuralMember as StructuralAreaMember;
                if (wall == null)
                {
                    return null;
                }
                Material mat = null;
                // Material E and G override the fallbacks only when the material id is in the
                // table.
                if (_materials.TryGetValue(wall.MaterialId, out mat))
                {
                    ex = mat.E;
                    gxy= mat.G;
                }
                Debug.rvt_assert(mat != null);

                // Without area properties there are no support settings, so no exportable is made.
                ESAreaProperties ep = _property_manager.getProperties(e_target) as ESAreaProperties;
                if (ep == null)
                {
                    return null;
                }

                // Title falls back from the property name to the Mark parameter to the element
                // name, each used only if the previous one is null or whitespace.
                string name = ep.Name;
                if (String.IsNullOrWhiteSpace(name))
                {
                    Parameter np = e_target.get_Parameter(BuiltInParameter.ALL_MODEL_MARK);
                    if (np != null && np.HasValue)
                    {
                        name = np.AsString();
                    }
                }
                if (String.IsNullOrWhiteSpace(name))
                {
                    name = e_target.Name;
                }

                // Writes Free into the property object's support settings before the directions
                // are evaluated, so this call produces only the in-plane component.
                if (vertical_supports_only)
                {
                    ep.SubsystemSupports.BendingStiffness = ESSubsystemSupport.StiffnessType.Free;
                    ep.SubsystemSupports.LateralStiffness = ESSubsystemSupport.StiffnessType.Free;
                    ep.SubsystemSupports.ShearStiffness = ESSubsystemSupport.StiffnessType.Free;
                }

                // Thickness goes through the same conversion as the height, so both feed the
                // stiffness formulas in the same units.
                double thickness = Utils.Units.ft2m(ep.Thickness);

                if (c is ConnectorLinear)
                {
                    ConnectorLinear cl = c as ConnectorLinear;
                    
                    LineBoundaryElement e = new LineBoundaryElement(cl.Geometry, e_target);
                    e.setStructuralElementId(cl.StructuralElementId);
                    e.SetGroupId(ep.PrimaryGroup);
                    e.setTitle(name);
                    e.setPrintingOfGUID(true);
                    e.setSupportWitdh(thickness);

                    // find normal
                    Transform ct = cl.Geometry.ComputeDerivatives(0.5, true);
                    ct.BasisX = ct.BasisX.Normalize();

                    ct.BasisY = t.BasisZ.Normalize();
                    // Z is perpendicular to both the tangent and the wall's local Z. It is flipped
                    // when it has an upward component, so the normal passed on never points up.
                    // Example: tangent (1,0,0) and local Z (0,1,0) give (0,0,1), which is negated
                    // to (0,0,-1).
                    ct.BasisZ = (ct.BasisX.CrossProduct(ct.BasisY)).Normalize();
                    if (ct.BasisZ.Z > 0)
                    {
                        ct.BasisZ = ct.BasisZ.Negate();
                    }

                    e.setNormal(ct.BasisZ);

                    // Line wall supports put in-plane on Z, lateral on Y and shear on X, with
                    // bending as the single rotational component.
                    if (ep.SubsystemSupports.InplaneStiffness == ESSubsystemSupport.StiffnessType.Fixed)
                    {
                        e.setTranslationalSupport(BoundaryDirection.Z, true);
                    } else if (ep.SubsystemSupports.InplaneStiffness == ESSubsystemSupport.StiffnessType.Spring)
                    {
                        // In-plane spring is E·t/h; with E 20000, t 0.2 and h 3 it is 1333.3
                        // before the factor.
                        double k = ex * thickness / wall_height;
                        k *= ep.SubsystemSupports.FactorInplaneStiffness;
                        e.setTranslationalStiffness(BoundaryDirection.Z, k);
                    }

                    if (ep.SubsystemSupports.BendingStiffness == ESSubsystemSupport.StiffnessType.Fixed)
                    {
                        e.setRotationalSupport(true);
                    }
                    else if (ep.SubsystemSupports.BendingStiffness == ESSubsystemSupport.StiffnessType.Spring)
                    {
                        double I = Math.Pow(thickness, 3) / 12.0;
                        double k = 3.0 * ex * I / wall_height;
                        k *= ep.SubsystemSupports.FactorBendingStiffness;
                        e.setRotationalStiffness(k);
                    }
                    
                    if (ep.SubsystemSupports.LateralStiffness == ESSubsystemSupport.StiffnessType.Fixed)
                    {
                        e.setTranslationalSupport(BoundaryDirection.Y, true);
                    }
                    else if (ep.SubsystemSupports.LateralStiffness == ESSubsystemSupport.StiffnessType.Spring)
                    {
                        double I = Math.Pow(thickness, 3) / 12.0;
                        // Lateral spring is 3·E·I/h³; the same inputs give 40/27, about 1.48.
                        double k = 3.0 * ex * I / Math.Pow(wall_height, 3);
                        k *= ep.SubsystemSupports.FactorLateralStiffness;
                        e.setTranslationalStiffness(BoundaryDirection.Y, k);
                    }

                    if (ep.SubsystemSupports.ShearStiffness == ESSubsystemSupport.StiffnessType.Fixed)
                    {
                        e.setTranslationalSupport(BoundaryDirection.X, true);
                    }
                    else if (ep.SubsystemSupports.ShearStiffness == ESSubsystemSupport.StiffnessType.Spring)
                    {
                        // Shear spring is G·t/h; G 7000, t 0.2 and h 3 give 466.7.
                        double k = gxy * thickness / wall_height;
                        k *= ep.SubsystemSupports.FactorShearStiffness;
                        e.setTranslationalStiffness(BoundaryDirection.X, k);
                    }

                    return e;
                } else if(c is ConnectorPoint)
                {
                    ConnectorPoint cp = c as ConnectorPoint;
                    PointBoundaryElement e = new PointBoundaryElement(cp.Geometry.Coord, e_target);
                    e.setStructuralElementId(cp.StructuralElementId);
                    e.setPrintingOfGUID(true);
                    e.SetGroupId(ep.PrimaryGroup);
                    e.setTitle(name);

                    // Builds an orthonormal frame with Y on the wall's local Z and Z as close to
                    // straight down as that allows. Starting from (0,0,-1), X = Y × Z and Z is
                    // recomputed as X × Y. Example: local Z (1,0,0) gives X (0,1,0) and Z
                    // (0,0,-1).
                    Transform ct = new Transform(Transform.Identity);
                    ct.BasisZ = new XYZ(0, 0, -1.0);
                    ct.BasisY = t.BasisZ.Normalize();
                    ct.BasisX = ct.BasisY.CrossProduct(ct.BasisZ).Normalize();
                    ct.BasisZ = ct.BasisX.CrossProduct(ct.BasisY);
                    e.setCoordinateSystem(ct);

                    // Uses the same four components and formulas as the line case, except that
                    // bending is a rotation about the point's X axis.
                    if (ep.SubsystemSupports.InplaneStiffness == ESSubsystemSupport.StiffnessType.Fixed)
                    {
                        e.setTranslationalSupport(BoundaryDirection.Z, true);
                    }
                    else if (ep.SubsystemSupports.InplaneStiffness == ESSubsystemSupport.StiffnessType.Spring)
                    {
                        double k = ex * thickness / wall_height;
                        k *= ep.SubsystemSupports.FactorInplaneStiffness;
                        e.setTranslationalStiffness(BoundaryDirection.Z, k);
                    }

                    if (ep.SubsystemSupports.BendingStiffness == ESSubsystemSupport.StiffnessType.Fixed)
                    {
                        e.setRotationalSupport(BoundaryDirection.X, true);
                    }
                    else if (ep.SubsystemSupports.BendingStiffness == ESSubsystemSupport.StiffnessType.Spring)
                    {
                        double I = Math.Pow(thickness, 3) / 12.0;
                        double k = 3.0 * ex * I / wall_height;
                        k *= ep.SubsystemSupports.FactorBendingStiffness;
                        e.setRotationalStiffness(BoundaryDirection.X, k);
                    }

                    if (ep.SubsystemSupports.LateralStiffness == ESSubsystemSupport.StiffnessType.Fixed)
                    {
                        e.setTranslationalSupport(BoundaryDirection.Y, true);
                    }
                    else if (ep.SubsystemSupports.LateralStiffness == ESSubsystemSupport.StiffnessType.Spring)
                    {
                        double I = Math.Pow(thickness, 3) / 12.0;
                        double k = 3.0 * ex * I / Math.Pow(wall_height, 3);
                        k *= ep.SubsystemSupports.FactorLateralStiffness;
                        e.setTranslationalStiffness(BoundaryDirection.Y, k);
                    }

                    if (ep.SubsystemSupports.ShearStiffness == ESSubsystemSupport.StiffnessType.Fixed)
                    {
                        e.setTranslationalSupport(BoundaryDirection.X, true);
                    }
                    else if (ep.SubsystemSupports.ShearStiffness == ESSubsystemSupport.StiffnessType.Spring)
                    {
                        double k = gxy * thickness / wall_height;
                        k *= ep.SubsystemSupports.FactorShearStiffness;
                        e.setTranslationalStiffness(BoundaryDirection.X, k);
                    }

                    return e;
                }
            }
            // Reached for non-wall elements and for connectors of neither kind.
            return null;
        }

        /// <summary>
        /// Builds a point support at a column end from the column's structural line member and
        /// section. It returns null for non-point connectors or when the line member or line
        /// properties are missing. Axial acts on local Z, bending and lateral on X and Y;
        /// vertical_supports_only frees bending and lateral, so only axial remains.
        /// </summary>
        private IExportable CreateColumnSupport(Node target, Connector c, bool vertical_supports_only = false)
        {
            Element e_target = _revitDocument.GetElement(target.Member);
            if (e_target == null)
            {
                return null;
            }

            // Fallback section values for a square of side 0.3, plus fallback length and moduli.
            // The member length and the table section replace them when found.
            double height = 3.0;
            double ax = 0.3 * 0.3;
            double Iy = Math.Pow(0.3, 4) / 12.0;
            double Iz = Iy;
            double ex = 20000; 
            double gxy = 7000;

            // Outline sizes handed to the support macro; they stay 0 when the section is not in
            // the table.
            double width = 0.0;
            double depth = 0.0;

            // parent
            StructuralLineMember column = target.StructuralMember as StructuralLineMember;
            if (column == null)
            {
                return null;
            }
            // The member length is the length in every spring formula for this column.
            height = Utils.Units.ft2m(column.Length);

            ESLineProperties ep = _property_manager.getProperties(e_target) as ESLineProperties;
            if (ep == null)
            {
                return null;
            }

            string name = ep.Name;
            if (String.IsNullOrWhiteSpace(name))
            {
                Parameter np = e_target.get_Parameter(BuiltInParameter.ALL_MODEL_MARK);
                if (np != null && np.HasValue)
                {
                    name = np.AsString();
                }
            }
            if (String.IsNullOrWhiteSpace(name))
            {
                name = e_target.Name;
            }

            if (vertical_supports_only)
            {
                ep.SubsystemSupports.BendingStiffness = ESSubsystemSupport.StiffnessType.Free;
                ep.SubsystemSupports.LateralStiffness = ESSubsystemSupport.StiffnessType.Free;
            }

            CrossSection section = null;
            if (_sections.TryGetValue(column.CrossSectionId, out section))
            {
                ex = section.Physics.E;
                gxy = section.Physics.G;
                ax = section.Physics.A;
                Iy = section.Physics.Iy;
                Iz = section.Physics.Iz;
                // A rectangle gives width and height; a circle gives its outer diameter as width
                // with depth 0. Any other shape uses its bounding-box extents in Y and Z, clamped
                // at zero.
                if (section is CrossSectionRectangular)
                {
                    CrossSectionRectangular s = section as CrossSectionRectangular;
                    width = s.Width;
                    depth = s.Height;
                }
                else if (section is CrossSectionCircular)
                {
                    CrossSectionCircular s = section as CrossSectionCircular;
                    width = s.OuterDiameter;
                }
                else
                {
                    CrossSectionBoundingBox bb = section.BoundingBox;
                    width = Math.Max(0.0, bb.YMax - bb.YMin);
                    depth = Math.Max(0.0, bb.ZMax - bb.ZMin);
                }
            }
            Debug.rvt_assert(section != null);

            if (c is ConnectorPoint)
            {
                ConnectorPoint cp = c as ConnectorPoint;
                PointBoundaryElement e = new PointBoundaryElement(cp.Geometry.Coord, e_target);
                e.setStructuralElementId(cp.StructuralElementId);
                e.SetGroupId(ep.PrimaryGroup);
                e.setTitle(name);
                e.setPrintingOfGUID(true);

                // we translate the coordinate system of the structural column, Z to the bottom

                Transform t = new Transform(Transform.Identity);
                // Local frame: Z is the member's negated BasisX, X is the member's BasisY, and Y
                // completes the set as Z × X. The origin is the connector point.
                t.BasisZ = -column.CoordinateSystem.BasisX;
                t.BasisX = column.CoordinateSystem.BasisY;
                t.BasisY = t.BasisZ.CrossProduct(t.BasisX);
                t.Origin = cp.Geometry.Coord;
                e.setCoordinateSystem(t);

                // if column is vertical, we create macro
                if(t.BasisZ.CrossProduct(new XYZ(0,0,1)).GetLength() < 0.0872)
                {
                    // The cross-product length is the sine of the angle between local Z and global
                    // Z, so the test passes only for an axis close to vertical, pointing up or
                    // down. Example: a sine of 0.05 creates the macro, 0.1 does not.
                    e.setCreateSupportMacro(true);
                    e.setSupportingColumnDimensions(width, depth);
                }

                if (ep.SubsystemSupports.AxialStiffness == ESSubsystemSupport.StiffnessType.Fixed)
                {
                    e.setTranslationalSupport(BoundaryDirection.Z, true);
                }
                else if (ep.SubsystemSupports.AxialStiffness == ESSubsystemSupport.StiffnessType.Spring)
                {
                    // Axial spring is E·A/L; the fallback A 0.09 with E 20000 and L 3 gives 600
                    // before the factor.
                    double k = ex * ax / height;
                    k *= ep.SubsystemSupports.AxialStiffnessFactor;
                    e.setTranslationalStiffness(BoundaryDirection.Z, k);
                }

                if (ep.SubsystemSupports.BendingStiffness == ESSubsystemSupport.StiffnessType.Fixed)
                {
                    e.setRotationalSupport(BoundaryDirection.X, true);
                    e.setRotationalSupport(BoundaryDirection.Y, true);
                }
                else if (ep.SubsystemSupports.BendingStiffness == ESSubsystemSupport.StiffnessType.Spring)
                {
                    // Rotation about X uses Iy and rotation about Y uses Iz, as 3·E·I/L. With the
                    // fallback I 0.000675, E 20000 and L 3, each is 13.5.
                    double kx = 3.0 * ex * Iy / height;
                    double ky = 3.0 * ex * Iz / height;
                    kx *= ep.SubsystemSupports.BendingStiffnessFactor;
                    ky *= ep.SubsystemSupports.BendingStiffnessFactor;
                    e.setRotationalStiffness(BoundaryDirection.X, kx);
                    e.setRotationalStiffness(BoundaryDirection.Y, ky);
                }

                if (ep.SubsystemSupports.LateralStiffness == ESSubsystemSupport.StiffnessType.Fixed)
                {
                    e.setTranslationalSupport(BoundaryDirection.X, true);
                    e.setTranslationalSupport(BoundaryDirection.Y, true);
                }
                else if (ep.SubsystemSupports.LateralStiffness == ESSubsystemSupport.StiffnessType.Spring)
                {
                    // Lateral springs pair the other way, X with Iz and Y with Iy, as 3·E·I/L³;
                    // the fallbacks give 1.5.
                    double kx = 3.0 * ex * Iz / Math.Pow(height, 3);
                    double ky = 3.0 * ex * Iy / Math.Pow(height, 3);
                    kx *= ep.SubsystemSupports.LateralStiffnessFactor;
                    ky *= ep.SubsystemSupports.LateralStiffnessFactor;
                    e.setTranslationalStiffness(BoundaryDirection.X, kx);
                    e.setTranslationalStiffness(BoundaryDirection.Y, ky);
                }

                return e;
            }
            // Only point connectors produce a column support.
            return null;
        }

        /// <summary>
        /// Builds a point support at a girder end in the beam's own coordinate system, with axial
        /// on X and bending and lateral on Y and Z. The formula shapes match the column's. It
        /// returns null for non-point connectors or when the line member or line properties are
        /// missing.
        /// </summary>
        private IExportable CreateBeamSupport(Node target, Connector c)
        {
            Element e_target = _revitDocument.GetElement(target.Member);
            if (e_target == null)
            {
                return null;
            }

            // Starting values. Section values replace E, G, A, Iy and Iz when the section is
            // found; height keeps this value as the length in the formulas below.
            double height = 3.0;
            double ax = 0.3 * 0.3;
            double Iy = Math.Pow(0.3, 4) / 12.0;
            double Iz = Iy;
            double ex = 20000;
            double gxy = 7000;

            // parent
            StructuralLineMember beam = target.StructuralMember as StructuralLineMember;
            if (beam == null)
            {
                return null;
            }

            ESLineProperties ep = _property_manager.getProperties(e_target) as ESLineProperties;
            if (ep == null)
            {
                return null;
            }

            string name = ep.Name;
            if (String.IsNullOrWhiteSpace(name))
            {
                Parameter np = e_target.get_Parameter(BuiltInParameter.ALL_MODEL_MARK);
                if (np != null && np.HasValue)
                {
                    name = np.AsString();
                }
            }
            if (String.IsNullOrWhiteSpace(name))
            {
                name = e_target.Name;
            }

            CrossSection section = null;
            if (_sections.TryGetValue(beam.CrossSectionId, out section))
            {
                ex = section.Physics.E;
                gxy = section.Physics.G;
                ax = section.Physics.A;
                Iy = section.Physics.Iy;
                Iz = section.Physics.Iz;
            }
            Debug.rvt_assert(section != null);

            if (c is ConnectorPoint)
            {
                ConnectorPoint cp = c as ConnectorPoint;
                PointBoundaryElement e = new PointBoundaryElement(cp.Geometry.Coord, e_target);
                e.setStructuralElementId(cp.StructuralElementId);
                e.setTitle(name);
                e.setPrintingOfGUID(true);
                // Uses the beam's coordinate system unchanged, whereas the column builds a
                // reoriented frame.
                e.setCoordinateSystem(beam.CoordinateSystem);

                if (ep.SubsystemSupports.AxialStiffness == ESSubsystemSupport.StiffnessType.Fixed)
                {
                    e.setTranslationalSupport(BoundaryDirection.X, true);
                }
                else if (ep.SubsystemSupports.AxialStiffness == ESSubsystemSupport.StiffnessType.Spring)
                {
                    // Axial spring E·A/height; with the fallbacks 20000·0.09/3 gives 600 before
                    // the factor.
                    double k = ex * ax / height;
                    k *= ep.SubsystemSupports.AxialStiffnessFactor;
                    e.setTranslationalStiffness(BoundaryDirection.X, k);
                }

                if (ep.SubsystemSupports.BendingStiffness == ESSubsystemSupport.StiffnessType.Fixed)
                {
                    e.setRotationalSupport(BoundaryDirection.Y, true);
                    e.setRotationalSupport(BoundaryDirection.Z, true);
                }
                else if (ep.SubsystemSupports.BendingStiffness == ESSubsystemSupport.StiffnessType.Spring)
                {
                    // Rotation about Y uses Iy and rotation about Z uses Iz, each as 3·E·I/height.
                    double ky = 3.0 * ex * Iy / height;
                    double kz = 3.0 * ex * Iz / height;
                    ky *= ep.SubsystemSupports.BendingStiffnessFactor;
                    kz *= ep.SubsystemSupports.BendingStiffnessFactor;
                    e.setRotationalStiffness(BoundaryDirection.Y, ky);
                    e.setRotationalStiffness(BoundaryDirection.Z, kz);
                }

                if (ep.SubsystemSupports.LateralStiffness == ESSubsystemSupport.StiffnessType.Fixed)
                {
                    e.setTranslationalSupport(BoundaryDirection.Y, true);
                    e.setTranslationalSupport(BoundaryDirection.Z, true);
                }
                else if (ep.SubsystemSupports.LateralStiffness == ESSubsystemSupport.StiffnessType.Spring)
                {
                    // Lateral pairs cross over, Y with Iz and Z with Iy, each as 3·E·I/height³.
                    double ky = 3.0 * ex * Iz / Math.Pow(height, 3);
                    double kz = 3.0 * ex * Iy / Math.Pow(height, 3);
                    ky *= ep.SubsystemSupports.LateralStiffnessFactor;
                    kz *= ep.SubsystemSupports.LateralStiffnessFactor;
                    e.setTranslationalStiffness(BoundaryDirection.Y, ky);
                    e.setTranslationalStiffness(BoundaryDirection.Z, kz);
                }

                return e;
            }
            return null;
        }

        /// <summary>
        /// Builds a line or point support on a slab target whose element is a Floor. It returns
        /// null otherwise, or when the area member or area properties are missing. Material E and G
        /// and the property thickness feed the springs, and h is the length in every formula.
        /// </summary>
        private IExportable CreateFloorSupport(Node target, Connector c)
        {
            Element e_target = _revitDocument.GetElement(target.Member);
            if (e_target == null)
            {
                return null;
            }
            if (e_target as Floor != null)
            {
                double h = 5.0;
                double ex = 20000;
                double gxy = 7000;

                // material
                StructuralAreaMember slab = target.StructuralMember as StructuralAreaMember;
                if (slab == null)
                {
                    return null;
                }
                Material mat = null;
                // E and G come from the slab material when its id is in the table; otherwise the
                // fallbacks stay.
                if (_materials.TryGetValue(slab.MaterialId, out mat))
                {
                    ex = mat.E;
                    gxy = mat.G;
                }
                Debug.rvt_assert(mat != null);

                ESAreaProperties ep = _property_manager.getProperties(e_target) as ESAreaProperties;
                if (ep == null)
                {
                    return null;
                }

                double thickness = Utils.Units.ft2m(ep.Thickness);

                if (c is ConnectorLinear)
                {
                    ConnectorLinear cl = c as ConnectorLinear;

                    LineBoundaryElement e = new LineBoundaryElement(cl.Geometry, e_target);
                    e.setStructuralElementId(cl.StructuralElementId);
                    // Title is the property name or, when blank, the element name.
                    e.setTitle(String.IsNullOrWhiteSpace(ep.Name) ? e_target.Name : ep.Name);
                    e.setPrintingOfGUID(true);
                    // Line supports on slabs use a fixed downward normal, independent of the
                    // slab's own frame.
                    e.setNormal(new XYZ(0, 0, -1.0));

                    // The mapping differs from walls: in-plane on Y, lateral on Z, shear on X,
                    // bending as the single rotation. Example in-plane spring: E 20000, t 0.2 and
                    // h 5 give 800 before the factor.
                    if (ep.SubsystemSupports.InplaneStiffness == ESSubsystemSupport.StiffnessType.Fixed)
                    {
                        e.setTranslationalSupport(BoundaryDirection.Y, true);
                    }
                    else if (ep.SubsystemSupports.InplaneStiffness == ESSubsystemSupport.StiffnessType.Spring)
                    {
                        double k = ex * thickness / h;
                        k *= ep.SubsystemSupports.FactorInplaneStiffness;
                        e.setTranslationalStiffness(BoundaryDirection.Y, k);
                    }

                    if (ep.SubsystemSupports.BendingStiffness == ESSubsystemSupport.StiffnessType.Fixed)
                    {
                        e.setRotationalSupport(true);
                    }
                    else if (ep.SubsystemSupports.BendingStiffness == ESSubsystemSupport.StiffnessType.Spring)
                    {
                        double I = Math.Pow(thickness, 3) / 12.0;
                        double k = 3.0 * ex * I / h;
                        k *= ep.SubsystemSupports.FactorBendingStiffness;
                        e.setRotationalStiffness(k);
                    }

                    if (ep.SubsystemSupports.LateralStiffness == ESSubsystemSupport.StiffnessType.Fixed)
                    {
                        e.setTranslationalSupport(BoundaryDirection.Z, true);
                    }
                    else if (ep.SubsystemSupports.LateralStiffness == ESSubsystemSupport.StiffnessType.Spring)
                    {
                        double I = Math.Pow(thickness, 3) / 12.0;
                        double k = 3.0 * ex * I / Math.Pow(h, 3);
                        k *= ep.SubsystemSupports.FactorLateralStiffness;
                        e.setTranslationalStiffness(BoundaryDirection.Z, k);
                    }

                    if (ep.SubsystemSupports.ShearStiffness == ESSubsystemSupport.StiffnessType.Fixed)
                    {
                        e.setTranslationalSupport(BoundaryDirection.X, true);
                    }
                    else if (ep.SubsystemSupports.ShearStiffness == ESSubsystemSupport.StiffnessType.Spring)
                    {
                        // Shear spring G·t/h; 7000·0.2/5 gives 280 before the factor.
                        double k = gxy * thickness / h;
                        k *= ep.SubsystemSupports.FactorShearStiffness;
                        e.setTranslationalStiffness(BoundaryDirection.X, k);
                    }

                    return e;
                }
                else if (c is ConnectorPoint)
                {
                    ConnectorPoint cp = c as ConnectorPoint;

                    // coordinate system with Z pointing down

                    Transform t = new Transform(Transform.Identity);
                    t.BasisX = new XYZ(1, 0, 0);
                    t.BasisY = new XYZ(0, 1, 0);
                    t.BasisZ = new XYZ(0, 0, -1);

                    PointBoundaryElement e = new PointBoundaryElement(cp.Geometry.Coord, e_target);
                    e.setStructuralElementId(cp.StructuralElementId);
                    e.setPrintingOfGUID(true);
                    // The point title is the property name alone, with no fallback.
                    e.setTitle(ep.Name);
                    e.setCoordinateSystem(t);

                    // In-plane acts on both X and Y with the same value, and bending fixes or
                    // springs rotation about both; lateral is on Z.
                    if (ep.SubsystemSupports.InplaneStiffness == ESSubsystemSupport.StiffnessType.Fixed)
                    {
                        e.setTranslationalSupport(BoundaryDirection.X, true);
                        e.setTranslationalSupport(BoundaryDirection.Y, true);
                    }
                    else if (ep.SubsystemSupports.InplaneStiffness == ESSubsystemSupport.StiffnessType.Spring)
                    {
                        double k = ex * thickness / h;
                        k *= ep.SubsystemSupports.FactorInplaneStiffness;
                        e.setTranslationalStiffness(BoundaryDirection.X, k);
                        e.setTranslationalStiffness(BoundaryDirection.Y, k);
                    }

                    if (ep.SubsystemSupports.BendingStiffness == ESSubsystemSupport.StiffnessType.Fixed)
                    {
                        e.setRotationalSupport(BoundaryDirection.X, true);
                        e.setRotationalSupport(BoundaryDirection.Y, true);
                    }
                    else if (ep.SubsystemSupports.BendingStiffness == ESSubsystemSupport.StiffnessType.Spring)
                    {
                        double I = Math.Pow(thickness, 3) / 12.0;
                        double k = 3.0 * ex * I / h; ;
                        k *= ep.SubsystemSupports.FactorBendingStiffness;
                        e.setRotationalStiffness(BoundaryDirection.X, k);
                        e.setRotationalStiffness(BoundaryDirection.Y, k);
                    }

                    if (ep.SubsystemSupports.LateralStiffness == ESSubsystemSupport.StiffnessType.Fixed)
                    {
                        e.setTranslationalSupport(BoundaryDirection.Z, true);
                    }
                    else if (ep.SubsystemSupports.LateralStiffness == ESSubsystemSupport.StiffnessType.Spring)
                    {
                        double I = Math.Pow(thickness, 3) / 12.0;
                        double k = 3.0 * ex * I / Math.Pow(h, 3);
                        k *= ep.SubsystemSupports.FactorLateralStiffness;
                        e.setTranslationalStiffness(BoundaryDirection.Z, k);
                    }

                    return e;
                }
            }
            // Reached for non-floor elements and for connectors of neither kind.
            return null;
        }
    }
}
