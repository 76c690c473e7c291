/*
 * Keeps each element's structural properties as one base64 string in a single field of the
 * element's extensible storage, under a schema built on the first store. getProperties
 * deserializes that string and falls back to defaults chosen by the element's type when there is
 * no schema, no entity, or the string does not deserialize. StoreProperties overwrites the stored
 * string, and RemoveProperties deletes the entity.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using BrareRio.DBUtils;

namespace BrareRio.Analysis.Properties
{
	/// <summary>
	/// Reads and stores the structural properties (ESProperties) of an element: they are kept
	/// serialized in the element's extensible storage; an element without stored properties gets
	/// the defaults of its kind (area, line, point, load or support).
	/// </summary>
	public class PropertyManager
	{
		private static readonly Guid SchemaGuid = new Guid("5d0c3a52-6f43-4b8e-9d55-0e8e6a1f7c21");
		private const string FieldName = "Properties";

		private readonly Document m_doc;

		public PropertyManager(Document doc)
		{
			m_doc = doc;
		}

		public ESProperties getProperties(Element element)
		{
			if (element == null)
				return null;

			// Lookup is null until the schema exists; then no element can hold stored properties,
			// and every element gets its defaults.
			Schema schema = Schema.Lookup(SchemaGuid);
			if (schema != null)
			{
				Entity entity = element.GetEntity(schema);
				// A string that fails to deserialize is treated like no stored data, so it falls
				// through to the defaults.
				if (entity.IsValid() &&
					SerializationHelper.deserializeFromBase64(entity.Get<string>(FieldName), null, out ESProperties stored))
					return stored;
			}
			return createDefaultProperties(element);
		}

		public void StoreProperties(Element element, ESProperties properties)
		{
			if (element == null || properties == null)
				return;

			// Building a new entity replaces any entity the element already had under this schema.
			// Like any model change, this needs an open transaction.
			Entity entity = new Entity(getOrCreateSchema());
			entity.Set(FieldName, SerializationHelper.serializeToBase64(properties));
			element.SetEntity(entity);
		}

		/// <summary>Removes the properties stored in the element; true when it had some.</summary>
		public bool RemoveProperties(Element element)
		{
			Schema schema = Schema.Lookup(SchemaGuid);
			// Short-circuits, so a null element or a missing schema gives false without touching
			// the element.
			return element != null && schema != null && element.DeleteEntity(schema);
		}

		private static Schema getOrCreateSchema()
		{
			Schema schema = Schema.Lookup(SchemaGuid);
			if (schema != null)
				return schema;

			var builder = new SchemaBuilder(SchemaGuid);
			builder.SetSchemaName("BrareRioStructuralProperties");
			builder.AddSimpleField(FieldName, typeof(string));
			return builder.Finish();
		}

		private static ESProperties createDefaultProperties(Element element)
		{
			// Cases are tried in order. The footing case must come before the general structural
			// family instance case, and the single-point analytical model before the general
			// analytical model. A non-structural family instance, or any other element, gets null.
			switch (element)
			{
				case Wall _:
					return new ESAreaProperties { MemberType = ESAreaProperties.AreaMemberType.Wall };
				case Floor _:
				case AnalyticalModelSurface _:
					return new ESAreaProperties { MemberType = ESAreaProperties.AreaMemberType.Slab };
				case LoadBase _:
					return new ESLoadProperties();
				case BoundaryConditions _:
					return new ESSupportConditionsProperties();
				case FamilyInstance fi when fi.StructuralType == StructuralType.Footing:
					return new ESPointProperties();
				case FamilyInstance fi when fi.StructuralType != StructuralType.NonStructural:
					return new ESLineProperties();
				case AnalyticalModel am when am.IsSinglePoint():
					return new ESPointProperties();
				case AnalyticalModel _:
					return new ESLineProperties();
				default:
					return null;
			}
		}
	}
}
