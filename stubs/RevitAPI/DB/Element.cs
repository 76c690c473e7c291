// Stand-in for the Revit API (Autodesk.Revit.DB.Element): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// An element of a stand-in model: Document.AddElement gives it its id and unique id; it keeps
    /// its name, category and parameters.
    /// </summary>
    public class Element
    {
        public Element()
        {
        }

        public Document Document { get; internal set; }

        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;

        public string UniqueId { get; internal set; } = "";

        public virtual string Name { get; set; } = "";

        public bool IsValidObject => Document != null && Document.IsValidObject && Document.GetElement(Id) == this;

        // Category, parameters and extensible storage of the element.

        public Category Category { get; set; }

        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;

        /// <summary>The design option the element belongs to; null for the main model.</summary>
        public DesignOption DesignOption { get; set; }

        /// <summary>The id of the element's type (an ElementType), or InvalidElementId.</summary>
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;

        public ElementId GetTypeId() => TypeId;

        /// <summary>The phase the element is created in; InvalidElementId for an element without phases.</summary>
        public ElementId CreatedPhaseId { get; set; } = ElementId.InvalidElementId;

        /// <summary>The phase the element is demolished in; InvalidElementId when it is not demolished.</summary>
        public ElementId DemolishedPhaseId { get; set; } = ElementId.InvalidElementId;

        public bool HasPhases() => CreatedPhaseId != ElementId.InvalidElementId;

        public Location Location { get; set; }

        private readonly List<Parameter> _parameters = new List<Parameter>();

        /// <summary>The stand-in's way to give an element a parameter (built-in or user-defined).</summary>
        public Parameter AddParameter(Definition definition, object value = null)
        {
            var parameter = new Parameter(this, definition);
            if (value != null)
                parameter.SetValue(value);
            _parameters.Add(parameter);
            return parameter;
        }

        /// <summary>Adds a built-in parameter to the element, named after the enum value.</summary>
        public Parameter AddParameter(BuiltInParameter builtInParameter, StorageType storageType, object value = null)
        {
            return AddParameter(new InternalDefinition(builtInParameter.ToString(), storageType, builtInParameter), value);
        }

        /// <summary>Own parameters first, then the document's bound parameters that apply to this element.</summary>
        private IEnumerable<Parameter> allParameters()
        {
            if (Document != null && Category != null)
            {
                foreach (Definition definition in Document.ParameterBindings.DefinitionsFor(this))
                {
                    if (!_parameters.Any(p => p.Definition == definition))
                        _parameters.Add(new Parameter(this, definition));
                }
            }
            return _parameters;
        }

        public ParameterSet Parameters
        {
            get
            {
                var set = new ParameterSet();
                foreach (Parameter parameter in allParameters())
                    set.Insert(parameter);
                return set;
            }
        }

        public IList<Parameter> GetOrderedParameters() => allParameters().ToList();

        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            return allParameters().FirstOrDefault(p => (p.Definition as InternalDefinition)?.BuiltInParameter == parameterId && parameterId != BuiltInParameter.INVALID);
        }

        public Parameter get_Parameter(Guid guid)
        {
            return allParameters().FirstOrDefault(p => p.IsShared && p.GUID == guid);
        }

        public Parameter get_Parameter(Definition definition)
        {
            return allParameters().FirstOrDefault(p => p.Definition == definition || (definition != null && p.Definition.Name == definition.Name));
        }

        public Parameter LookupParameter(string name)
        {
            return allParameters().FirstOrDefault(p => p.Definition.Name == name);
        }

        public IList<Parameter> GetParameters(string name)
        {
            return allParameters().Where(p => p.Definition.Name == name).ToList();
        }

        private readonly Dictionary<Guid, Entity> _entities = new Dictionary<Guid, Entity>();

        /// <summary>A copy of the entity stored for the schema, or an invalid entity.</summary>
        public Entity GetEntity(Schema schema)
        {
            if (schema == null)
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("schema");
            return _entities.TryGetValue(schema.GUID, out Entity entity) ? entity.Copy() : new Entity();
        }

        public void SetEntity(Entity entity)
        {
            if (entity == null || !entity.IsValid())
                throw new Autodesk.Revit.Exceptions.ArgumentException("The entity is not valid.");
            Document?.CheckModifiable();
            Guid guid = entity.SchemaGUID;
            _entities.TryGetValue(guid, out Entity previous);
            _entities[guid] = entity.Copy();
            Document?.RecordUndo(() => { if (previous == null) _entities.Remove(guid); else _entities[guid] = previous; }, Id);
        }

        public bool DeleteEntity(Schema schema)
        {
            Document?.CheckModifiable();
            if (!_entities.TryGetValue(schema.GUID, out Entity previous))
                return false;
            _entities.Remove(schema.GUID);
            Document?.RecordUndo(() => _entities[schema.GUID] = previous, Id);
            return true;
        }

        public IList<Guid> GetEntitySchemaGuids() => _entities.Keys.ToList();

        // Geometry and materials of the element.

        /// <summary>The stand-in's way to give an element geometry: what get_Geometry returns.</summary>
        public virtual List<GeometryObject> GeometryObjects { get; } = new List<GeometryObject>();

        /// <summary>The element's geometry, or null when it has none; taken with references, its solids' faces refer to the element.</summary>
        public GeometryElement get_Geometry(Options options)
        {
            if (options.ComputeReferences)
                foreach (Face face in GeometryObjects.OfType<Solid>().SelectMany(s => s.Faces.Cast<Face>()))
                    face.Reference = new Reference(this) { GeometryObject = face, ElementReferenceType = ElementReferenceType.REFERENCE_TYPE_SURFACE };
            return GeometryObjects.Count == 0 ? null : new GeometryElement(GeometryObjects);
        }

        /// <summary>The box around the element's geometry (solids, meshes and curves), or null when it has none.</summary>
        public BoundingBoxXYZ get_BoundingBox(View view)
        {
            List<XYZ> points = GeometryObjects.Count == 0 ? new List<XYZ>() : new GeometryElement(GeometryObjects).Points().ToList();
            points.AddRange(GeometryObjects.OfType<Curve>().SelectMany(c => c.Tessellate()));
            if (points.Count == 0)
                return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
                Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z)),
            };
        }

        /// <summary>The stand-in's way to give an element materials.</summary>
        public List<ElementId> MaterialIds { get; } = new List<ElementId>();

        public ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials) => new List<ElementId>(MaterialIds);

        /// <summary>Whether the element is hidden in the view.</summary>
        public bool IsHidden(View view) => view != null && !view.ShowsElement(this);

        /// <summary>The geometry object a reference points at.</summary>
        public GeometryObject GetGeometryObjectFromReference(Reference reference) => reference?.GeometryObject;

        /// <summary>The elements whose geometry made the given object: the stand-in's objects come from their own element.</summary>
        public ICollection<ElementId> GetGeneratingElementIds(GeometryObject geometryObject) => new List<ElementId> { Id };

        /// <summary>The analytical model of this element: the document's AnalyticalModel made for it, or null.</summary>
        public Autodesk.Revit.DB.Structure.AnalyticalModel GetAnalyticalModel() =>
            Document?.Elements.OfType<Autodesk.Revit.DB.Structure.AnalyticalModel>().FirstOrDefault(m => m.GetElementId() == Id);
        /// <summary>The id of GetAnalyticalModel(), or InvalidElementId.</summary>
        public ElementId GetAnalyticalModelId() => GetAnalyticalModel()?.Id ?? ElementId.InvalidElementId;

        /// <summary>The ids of the elements that depend on this one (hosted, owned or generated by it): the model fills the list.</summary>
        public List<ElementId> DependentElementIds { get; } = new List<ElementId>();

        /// <summary>The dependent elements of the document that pass the filter (all of them for a null filter).</summary>
        public IList<ElementId> GetDependentElements(ElementFilter filter) =>
            DependentElementIds.Where(id => Document?.GetElement(id) is Element e && (filter == null || filter.PassesFilter(e))).ToList();
    }
}
