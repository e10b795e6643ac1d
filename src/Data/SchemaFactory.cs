/*
 * Supplies an extensible-storage schema for a GUID, creating it the first time it is asked for.
 * Two GUID and name pairs are declared for callers to pass to GetSchema. If a schema is already
 * registered under the GUID, it is returned as it is. Otherwise a new one is built with public
 * read and write access and a single string-to-string map field named values.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;

namespace RevitPOVPlugIn.Data
{
    public class SchemaFactory
    {
        //Schema values
        public static readonly Guid SchemaId_PFVElementSettings = new Guid("4142A05D-4095-4108-A86A-27180E33A2C8");
        public static readonly String schemaNamePFV = "BelviLix_ElementSettings";
        //End

        //Schema values
        public static readonly Guid SchemaId_PFVMElementSettings = new Guid("AE745470-2DC0-459B-94EE-B525D3CCF2B7");
        public static readonly String schemaNamePFVM = "BelviLix_PFVM_ElementSettings";
        //End



        public static Schema GetSchema(Guid schemaId, String schemaName)
        {
            // A null name throws ArgumentException. The GUID itself is not checked.
            if (schemaName != null)
            {
                // Lookup goes by GUID alone, so an existing schema is returned even if it was
                // built under a different name than schemaName.
                Schema mySchema = Schema.Lookup(schemaId);
                if (mySchema == null)
                {

                    SchemaBuilder builder = new SchemaBuilder(schemaId);

                    // set read and write access.
                    string vendorID = "MAGI";

                    String documentation = schemaName;

                   

                    // allow anyone to read the object.

                    builder.SetSchemaName(schemaName);
                    builder.SetVendorId(vendorID);
                    builder.SetReadAccessLevel(AccessLevel.Public);

                    // allow anyone to write the object.
                    builder.SetWriteAccessLevel(AccessLevel.Public);

                    // set the documentation string. (optional)
                    builder.SetDocumentation(documentation);

                    // All data for an element lives in this one map, with string keys and string
                    // values.
                    FieldBuilder fieldBuilder = builder.AddMapField("values", typeof(String), typeof(String));
                    fieldBuilder.SetDocumentation("Data values");
                    // Any exception from Finish is swallowed and replaced by the
                    // InvalidOperationException below. Callers see one exception type, and the
                    // original message is lost.
                    try
                    {
                        mySchema = builder.Finish();
                    }
                    catch (Exception)
                    {
                        mySchema = null;
                    }

                    if (mySchema == null)
                    {
                        throw new InvalidOperationException("Schema could not be created.");
                    }

                }
                return mySchema;
            }
            else
            {
                throw new ArgumentException("Unknown schema id");
            }


        }
    }
}
