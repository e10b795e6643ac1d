// Replacement for the maker's helper library (Welvidor.RevitAPI.ExtStorage), written from the add-in's calls.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Welvidor.RevitAPI.ExtStorage
{
    // Inside Welvidor.RevitAPI.* the bare name "Element" is the namespace Welvidor.RevitAPI.Element.
    using DBElement = Autodesk.Revit.DB.Element;

    /// <summary>
    /// String maps kept on one element through extensible storage. The derived class supplies the
    /// schema (<see cref="Schema"/>, built on demand by <see cref="CreateSchema"/>). Maps set with
    /// <see cref="SetDictionary"/> are held in a pending entity until <see cref="Save"/> writes it
    /// to the element; the caller holds the open transaction for that.
    /// </summary>
    public abstract class ElementStorage
    {
        private readonly DBElement m_element;
        private Entity m_pending;

        protected ElementStorage(DBElement element)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            m_element = element;
        }

        /// <summary>Binds to the element with a schema chosen by the caller (see GivenSchema).</summary>
        protected ElementStorage(DBElement element, Schema schema)
            : this(element)
        {
            GivenSchema = schema;
        }

        /// <summary>The schema passed to the constructor, null when none was.</summary>
        protected Schema GivenSchema { get; private set; }

        /// <summary>The schema whose fields are read and written.</summary>
        public abstract Schema Schema { get; set; }

        /// <summary>Builds or looks up the schema; called by the derived Schema getter.</summary>
        protected abstract void CreateSchema();

        /// <summary>
        /// The map stored in field <paramref name="fieldName"/>: from the pending entity when a
        /// map was set and not saved yet, else from the element. Null when the element has no
        /// entity of the schema, the schema has no such field, or the map is empty.
        /// </summary>
        public IDictionary<string, string> GetDictionary(string fieldName)
        {
            Schema schema = Schema;
            if (schema == null || fieldName == null) return null;
            Field field = schema.GetField(fieldName);
            if (field == null) return null;

            Entity entity = m_pending ?? StoredEntity(schema);
            if (entity == null) return null;

            IDictionary<string, string> map = entity.Get<IDictionary<string, string>>(field);
            if (map == null || map.Count == 0) return null;
            return new Dictionary<string, string>(map);
        }

        /// <summary>
        /// Puts a copy of <paramref name="map"/> into field <paramref name="fieldName"/> of the
        /// pending entity (started from the element's stored entity, so other fields are kept).
        /// Nothing reaches the element before <see cref="Save"/>.
        /// </summary>
        public void SetDictionary(string fieldName, IDictionary<string, string> map)
        {
            Schema schema = Schema;
            if (schema == null) throw new InvalidOperationException("No schema for the element storage.");
            if (fieldName == null) throw new ArgumentNullException(nameof(fieldName));
            Field field = schema.GetField(fieldName);
            if (field == null)
                throw new ArgumentException("Schema '" + schema.SchemaName + "' has no field '" + fieldName + "'.", nameof(fieldName));

            if (m_pending == null)
            {
                m_pending = StoredEntity(schema) ?? new Entity(schema);
            }
            IDictionary<string, string> copy = map == null
                ? new Dictionary<string, string>()
                : new Dictionary<string, string>(map);
            m_pending.Set<IDictionary<string, string>>(field, copy);
        }

        /// <summary>Writes the pending entity to the element; nothing when no map was set.</summary>
        public void Save()
        {
            if (m_pending == null) return;
            m_element.SetEntity(m_pending);
            m_pending = null;
        }

        /// <summary>The element's entity of <paramref name="schema"/>, or null when it has none.</summary>
        private Entity StoredEntity(Schema schema)
        {
            Entity entity = m_element.GetEntity(schema);
            if (entity == null || !entity.IsValid()) return null;
            return entity;
        }
    }
}
