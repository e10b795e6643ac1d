// Stand-in for the CAD host's API (Autodesk.Revit.DB ids and enums): plain, in-memory; not the host itself.
using System;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(long id) { Value = id; }
        public ElementId(BuiltInCategory category) { Value = (long)category; }
        public static ElementId InvalidElementId { get; } = new ElementId(-1L);
        public long Value { get; }
        public bool Equals(ElementId other) => !(other is null) && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    /// <summary>
    /// Holds only a few of Revit's categories; the real enum has many more, which exist here only
    /// as unnamed long values.
    /// </summary>
    public enum BuiltInCategory : long
    {
        INVALID = -1,
        OST_Walls = -2000011,
        OST_Floors = -2000032,
        OST_Roofs = -2000035,
        OST_Ceilings = -2000038,
        OST_GenericModel = -2000151,
        OST_Levels = -2000240,
        OST_Views = -2000279,
        OST_ProjectInformation = -2003101,
        OST_CameraSketch = -2000530,
        OST_MechanicalEquipment = -2001140,
        OST_StructuralFoundation = -2001300,
        OST_StructuralFraming = -2001320,
        OST_StructuralFramingSystem = -2001327,
        OST_StructuralColumns = -2001330,
        OST_StructuralTruss = -2001336,
        OST_RvtLinks = -2001352,
    }

    /// <summary>
    /// Likewise holds only a few of Revit's built-in parameters.
    /// </summary>
    public enum BuiltInParameter : long
    {
        INVALID = -1,
        ALL_MODEL_INSTANCE_COMMENTS = -1010106,
        ALL_MODEL_MARK = -1001203,
        ALL_MODEL_TYPE_NAME = -1002002,
        FAMILY_LEVEL_PARAM = -1001352,
        IFC_GUID = -1019000,
    }

    public enum StorageType { None = 0, Integer = 1, Double = 2, String = 3, ElementId = 4 }

    public enum ViewType { FloorPlan = 1, ThreeD = 4, Schedule = 5, ProjectBrowser = 7, SystemBrowser = 12, Internal = 214 }
    public enum ViewDetailLevel { Medium = 2, Fine = 3 }
    public enum ViewDuplicateOption { Duplicate = 0 }
    public enum CheckoutStatus { OwnedByCurrentUser = 0, OwnedByOtherUser = 1, NotOwned = 2 }
    public enum FamilySource { Family }
    public enum TransactionStatus { Uninitialized = 0, Started = 1, RolledBack = 2, Committed = 3 }
    public enum FailureSeverity { None = 0, Warning = 1, Error = 2 }
    public enum FailureProcessingResult { Continue = 0, ProceedWithRollBack = 1 }
    public enum BooleanOperationsType { Intersect = 2 }

    public class WorksetId : IEquatable<WorksetId>
    {
        public WorksetId(int id) { IntegerValue = id; }
        public static WorksetId InvalidWorksetId { get; } = new WorksetId(-1);
        public int IntegerValue { get; }
        public bool Equals(WorksetId other) => !(other is null) && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as WorksetId);
        public override int GetHashCode() => IntegerValue;
        public override string ToString() => IntegerValue.ToString();
        public static bool operator ==(WorksetId a, WorksetId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(WorksetId a, WorksetId b) => !(a == b);
    }

    /// <summary>Only passed to OverrideGraphicSettings, which does not keep it.</summary>
    public class Color
    {
        /// <summary>
        /// The three bytes are dropped, whereas Revit's Color keeps them and reads them back
        /// through Red, Green and Blue, which this stub lacks.
        /// </summary>
        public Color(byte red, byte green, byte blue) { }
    }

    /// <summary>View.SetElementOverrides does not keep overrides (nothing reads them back), so the colours are not kept either.</summary>
    public class OverrideGraphicSettings
    {
        public OverrideGraphicSettings SetProjectionLineColor(Color color) { return this; }
        public OverrideGraphicSettings SetSurfaceForegroundPatternColor(Color color) { return this; }
    }
}
