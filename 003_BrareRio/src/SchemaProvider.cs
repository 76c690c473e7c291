/*
 * Defines the Revit extensible-storage schemas that BrareRio uses to save its data inside a
 * document. Callers pick a schema through the Schema enum and getSchema, reached through the
 * shared instance() object. getSchema sends each enum value to one private builder method, which
 * makes a new SchemaBuilder with a fixed GUID, sets the name, vendor and access levels, adds the
 * fields and returns the result of Finish. No state is shared between these calls apart from the
 * single provider instance.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

using System;

namespace BrareRio {
    public sealed class SchemaProvider {

        /// <summary>
        /// Holds the one provider object; it stays null until instance() is first called.
        /// </summary>
        private static SchemaProvider s_instance = null;
        /// <summary>
        /// Creates the provider on the first call and returns that same object on every later call;
        /// there is no locking around the null check.
        /// </summary>
        public static SchemaProvider instance() {
            if (s_instance == null)
                s_instance = new SchemaProvider();
            return s_instance;
        }

        /// <summary>
        /// Each member selects one schema in getSchema; it is nested here, so the Revit Schema
        /// class has to be written with its full namespace throughout this class.
        /// </summary>
        public enum Schema {
            Positioning,
            PositioningSettings,
            NOD,
            OverrideVisibility,
            ElementTagger,
            BimtoolsAquaDat,
            FormworkArea
        }

        /// <summary>
        /// Builds a fresh schema on every call rather than keeping one, so each call runs a whole
        /// SchemaBuilder sequence again.
        /// </summary>
        public Autodesk.Revit.DB.ExtensibleStorage.Schema getSchema(SchemaProvider.Schema schema) {
            switch (schema) {
                case SchemaProvider.Schema.Positioning: return createPositioningSchema();
                case SchemaProvider.Schema.PositioningSettings: return createPositioningSettingsSchema();
                case SchemaProvider.Schema.NOD: return createNODSchema();
                case SchemaProvider.Schema.OverrideVisibility: return createOverrideVisibilitySchema();
                case SchemaProvider.Schema.ElementTagger: return createElementTaggerSchema();
                case SchemaProvider.Schema.BimtoolsAquaDat: return createBimtoolsAquaDatSchema();
                case SchemaProvider.Schema.FormworkArea: return createFormworkSchema();
                // Reached only by a value cast from an integer outside the seven named members,
                // for example (Schema)99.
                default: throw new ArgumentOutOfRangeException("Unknown Schema.");
            }
        }

        private Autodesk.Revit.DB.ExtensibleStorage.Schema createPositioningSchema() {
            // The GUID is what identifies the schema in a saved document, so data written under it
            // is read back against this exact field list; adding or changing fields while keeping
            // this GUID would not match data already stored.
            SchemaBuilder builder = new SchemaBuilder(new Guid("7A53D135-D887-41B1-91D4-11BF3D20518F"));

            builder.SetSchemaName("BrareRio_Schema_Positioning");
            builder.SetVendorId("ZALLALIN");
            // Vendor access means only an add-in whose vendor id matches the one set above can
            // read or write entities of this schema.
            builder.SetReadAccessLevel(AccessLevel.Vendor);
            builder.SetWriteAccessLevel(AccessLevel.Vendor); 

            // Stored as a 32-bit integer rather than a name, unlike the string fields that follow.
            FieldBuilder category = builder.AddSimpleField("Category", typeof(Int32));
            category.SetDocumentation("The positioning string had been created using this category.");

            FieldBuilder elementType = builder.AddSimpleField("ElementType", typeof(String));
            elementType.SetDocumentation("The positioning string had been created using this element type.");

            FieldBuilder elementLevel = builder.AddSimpleField("Level", typeof(String));
            elementLevel.SetDocumentation("The positioning string had been created using this element level.");

            FieldBuilder brarerioLevel = builder.AddSimpleField("BrarerioLevel", typeof(String));
            brarerioLevel.SetDocumentation("The positioning string had been created using this brarerio level parameter value.");

            FieldBuilder material = builder.AddSimpleField("Material", typeof(String));
            material.SetDocumentation("The positioning string had been created using this material.");

            FieldBuilder volume = builder.AddSimpleField("Volume", typeof(double));
            // Revit requires a spec on floating-point fields; Custom gives the value no unit, so
            // it has to be read and written with the matching custom unit rather than a length or
            // volume unit.
            volume.SetSpec(SpecTypeId.Custom);
            volume.SetDocumentation("The positioning string had been created using this element volume.");

            // Together with the next field, records the two dialog switches that were in force, so
            // a stored positioning can be compared with the current settings.
            FieldBuilder considerGeometrySetting = builder.AddSimpleField("ConsiderGeometrySetting", typeof(bool));
            considerGeometrySetting.SetDocumentation("The positioning string had been created using this 'Consider Geometry' setting.");

            FieldBuilder considerMaterialSetting = builder.AddSimpleField("ConsiderMaterialSetting", typeof(bool));
            considerMaterialSetting.SetDocumentation("The positioning string had been created using this 'Consider Material' setting.");



            return builder.Finish();
        }

        private Autodesk.Revit.DB.ExtensibleStorage.Schema createPositioningSettingsSchema() {
            SchemaBuilder builder = new SchemaBuilder(new Guid("FA449651-FCFE-4D60-8F35-91A844ADB418"));

            builder.SetSchemaName("BrareRio_Schema_Positioning_Settings");
            builder.SetVendorId("ZALLALIN");
            builder.SetReadAccessLevel(AccessLevel.Vendor);
            builder.SetWriteAccessLevel(AccessLevel.Vendor);

            // Everything about the dialog is held in one string, so its inner format is set by
            // whatever code writes it, not by the schema.
            FieldBuilder positioningSettings = builder.AddSimpleField("PositioningSettings", typeof(String));
            positioningSettings.SetDocumentation("The positioning command dialog settings.");

            return builder.Finish();
        }

        private Autodesk.Revit.DB.ExtensibleStorage.Schema createNODSchema() {
            SchemaBuilder builder = new SchemaBuilder(new Guid("245342E7-E1E2-48DD-84B6-32B174C0AF3C"));

            builder.SetSchemaName("BrareRio_Schema_NOD");
            builder.SetVendorId("ZALLALIN");
            builder.SetReadAccessLevel(AccessLevel.Vendor);
            builder.SetWriteAccessLevel(AccessLevel.Vendor);

            // An array field, so the entity holds an ordered list of strings rather than a single
            // value.
            FieldBuilder recordList = builder.AddArrayField("RecordList", typeof(String));
            recordList.SetDocumentation("All the NOD data as string list.");

            return builder.Finish();
        }

        private Autodesk.Revit.DB.ExtensibleStorage.Schema createOverrideVisibilitySchema() {
            SchemaBuilder builder = new SchemaBuilder(new Guid("02018F0D-899F-4B30-9778-F2B12AE05376"));

            builder.SetSchemaName("BrareRio_Schema_OverrideVisibility");
            builder.SetVendorId("ZALLALIN");
            builder.SetReadAccessLevel(AccessLevel.Vendor);
            builder.SetWriteAccessLevel(AccessLevel.Vendor);

            // Map keys are unique, so each view has one entry, and all of its categories must be
            // packed into the single string value.
            FieldBuilder view2Categories = builder.AddMapField("View2Categories", typeof(String), typeof(String));
            view2Categories.SetDocumentation("View2Categories maps the GUID of a View to all the BuiltInCategories that were disabled in that view by the Override Visibility command.");

            return builder.Finish();
        }

        private Autodesk.Revit.DB.ExtensibleStorage.Schema createElementTaggerSchema() {
            SchemaBuilder builder = new SchemaBuilder(new Guid("C249F3A4-8338-4F38-8CC2-35311BC3BA5F"));

            builder.SetSchemaName("BrareRio_Schema_ElementTagger");
            builder.SetVendorId("ZALLALIN");
            builder.SetReadAccessLevel(AccessLevel.Vendor);
            builder.SetWriteAccessLevel(AccessLevel.Vendor);

            // Uses the same field name as the Formwork schema below; the two stay apart because
            // each has its own GUID.
            FieldBuilder dialogData = builder.AddSimpleField("DialogData", typeof(String));
            dialogData.SetDocumentation("The element tagger command dialog data.");

            return builder.Finish();
        }

        private Autodesk.Revit.DB.ExtensibleStorage.Schema createBimtoolsAquaDatSchema() {
            SchemaBuilder builder = new SchemaBuilder(new Guid("2E44B463-AF86-45DD-B96E-0DDD02ACC6E0"));

            builder.SetSchemaName("BrareRio_Schema_Bimtools_Aqua_Section_Info");
            builder.SetVendorId("ZALLALIN");
            // Read access is Public here, unlike the other schemas, so any add-in can read this
            // data, while writing stays limited to this vendor.
            builder.SetReadAccessLevel(AccessLevel.Public);
            builder.SetWriteAccessLevel(AccessLevel.Vendor);

            // Stored beside the string so that a reader can tell which format the DatString field
            // uses before parsing it.
            FieldBuilder version = builder.AddSimpleField("Version", typeof(Int32));
            version.SetDocumentation("The version of the dat string.");

            FieldBuilder datString = builder.AddSimpleField("DatString", typeof(String));
            datString.SetDocumentation("The Aqua Dat string.");

            return builder.Finish();
        }

        private Autodesk.Revit.DB.ExtensibleStorage.Schema createFormworkSchema() {
            // Built the same way as the element tagger schema, with one DialogData string, but
            // under a separate GUID and name so that formwork data and tagger data are stored as
            // different entities.
            SchemaBuilder builder = new SchemaBuilder(new Guid("EBEC4711-CBE6-4CDC-BB5D-560B6AC8A2F4"));

            builder.SetSchemaName("BrareRio_Schema_Formwork");
            builder.SetVendorId("ZALLALIN");
            builder.SetReadAccessLevel(AccessLevel.Vendor);
            builder.SetWriteAccessLevel(AccessLevel.Vendor);

            FieldBuilder dialogData = builder.AddSimpleField("DialogData", typeof(String));
            dialogData.SetDocumentation("The Formwork command dialog data.");

            return builder.Finish();
        }
    }
}
