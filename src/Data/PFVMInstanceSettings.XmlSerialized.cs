using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace RevitPOVPlugIn.Data
{
    /// <summary>
    /// Stores the default settings for the Revit Family solution
    /// </summary>
    public class PFVMInstanceSettings
    {
#if (!V2023)
        private Document m_doc;
#else
        [NonSerialized]
        private Document m_doc;
#endif
        private int m_id;
        private Guid m_guidValue;

        [XmlElement]
        public XyzObject PFVLocation { get; set; }

        [XmlElement]
        public XyzObject PFVDirection { get; set; }

        [XmlElement]
        public XyzObject PFVFrontDirection { get; set; }

        [XmlElement]
        public XyzObject VoidLocation { get; set; }

        [XmlElement]
        public XyzObject VoidDirection { get; set; }

        [XmlElement]
        public XyzObject VoidFrontDirection { get; set; }

        #region PFV XYZ StorageType.List

        [XmlIgnore]
        public XYZ PFVXYZLocation
        {
            get
            {
                return new XYZ(PFVLocation.X, PFVLocation.Y, PFVLocation.Z);
            }
            set
            {
                PFVLocation = new XyzObject(value);
            }
        }

        [XmlIgnore]
        public XYZ PFVXYZDirection
        {
            get
            {
                return new XYZ(PFVDirection.X, PFVDirection.Y, PFVDirection.Z);
            }
            set
            {
                PFVDirection = new XyzObject(value);
            }
        }

        [XmlIgnore]
        public XYZ PFVXYZFrontDirection
        {
            get
            {
                return new XYZ(PFVFrontDirection.X, PFVFrontDirection.Y, PFVFrontDirection.Z);
            }
            set
            {
                PFVFrontDirection = new XyzObject(value);
            }
        }
        #endregion

        #region Void XYZ StorageType.List

        [XmlIgnore]
        public XYZ VoidXYZLocation
        {
            get
            {
                return new XYZ(VoidLocation.X, VoidLocation.Y, VoidLocation.Z);
            }
            set
            {
                VoidLocation = new XyzObject(value);
            }
        }

        /// <summary>
        /// Direction of pass-through floor or ceiling
        /// </summary>
        [XmlIgnore]
        public XYZ VoidXYZDirection
        {
            get
            {
                return new XYZ(VoidDirection.X, VoidDirection.Y, VoidDirection.Z);
            }
            set
            {
                VoidDirection = new XyzObject(value);
            }
        }

        [XmlIgnore]
        public XYZ VoidXYZFrontDirection
        {
            get
            {
                return new XYZ(VoidFrontDirection.X, VoidFrontDirection.Y, VoidFrontDirection.Z);
            }
            set
            {
                VoidFrontDirection = new XyzObject(value);
            }
        }
        #endregion
        /// <summary>
        /// For the XML serializer, which reads the settings back into a new object.
        /// </summary>
        public PFVMInstanceSettings() { }
        public PFVMInstanceSettings(Element elem)
        {
            m_id = (int)elem.Id.Value;
            m_doc = elem.Document;
            m_guidValue = CPovSettings.POVInstanceSchemaGuid;
        }
        /// <summary>
        /// Default constructor for the Revit Settings object
        /// Uses the POVSchemaGuid value to read the settings attached with extensible storage
        /// </summary>
        /// <param name="instanceId">ElementId</param>
        /// <param name="document">Revit Document</param>
        public PFVMInstanceSettings(ElementId instanceId, Document document)
        {
            m_id = (int)instanceId.Value;
            m_doc = document;
            m_guidValue = CPovSettings.POVInstanceSchemaGuid;
        }

        /// <summary>
        /// constructor for the Revit Settings object
        /// Uses the xSchema value to read the settings attached with extensible storage
        /// </summary>
        /// <param name="instanceId">ElementId</param>
        /// <param name="document">Revit Document</param>
        /// <param name="xSchema">Schema Guid</param>
        public PFVMInstanceSettings(ElementId instanceId, Document document, Guid xSchema)
        {
            m_id = (int)instanceId.Value;
            m_doc = document;
            m_guidValue = xSchema;
        }

        /// <summary>
        /// Read all the settings parameters from the family instance
        /// </summary>
        public bool ReadSettings()
        {
            Element thisElement = m_doc.GetElement(new ElementId(m_id));
            byte[] settingsbytes = Utils.ExtensibleStorageUtils.readDataFromInstance(thisElement, m_guidValue,
                CPovSettings.POVInstanceFieldName) as byte[];
            if (settingsbytes != null)
            {
                using (Stream stream = new MemoryStream(settingsbytes))
                {
                    var formatter = new XmlSerializer(typeof(PFVMInstanceSettings));
                    XmlReader reader = XmlReader.Create(stream);
                    PFVMInstanceSettings clone = (PFVMInstanceSettings)formatter.Deserialize(reader);

                    PFVLocation = clone.PFVLocation;
                    PFVDirection = clone.PFVDirection;
                    PFVFrontDirection = clone.PFVFrontDirection;

                    VoidLocation = clone.VoidLocation;
                    VoidDirection = clone.VoidDirection;
                    VoidFrontDirection = clone.VoidFrontDirection;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Save all the settings in the extensible Storage
        /// </summary>
        /// <returns></returns>
        public bool SaveSettings()
        {
            byte[] allsettingsinxml = null;
            using (MemoryStream ms = new MemoryStream())
            {
                var formatter = new XmlSerializer(typeof(PFVMInstanceSettings));
                formatter.Serialize(ms, this);
                allsettingsinxml = ms.ToArray();
            }
            Element thisElement = m_doc.GetElement(new ElementId(m_id));
            return Utils.ExtensibleStorageUtils.storeDataInInstance(thisElement, m_guidValue,
                CPovSettings.POVInstanceFieldName, allsettingsinxml);
        }

        public bool IsSchemaPresent()
        {
            return Utils.ExtensibleStorageUtils.isSchemaPresent(m_doc, m_guidValue, CPovSettings.POVInstanceFieldName);
        }
    }
}
