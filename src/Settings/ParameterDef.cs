using System;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;

namespace RevitPOVPlugIn.Settings
{
    /// <summary>
    /// One parameter entry in the settings XML; StorageType and IsReadOnly are not saved and must
    /// be set after loading.
    /// </summary>
    [Serializable]
    [XmlType("Parameter")]
    public class ParameterDef
    {
        #region Properties

        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Id of ParameterType - ParameterInformation
        /// </summary>
        [XmlAttribute("TypeId")]
        public Int64 Id { get; set; }

        /// <summary>
        /// storage type for the type Id
        /// converted from parameter API e.StorageType
        /// </summary>
        [XmlIgnore]
        public int StorageType { get; set; } // StorageType

        [XmlAttribute("UId")]
        public string UId { get; set; }

        [XmlAttribute("Visible")]
        public string Visible { get; set; }

        /// <summary>
        /// Will be determined by a protected list in the code
        /// </summary>
        [XmlIgnore]
        public bool IsReadOnly { get; set; }
        #endregion

        /// <summary>
        /// Only the exact case-sensitive text "Yes" counts as visible.
        /// </summary>
        public bool IsVisible()
        {
            if (string.IsNullOrEmpty(Visible))
            {
                return false;
            }

            if (string.Equals(Visible, "Yes"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Strings are editable unless flagged read-only; doubles only when on the fixed list, by
        /// name or by UId, so other doubles such as counts stay locked.
        /// </summary>
        public bool IsEditable()
        {
            if (string.IsNullOrEmpty(Name))
            {
                return false;
            }

            // NOTE that read only flag is not available in existing version of
            // API, so in this version it is determind from a protected list in
            // the code
            if (IsReadOnly)
            {
                return false;
            }

            if (StorageType == (int)Autodesk.Revit.DB.StorageType.String) // editable strings
            {
                return true;
            }
            else if (StorageType == (int)Autodesk.Revit.DB.StorageType.Double) // editable doubles
            {
                //
                // hard coded list of editable double type parameters
                //
                if (Name == "magi_length_instance" ||
                    UId == "521ea72f-ef4c-4b7a-a6ba-9af0f37455ee")
                {
                    return true;
                }
                else if (Name == "magi_width_instance" ||
                        (UId == "d6f7a489-4b1d-4d79-b432-efb84d24cfd6"))
                {
                    return true;
                }
                else if (Name == "magi_height_instance" ||
                         (UId == "f1a59a56-9530-48a2-85ac-8ac2a7a4837a"))
                {
                    return true;
                }
                else if (Name == "magi_additional_length")
                {
                    return true;
                }
                else if (Name == "MC Element Additional Length Instance" ||
                        (UId == "19ad0510-a310-4dd7-aa6d-76f7e684e3ba"))
                {
                    return true;
                }
                else if (Name == "magi_radius_instance" ||
                         (UId == "81f3f0a9-870f-40b4-bcc0-433a2db576cc"))
                {
                    return true;
                }

            }

            return false;
        }

        [Obsolete("For XML Serialization Only", true)]
        public ParameterDef()
        {

        }

        public ParameterDef(string name, string uid, string visible, Int64 id)
        {
            Name = name;
            UId = uid;
            Id = id;
            Visible = visible;
        }
    }
}
