using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.ExtStorage;

namespace RevitPOVPlugIn.Data
{
    /// <summary>
    /// Element settings base
    /// </summary>
    public abstract class ElementSettingsBase : ElementStorage
    {
        /// <summary>
        /// Data values map
        /// </summary>
        private Dictionary<String, String> values;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="element">Element</param>
        public ElementSettingsBase(Element element)
            : base(element)
        {
            // The map must exist before ReadData runs, because ReadData fills it from the
            // element's stored data.
            this.values = new Dictionary<String, String>();
            // This is a virtual call from the constructor, so an overriding ReadData runs before
            // the derived constructor body does.
            ReadData();
        }

        /// <summary>
        /// Constructor with the schema the values are stored under
        /// </summary>
        public ElementSettingsBase(Element element, Schema schema)
            : base(element, schema)
        {
            this.values = new Dictionary<String, String>();
            ReadData();
        }

        /// <summary>
        /// The data values
        /// Data those values are not saved until SaveSettings is called!
        /// </summary>
        public IDictionary<string, string> Values { get { return this.values; } }

        /// <summary>
        /// Writes and saves values
        /// Data those values are not saved until SaveSettings is called!
        /// </summary>
        public void SaveSettings()
        {
            // The map must be copied into the storage entity before Save writes that entity to the
            // element.
            WriteData();
            Save(); // write to element
        }

        /// <summary>
        /// Gets value
        /// Data those values are not saved until SaveSettings is called!
        /// </summary>
        /// <param name="name">Value name</param>
        /// <returns>Value, return empty string if value is not set</returns>
        public string GetValue(string name)
        {
            // A null name is treated as the empty key, so lookups never throw for a null name.
            if (name == null) name = String.Empty;
            String val = null;
            // A missing key and a stored null both return an empty string, so callers cannot tell
            // an unset value from one set to empty.
            if (!values.TryGetValue(name, out val) || val == null)
                return String.Empty;
            return val;
        }

        /// <summary>
        /// Sets value
        /// Data those values are not saved until SaveSettings is called!
        /// </summary>
        /// <param name="name">Value name</param>
        /// <param name="value">Value</param>
        public void SetValue(string name, string value)
        {
            if (name == null) name = String.Empty;
            // Nulls are stored as an empty string, so the map never holds a null value.
            if (value == null) value = String.Empty;
            values[name] = value;
        }

        /// <summary>
        /// Reads data from storage
        /// </summary>
        protected virtual void ReadData()
        {
            // Clearing first makes a reread replace unsaved edits rather than merge with them.
            this.values.Clear();
            IDictionary<String, String> dict = GetDictionary("values");
            if (dict != null)
            {
                foreach (KeyValuePair<String, String> pair in dict)
                {
                    this.values.Add(pair.Key, pair.Value);
                }
            }
        }


        /// <summary>
        /// Writes data to storage
        /// </summary>
        protected virtual void WriteData()
        {
            SetDictionary("values", this.values);
        }
    }
}
