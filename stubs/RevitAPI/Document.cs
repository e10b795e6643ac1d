// Stand-in for the CAD host's API (Autodesk.Revit.DB.Document, worksets, Creation.Document): plain, in-memory; not the host itself.
//
// Construction API for the host program and tests (none of it needs a transaction):
//   var app = new Autodesk.Revit.ApplicationServices.Application();
//   var doc = new Document("Model", @"C:\m\Model.rvt", app);                  // registered in app.Documents
//   doc.IsWorkshared = true; doc.CurrentUser / app.Username for checkout status
//   Level lv   = doc.AddLevel("Level 1", elevationFeet);
//   HostObject w = doc.AddHost(BuiltInCategory.OST_Walls, "Wall 1", minXYZ, maxXYZ, lv);   // Wall/Floor/Ceiling/RoofBase/HostObject by category
//   Family f   = doc.AddFamily("POV", BuiltInCategory.OST_GenericModel);
//   FamilySymbol s = doc.AddSymbol(f, "POV 100x100");                        // s.AddParameter (type), s.AddInstanceParameter (copied to instances)
//   FamilyInstance i = doc.AddFamilyInstance(s, point, rotationRadians, host: w, level: lv);
//   i.AddParameter("Width_", StorageType.Double, 0.328, sharedGuid: g); i.SetIfcGuid("2xY..."); i.SetMirrored(true);
//   RevitLinkInstance link = doc.AddLink(linkDoc, transform, "Link.rvt");
//   View3D v = doc.AddView3D("{3D}"); View p = doc.AddView("Level 1", ViewType.FloorPlan); doc.ActiveView = v;
//   Workset ws = doc.AddWorkset("Shared", isOpen: true, isEditable: true); element.SetWorkset(ws.Id); element.Owner = "bob";
//   doc.PostFailure(text, FailureSeverity.Warning|Error, ids)  // a failure the open transaction's Commit processes
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        internal SortedDictionary<long, Element> elements = new SortedDictionary<long, Element>();
        internal HashSet<Tuple<long, long>> joins = new HashSet<Tuple<long, long>>();
        internal List<FailureMessageAccessor> pendingFailures = new List<FailureMessageAccessor>();
        internal Transaction openTransaction;
        internal List<TransactionGroup> openGroups = new List<TransactionGroup>();
        internal List<Workset> worksets = new List<Workset>();
        internal WorksetId activeWorksetId = WorksetId.InvalidWorksetId;
        long nextId = 100000;
        int nextWorksetId = 0;

        public Document(string title, string pathName = null, Application application = null)
        {
            Title = title ?? string.Empty;
            PathName = pathName ?? string.Empty;
            Application = application;
            Settings = new Settings();
            Create = new Creation.Document(this);
            Application.Documents.Insert(this);
            ProjectInformation = AddElement(new ProjectInfo { name = "Project Information" });
            ProjectInformation.category = Settings.Categories.get_Item(BuiltInCategory.OST_ProjectInformation);
        }

        public string Title { get; set; }
        public string PathName { get; set; }
        public bool IsWorkshared { get; set; }
        public bool IsLinked { get; set; }
        public bool IsModified { get; internal set; }
        public bool IsReadOnly { get; set; }
        /// <summary>Documents are never closed here.</summary>
        public bool IsValidObject => true;
        public Application Application { get; }
        public Settings Settings { get; }
        public Creation.Document Create { get; }
        public ProjectInfo ProjectInformation { get; }
        public View ActiveView { get; set; }
        /// <summary>User name used for checkout status (defaults to the application's).</summary>
        public string CurrentUser => Application.Username;
        public IEnumerable<Element> Elements => elements.Values.Where(e => !e.deleted);

        public Element GetElement(ElementId id) =>
            id != null && elements.TryGetValue(id.Value, out Element e) && !e.deleted ? e : null;
        public Element GetElement(string uniqueId) =>
            uniqueId == null ? null : elements.Values.FirstOrDefault(e => !e.deleted && e.UniqueId == uniqueId);

        /// <summary>Deletes the element and what depends on it (symbols of a family, instances of a symbol, hosted instances); returns all deleted ids.</summary>
        public ICollection<ElementId> Delete(ElementId elementId) => Delete(new List<ElementId> { elementId });
        /// <summary>As Delete(ElementId) for each id; an id already deleted with an earlier one is skipped.</summary>
        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            EnsureModifiable(null);
            var result = new List<ElementId>();
            foreach (var id in elementIds.ToList())
            {
                if (result.Contains(id)) continue;
                var e = GetElement(id) ?? throw new Exceptions.ArgumentException("The element " + id + " cannot be deleted: it is not in the document.");
                if (e is ProjectInfo) throw new Exceptions.ArgumentException("The element " + id + " cannot be deleted.");
                DeleteCascade(e, result);
            }
            return result;
        }
        void DeleteCascade(Element e, List<ElementId> deletedIds)
        {
            if (e.deleted) return;
            e.deleted = true; deletedIds.Add(e.Id); IsModified = true;
            joins.RemoveWhere(j => j.Item1 == e.Id.Value || j.Item2 == e.Id.Value);
            foreach (var d in elements.Values.Where(x => !x.deleted).ToList())
            {
                bool dependent = d.typeId == e.Id && (d is FamilyInstance || d is FamilySymbol)
                    || d is FamilySymbol fs && fs.Family == e
                    || d is FamilyInstance fi && fi.hostId == e.Id
                    || e is Level && d.levelId == e.Id && (d is FamilyInstance || d is HostObject);
                if (dependent) DeleteCascade(d, deletedIds);
            }
            if (ActiveView == e) ActiveView = null;
        }

        public void Regenerate()
        {
            if (openTransaction == null) throw new Exceptions.InvalidOperationException("Regenerate needs an open transaction.");
        }

        public WorksetId GetWorksetId(ElementId id) => IsWorkshared ? GetElement(id)?.worksetId ?? WorksetId.InvalidWorksetId : WorksetId.InvalidWorksetId;
        public WorksetTable GetWorksetTable() => new WorksetTable(this);

        /// <summary>
        /// Loads an existing family file as a family with one symbol named like the file. A family of that name already
        /// present is kept (and given that symbol when it lacks it) only when the options agree (OnFamilyFound); else false.
        /// </summary>
        public bool LoadFamily(string filename, IFamilyLoadOptions familyLoadOptions, out Family family)
        {
            family = null;
            EnsureModifiable(null);
            if (!System.IO.File.Exists(filename)) return false;
            string famName = System.IO.Path.GetFileNameWithoutExtension(filename);
            var existing = Elements.OfType<Family>().FirstOrDefault(f => f.Name == famName);
            if (existing == null)
            {
                family = AddFamily(famName, BuiltInCategory.OST_GenericModel);
                AddSymbol(family, famName);
                return true;
            }
            bool inUse = Elements.OfType<FamilyInstance>().Any(i => i.Symbol?.Family == existing);
            if (familyLoadOptions == null || !familyLoadOptions.OnFamilyFound(inUse, out bool overwrite)) return false;
            if (!existing.Symbols().Any(x => x.Name == famName)) AddSymbol(existing, famName);
            family = existing;
            return true;
        }

        // ---- failures ----
        /// <summary>Records a failure for the open transaction; its Commit passes it to the failures preprocessor.</summary>
        public void PostFailure(string description, FailureSeverity severity, ICollection<ElementId> failingElementIds) =>
            pendingFailures.Add(new FailureMessageAccessor(description, severity, failingElementIds));
        /// <summary>Failures processed by the last Commit, for the host to print.</summary>
        public List<FailureMessageAccessor> LastFailures { get; } = new List<FailureMessageAccessor>();

        /// <summary>Throws like the host when the model is changed outside an open transaction; posts an error when another user owns the element.</summary>
        internal void EnsureModifiable(Element e)
        {
            if (IsLinked) throw new Exceptions.InvalidOperationException("The document is a linked document and cannot be modified.");
            if (openTransaction == null)
                throw new Exceptions.ModificationOutsideTransactionException("Attempting to modify the document outside of an open transaction.");
            if (IsReadOnly) throw new Exceptions.InvalidOperationException("The document is read-only.");
            if (e != null && e.deleted) throw new Exceptions.InvalidObjectException("The element has been deleted.");
            if (e != null && IsWorkshared && WorksharingUtils.GetCheckoutStatus(this, e.Id) == CheckoutStatus.OwnedByOtherUser
                && !pendingFailures.Any(f => f.GetFailingElementIds().Contains(e.Id)))
                PostFailure("Can't edit the element until \"" + e.owner + "\" saves changes to central and relinquishes it.", FailureSeverity.Error, new[] { e.Id });
            IsModified = true;
        }

        // ---- construction API ----
        /// <summary>Registers an element (new id from 100000 up, unique id computed from title and id).</summary>
        public T AddElement<T>(T element) where T : Element
        {
            long id = nextId++;
            element.Id = new ElementId(id);
            element.Document = this;
            element.deleted = false;
            element.UniqueId = MakeUniqueId(id);
            if (element.worksetId == WorksetId.InvalidWorksetId && IsWorkshared && activeWorksetId != WorksetId.InvalidWorksetId)
                element.worksetId = activeWorksetId;
            elements[id] = element;
            return element;
        }
        string MakeUniqueId(long id)
        {
            using (var md5 = MD5.Create())
            {
                var g = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Title + "|" + PathName + "|" + id)));
                return g.ToString() + "-" + id.ToString("x8");
            }
        }
        public Level AddLevel(string name, double elevationFeet)
        {
            var l = new Level { name = name, elevation = elevationFeet, category = Settings.Categories.get_Item(BuiltInCategory.OST_Levels) };
            AddElement(l);
            l.AddParameter("Elevation", StorageType.Double, elevationFeet, builtIn: BuiltInParameter.INVALID, readOnly: false, group: GroupTypeId.Constraints);
            return l;
        }
        /// <summary>A box-shaped host element; Wall/Floor/Ceiling/RoofBase for those categories, else HostObject.</summary>
        public HostObject AddHost(BuiltInCategory category, string name, XYZ min, XYZ max, Level level = null)
        {
            HostObject h = category == BuiltInCategory.OST_Walls ? new Wall() : category == BuiltInCategory.OST_Floors ? new Floor()
                : category == BuiltInCategory.OST_Ceilings ? new Ceiling() : category == BuiltInCategory.OST_Roofs ? (HostObject)new RoofBase() : new HostObject();
            h.name = name ?? string.Empty; h.category = Settings.Categories.get_Item(category); h.SetBox(min, max);
            h.levelId = level?.Id ?? ElementId.InvalidElementId;
            AddElement(h);
            AddStandardParameters(h);
            return h;
        }
        static void AddStandardParameters(Element e)
        {
            e.AddParameter("Comments", StorageType.String, string.Empty, builtIn: BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, group: GroupTypeId.IdentityData);
            e.AddParameter("Mark", StorageType.String, string.Empty, builtIn: BuiltInParameter.ALL_MODEL_MARK, group: GroupTypeId.IdentityData);
        }
        public Family AddFamily(string name, BuiltInCategory category)
        {
            var f = new Family { name = name ?? string.Empty, category = Settings.Categories.get_Item(category) };
            return AddElement(f);
        }
        public FamilySymbol AddSymbol(Family family, string name)
        {
            var s = new FamilySymbol { name = name ?? string.Empty, Family = family, category = family.category };
            AddElement(s);
            family.symbolIds.Add(s.Id);
            s.AddParameter("Type Name", StorageType.String, s.name, builtIn: BuiltInParameter.ALL_MODEL_TYPE_NAME, readOnly: true, group: GroupTypeId.IdentityData);
            return s;
        }
        /// <summary>An instance at the point, rotated about Z by rotation (radians): hand = (cos, sin, 0), facing = (-sin, cos, 0).</summary>
        public FamilyInstance AddFamilyInstance(FamilySymbol symbol, XYZ point, double rotation = 0, Element host = null, Level level = null,
            string name = null)
        {
            var i = NewInstance(symbol, point, level);
            if (name != null) i.name = name;
            i.hand = new XYZ(Math.Cos(rotation), Math.Sin(rotation), 0);
            i.facing = new XYZ(-Math.Sin(rotation), Math.Cos(rotation), 0);
            i.hostId = host?.Id ?? ElementId.InvalidElementId;
            return i;
        }
        internal FamilyInstance NewInstance(FamilySymbol symbol, XYZ point, Level level)
        {
            if (symbol == null) throw new Exceptions.ArgumentNullException("symbol");
            var i = new FamilyInstance { name = symbol.Name, category = symbol.category, typeId = symbol.Id, point = point ?? XYZ.Zero };
            i.levelId = level?.Id ?? ElementId.InvalidElementId;
            AddElement(i);
            AddStandardParameters(i);
            if (level != null) i.AddParameter("Level", StorageType.ElementId, level.Id, builtIn: BuiltInParameter.FAMILY_LEVEL_PARAM, readOnly: true, group: GroupTypeId.Constraints);
            foreach (var t in symbol.instanceParameters) Element.Upsert(i.parameters, t.CopyFor(i));
            return i;
        }
        public RevitLinkInstance AddLink(Document linkDocument, Transform transform, string name = null)
        {
            linkDocument.IsLinked = true;
            var l = new RevitLinkInstance { name = name ?? linkDocument.Title, linkDocument = linkDocument, transform = transform.Copy(),
                category = Settings.Categories.get_Item(BuiltInCategory.OST_RvtLinks) };
            return AddElement(l);
        }
        public View3D AddView3D(string name, bool isPerspective = false, bool isTemplate = false, bool isLocked = false)
        {
            var v = new View3D { name = name ?? string.Empty, isPerspective = isPerspective, isTemplate = isTemplate, isLocked = isLocked,
                category = Settings.Categories.get_Item(BuiltInCategory.OST_Views) };
            return AddElement(v);
        }
        public View AddView(string name, ViewType viewType, bool isTemplate = false)
        {
            if (viewType == ViewType.ThreeD) return AddView3D(name, false, isTemplate, false);
            var v = new View { name = name ?? string.Empty, viewType = viewType, isTemplate = isTemplate, category = Settings.Categories.get_Item(BuiltInCategory.OST_Views) };
            return AddElement(v);
        }
        /// <summary>A user workset (ids from 1); the first one added becomes the active workset.</summary>
        public Workset AddWorkset(string name, bool isOpen = true, bool isEditable = true, string owner = null)
        {
            var w = new Workset(new WorksetId(++nextWorksetId), name, isOpen, isEditable, owner);
            worksets.Add(w);
            if (activeWorksetId == WorksetId.InvalidWorksetId) activeWorksetId = w.Id;
            return w;
        }
        public IList<Workset> Worksets => worksets.AsReadOnly();

        // ---- snapshots for transactions ----
        internal Snapshot TakeSnapshot() => new Snapshot(this);
    }

    /// <summary>The restorable state of a document: its elements with every field of them and of their parameters, and the joins.</summary>
    internal sealed class Snapshot
    {
        readonly Document doc;
        readonly SortedDictionary<long, Element> elements;
        readonly HashSet<Tuple<long, long>> joins;
        readonly List<KeyValuePair<object, object[]>> fields = new List<KeyValuePair<object, object[]>>();
        readonly View activeView;

        internal Snapshot(Document doc)
        {
            this.doc = doc;
            elements = new SortedDictionary<long, Element>(doc.elements);
            joins = new HashSet<Tuple<long, long>>(doc.joins);
            activeView = doc.ActiveView;
            foreach (var e in elements.Values)
            {
                Capture(e);
                foreach (var p in e.parameters) Capture(p);
                if (e is FamilySymbol s) foreach (var p in s.instanceParameters) Capture(p);
            }
        }
        void Capture(object o) => fields.Add(new KeyValuePair<object, object[]>(o, FieldsOf(o.GetType()).Select(f => CopyValue(f.GetValue(o))).ToArray()));

        /// <summary>Puts the captured state back; returns RolledBack, the status of the transaction or group that restores it.</summary>
        internal TransactionStatus Restore()
        {
            foreach (var e in doc.elements.Values) if (!elements.ContainsKey(e.Id.Value)) e.deleted = true;
            doc.elements = new SortedDictionary<long, Element>(elements);
            doc.joins = new HashSet<Tuple<long, long>>(joins);
            foreach (var kv in fields)
            {
                var fs = FieldsOf(kv.Key.GetType());
                for (int i = 0; i < fs.Count; i++) fs[i].SetValue(kv.Key, CopyValue(kv.Value[i]));
            }
            if (activeView != null && !activeView.deleted) doc.ActiveView = activeView;
            return TransactionStatus.RolledBack;
        }

        static readonly Dictionary<Type, List<System.Reflection.FieldInfo>> fieldCache = new Dictionary<Type, List<System.Reflection.FieldInfo>>();
        static List<System.Reflection.FieldInfo> FieldsOf(Type t)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(t, out var list)) return list;
                list = new List<System.Reflection.FieldInfo>();
                for (var x = t; x != null && x != typeof(object); x = x.BaseType)
                    list.AddRange(x.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly));
                fieldCache[t] = list;
                return list;
            }
        }
        /// <summary>A copy of a List, HashSet or Dictionary value (entity maps too); any other value itself.</summary>
        internal static object CopyValue(object v)
        {
            if (v == null) return null;
            var t = v.GetType();
            if (t.IsGenericType)
            {
                var g = t.GetGenericTypeDefinition();
                if (g == typeof(List<>) || g == typeof(HashSet<>) || g == typeof(Dictionary<,>)) return Activator.CreateInstance(t, v);
            }
            return v;
        }
        internal static void CopyFields(object from, object to)
        {
            foreach (var f in FieldsOf(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from)));
        }
    }

    public class DocumentSet : IEnumerable<Document>, IEnumerable
    {
        readonly List<Document> items = new List<Document>();
        public bool Insert(Document doc) { if (doc == null || items.Contains(doc)) return false; items.Add(doc); return true; }
        public IEnumerator<Document> GetEnumerator() => items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Workset
    {
        internal Workset(WorksetId id, string name, bool isOpen, bool isEditable, string owner)
        {
            Id = id; Name = name; IsOpen = isOpen; IsEditable = isEditable; Owner = owner ?? string.Empty;
        }
        public WorksetId Id { get; }
        public string Name { get; }
        public bool IsOpen { get; }
        public bool IsEditable { get; }
        public string Owner { get; }
        public override string ToString() => Name;
    }

    public class WorksetTable
    {
        readonly Document doc;
        internal WorksetTable(Document doc) { this.doc = doc; }
        public Workset GetWorkset(WorksetId id) => doc.worksets.FirstOrDefault(w => w.Id == id);
        public WorksetId GetActiveWorksetId() => doc.activeWorksetId;
    }

    public static class WorksharingUtils
    {
        /// <summary>Not workshared: owned by the current user. Else by the element's owner name: none → NotOwned.</summary>
        public static CheckoutStatus GetCheckoutStatus(Document document, ElementId elementId)
        {
            var e = document.GetElement(elementId) ?? throw new Exceptions.ArgumentException("The element id is not in the document.");
            if (!document.IsWorkshared) return CheckoutStatus.OwnedByCurrentUser;
            if (string.IsNullOrEmpty(e.owner)) return CheckoutStatus.NotOwned;
            return string.Equals(e.owner, document.CurrentUser, StringComparison.OrdinalIgnoreCase) ? CheckoutStatus.OwnedByCurrentUser : CheckoutStatus.OwnedByOtherUser;
        }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    /// <summary>Document.Create: element creation needing an open transaction.</summary>
    public class Document
    {
        readonly DB.Document doc;
        internal Document(DB.Document doc) { this.doc = doc; }

        /// <summary>
        /// Face-based placement: the point is projected onto the face plane; up = face normal, hand = the reference
        /// direction projected onto the face, facing = up × hand; host = the face's element; the symbol's instance
        /// parameters are copied. A face of a deleted element posts an error (Commit then rolls back); a point off the face a warning.
        /// </summary>
        public FamilyInstance NewFamilyInstance(Face face, XYZ location, XYZ referenceDirection, FamilySymbol symbol)
        {
            if (face == null) throw new Exceptions.ArgumentNullException("face");
            if (location == null) throw new Exceptions.ArgumentNullException("location");
            if (referenceDirection == null) throw new Exceptions.ArgumentNullException("referenceDirection");
            if (symbol == null) throw new Exceptions.ArgumentNullException("symbol");
            doc.EnsureModifiable(null);
            var pf = face as PlanarFace ?? throw new Exceptions.ArgumentException("Only planar faces are supported.");
            XYZ n = pf.FaceNormal;
            XYZ p = location - n * (location - pf.Origin).DotProduct(n);
            XYZ hand = referenceDirection - n * referenceDirection.DotProduct(n);
            if (hand.GetLength() < 1e-9) throw new Exceptions.ArgumentException("The reference direction is parallel to the face normal.");
            hand = hand.Normalize();
            Element host = face.Owner;
            if (host != null && host.Document != doc) throw new Exceptions.ArgumentException("The face does not belong to an element of this document.");
            var level = host?.LevelId != null && host.Document == doc ? doc.GetElement(host.LevelId) as Level : null;
            var inst = doc.NewInstance(symbol, p, level);
            inst.faceBased = true; inst.up = n; inst.hand = hand; inst.facing = n.CrossProduct(hand).Normalize();
            if (host == null || !host.IsValidObject)
                doc.PostFailure("Can't place \"" + symbol.Name + "\": its host face no longer exists in the document.", FailureSeverity.Error, new[] { inst.Id });
            else
            {
                inst.hostId = host.Id;
                if ((location - p).GetLength() > 1e-6 || !pf.IsInsideProjected(p))
                    doc.PostFailure("Instance of \"" + symbol.Name + "\" is not on its host face.", FailureSeverity.Warning, new[] { inst.Id });
            }
            return inst;
        }
    }
}
