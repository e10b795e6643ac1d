using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Linq;

namespace RevitPOVPlugIn.Utils
{
    /// <summary>
    /// Helpers that keep one string field per schema on a family instance through Revit extensible
    /// storage.
    /// </summary>
    class ExtensibleStorageUtils
    {
        /// <summary>
        /// Reuses the schema registered under the guid only if its name matches; builds a new one
        /// with a single string field only when the guid is free. Returns false when no schema or
        /// no field of that name is available.
        /// </summary>
        public static bool storeDataInInstance(Autodesk.Revit.DB.FamilyInstance instance, Guid guid, string schemaName, string fileldName, string dataToStore)
        {
            Schema schema = getInstanceSchema(guid, schemaName);
            if (schema == null && Schema.Lookup(guid) == null)
            {
                schema = createSchema(guid, schemaName, fileldName);
            }
            if (schema == null)
            {
                return false;
            }

            // An instance without data for this schema yields an entity with no schema, so a fresh
            // entity is built in that case before writing.
            Entity entity = instance.GetEntity(schema);
            if (entity == null)
            {
                entity = new Entity(schema);
            }
            else if (entity.Schema == null)
            {
                entity = new Entity(schema);
            }


            Autodesk.Revit.DB.ExtensibleStorage.Field field = schema.GetField(fileldName);
            if (field != null)
            {
                

                entity.Set(field, dataToStore);
                // SetEntity replaces any earlier entity of this schema on the element, so only the
                // latest value is kept.
                instance.SetEntity(entity);

                //Dunmy code for test
                Entity entityCheck = instance.GetEntity(schema);
                string valueString = entityCheck.Get<string>(schema.GetField(fileldName));

                return true;
            }
            return false;
            
            
        }
        /// <summary>
        /// Returns an empty string for a null instance, empty names, an unknown schema or an
        /// instance with no stored entity.
        /// </summary>
        public static string readDataFromInstanceAsString(Autodesk.Revit.DB.FamilyInstance instance, Guid guid, string schemaName, string fileldName)
        {
            if (instance == null) { return string.Empty; }
            if(string.IsNullOrEmpty(schemaName)) { return string.Empty; }
            if (string.IsNullOrEmpty(fileldName)) { return string.Empty; }

            Schema schema = getInstanceSchema(guid, schemaName);
            if (schema == null)
            {
                return string.Empty;
            }
            Entity entity = instance.GetEntity(schema);
            // An element that never stored data returns an entity whose Schema is null, which is
            // why this check comes before Get.
            if (entity.Schema == null)
            {
                return string.Empty; 
            }

            return entity.Get<string>(schema.GetField(fileldName));
        }

        /// <summary>
        /// A schema registered under the guid but with another name counts as absent.
        /// </summary>
        public static Schema getInstanceSchema(Guid guid, string schemaName)
        {
            if(guid == Guid.Empty) { return null;}
            Schema schema = Schema.Lookup(guid);

            if (schema != null && schema.SchemaName == schemaName)
            {
                return schema;
            }
            return null;
        }

        /// <summary>
        /// Both access levels are public so any add-in can read and write the field; the field
        /// holds a single string.
        /// </summary>
        static Schema createSchema(Guid guid, string schemaName, string fileldName)
        {
            SchemaBuilder schemaBuilder = new SchemaBuilder(guid);

            // Make read and write free to use
            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);

            schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);

            schemaBuilder.SetVendorId("MAGI");

            FieldBuilder fieldBuilder = schemaBuilder.AddSimpleField(fileldName, typeof(string));

            // Add additional information to the field
            fieldBuilder.SetDocumentation("A stored " + fileldName +"of POV value .");

            // Add additional information to the schema
            schemaBuilder.SetSchemaName(schemaName);

            // Create the schema object
            return schemaBuilder.Finish();
        }
    }
}
