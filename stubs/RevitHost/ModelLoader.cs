// Stand-in for the host program: opens a model described in a small XML file of its own into the in-memory host API; not the host itself.
//
// ---------------------------------------------------------------------------------------------
// Model file format (lengths and points in millimetres, converted to feet: 1 ft = 304.8 mm; angles in
// degrees, converted to radians). Points and vectors are written "x,y,z". Names are how elements refer to each other.
//
// <RevitModel user="alice">                          user: Application.Username (checkout status), optional
//   <Document title="Building" path="C:\m\Building.rvt" workshared="true" active="true" activeView="{3D}">
//                                                    active: the UI document (default: the first document)
//     <Workset name="MEP" open="true" editable="true"/>
//     <Level name="Level 0" elevation="0"/>
//     <Host category="Walls" name="Wall 1" min="0,0,0" max="10000,200,3000" level="Level 0"> <Param/> <Entity/> </Host>
//           category: Walls | Floors | Roofs | Ceilings | StructuralFraming | ... (BuiltInCategory without "OST_")
//     <Family name="F" category="GenericModel"> <Entity/>
//       <Symbol name="S">
//         <Param .../>          a type parameter (on the symbol)
//         <InstanceParam .../>  an instance parameter every instance gets, with its default value
//         <Entity/>
//       </Symbol>
//     </Family>
//     <Instance name="POV-1" symbol="F:S" location="x,y,z" rotation="0" host="Wall 1" level="Level 0">
//       symbol: "Family:Symbol", or a symbol name alone when it is unique in the document. rotation: about Z.
//       face="-Y" (+X, -X, +Y, -Y, +Z, -Z) with host: a face-based instance on that face of the host's box,
//       placed through Document.Create.NewFamilyInstance(face, location, refDir, symbol) (refDir default 1,0,0).
//       <Param name="Radius_" value="100"/>  overrides the symbol's default or adds a parameter
//       <Entity .../>
//     </Instance>
//     <Link name="MEP.rvt" document="MEP" origin="1000,0,0" rotation="90"/>
//       document: title of another document of the file. Transform: a rotation (degrees) about Z, then origin (mm).
//       The linked document becomes IsLinked (read-only for the add-in). A link has no child elements.
//     <View3D name="{3D}"/>
//     <View name="Level 0" type="FloorPlan"/>
//     <Selection>                                    the current selection (used for the active document)
//       <Select element="POV-1"/>                    an element name or unique id of this document
//       <Select link="MEP.rvt" element="POV-MEP-1"/> an element of the document of that link instance
//     </Selection>
//   </Document>
// </RevitModel>
// Levels, hosts, families, symbols, instances and links may have workset= (a workset of the document),
// owner= (the user who has it checked out) and ifcGuid=.
//
// <Param name="Width_" type="String|Double|Integer" value="300" spec="Length|Number|Angle|YesNo" guid="shared-parameter GUID"/>
//   Double defaults to spec Length: value in mm. spec Angle: value in degrees. spec Number: as written.
//   Integer with spec YesNo accepts Yes/No/true/false/1/0.
//   type defaults to Double when spec is Length/Number/Angle, Integer for YesNo, else String; without type
//   and spec, a parameter the element already has keeps its type and spec.
//
// <Entity schema="GUID" name="SchemaName" vendor="V" field="F" ref="element name"/>
//   one string field holding the UniqueId of the element ref names in the same document (resolved after every
//   document is read). The schema is taken from Schema.Lookup(GUID) when it exists (registered earlier in the
//   process), else built with that field (public read/write).
// ---------------------------------------------------------------------------------------------
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;

namespace RevitHost
{
    /// <summary>What ModelLoader.Load opened: the session, the UI application (its active UI document set) and the active document.</summary>
    public sealed class LoadedModel
    {
        internal LoadedModel(Application app, UIApplication uiApp, Document doc, IList<Document> documents, Dictionary<Document, Dictionary<string, Element>> names, IList<string> warnings)
        {
            Application = app; UIApplication = uiApp; Document = doc; Documents = documents.ToList().AsReadOnly();
            this.names = names; Warnings = warnings.ToList().AsReadOnly();
        }
        readonly Dictionary<Document, Dictionary<string, Element>> names;

        public Application Application { get; }
        public UIApplication UIApplication { get; }
        /// <summary>The active document (UIApplication.ActiveUIDocument.Document).</summary>
        public Document Document { get; }
        public UIDocument UIDocument => UIApplication.ActiveUIDocument;
        /// <summary>Every document read, in file order (linked ones included).</summary>
        public IReadOnlyList<Document> Documents { get; }
        /// <summary>Things the loader noticed but could go on with (unknown attributes are not reported).</summary>
        public IReadOnlyList<string> Warnings { get; }

        /// <summary>The document of that title (null when none).</summary>
        public Document GetDocument(string title) => Documents.FirstOrDefault(d => d.Title == title);

        /// <summary>The element of that XML name (or unique id) in the active document, or in the document of that title.</summary>
        public Element Get(string name, string documentTitle = null)
        {
            var doc = documentTitle == null ? Document : GetDocument(documentTitle) ?? throw new ArgumentException("No document titled \"" + documentTitle + "\".");
            return ModelLoader.Find(names, doc, name) ?? throw new ArgumentException("No element \"" + name + "\" in \"" + doc.Title + "\".");
        }
        public T Get<T>(string name, string documentTitle = null) where T : Element => (T)Get(name, documentTitle);
    }

    /// <summary>Reads the model XML format documented at the top of this file.</summary>
    public static class ModelLoader
    {
        public const double MmPerFoot = 304.8;

        /// <summary>Opens the model file into a new Application.</summary>
        public static LoadedModel Load(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            var full = Path.GetFullPath(path);
            if (!File.Exists(full)) throw new FileNotFoundException("Model file not found: " + full, full);
            return new Loader(new Application()).Run(XDocument.Load(full, LoadOptions.SetLineInfo));
        }

        /// <summary>The element of that XML name (or unique id, or element name) in the document; null when none.</summary>
        internal static Element Find(Dictionary<Document, Dictionary<string, Element>> names, Document doc, string name)
        {
            if (doc == null || name == null) return null;
            if (names.TryGetValue(doc, out var map) && map.TryGetValue(name, out var e) && e.IsValidObject) return e;
            return doc.GetElement(name) ?? doc.Elements.FirstOrDefault(x => x.Name == name);
        }

        // -----------------------------------------------------------------------------------
        sealed class Loader
        {
            readonly Application app;
            readonly List<Document> documents = new List<Document>();
            readonly Dictionary<Document, Dictionary<string, Element>> names = new Dictionary<Document, Dictionary<string, Element>>();
            readonly Dictionary<Document, XElement> docNodes = new Dictionary<Document, XElement>();
            readonly List<Action> deferredRefs = new List<Action>();
            readonly List<Action> deferredLinks = new List<Action>();
            readonly List<Action> finalize = new List<Action>();
            readonly List<string> warnings = new List<string>();

            public Loader(Application app) { this.app = app; }

            public LoadedModel Run(XDocument xdoc)
            {
                var root = xdoc.Root;
                if (root == null || root.Name.LocalName != "RevitModel") throw Error(root, "the root element must be <RevitModel>.");
                var user = Str(root, "user");
                if (!string.IsNullOrEmpty(user)) app.Username = user;
                foreach (var dn in root.Elements())
                {
                    if (dn.Name.LocalName != "Document") throw Error(dn, "unknown element <" + dn.Name.LocalName + "> in <RevitModel>.");
                    var doc = new Document(Req(dn, "title"), Str(dn, "path") ?? Req(dn, "title") + ".rvt", app);
                    doc.IsWorkshared = Bool(dn, "workshared", false);
                    names[doc] = new Dictionary<string, Element>(StringComparer.Ordinal);
                    docNodes[doc] = dn;
                    documents.Add(doc);
                }
                foreach (var doc in documents) ReadDocument(doc, docNodes[doc]);
                // every document is read by now: references, then links (their documents become read-only), then views and owners
                foreach (var list in new[] { deferredRefs, deferredLinks, finalize })
                    foreach (var action in list) action();

                var activeNode = documents.FirstOrDefault(d => Bool(docNodes[d], "active", false)) ?? documents.FirstOrDefault()
                    ?? throw Error(root, "the model has no <Document>.");
                var uiApp = new UIApplication(app);
                var uidoc = new UIDocument(activeNode);
                uiApp.ActiveUIDocument = uidoc;
                ApplySelection(activeNode, uidoc);
                return new LoadedModel(app, uiApp, activeNode, documents, names, warnings);
            }

            // ---- documents ----
            void ReadDocument(Document doc, XElement dn)
            {
                foreach (var w in dn.Elements("Workset")) doc.AddWorkset(Req(w, "name"), Bool(w, "open", true), Bool(w, "editable", true));
                foreach (var n in dn.Elements())
                {
                    switch (n.Name.LocalName)
                    {
                        case "Workset": case "Selection": break;
                        case "Level": ApplyCommon(doc, doc.AddLevel(Req(n, "name"), Mm(n, "elevation", 0)), n); break;
                        case "Host": ApplyCommon(doc, doc.AddHost(Category(n, Req(n, "category")), Req(n, "name"), Point(n, "min"), Point(n, "max"), LevelOf(doc, n)), n); break;
                        case "Family": ReadFamily(doc, n); break;
                        case "Instance": ReadInstance(doc, n); break;
                        case "View3D": Register(doc, n, doc.AddView3D(Req(n, "name"))); break;
                        case "View": Register(doc, n, doc.AddView(Req(n, "name"), Enum<ViewType>(n, Str(n, "type") ?? "FloorPlan"))); break;
                        case "Link":
                            {
                                // the linked document may come later in the file: the link is made once every document is read
                                if (n.HasElements) throw Error(n.Elements().First(), "<Link> has no child elements.");
                                var node = n;
                                deferredLinks.Add(() => ReadLink(doc, node));
                                break;
                            }
                        default: throw Error(n, "unknown element <" + n.Name.LocalName + "> in <Document>.");
                    }
                }
                var activeView = Str(dn, "activeView");
                finalize.Add(() =>
                {
                    if (activeView != null)
                        doc.ActiveView = Find(names, doc, activeView) as View ?? throw Error(dn, "activeView \"" + activeView + "\" is not a view of \"" + doc.Title + "\".");
                    else if (doc.ActiveView == null)
                        doc.ActiveView = doc.Elements.OfType<View3D>().FirstOrDefault() ?? doc.Elements.OfType<View>().FirstOrDefault();
                    doc.LastFailures.Clear();
                });
            }

            void ReadFamily(Document doc, XElement n)
            {
                var f = doc.AddFamily(Req(n, "name"), Category(n, Str(n, "category") ?? "GenericModel"));
                ApplyCommon(doc, f, n, skip: "Symbol");
                foreach (var sn in n.Elements("Symbol"))
                {
                    var s = doc.AddSymbol(f, Req(sn, "name"));
                    foreach (var p in sn.Elements("InstanceParam"))
                    {
                        var pd = ParseParam(p);
                        s.AddInstanceParameter(pd.Name, pd.Type, pd.Value, pd.Guid, spec: pd.Spec, unit: pd.Unit);
                    }
                    ApplyCommon(doc, s, sn, skip: "InstanceParam");
                    names[doc][f.Name + ":" + s.Name] = s;
                }
            }

            void ReadInstance(Document doc, XElement n)
            {
                var symbol = SymbolOf(doc, n);
                var point = Point(n, "location") ?? XYZ.Zero;
                var level = LevelOf(doc, n);
                var name = Str(n, "name");
                var hostName = Str(n, "host");
                Element host = null;
                if (hostName != null) host = Find(names, doc, hostName) ?? throw Error(n, "host \"" + hostName + "\" not found (it must come before the instance).");
                FamilyInstance inst;
                var face = Str(n, "face");
                if (face != null)
                {
                    if (host == null) throw Error(n, "face=\"" + face + "\" needs a host.");
                    using (var t = new Transaction(doc, "RevitHost: load model"))
                    {
                        t.Start();
                        inst = doc.Create.NewFamilyInstance(FaceOf(n, host, face), point, Vector(n, "refDir") ?? XYZ.BasisX, symbol);
                        if (name != null) inst.Name = name;
                        var status = t.Commit();
                        if (status != TransactionStatus.Committed)
                            throw Error(n, "placing the face-based instance failed: " + string.Join("; ", doc.LastFailures.Select(f => f.ToString())));
                        foreach (var f in doc.LastFailures) warnings.Add(doc.Title + ": " + name + ": " + f);
                    }
                    if (level != null) inst.SetLevel(level);
                }
                else inst = doc.AddFamilyInstance(symbol, point, Deg(n, "rotation", 0), host, level, name);
                ApplyCommon(doc, inst, n);
            }

            PlanarFace FaceOf(XElement n, Element host, string face)
            {
                var m = Regex.Match(face.Trim().ToUpperInvariant(), "^([+-]?)([XYZ])$");
                if (!m.Success) throw Error(n, "face must be one of +X -X +Y -Y +Z -Z.");
                var axis = m.Groups[2].Value == "X" ? XYZ.BasisX : m.Groups[2].Value == "Y" ? XYZ.BasisY : XYZ.BasisZ;
                var want = m.Groups[1].Value == "-" ? axis.Negate() : axis;
                var geo = host.get_Geometry(new Options()) ?? throw Error(n, "the host has no geometry.");
                var f = geo.OfType<Solid>().SelectMany(s => s.Faces.Cast<Face>()).OfType<PlanarFace>()
                    .FirstOrDefault(p => p.FaceNormal.IsAlmostEqualTo(want, 1e-6));
                return f ?? throw Error(n, "the host has no face " + face + ".");
            }

            void ReadLink(Document doc, XElement n)
            {
                var title = Req(n, "document");
                var target = documents.FirstOrDefault(d => d.Title == title) ?? throw Error(n, "no document titled \"" + title + "\".");
                if (target == doc) throw Error(n, "a document cannot link itself.");
                var t = Transform.CreateRotation(XYZ.BasisZ, Deg(n, "rotation", 0));
                t.Origin = Point(n, "origin") ?? XYZ.Zero;
                ApplyCommon(doc, doc.AddLink(target, t, Str(n, "name") ?? target.Title + ".rvt"), n);
            }

            void ApplySelection(Document doc, UIDocument uidoc)
            {
                var sel = docNodes[doc].Element("Selection");
                if (sel == null) return;
                var ids = new List<ElementId>();
                var linked = new List<Tuple<RevitLinkInstance, Element>>();
                foreach (var s in sel.Elements("Select"))
                {
                    var linkName = Str(s, "link");
                    var elName = Req(s, "element");
                    if (linkName == null)
                    {
                        var e = Find(names, doc, elName) ?? throw Error(s, "selected element \"" + elName + "\" not found in \"" + doc.Title + "\".");
                        ids.Add(e.Id);
                    }
                    else
                    {
                        var li = Find(names, doc, linkName) as RevitLinkInstance ?? throw Error(s, "\"" + linkName + "\" is not a link instance of \"" + doc.Title + "\".");
                        var ld = li.GetLinkDocument() ?? throw Error(s, "the link \"" + linkName + "\" has no document.");
                        var e = Find(names, ld, elName) ?? throw Error(s, "element \"" + elName + "\" not found in linked \"" + ld.Title + "\".");
                        linked.Add(Tuple.Create(li, e));
                    }
                }
                uidoc.Selection.SetElementIds(ids);
                foreach (var l in linked) uidoc.Selection.AddLinkedElement(l.Item1, l.Item2);
            }

            // ---- common children: parameters, entities, identity ----
            void Register(Document doc, XElement n, Element e)
            {
                var name = Str(n, "name");
                if (name != null && !names[doc].ContainsKey(name)) names[doc][name] = e;
            }

            void ApplyCommon(Document doc, Element e, XElement n, string skip = null)
            {
                Register(doc, n, e);
                var ifc = Str(n, "ifcGuid");
                if (ifc != null) e.SetIfcGuid(ifc);
                var ws = Str(n, "workset");
                if (ws != null)
                {
                    var w = doc.Worksets.FirstOrDefault(x => x.Name == ws) ?? throw Error(n, "no workset \"" + ws + "\" in \"" + doc.Title + "\".");
                    e.SetWorkset(w.Id);
                }
                var owner = Str(n, "owner");
                if (owner != null) finalize.Add(() => e.Owner = owner);   // after the loader's own transactions, which an owner would block
                foreach (var c in n.Elements())
                {
                    var kind = c.Name.LocalName;
                    if (kind == skip) continue;
                    if (kind == "Param") SetParam(e, c);
                    else if (kind == "Entity") ReadEntity(doc, e, c);
                    else throw Error(c, "unknown element <" + kind + "> in <" + n.Name.LocalName + ">.");
                }
            }

            void SetParam(Element e, XElement p)
            {
                var existing = e.LookupParameter(Req(p, "name"));
                var pd = ParseParam(p, existing);
                if (existing != null && existing.StorageType == pd.Type && p.Attribute("guid") == null && p.Attribute("spec") == null)
                    existing.SetInitialValue(pd.Value);
                else e.AddParameter(pd.Name, pd.Type, pd.Value, pd.Guid, spec: pd.Spec, unit: pd.Unit);
            }

            sealed class ParamDef
            {
                public string Name; public StorageType Type; public object Value; public Guid? Guid; public ForgeTypeId Spec, Unit;
            }

            /// <summary>existing: a parameter of that name already on the element; its storage type and spec are the defaults.</summary>
            static ParamDef ParseParam(XElement p, Parameter existing = null)
            {
                var pd = new ParamDef { Name = Req(p, "name") };
                var specName = Str(p, "spec");
                var typeName = Str(p, "type");
                if (typeName == null && specName == null && existing != null)
                {
                    typeName = existing.StorageType.ToString();
                    var dt = existing.Definition.GetDataType();
                    specName = dt == SpecTypeId.Length ? "Length" : dt == SpecTypeId.Angle ? "Angle" : dt == SpecTypeId.Boolean.YesNo ? "YesNo"
                        : existing.StorageType == StorageType.Double ? "Number" : null;
                }
                if (typeName == null)
                {
                    var s = (specName ?? "").ToLowerInvariant();
                    typeName = s == "length" || s == "number" || s == "angle" ? "Double" : s == "yesno" ? "Integer" : "String";
                }
                pd.Type = Enum<StorageType>(p, typeName);
                if (specName == null) specName = pd.Type == StorageType.Double ? "Length" : null;
                switch ((specName ?? "").ToLowerInvariant())
                {
                    case "": break;
                    case "length": pd.Spec = SpecTypeId.Length; pd.Unit = UnitTypeId.Millimeters; break;
                    case "number": pd.Spec = SpecTypeId.Number; pd.Unit = UnitTypeId.General; break;
                    case "angle": pd.Spec = SpecTypeId.Angle; pd.Unit = UnitTypeId.Degrees; break;
                    case "yesno": pd.Spec = SpecTypeId.Boolean.YesNo; break;
                    default: throw Error(p, "unknown spec \"" + specName + "\" (Length, Number, Angle, YesNo).");
                }
                var g = Str(p, "guid");
                if (g != null) pd.Guid = ParseGuid(p, g);
                var raw = Str(p, "value") ?? p.Value;
                switch (pd.Type)
                {
                    case StorageType.String: pd.Value = raw ?? string.Empty; break;
                    case StorageType.Double:
                        double d = string.IsNullOrWhiteSpace(raw) ? 0 : Num(p, raw);
                        pd.Value = pd.Spec == SpecTypeId.Length ? d / MmPerFoot : pd.Spec == SpecTypeId.Angle ? d * Math.PI / 180 : d;
                        break;
                    case StorageType.Integer: pd.Value = ParseInt(p, raw); break;
                    default: throw Error(p, "type must be String, Double or Integer.");
                }
                return pd;
            }

            void ReadEntity(Document doc, Element e, XElement n)
            {
                if (n.HasElements) throw Error(n.Elements().First(), "<Entity> has no child elements.");
                var guid = ParseGuid(n, Req(n, "schema"));
                var schemaName = Str(n, "name");
                var fieldName = Req(n, "field");
                var refName = Req(n, "ref");
                var schema = Schema.Lookup(guid);
                if (schema == null)
                {
                    if (string.IsNullOrEmpty(schemaName)) throw Error(n, "the schema " + guid + " is not registered: give its name= to build it.");
                    var sb = new SchemaBuilder(guid);
                    sb.SetSchemaName(schemaName);
                    sb.SetVendorId(Str(n, "vendor") ?? "REVITHOST");
                    sb.SetReadAccessLevel(AccessLevel.Public); sb.SetWriteAccessLevel(AccessLevel.Public);
                    sb.AddSimpleField(fieldName, typeof(string));
                    schema = sb.Finish();
                }
                else if (schemaName != null && schema.SchemaName != schemaName)
                    warnings.Add("schema " + guid + " is registered as \"" + schema.SchemaName + "\", not \"" + schemaName + "\" (line " + Line(n) + ")");
                var field = schema.GetField(fieldName) ?? throw Error(n, "the schema \"" + schema.SchemaName + "\" has no field \"" + fieldName + "\".");

                // The value is set after every document is read, so that ref= can name any element.
                deferredRefs.Add(() =>
                {
                    var target = Find(names, doc, refName) ?? throw Error(n, "ref \"" + refName + "\" names no element.");
                    var entity = new Entity(schema);
                    entity.Set(field, target.UniqueId);
                    // Element.SetEntity needs an open transaction, as in the host
                    using (var t = new Transaction(doc, "RevitHost: load model"))
                    {
                        t.Start();
                        e.SetEntity(entity);
                        if (t.Commit() != TransactionStatus.Committed)
                            throw new InvalidOperationException("storing an entity on " + e + " was rolled back: " + string.Join("; ", doc.LastFailures.Select(f => f.ToString())));
                    }
                });
            }

            // ---- lookups ----
            Level LevelOf(Document doc, XElement n)
            {
                var name = Str(n, "level");
                if (name == null) return null;
                return Find(names, doc, name) as Level ?? throw Error(n, "level \"" + name + "\" not found (it must come first).");
            }

            FamilySymbol SymbolOf(Document doc, XElement n)
            {
                var name = Req(n, "symbol");
                if (Find(names, doc, name) is FamilySymbol fs) return fs;
                var matches = doc.Elements.OfType<FamilySymbol>().Where(s => s.Name == name || s.FamilyName + ":" + s.Name == name).ToList();
                if (matches.Count == 1) return matches[0];
                throw Error(n, matches.Count == 0 ? "symbol \"" + name + "\" not found (it must come first)." : "symbol \"" + name + "\" is ambiguous: write Family:Symbol.");
            }

            // ---- value parsing ----
            static string Str(XElement n, string attr) => n.Attribute(attr)?.Value;
            static string Req(XElement n, string attr) => Str(n, attr) ?? throw Error(n, "<" + n.Name.LocalName + "> needs " + attr + "=.");
            static bool Bool(XElement n, string attr, bool dflt) => n.Attribute(attr) == null ? dflt : ParseInt(n, Str(n, attr)) != 0;
            static double Num(XElement n, string s)
            {
                if (double.TryParse(s?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
                throw Error(n, "\"" + s + "\" is not a number.");
            }
            /// <summary>An integer; also false/no (0) and true/yes (1).</summary>
            static int ParseInt(XElement n, string s)
            {
                switch ((s ?? "").Trim().ToLowerInvariant())
                {
                    case "": case "false": case "no": return 0;
                    case "true": case "yes": return 1;
                }
                if (int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return i;
                throw Error(n, "\"" + s + "\" is not an integer.");
            }
            static Guid ParseGuid(XElement n, string s)
            {
                if (Guid.TryParse(s?.Trim(), out Guid g)) return g;
                throw Error(n, "\"" + s + "\" is not a GUID.");
            }
            static double Mm(XElement n, string attr, double dflt) => n.Attribute(attr) == null ? dflt : Num(n, Str(n, attr)) / MmPerFoot;
            static double Deg(XElement n, string attr, double dflt) => n.Attribute(attr) == null ? dflt : Num(n, Str(n, attr)) * Math.PI / 180;
            static XYZ Triple(XElement n, string attr)
            {
                var s = Str(n, attr);
                if (s == null) return null;
                var parts = s.Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 3) throw Error(n, attr + "=\"" + s + "\" must be x,y,z.");
                return new XYZ(Num(n, parts[0]), Num(n, parts[1]), Num(n, parts[2]));
            }
            /// <summary>A point in mm, returned in feet.</summary>
            static XYZ Point(XElement n, string attr) { var t = Triple(n, attr); return t == null ? null : t / MmPerFoot; }
            static XYZ Vector(XElement n, string attr)
            {
                var t = Triple(n, attr);
                if (t == null) return null;
                if (t.GetLength() < 1e-12) throw Error(n, attr + " has zero length.");
                return t.Normalize();
            }
            static T Enum<T>(XElement n, string s) where T : struct
            {
                if (System.Enum.TryParse(s.Trim(), true, out T v)) return v;
                throw Error(n, "\"" + s + "\" is not a " + typeof(T).Name + " (" + string.Join(", ", System.Enum.GetNames(typeof(T))) + ").");
            }
            static BuiltInCategory Category(XElement n, string s)
            {
                var k = s.Replace(" ", "");
                if (!k.StartsWith("OST_", StringComparison.OrdinalIgnoreCase)) k = "OST_" + k;
                if (System.Enum.TryParse(k, true, out BuiltInCategory c) && c != BuiltInCategory.INVALID) return c;
                throw Error(n, "unknown category \"" + s + "\" (" + string.Join(", ", System.Enum.GetNames(typeof(BuiltInCategory)).Where(x => x != "INVALID").Select(x => x.Substring(4))) + ").");
            }
            static int Line(XObject n) => n is System.Xml.IXmlLineInfo li && li.HasLineInfo() ? li.LineNumber : 0;
            static Exception Error(XObject n, string message) => new FormatException("model file" + (n != null ? ", line " + Line(n) : "") + ": " + message);
        }
    }
}
