/*
 * Stores a project path and a project override value as strings on a Revit element, through
 * ElementSettings with the schema that SchemaFactory returns for its id and name.
 * IsProjectOverride is stored and returned as text, not as a bool.
 */
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.ExtStorage;

namespace RevitPOVPlugIn.Data
{
    public class PFVMProjectSettings : ElementSettings
    {

        public PFVMProjectSettings(Element projectInfo)
            : base(projectInfo, SchemaFactory.GetSchema(
                SchemaFactory.SchemaId_PFVMElementSettings,
                SchemaFactory.schemaNamePFVM))
        { }

        public string ProjectPath
        {
            get { return GetValue("ProjectPath"); }
            set { SetValue("ProjectPath", value); }
        }

        public string IsProjectOverride
        {
            get { return GetValue("IsProjectOverride"); }
            set { SetValue("IsProjectOverride", value); }
        }
    }
}
