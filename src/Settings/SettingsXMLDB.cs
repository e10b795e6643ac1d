using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RevitPOVPlugIn.Settings
{
    [Serializable]
    [XmlRoot("Settings")]
    public class SettingsXMLDB : SerializeXmlBase
    {
        [XmlElement("Language", IsNullable = false)]
        public string Language { get; set; }

        [XmlArray("StatusItems", IsNullable = true)]
        [XmlArrayItem("StatusItem", IsNullable = true)]
        public List<StatusItem> StatusItems { get; set; }

        [XmlArray("Parameters", IsNullable = true)]
        [XmlArrayItem("Parameter", IsNullable = true)]
        public List<ParameterDef> Parameters { get; set; }

        /// <summary>
        /// Does nothing when the list is null. Match by name first; if a parameter with the same
        /// UId exists, it is renamed rather than added, so UIds stay unique.
        /// </summary>
        public void AddParameter(ParameterDef param)
        {
            if (Parameters == null) { return; }

            if (Parameters.Exists(x => (x.Name == param.Name)) == false)
            {
                // check by the guid for the name of existing parameters..
                // make sure that two parameters with EXACTLY the same name don't exist
                int findIndex = Parameters.FindIndex(x => (x.UId == param.UId)); // find by the UID of the parameter
                if (findIndex >= 0)
                {
                    var updatingParam = Parameters[findIndex];
                    updatingParam.Name = param.Name; // update the name.
                    Parameters[findIndex] = updatingParam;
                    return; // don't add
                }

                Parameters.Add(param);
            }
        }
    }
}
