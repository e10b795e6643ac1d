// Stand-in for the CAD host's API (Autodesk.Revit.DB parameters and units): plain, in-memory; not the host itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Autodesk.Revit.DB
{
    public class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId() : this(string.Empty) { }
        public ForgeTypeId(string typeId) { TypeId = typeId ?? string.Empty; }
        public string TypeId { get; }
        public bool Empty() => TypeId.Length == 0;
        public bool Equals(ForgeTypeId other) => !(other is null) && other.TypeId == TypeId;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => TypeId.GetHashCode();
        public override string ToString() => TypeId;
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId General { get; } = new ForgeTypeId("autodesk.unit.unit:general-1.0.1");
        public static ForgeTypeId Millimeters { get; } = new ForgeTypeId("autodesk.unit.unit:millimeters-1.0.1");
        public static ForgeTypeId Degrees { get; } = new ForgeTypeId("autodesk.unit.unit:degrees-1.0.1");
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Length { get; } = new ForgeTypeId("autodesk.spec.aec:length-2.0.0");
        public static ForgeTypeId Angle { get; } = new ForgeTypeId("autodesk.spec.aec:angle-2.0.0");
        public static ForgeTypeId Number { get; } = new ForgeTypeId("autodesk.spec.aec:number-2.0.0");
        public static class Boolean { public static ForgeTypeId YesNo { get; } = new ForgeTypeId("autodesk.spec:spec.bool-1.0.0"); }
        public static class String { public static ForgeTypeId Text { get; } = new ForgeTypeId("autodesk.spec:spec.string-2.0.0"); }
        public static class Int { public static ForgeTypeId Integer { get; } = new ForgeTypeId("autodesk.spec:spec.int64-2.0.0"); }
        public static class Reference
        {
            public static ForgeTypeId Image { get; } = new ForgeTypeId("autodesk.spec:spec.reference.image-1.0.0");
        }
    }

    public static class GroupTypeId
    {
        public static ForgeTypeId Other { get; } = new ForgeTypeId(string.Empty);
        public static ForgeTypeId Constraints { get; } = new ForgeTypeId("autodesk.parameter.group:constraints-1.0.0");
        public static ForgeTypeId IdentityData { get; } = new ForgeTypeId("autodesk.parameter.group:identityData-1.0.0");
        public static ForgeTypeId Ifc { get; } = new ForgeTypeId("autodesk.parameter.group:ifcParameters-1.0.0");
    }

    public static class UnitUtils
    {
        // Internal units: feet, radians.
        static readonly Dictionary<string, double> perInternal = new Dictionary<string, double>
        {
            { UnitTypeId.Millimeters.TypeId, 304.8 }, { UnitTypeId.Degrees.TypeId, 180.0 / Math.PI }, { UnitTypeId.General.TypeId, 1.0 },
        };
        /// <summary>
        /// Only millimetres, degrees and general are known, so any other unit throws
        /// ArgumentException here, though Revit converts many more, such as metres or feet.
        /// </summary>
        static double Factor(ForgeTypeId unit)
        {
            if (unit is null || !perInternal.TryGetValue(unit.TypeId, out double f))
                throw new Exceptions.ArgumentException("The unit \"" + unit + "\" is not a valid unit.");
            return f;
        }
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value * Factor(unitTypeId);
        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value / Factor(unitTypeId);
    }

    public static class LabelUtils
    {
        /// <summary>Readable label from the id's name part, e.g. "...group:identityData-1.0.0" → "Identity Data".</summary>
        public static string GetLabelForGroup(ForgeTypeId groupTypeId)
        {
            if (groupTypeId is null || groupTypeId.Empty()) return "Other";
            // Revit looks the label up in its own localized tables, but this stub builds it from
            // the id text. So ifcParameters-1.0.0 is cut to ifcParameters and shown as Ifc
            // Parameters, where Revit shows IFC Parameters.
            string s = groupTypeId.TypeId;
            int colon = s.LastIndexOf(':'); if (colon >= 0) s = s.Substring(colon + 1);
            int dash = s.LastIndexOf('-'); if (dash > 0) s = s.Substring(0, dash);
            int dot = s.LastIndexOf('.'); if (dot >= 0) s = s.Substring(dot + 1);
            return Words(s);
        }
        /// <summary>Camel case as words: "identityData" → "Identity Data" (first letter raised, a space before each capital after a small letter).</summary>
        internal static string Words(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (i > 0 && char.IsUpper(s[i]) && char.IsLower(s[i - 1])) sb.Append(' ');
                sb.Append(i == 0 ? char.ToUpperInvariant(s[i]) : s[i]);
            }
            return sb.ToString();
        }
    }

    public class Definition
    {
        internal Definition(string name, ForgeTypeId dataType, ForgeTypeId groupTypeId)
        {
            Name = name; dataType_ = dataType; group_ = groupTypeId ?? GroupTypeId.Other;
        }
        readonly ForgeTypeId dataType_, group_;
        public string Name { get; }
        public ForgeTypeId GetDataType() => dataType_;
        public ForgeTypeId GetGroupTypeId() => group_;
    }

    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, ForgeTypeId dataType, ForgeTypeId group, BuiltInParameter bip, bool visible)
            : base(name, dataType, group) { BuiltInParameter = bip; Visible = visible; }
        public BuiltInParameter BuiltInParameter { get; }
        public bool Visible { get; }
    }

    /// <summary>
    /// A parameter: value of one storage type. Built through Element.AddParameter (construction API);
    /// Set* needs an open transaction and returns false when read-only or of another storage type.
    /// </summary>
    public class Parameter
    {
        object value;
        readonly Guid guid;
        readonly ForgeTypeId unit;

        internal Parameter(Element owner, string name, StorageType storageType, object initial, Guid sharedGuid,
            BuiltInParameter bip, bool readOnly, ForgeTypeId spec, ForgeTypeId unitTypeId, ForgeTypeId group, bool visible)
        {
            Element = owner; StorageType = storageType; guid = sharedGuid; IsReadOnly = readOnly;
            if (spec is null) spec = storageType == StorageType.Double ? SpecTypeId.Length
                : storageType == StorageType.String ? SpecTypeId.String.Text
                : storageType == StorageType.Integer ? SpecTypeId.Int.Integer : new ForgeTypeId();
            unit = unitTypeId ?? (spec == SpecTypeId.Length ? UnitTypeId.Millimeters : spec == SpecTypeId.Angle ? UnitTypeId.Degrees : null);
            Definition = new InternalDefinition(name, spec, group, bip, visible);
            value = Coerce(storageType, initial);
        }

        internal Parameter CopyFor(Element owner)
        {
            var d = (InternalDefinition)Definition;
            return new Parameter(owner, d.Name, StorageType, value, guid, d.BuiltInParameter, IsReadOnly, d.GetDataType(), unit, d.GetGroupTypeId(), d.Visible);
        }

        static object Coerce(StorageType st, object v)
        {
            switch (st)
            {
                case StorageType.String: return v?.ToString();
                case StorageType.Double: return v == null ? 0.0 : Convert.ToDouble(v, CultureInfo.InvariantCulture);
                case StorageType.Integer: return v == null ? 0 : v is bool b ? (b ? 1 : 0) : Convert.ToInt32(v, CultureInfo.InvariantCulture);
                case StorageType.ElementId: return v as ElementId ?? (v == null ? ElementId.InvalidElementId : new ElementId(Convert.ToInt64(v, CultureInfo.InvariantCulture)));
                default: return null;
            }
        }

        public Definition Definition { get; }
        public Element Element { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly { get; internal set; }
        public bool IsShared => guid != Guid.Empty;
        public Guid GUID
        {
            get
            {
                if (!IsShared) throw new Exceptions.InvalidOperationException("The parameter is not a shared parameter.");
                return guid;
            }
        }
        public ForgeTypeId GetUnitTypeId()
        {
            if (StorageType != StorageType.Double || unit is null)
                throw new Exceptions.InvalidOperationException("The parameter does not have a unit.");
            return unit;
        }

        public string AsString() => StorageType == StorageType.String ? (string)value : null;
        public double AsDouble() => StorageType == StorageType.Double ? (double)value : 0.0;
        public int AsInteger() => StorageType == StorageType.Integer ? (int)value : 0;
        public ElementId AsElementId() => StorageType == StorageType.ElementId ? (ElementId)value : ElementId.InvalidElementId;

        /// <summary>Length doubles as millimetres ("1200 mm"), Yes/No integers as Yes/No, ids as the element's name.</summary>
        public string AsValueString()
        {
            var inv = CultureInfo.InvariantCulture;
            switch (StorageType)
            {
                case StorageType.String: return (string)value;
                case StorageType.Integer:
                    if (Definition.GetDataType() == SpecTypeId.Boolean.YesNo) return (int)value != 0 ? "Yes" : "No";
                    return ((int)value).ToString(inv);
                case StorageType.Double:
                    // Revit formats the value with the document's unit settings. This stub uses
                    // the parameter's own unit with fixed patterns, one decimal for millimetres
                    // and up to three otherwise, whatever the project units.
                    double d = (double)value;
                    if (unit is null) return Math.Round(d, 6).ToString("0.###", inv);
                    double shown = UnitUtils.ConvertFromInternalUnits(d, unit);
                    string sym = unit == UnitTypeId.Millimeters ? " mm" : unit == UnitTypeId.Degrees ? "°" : "";
                    string fmt = unit == UnitTypeId.Millimeters ? "0.#" : "0.###";
                    return Math.Round(shown, 6).ToString(fmt, inv) + sym;
                case StorageType.ElementId:
                    var id = (ElementId)value;
                    if (id == ElementId.InvalidElementId) return null;
                    var e = Element?.Document?.GetElement(id);
                    return e != null ? e.Name : id.ToString();
                default: return null;
            }
        }

        bool CanSet(StorageType st)
        {
            Element?.Document?.EnsureModifiable(Element);
            return !IsReadOnly && StorageType == st;
        }
        public bool Set(string v) { if (!CanSet(StorageType.String)) return false; value = v; return true; }
        public bool Set(double v) { if (!CanSet(StorageType.Double)) return false; value = v; return true; }
        /// <summary>
        /// Revit also offers Set(ElementId) and SetValueString; this stub has neither, so ElementId
        /// values change only through SetInitialValue.
        /// </summary>
        public bool Set(int v) { if (!CanSet(StorageType.Integer)) return false; value = v; return true; }

        /// <summary>Construction API: set the value without a transaction and regardless of read-only.</summary>
        public void SetInitialValue(object v) { value = Coerce(StorageType, v); }
        public override string ToString() => Definition.Name + "=" + (AsValueString() ?? "");
    }

    /// <summary>
    /// Only enumeration is offered; Revit's ParameterSet also has Size, IsEmpty, Contains, Insert
    /// and Erase.
    /// </summary>
    public class ParameterSet : IEnumerable<Parameter>, IEnumerable
    {
        readonly List<Parameter> items;
        internal ParameterSet(IEnumerable<Parameter> parameters) { items = parameters.ToList(); }
        public IEnumerator<Parameter> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
