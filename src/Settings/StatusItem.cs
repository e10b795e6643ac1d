/*
 * Holds one status entry as XML attributes of a StatusItem element: an id, a text value and an
 * optional lock text. The Obsolete error attribute stops code from calling the parameterless
 * constructor.
 */
using System;
using System.Xml.Serialization;

namespace RevitPOVPlugIn.Settings
{
    [Serializable]
    [XmlType("StatusItem")]
    public class StatusItem
    {
        [XmlAttribute("Id")]
        public int Id { get; set; }

        [XmlAttribute("Value")]
        public string Value { get; set; }

        [XmlAttribute("Lock")]
        public string Lock { get; set; }

        [Obsolete("For XML Serialization Only", true)]
        private StatusItem() { }
        public StatusItem(int id, string value)
        {
            Id = id;
            Value = value;
        }
    }
}
