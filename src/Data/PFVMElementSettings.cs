/*
 * Stores per-element string settings under its own extensible-storage schema, kept apart from
 * ElementSettings by a different GUID and name. The Schema getter has no constructor-supplied
 * override and always resolves through CreateSchema. CreateSchema caches the result in a static
 * field for all instances, reusing a loaded schema with the fixed GUID or else building one with a
 * public "values" string map. Setting Schema throws.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB;

namespace RevitPOVPlugIn.Data
{
    /// <summary>
    /// PFVM element settings
    /// </summary>
    public class PFVMElementSettings : ElementSettingsBase
    {
        /// <summary>
        /// Type schema
        /// </summary>
        private static Schema schema;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="elem">Element</param>
        public PFVMElementSettings(Element elem)
            : base(elem)
        {
        }

        /// <summary>
        /// Schema
        /// </summary>
        public override Schema Schema
        {
            get
            {
                // Every instance shares this static schema, which is resolved once per class and
                // then returned unchanged.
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
                Guid schemaGUID = new Guid("AE745470-2DC0-459B-94EE-B525D3CCF2B7");
                // A null result means no schema with this GUID is loaded yet; building only in
                // that case keeps one registration per GUID.
                schema = Schema.Lookup(schemaGUID);
                if (schema == null)
                {
                    SchemaBuilder sb = new SchemaBuilder(schemaGUID);
                    String schemaName = "BelviLix_PFVM_ElementSettings";
                    String vendor = "MAGI";
                    String docu = "BelviLix PFVM element settings";

                    sb.SetSchemaName(schemaName);
                    sb.SetVendorId(vendor);
                    sb.SetReadAccessLevel(AccessLevel.Public);
                    sb.SetWriteAccessLevel(AccessLevel.Public);
                    sb.SetDocumentation(docu);

                    // The field name "values" must match the key that the base class passes to
                    // GetDictionary and SetDictionary.
                    sb.AddMapField("values", typeof(String), typeof(String)).SetDocumentation("Data values");

                    // A failing Finish leaves schema null, which the check below turns into an
                    // InvalidOperationException.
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
