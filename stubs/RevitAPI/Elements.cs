// Stand-in for the CAD host's API (Autodesk.Revit.DB elements): plain, in-memory; not the host itself.
// Construction API (no transaction needed): Element.AddParameter / SetIfcGuid / SetOwner / SetWorkset,
// FamilySymbol.AddInstanceParameter, FamilyInstance.SetMirrored;
// elements themselves are made through Document.Add* (see Document.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class Element
    {
        internal List<Parameter> parameters = new List<Parameter>();
        internal Dictionary<Guid, Entity> entities = new Dictionary<Guid, Entity>();
        internal bool deleted;
        internal string name = string.Empty;
        internal ElementId typeId = ElementId.InvalidElementId;
        internal ElementId levelId = ElementId.InvalidElementId;
        internal WorksetId worksetId = WorksetId.InvalidWorksetId;
        internal string owner;
        internal Category category;

        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public string UniqueId { get; internal set; }
        public Document Document { get; internal set; }
        public virtual string Name
        {
            get => name;
            set { Document?.EnsureModifiable(this); name = value ?? string.Empty; }
        }
        public Category Category => category;
        public ElementId LevelId => levelId;
        public WorksetId WorksetId => worksetId;
        public bool IsValidObject => Document != null && !deleted;
        public virtual Location Location => null;
        public ParameterSet Parameters => new ParameterSet(parameters);
        public ElementId GetTypeId() => typeId;

        public Parameter LookupParameter(string name) => parameters.FirstOrDefault(p => p.Definition.Name == name);
        public Parameter get_Parameter(Guid guid) => parameters.FirstOrDefault(p => p.IsShared && p.GUID == guid);
        public Parameter get_Parameter(BuiltInParameter bip) =>
            bip == BuiltInParameter.INVALID ? null : parameters.FirstOrDefault(p => ((InternalDefinition)p.Definition).BuiltInParameter == bip);

        public GeometryElement get_Geometry(Options options)
        {
            var objects = BuildGeometry();
            return objects == null ? null : new GeometryElement(objects, true);
        }
        /// <summary>World-aligned box of the element's geometry; null for elements without geometry.</summary>
        public BoundingBoxXYZ get_BoundingBox(View view)
        {
            var objects = BuildGeometry();
            return objects == null ? null : BoundingBoxXYZ.Around(objects.SelectMany(o => o.WorldPoints()));
        }
        internal virtual List<GeometryObject> BuildGeometry() => null;

        /// <summary>A copy of the stored entity of the schema, or an invalid entity (Schema null) when none is stored.</summary>
        public Entity GetEntity(Schema schema)
        {
            if (schema == null) throw new Exceptions.ArgumentNullException("schema");
            return entities.TryGetValue(schema.GUID, out Entity e) ? e.Copy() : new Entity();
        }
        public void SetEntity(Entity entity)
        {
            if (entity == null || !entity.IsValid()) throw new Exceptions.ArgumentException("The entity is not valid.");
            Document?.EnsureModifiable(this);
            entities[entity.Schema.GUID] = entity.Copy();
        }
        public IList<Guid> GetEntitySchemaGuids() => entities.Keys.ToList();

        // ---- construction API (no transaction needed) ----
        /// <summary>Adds (or replaces by name) a parameter. value: string, double (internal units: feet), int/bool, ElementId or long.</summary>
        public Parameter AddParameter(string name, StorageType storageType, object value, Guid? sharedGuid = null,
            BuiltInParameter builtIn = BuiltInParameter.INVALID, bool readOnly = false,
            ForgeTypeId spec = null, ForgeTypeId unit = null, ForgeTypeId group = null, bool visible = true)
        {
            return Upsert(parameters, new Parameter(this, name, storageType, value, sharedGuid ?? Guid.Empty, builtIn, readOnly, spec, unit, group, visible));
        }
        /// <summary>Replaces the parameter of the same name in the list, or adds it.</summary>
        internal static Parameter Upsert(List<Parameter> list, Parameter p)
        {
            int i = list.FindIndex(x => x.Definition.Name == p.Definition.Name);
            if (i >= 0) list[i] = p; else list.Add(p);
            return p;
        }
        /// <summary>Sets the IFC GUID built-in parameter ("IfcGUID", string).</summary>
        public Parameter SetIfcGuid(string ifcGuid) =>
            AddParameter("IfcGUID", StorageType.String, ifcGuid, builtIn: BuiltInParameter.IFC_GUID, group: GroupTypeId.Ifc);
        /// <summary>Owner user name for worksharing (null/empty = not owned).</summary>
        public string Owner { get => owner; set => owner = value; }
        public void SetWorkset(WorksetId id) { worksetId = id ?? WorksetId.InvalidWorksetId; }
        public void SetLevel(Level level) { levelId = level?.Id ?? ElementId.InvalidElementId; }
        public override string ToString() => GetType().Name + " " + Id + " \"" + Name + "\"";
    }

    public class Category
    {
        internal Category(BuiltInCategory bic, string name) { Id = new ElementId(bic); Name = name; }
        public ElementId Id { get; }
        public string Name { get; }
        public static Category GetCategory(Document doc, ElementId id) =>
            Enum.IsDefined(typeof(BuiltInCategory), id.Value) ? doc.Settings.Categories.get_Item((BuiltInCategory)id.Value) : null;
        public override string ToString() => Name;
    }

    public class Categories
    {
        readonly Dictionary<BuiltInCategory, Category> items = new Dictionary<BuiltInCategory, Category>();
        internal Categories() { }
        /// <summary>The category of the enum value; made on first use with a name read from the enum ("OST_GenericModel" → "Generic Model").</summary>
        public Category get_Item(BuiltInCategory bic)
        {
            if (bic == BuiltInCategory.INVALID) return null;
            var s = bic.ToString();
            if (!items.TryGetValue(bic, out Category c)) items[bic] = c = new Category(bic, LabelUtils.Words(s.StartsWith("OST_") ? s.Substring(4) : s));
            return c;
        }
    }

    public class Settings
    {
        internal Settings() { }
        public Categories Categories { get; } = new Categories();
    }

    public class ProjectInfo : Element { }

    /// <summary>An element with a box shape (min/max in feet): walls, floors, ceilings, roofs, framing, ...</summary>
    public class HostObject : Element
    {
        internal XYZ min, max;
        public XYZ BoxMin => min;
        public XYZ BoxMax => max;
        /// <summary>Construction API: replace the box.</summary>
        public void SetBox(XYZ boxMin, XYZ boxMax)
        {
            min = new XYZ(Math.Min(boxMin.X, boxMax.X), Math.Min(boxMin.Y, boxMax.Y), Math.Min(boxMin.Z, boxMax.Z));
            max = new XYZ(Math.Max(boxMin.X, boxMax.X), Math.Max(boxMin.Y, boxMax.Y), Math.Max(boxMin.Z, boxMax.Z));
        }
        internal override List<GeometryObject> BuildGeometry() => min == null ? null : new List<GeometryObject> { new Solid(min, max, Transform.Identity, this) };
    }
    public class Wall : HostObject { }
    public class Floor : HostObject { }
    public class Ceiling : HostObject { }
    public class RoofBase : HostObject { }
    public class SpatialElement : Element { }

    public class Level : Element
    {
        internal double elevation;
        public double Elevation => elevation;
    }

    public class ElementType : Element
    {
        public string FamilyName => (this as FamilySymbol)?.Family?.Name ?? string.Empty;
        /// <summary>A blank bitmap of the requested size.</summary>
        public System.Drawing.Bitmap GetPreviewImage(System.Drawing.Size size) =>
            size.Width <= 0 || size.Height <= 0 ? null : new System.Drawing.Bitmap(size.Width, size.Height);
    }

    public class Family : Element
    {
        internal List<ElementId> symbolIds = new List<ElementId>();
        public ISet<ElementId> GetFamilySymbolIds() => new HashSet<ElementId>(symbolIds.Where(i => Document?.GetElement(i) != null));
        internal IEnumerable<FamilySymbol> Symbols() => symbolIds.Select(Document.GetElement).OfType<FamilySymbol>();
    }

    public class FamilySymbol : ElementType
    {
        internal List<Parameter> instanceParameters = new List<Parameter>();
        public Family Family { get; internal set; }
        /// <summary>Symbols are always active here (nothing deactivates one).</summary>
        public bool IsActive => true;
        /// <summary>Construction API: a parameter every new instance of this symbol gets (copied, same value).</summary>
        public Parameter AddInstanceParameter(string name, StorageType storageType, object value, Guid? sharedGuid = null,
            BuiltInParameter builtIn = BuiltInParameter.INVALID, bool readOnly = false,
            ForgeTypeId spec = null, ForgeTypeId unit = null, ForgeTypeId group = null, bool visible = true)
        {
            return Upsert(instanceParameters, new Parameter(null, name, storageType, value, sharedGuid ?? Guid.Empty, builtIn, readOnly, spec, unit, group, visible));
        }
        public IList<Parameter> InstanceParameterTemplates => instanceParameters.AsReadOnly();
    }

    public abstract class Location { }

    public class LocationPoint : Location
    {
        readonly FamilyInstance owner;
        internal LocationPoint(FamilyInstance owner) { this.owner = owner; }
        public XYZ Point => owner.point;
        public double Rotation => owner.Rotation;
    }

    /// <summary>
    /// A placed symbol: point, orientation (hand = local X, facing = local Y, up = local Z), host, mirrored flag.
    /// Its geometry is a box in that frame sized from its size parameters (width/length/height/radius/diameter,
    /// by name, instance first then symbol), else 0.5 ft per side.
    /// Non-face-based: X and Z centred, Y from 0 to length. Face-based (up = face normal): X, Y centred, Z from -depth to 0.
    /// </summary>
    public class FamilyInstance : Element
    {
        internal XYZ point = XYZ.Zero, hand = XYZ.BasisX, facing = XYZ.BasisY, up = XYZ.BasisZ;
        internal bool mirrored, faceBased;
        internal ElementId hostId = ElementId.InvalidElementId;
        readonly LocationPoint location;
        public FamilyInstance() { location = new LocationPoint(this); }

        public FamilySymbol Symbol => Document?.GetElement(typeId) as FamilySymbol;
        public Element Host => hostId == ElementId.InvalidElementId ? null : Document?.GetElement(hostId);
        public override Location Location => location;
        public XYZ FacingOrientation => facing;
        public XYZ HandOrientation => hand;
        public XYZ UpOrientation => up;
        public bool Mirrored => mirrored;
        public bool IsFaceBased => faceBased;
        public double Rotation
        {
            get { double a = Math.Atan2(hand.Y, hand.X); return a < 0 ? a + 2 * Math.PI : a; }
        }
        public Transform GetTransform()
        {
            var t = Transform.Identity; t.Origin = point; t.BasisX = hand; t.BasisY = facing; t.BasisZ = up; return t;
        }

        // ---- construction API ----
        /// <summary>Mirrors the instance: the flag changes and the hand orientation flips (facing and up stay).</summary>
        public void SetMirrored(bool isMirrored) { if (isMirrored != mirrored) hand = hand.Negate(); mirrored = isMirrored; }

        double SizeFromParameters(params string[] keys)
        {
            var lists = new List<IEnumerable<Parameter>> { parameters };
            if (Symbol != null) lists.Add(Symbol.parameters);
            foreach (var list in lists)
                foreach (var key in keys)
                    foreach (var p in list)
                        if (p.StorageType == StorageType.Double && p.AsDouble() > 0 &&
                            p.Definition.Name.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0 &&
                            p.Definition.Name.IndexOf("additional", StringComparison.OrdinalIgnoreCase) < 0 &&
                            p.Definition.Name.IndexOf("offset", StringComparison.OrdinalIgnoreCase) < 0)
                            return key.StartsWith("radius", StringComparison.OrdinalIgnoreCase) ? 2 * p.AsDouble() : p.AsDouble();
            return 0;
        }

        /// <summary>Local box size (feet): X width, Y length, Z height.</summary>
        public XYZ GetBoxSize()
        {
            double w = SizeFromParameters("width", "diameter", "radius");
            double l = SizeFromParameters("length", "depth", "thickness");
            double h = SizeFromParameters("height", "diameter", "radius");
            const double small = 0.5;
            return new XYZ(w > 0 ? w : small, l > 0 ? l : small, h > 0 ? h : small);
        }

        internal override List<GeometryObject> BuildGeometry()
        {
            var s = GetBoxSize();
            XYZ min, max;
            if (faceBased) { min = new XYZ(-s.X / 2, -s.Z / 2, -s.Y); max = new XYZ(s.X / 2, s.Z / 2, 0); }
            else { min = new XYZ(-s.X / 2, 0, -s.Z / 2); max = new XYZ(s.X / 2, s.Y, s.Z / 2); }
            var symbolGeometry = new GeometryElement(new List<GeometryObject> { new Solid(min, max, Transform.Identity, this) }, false);
            return new List<GeometryObject> { new GeometryInstance(symbolGeometry, GetTransform()) };
        }
    }

    public class DirectShape : Element
    {
        internal List<GeometryObject> shape = new List<GeometryObject>();
        public string ApplicationId { get; set; }
        public string ApplicationDataId { get; set; }
        public static DirectShape CreateElement(Document document, ElementId categoryId)
        {
            if (document == null) throw new Exceptions.ArgumentNullException("document");
            var cat = Category.GetCategory(document, categoryId) ?? throw new Exceptions.ArgumentException("The category id is not valid for a DirectShape.");
            document.EnsureModifiable(null);
            var ds = new DirectShape { category = cat, name = cat.Name };
            document.AddElement(ds);
            return ds;
        }
        public void SetShape(IList<GeometryObject> shape)
        {
            Document?.EnsureModifiable(this);
            this.shape = shape?.Where(g => g != null).ToList() ?? new List<GeometryObject>();
        }
        internal override List<GeometryObject> BuildGeometry() => shape.Select(g => g is Solid s ? s.WithOwner(this) : g).ToList();
    }

    public class RevitLinkInstance : Element
    {
        internal Document linkDocument;
        internal Transform transform = Transform.Identity;
        public Document GetLinkDocument() => linkDocument;
        public Transform GetTransform() => transform.Copy();
    }

    /// <summary>A 3D view's orientation: only handed out by GetOrientation and given back to SetOrientation.</summary>
    public class ViewOrientation3D { }

    public class View : Element
    {
        internal ViewType viewType = ViewType.FloorPlan;
        internal ViewDetailLevel detailLevel = ViewDetailLevel.Medium;
        internal bool isTemplate, temporaryMode;
        internal HashSet<ElementId> temporaryHiddenCategories = new HashSet<ElementId>();

        public ViewType ViewType => viewType;
        public bool IsTemplate => isTemplate;
        public ViewDetailLevel DetailLevel
        {
            get => detailLevel;
            set { Document?.EnsureModifiable(this); detailLevel = value; }
        }

        /// <summary>A copy of this view (settings, temporarily hidden categories) named "NAME Copy N".</summary>
        public ElementId Duplicate(ViewDuplicateOption option)
        {
            Document.EnsureModifiable(this);
            if (isTemplate || viewType == ViewType.Internal || viewType == ViewType.ProjectBrowser || viewType == ViewType.SystemBrowser)
                throw new Exceptions.InvalidOperationException("The view cannot be duplicated.");
            var copy = (View)Activator.CreateInstance(GetType());
            Snapshot.CopyFields(this, copy);
            copy.parameters = parameters.Select(p => p.CopyFor(copy)).ToList();
            copy.entities = new Dictionary<Guid, Entity>();
            int n = 1;
            while (Document.Elements.Any(e => e is View && e.Name == name + " Copy " + n)) n++;
            copy.name = name + " Copy " + n;
            Document.AddElement(copy);
            return copy.Id;
        }
        public bool CanEnableTemporaryViewPropertiesMode() => !isTemplate && !temporaryMode && viewType != ViewType.Schedule && viewType != ViewType.Internal;
        public bool EnableTemporaryViewPropertiesMode(ElementId templateId)
        {
            Document.EnsureModifiable(this);
            if (!CanEnableTemporaryViewPropertiesMode()) return false;
            temporaryMode = true;
            return true;
        }
        /// <summary>Nothing hides elements by id here, so there is nothing to unhide.</summary>
        public void UnhideElements(ICollection<ElementId> ids) { Document?.EnsureModifiable(this); }
        public void HideCategoryTemporary(ElementId categoryId) { Document?.EnsureModifiable(this); temporaryHiddenCategories.Add(categoryId); }
        public bool GetCategoryHidden(ElementId categoryId) => temporaryHiddenCategories.Contains(categoryId);
        /// <summary>Graphic overrides are not kept (nothing reads them back).</summary>
        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings settings) { Document?.EnsureModifiable(this); }
        /// <summary>Visible in this view: a model element (no type, family or view) whose category is not hidden.</summary>
        public bool IsElementVisible(Element e) =>
            !(e is ElementType) && !(e is Family) && !(e is View) && (e.Category == null || !GetCategoryHidden(e.Category.Id));
    }

    public class View3D : View
    {
        internal bool isPerspective, isLocked;
        internal ViewOrientation3D orientation = new ViewOrientation3D();
        public View3D() { viewType = ViewType.ThreeD; }
        public bool IsPerspective => isPerspective;
        public bool IsLocked => isLocked;
        public ViewOrientation3D GetOrientation() => orientation;
        public void SetOrientation(ViewOrientation3D newOrientation)
        {
            Document?.EnsureModifiable(this);
            if (isLocked) throw new Exceptions.InvalidOperationException("The view is locked.");
            orientation = newOrientation;
        }
        /// <summary>The section box is not kept (nothing reads it back).</summary>
        public void SetSectionBox(BoundingBoxXYZ box) { Document?.EnsureModifiable(this); }
    }

    public class Reference
    {
        public Reference(Element element)
        {
            if (element == null) throw new Exceptions.ArgumentNullException("element");
            ElementId = element.Id;
        }
        public ElementId ElementId { get; }
        /// <summary>For a reference through a link instance (ElementId): the element of the linked document.</summary>
        public ElementId LinkedElementId { get; internal set; } = ElementId.InvalidElementId;
        public override string ToString() => LinkedElementId == ElementId.InvalidElementId ? ElementId.ToString() : ElementId + "/" + LinkedElementId;
    }

    public interface IFamilyLoadOptions
    {
        bool OnFamilyFound(bool familyInUse, out bool overwriteParameterValues);
    }
}
