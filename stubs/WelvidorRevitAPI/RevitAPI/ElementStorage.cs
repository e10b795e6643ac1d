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
        /// entity of the schema.
        /// </summary>
        public IDictionary<string, string> GetDictionary(string fieldName)
        {
            return (m_pending ?? StoredEntity())?.Get<IDictionary<string, string>>(Schema.GetField(fieldName));
        }

        /// <summary>
        /// Puts <paramref name="map"/> into field <paramref name="fieldName"/> of the pending
        /// entity (started from the element's stored entity, so other fields are kept). Nothing
        /// reaches the element before <see cref="Save"/>.
        /// </summary>
        public void SetDictionary(string fieldName, IDictionary<string, string> map)
        {
            m_pending = m_pending ?? StoredEntity() ?? new Entity(Schema);
            m_pending.Set<IDictionary<string, string>>(Schema.GetField(fieldName), map);
        }

        /// <summary>Writes the pending entity to the element; nothing when no map was set.</summary>
        public void Save()
        {
            if (m_pending == null) return;
            m_element.SetEntity(m_pending);
            m_pending = null;
        }

        /// <summary>The element's entity of the schema, or null when it has none.</summary>
        private Entity StoredEntity()
        {
            Entity entity = m_element.GetEntity(Schema);
            return entity.IsValid() ? entity : null;
        }
    }
}
