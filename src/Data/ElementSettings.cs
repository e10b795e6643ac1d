/*
 * Provides a per-element string-to-string settings store whose Revit extensible-storage schema is
 * resolved lazily and cached in a static field shared by all instances. The Schema getter prefers
 * a schema passed through the two-argument constructor. Otherwise it calls CreateSchema, which
 * looks up the fixed GUID among loaded schemas and, only if none is found, builds one with a
 * single public "values" map field. Assigning Schema always throws, so the schema can only come
 * from the constructor or this lookup.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB;

namespace RevitPOVPlugIn.Data
{
    /// <summary>
    /// Element settings
    /// </summary>
    public class ElementSettings : ElementSettingsBase
    {
        /// <summary>
        /// Type schema
        /// </summary>
        private static Schema schema;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="elem">Element</param>
        public ElementSettings(Element elem)
            : base(elem)
        {
        }

        /// <summary>
        /// Constructor with the schema to store under instead of the element settings schema
        /// </summary>
        public ElementSettings(Element elem, Schema schema)
            : base(elem, schema)
        {
        }

        /// <summary>
        /// Schema
        /// </summary>
        public override Schema Schema
        {
            get
            {
                // A schema supplied through the two-argument constructor takes priority, so such
                // instances never read or fill the static cache.
                if (GivenSchema != null)
                {
                    return GivenSchema;
                }
                // The static field is filled on first use and then reused by every instance that
                // has no given schema.
                if (schema == null)
                {
                    CreateSchema();
                }
                return schema;
            }
            set { throw new InvalidOperationException("Setting schema is not allowed"); }
        }

        /// <summary>
        /// Creates schema
        /// </summary>
        protected override void CreateSchema()
        {
            CheckSchema();
        }

        /// <summary>
        /// Checks type schema
        /// </summary>
        private static void CheckSchema()
        {
            if (schema == null)
            {
                Guid schemaGUID = new Guid("4142A05D-4095-4108-A86A-27180E33A2C8");
                // Schema.Lookup returns null when no schema with this GUID is loaded in the
                // session; an already registered schema is reused rather than rebuilt.
                schema = Schema.Lookup(schemaGUID);
                if (schema == null)
                {
                    SchemaBuilder sb = new SchemaBuilder(schemaGUID);
                    String schemaName = "BelviLix_ElementSettings";
                    String vendor = "MAGI";
                    String docu = "BelviLix element settings";

                    sb.SetSchemaName(schemaName);
                    sb.SetVendorId(vendor);
                    sb.SetReadAccessLevel(AccessLevel.Public);
                    sb.SetWriteAccessLevel(AccessLevel.Public);
                    sb.SetDocumentation(docu);

                    // The only field maps string keys to string values, matching the dictionary
                    // that the base class reads and writes under the name "values".
                    sb.AddMapField("values", typeof(String), typeof(String)).SetDocumentation("Data values");

                    // Any failure from Finish leaves the schema null, so the check below reports
                    // it as one InvalidOperationException.
                    try
                    {
                        schema = sb.Finish();
                    }
                    catch (Exception)
                    {
                        schema = null;
                    }

                    if (schema == null)
                    {
                        throw new InvalidOperationException("Schema could not be created.");
                    }
                }
            }
        }
    }
}
