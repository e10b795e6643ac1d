// Stand-in for the CAD host's API (Autodesk.Revit.DB.ExtensibleStorage): plain, in-memory; not the host itself.
// Schemas live in a process-wide registry (Schema.Lookup); entities are copied when stored on and read from elements.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public = 1 }
    /// <summary>
    /// ContainerType has no Array member (Revit's value 1), and SchemaBuilder has no AddArrayField.
    /// Array fields therefore cannot be built here, as they can in Revit.
    /// </summary>
    public enum ContainerType { Simple = 0, Map = 2 }

    public class Field
    {
        internal Field(Schema schema, string name, ContainerType container, Type valueType, Type keyType)
        {
            Schema = schema; FieldName = name; ContainerType = container; ValueType = valueType; KeyType = keyType;
        }
        public Schema Schema { get; }
        public string FieldName { get; }
        public ContainerType ContainerType { get; }
        public Type ValueType { get; }
        public Type KeyType { get; }
        public override string ToString() => FieldName;
    }

    public class Schema
    {
        static readonly Dictionary<Guid, Schema> registry = new Dictionary<Guid, Schema>();
        readonly List<Field> fields = new List<Field>();
        internal Schema(SchemaBuilder b)
        {
            GUID = b.guid; SchemaName = b.name;
            foreach (var f in b.fields) fields.Add(new Field(this, f.name, f.container, f.valueType, f.keyType));
        }
        public Guid GUID { get; }
        public string SchemaName { get; }
        public static Schema Lookup(Guid guid) { lock (registry) return registry.TryGetValue(guid, out Schema s) ? s : null; }
        internal static void Register(Schema s)
        {
            lock (registry)
            {
                if (registry.ContainsKey(s.GUID)) throw new Exceptions.ArgumentException("A schema with the GUID " + s.GUID + " already exists.");
                registry[s.GUID] = s;
            }
        }
        public Field GetField(string fieldName) => fields.FirstOrDefault(f => f.FieldName == fieldName);
        public IList<Field> ListFields() => fields.ToList();
        public override string ToString() => SchemaName + " {" + GUID + "}";
    }

    public class FieldBuilder
    {
        internal string name; internal ContainerType container; internal Type valueType, keyType;
        internal FieldBuilder() { }
        /// <summary>Documentation is not kept (nothing reads it back).</summary>
        public FieldBuilder SetDocumentation(string doc) { return this; }
    }

    public class SchemaBuilder
    {
        /// <summary>
        /// Only these six types are accepted for values and keys, so any other type throws here.
        /// Revit's extensible storage also takes types such as short, float, XYZ, UV and Entity.
        /// </summary>
        static readonly Type[] allowed = { typeof(bool), typeof(int), typeof(double), typeof(ElementId), typeof(Guid), typeof(string) };
        internal Guid guid; internal string name;
        internal readonly List<FieldBuilder> fields = new List<FieldBuilder>();
        bool finished;

        public SchemaBuilder(Guid guid)
        {
            if (guid == Guid.Empty) throw new Exceptions.ArgumentException("The schema GUID is empty.");
            this.guid = guid;
        }
        public SchemaBuilder SetSchemaName(string schemaName)
        {
            if (!ValidName(schemaName)) throw new Exceptions.ArgumentException("The schema name \"" + schemaName + "\" is not valid.");
            name = schemaName; return this;
        }
        // Vendor, access levels and documentation are not kept (nothing reads them back).
        public SchemaBuilder SetVendorId(string vendor) { return this; }
        public SchemaBuilder SetReadAccessLevel(AccessLevel level) { return this; }
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) { return this; }
        public SchemaBuilder SetDocumentation(string doc) { return this; }
        public static bool ValidName(string n) => !string.IsNullOrEmpty(n) && (char.IsLetter(n[0]) || n[0] == '_') && n.All(c => char.IsLetterOrDigit(c) || c == '_');

        FieldBuilder Add(string fieldName, ContainerType c, Type key, Type value)
        {
            if (!ValidName(fieldName)) throw new Exceptions.ArgumentException("The field name \"" + fieldName + "\" is not valid.");
            if (fields.Any(f => f.name == fieldName)) throw new Exceptions.ArgumentException("The field \"" + fieldName + "\" already exists.");
            if (!allowed.Contains(value) || (key != null && !allowed.Contains(key))) throw new Exceptions.ArgumentException("The field type is not supported.");
            var fb = new FieldBuilder { name = fieldName, container = c, keyType = key, valueType = value };
            fields.Add(fb);
            return fb;
        }
        public FieldBuilder AddSimpleField(string fieldName, Type fieldType) => Add(fieldName, ContainerType.Simple, null, fieldType);
        public FieldBuilder AddMapField(string fieldName, Type keyType, Type valueType) => Add(fieldName, ContainerType.Map, keyType, valueType);
        /// <summary>
        /// Double fields need no unit in this stub. Revit's Finish rejects a double field whose
        /// spec is not set, and its Get and Set for such fields take a unit.
        /// </summary>
        public Schema Finish()
        {
            if (string.IsNullOrEmpty(name)) throw new Exceptions.InvalidOperationException("The schema has no name.");
            if (finished) throw new Exceptions.InvalidOperationException("The schema is already finished.");
            var s = new Schema(this);
            Schema.Register(s);
            finished = true;
            return s;
        }
    }

    /// <summary>Field values of one schema. Simple fields hold the value; maps an IDictionary copy.</summary>
    public class Entity
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Entity() { }
        public Entity(Schema schema) { Schema = schema ?? throw new Exceptions.ArgumentNullException("schema"); }
        public Schema Schema { get; }
        public bool IsValid() => Schema != null;

        internal Entity Copy()
        {
            var e = Schema == null ? new Entity() : new Entity(Schema);
            foreach (var kv in values) e.values[kv.Key] = Snapshot.CopyValue(kv.Value);
            return e;
        }

        Field Resolve(Field f)
        {
            if (Schema == null) throw new Exceptions.InvalidOperationException("The entity is not valid.");
            if (f == null) throw new Exceptions.ArgumentNullException("field");
            if (f.Schema != Schema) throw new Exceptions.ArgumentException("The field \"" + f.FieldName + "\" does not belong to the schema of the entity.");
            return f;
        }

        public void Set<FieldType>(Field field, FieldType value)
        {
            Resolve(field);
            object stored;
            switch (field.ContainerType)
            {
                case ContainerType.Map:
                    var dict = value as System.Collections.IDictionary ?? throw new Exceptions.ArgumentException("A map field needs an IDictionary value.");
                    var d = (System.Collections.IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(field.KeyType, field.ValueType));
                    foreach (System.Collections.DictionaryEntry kv in dict) d[kv.Key] = kv.Value;
                    stored = d; break;
                default:
                    if (value != null && !field.ValueType.IsInstanceOfType(value)) throw new Exceptions.ArgumentException("The value type does not match the field \"" + field.FieldName + "\".");
                    stored = value; break;
            }
            values[field.FieldName] = stored;
        }

        /// <summary>An unset simple string field reads as "", other simple fields as default; unset maps as empty.</summary>
        public FieldType Get<FieldType>(Field field)
        {
            Resolve(field);
            if (!values.TryGetValue(field.FieldName, out object v))
            {
                if (field.ContainerType == ContainerType.Map) v = Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(field.KeyType, field.ValueType));
                else if (field.ValueType == typeof(string)) v = string.Empty;
                else if (field.ValueType == typeof(ElementId)) v = ElementId.InvalidElementId;
                else v = field.ValueType.IsValueType ? Activator.CreateInstance(field.ValueType) : null;
            }
            else v = Snapshot.CopyValue(v);
            if (v is FieldType ok) return ok;
            if (v == null) return default(FieldType);
            throw new Exceptions.ArgumentException("The field \"" + field.FieldName + "\" does not hold a " + typeof(FieldType).Name + ".");
        }
    }
}
