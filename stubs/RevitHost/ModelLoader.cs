// Stand-in for the host program: opens a model described in a small XML file of its own into the in-memory host API; not the host itself.
//
// ---------------------------------------------------------------------------------------------
// Model file format (all lengths and points in millimetres, converted to feet: 1 ft = 304.8 mm;
// angles in degrees, converted to radians; vectors (hand, facing, refDir, basis) are unitless).
// Points and vectors are written "x,y,z". Names are how elements refer to each other.
//
// <RevitModel user="alice">                          user: Application.Username (checkout status), optional
//   <Document title="Building" path="C:\m\Building.rvt" workshared="true" readOnly="false"
//             active="true" activeView="{3D}">        active: the UI document (default: first document of the main file)
//     <Workset name="MEP" open="true" editable="true" owner="bob" active="false"/>
//     <ProjectInfo> <Param .../> </ProjectInfo>
//     <Level name="Level 0" elevation="0"/>
//     <Host category="Walls" name="Wall 1" min="0,0,0" max="10000,200,3000" level="Level 0"
//           workset="..." owner="..." uniqueId="..." ifcGuid="..."> <Param/> <Entity/> </Host>
//           category: Walls | Floors | Roofs | Ceilings | StructuralFraming | ... (BuiltInCategory without "OST_")
//     <Family name="F" category="GenericModel"> <Entity/>
//       <Symbol name="S" defaultSize="w,l,h">
//         <Param .../>          a type parameter (on the symbol)
//         <InstanceParam .../>  an instance parameter every instance gets, with its default value
//         <Entity/>
//       </Symbol>
//     </Family>
//     <Instance name="POV-1" symbol="F:S" location="x,y,z" rotation="0" hand="1,0,0" facing="0,1,0"
//               mirrored="false" host="Wall 1" level="Level 0" workset="MEP" owner="bob"
//               uniqueId="..." ifcGuid="..." size="w,l,h">
//       symbol: "Family:Symbol", or a symbol name alone when it is unique in the document.
//       rotation: about Z (hand = (cos, sin, 0)); hand/facing, when given, replace it (up = hand x facing);
//       mirrored="true" then mirrors the placed instance: the reported hand flips, facing and up stay.
//       face="-Y" (+X, -X, +Y, -Y, +Z, -Z) with host: a face-based instance on that face of the host's box,
//       placed through Document.Create.NewFamilyInstance(face, location, refDir, symbol) (refDir default 1,0,0);
//       uniqueId cannot be given for those.
//       <Param name="Radius_" type="Double" value="100"/>  overrides the symbol's default or adds a parameter
//       <Entity .../>
//     </Instance>
//     <Link name="MEP.rvt" document="MEP" file="other.xml" origin="1000,0,0" rotation="90"
//           basisX="0,1,0" basisY="-1,0,0" basisZ="0,0,1"/>
//       document: title of a document of this file (or of `file`, a model file relative to this one;
//       default its first document). Transform: origin (mm) plus basisX/basisY(/basisZ), or plus a
//       rotation (degrees) about Z. The linked document becomes IsLinked (read-only for the add-in).
//     <View3D name="{3D}" perspective="false" template="false" locked="false"/>
//     <View name="Level 0" type="FloorPlan"/>
//     <Selection>                                    the current selection (used for the active document)
//       <Select element="POV-1"/>                    an element name or unique id of this document
//       <Select link="MEP.rvt" element="POV-MEP-1"/> an element of the document of that link instance
//     </Selection>
//   </Document>
//   <FamilyFile path="C:\families\Void.rfa">       what Document.LoadFamily(path) loads (Application.RegisterFamilyFile);
//     <Symbol .../>                                   family name = file name; its category: attribute category (default GenericModel)
//   </FamilyFile>                                  path may use %VAR% and {CommonApplicationData}-style special folders
// </RevitModel>
//
// <Param name="Width_" type="String|Double|Integer|ElementId" value="300" spec="Length|Number|Angle|YesNo|Text|Integer"
//        guid="shared-parameter GUID" builtIn="ALL_MODEL_MARK" readOnly="false" visible="true"/>
//   Double defaults to spec Length: value in mm. spec Angle: value in degrees. spec Number: as written.
//   Integer with spec YesNo accepts Yes/No/true/false/1/0. ElementId: the name of an element of the document.
//   type defaults to Double when spec is Length/Number/Angle, Integer for YesNo/Integer, else String.
//
// <Entity schema="GUID" name="SchemaName" vendor="V" field="F" value="text" ref="element name"/>
//   one simple string field (ref: the value is that element's UniqueId, resolved after every document is read), or
// <Entity schema="GUID" name="SchemaName">
//   <Field name="F" type="String|Int32|Double|Boolean|Guid|ElementId" value=".." ref=".."/>
//   <Map name="values"> <Entry key="k" value="v"/> </Map>     a string-to-string map field
// </Entity>
//   The schema is taken from Schema.Lookup(GUID) when it exists (registered earlier in the process), else built
//   with these fields (public read/write). ref may be "Document title:element name" for another document.
// ---------------------------------------------------------------------------------------------
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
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
            return Find(doc, name) ?? throw new ArgumentException("No element \"" + name + "\" in \"" + doc.Title + "\".");
        }
        public T Get<T>(string name, string documentTitle = null) where T : Element => (T)Get(name, documentTitle);
        /// <summary>As Get, but null when missing.</summary>
        public Element Find(Document doc, string name)
        {
            if (doc == null || name == null) return null;
            if (names.TryGetValue(doc, out var map) && map.TryGetValue(name, out var e) && e.IsValidObject) return e;
            return doc.GetElement(name) ?? doc.Elements.FirstOrDefault(x => x.Name == name);
        }
    }

    /// <summary>Reads the model XML format documented at the top of this file.</summary>
    public static class ModelLoader
    {
        public const double MmPerFoot = 304.8;

        /// <summary>Opens the model file into a new Application (not Application.Current).</summary>
        public static LoadedModel Load(string path) => Load(path, new Application());

        public static LoadedModel Load(string path, Application app)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            var full = Path.GetFullPath(path);
            if (!File.Exists(full)) throw new FileNotFoundException("Model file not found: " + full, full);
            return new Loader(app).Run(XDocument.Load(full, LoadOptions.SetLineInfo), full);
        }

        public static double FeetToMm(double ft) => ft * MmPerFoot;

        // -----------------------------------------------------------------------------------
        sealed class Loader
        {
            readonly Application app;
            readonly Dictionary<string, List<Document>> files = new Dictionary<string, List<Document>>(StringComparer.OrdinalIgnoreCase);
            readonly List<Document> documents = new List<Document>();
            readonly Dictionary<Document, Dictionary<string, Element>> names = new Dictionary<Document, Dictionary<string, Element>>();
            readonly Dictionary<Document, XElement> docNodes = new Dictionary<Document, XElement>();
            readonly Dictionary<Document, string> docFiles = new Dictionary<Document, string>();
            readonly List<Action> deferredRefs = new List<Action>();
            readonly List<Action> deferredLinks = new List<Action>();
            readonly List<Action> finalize = new List<Action>();
            readonly List<string> warnings = new List<string>();

            public Loader(Application app) { this.app = app ?? throw new ArgumentNullException(nameof(app)); }

            public LoadedModel Run(XDocument xdoc, string fullPath)
            {
                var mainDocs = ReadFile(xdoc, fullPath);
                // every file (linked ones too) is read by now: references, then links, then read-only flags and views
                for (int i = 0; i < deferredRefs.Count; i++) deferredRefs[i]();
                deferredRefs.Clear();
                for (int i = 0; i < deferredLinks.Count; i++) deferredLinks[i]();
                deferredLinks.Clear();
                for (int i = 0; i < finalize.Count; i++) finalize[i]();
                finalize.Clear();

                var activeNode = mainDocs.FirstOrDefault(d => Bool(docNodes[d], "active", false)) ?? mainDocs.FirstOrDefault()
                    ?? throw Error(xdoc.Root, "the model has no <Document>.");
                var uiApp = new UIApplication(app);
                var uidoc = new UIDocument(activeNode);
                uiApp.ActiveUIDocument = uidoc;
                ApplySelection(activeNode, uidoc);
                foreach (var d in documents.Where(d => d != activeNode && docNodes[d].Element("Selection") != null))
                    warnings.Add("selection of \"" + d.Title + "\" ignored: it is not the active document");
                return new LoadedModel(app, uiApp, activeNode, documents, names, warnings);
            }

            // ---- files and documents ----
            List<Document> ReadFile(XDocument xdoc, string fullPath)
            {
                if (files.TryGetValue(fullPath, out var known)) return known;
                var root = xdoc.Root;
                if (root == null || root.Name.LocalName != "RevitModel") throw Error(root, "the root element must be <RevitModel>.");
                var list = new List<Document>();
                files[fullPath] = list;
                var user = Str(root, "user");
                if (!string.IsNullOrEmpty(user)) app.Username = user;

                foreach (var ff in root.Elements("FamilyFile")) RegisterFamilyFile(ff);
                foreach (var dn in root.Elements("Document"))
                {
                    var doc = new Document(Req(dn, "title"), Str(dn, "path") ?? Req(dn, "title") + ".rvt", app);
                    doc.IsWorkshared = Bool(dn, "workshared", false);
                    names[doc] = new Dictionary<string, Element>(StringComparer.Ordinal);
                    docNodes[doc] = dn; docFiles[doc] = fullPath;
                    list.Add(doc); documents.Add(doc);
                }
                foreach (var doc in list) ReadDocument(doc, docNodes[doc]);
                return list;
            }

            void ReadDocument(Document doc, XElement dn)
            {
                foreach (var w in dn.Elements("Workset"))
                {
                    var ws = doc.AddWorkset(Req(w, "name"), Bool(w, "open", true), Bool(w, "editable", true), Str(w, "owner"));
                    if (Bool(w, "active", false)) doc.SetActiveWorkset(ws.Id);
                }
                foreach (var n in dn.Elements())
                {
                    switch (n.Name.LocalName)
                    {
                        case "Workset": case "Selection": break;
                        case "ProjectInfo": ApplyCommon(doc, doc.ProjectInformation, n); break;
                        case "Level": ReadLevel(doc, n); break;
                        case "Host": ReadHost(doc, n); break;
                        case "Family": ReadFamily(doc, n); break;
                        case "Instance": ReadInstance(doc, n); break;
                        case "View3D":
                            Register(doc, n, doc.AddView3D(Req(n, "name"), Bool(n, "perspective", false), Bool(n, "template", false), Bool(n, "locked", false), Str(n, "uniqueId")));
                            break;
                        case "View":
                            Register(doc, n, doc.AddView(Req(n, "name"), Enum<ViewType>(n, Str(n, "type") ?? "FloorPlan"), Bool(n, "template", false), Str(n, "uniqueId")));
                            break;
                        case "Link":
                            {
                                // a linked file's documents are read now (so that ref= can name their elements); the link itself comes later
                                var node = n;
                                var file = Str(n, "file");
                                if (file != null)
                                {
                                    var full = LinkFile(doc, n, file);
                                    ReadFile(XDocument.Load(full, LoadOptions.SetLineInfo), full);
                                }
                                deferredLinks.Add(() => ReadLink(doc, node));
                                break;
                            }
                        default: throw Error(n, "unknown element <" + n.Name.LocalName + "> in <Document>.");
                    }
                }
                var activeView = Str(dn, "activeView");
                var readOnly = Bool(dn, "readOnly", false);
                finalize.Add(() =>
                {
                    if (activeView != null)
                        doc.ActiveView = Find(doc, activeView) as View ?? throw Error(dn, "activeView \"" + activeView + "\" is not a view of \"" + doc.Title + "\".");
                    else if (doc.ActiveView == null)
                        doc.ActiveView = doc.Elements.OfType<View3D>().FirstOrDefault() ?? doc.Elements.OfType<View>().FirstOrDefault();
                    doc.LastFailures.Clear();
                    if (readOnly) doc.IsReadOnly = true;
                });
            }

            void ReadLevel(Document doc, XElement n)
            {
                var l = doc.AddLevel(Req(n, "name"), Mm(n, "elevation", 0), Str(n, "uniqueId"));
                ApplyCommon(doc, l, n);
            }

            void ReadHost(Document doc, XElement n)
            {
                var h = doc.AddHost(Category(n, Req(n, "category")), Req(n, "name"), Point(n, "min", true), Point(n, "max", true),
                    LevelOf(doc, n), Str(n, "uniqueId"));
                ApplyCommon(doc, h, n);
            }

            void ReadFamily(Document doc, XElement n)
            {
                var f = doc.AddFamily(Req(n, "name"), Category(n, Str(n, "category") ?? "GenericModel"), Str(n, "uniqueId"));
                ApplyCommon(doc, f, n, skip: new[] { "Symbol" });
                foreach (var sn in n.Elements("Symbol")) ReadSymbol(doc, f, sn);
            }

            void ReadSymbol(Document doc, Family f, XElement sn)
            {
                var s = doc.AddSymbol(f, Req(sn, "name"), Str(sn, "uniqueId"));
                if (sn.Attribute("defaultSize") != null) s.SetDefaultSize(Point(sn, "defaultSize", true));
                foreach (var p in sn.Elements("InstanceParam"))
                {
                    var pd = ParseParam(doc, p);
                    s.AddInstanceParameter(pd.Name, pd.Type, pd.Value, pd.Guid, pd.BuiltIn, pd.ReadOnly, pd.Spec, pd.Unit, null, pd.Visible);
                }
                ApplyCommon(doc, s, sn, skip: new[] { "InstanceParam" });
                names[doc][f.Name + ":" + s.Name] = s;
            }

            void ReadInstance(Document doc, XElement n)
            {
                var symbol = SymbolOf(doc, n);
                var point = Point(n, "location", true) ?? XYZ.Zero;
                var level = LevelOf(doc, n);
                var name = Str(n, "name");
                var hostName = Str(n, "host");
                Element host = null;
                if (hostName != null) host = Find(doc, hostName) ?? throw Error(n, "host \"" + hostName + "\" not found (it must come before the instance).");
                FamilyInstance inst;
                var face = Str(n, "face");
                if (face != null)
                {
                    if (host == null) throw Error(n, "face=\"" + face + "\" needs a host.");
                    if (n.Attribute("uniqueId") != null) throw Error(n, "uniqueId cannot be given for a face-based instance.");
                    var planar = FaceOf(n, host, face);
                    var refDir = Vector(n, "refDir") ?? Vector(n, "hand") ?? XYZ.BasisX;
                    if (refDir.CrossProduct(planar.FaceNormal).GetLength() < 1e-9) refDir = Math.Abs(planar.FaceNormal.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX;
                    using (var t = new Transaction(doc, "RevitHost: load model"))
                    {
                        t.Start();
                        inst = doc.Create.NewFamilyInstance(planar, point, refDir, symbol);
                        if (name != null) inst.Name = name;
                        var status = t.Commit();
                        if (status != TransactionStatus.Committed)
                            throw Error(n, "placing the face-based instance failed: " + string.Join("; ", doc.LastFailures.Select(f => f.ToString())));
                        foreach (var f in doc.LastFailures) warnings.Add(doc.Title + ": " + name + ": " + f);
                    }
                    if (level != null) inst.SetLevel(level);
                }
                else
                {
                    inst = doc.AddFamilyInstance(symbol, point, Deg(n, "rotation", 0), host, level, name, Str(n, "uniqueId"));
                    var hand = Vector(n, "hand"); var facing = Vector(n, "facing");
                    if (hand != null || facing != null)
                    {
                        hand = hand ?? inst.HandOrientation; facing = facing ?? inst.FacingOrientation;
                        inst.SetOrientation(hand, facing);
                    }
                    // mirroring comes after the placement: the reported hand flips, facing and up stay
                    if (Bool(n, "mirrored", false)) inst.SetMirrored(true);
                }
                if (n.Attribute("size") != null) inst.SetSize(Point(n, "size", true));
                ApplyCommon(doc, inst, n);
            }

            PlanarFace FaceOf(XElement n, Element host, string face)
            {
                XYZ want;
                switch (face.Trim().ToUpperInvariant())
                {
                    case "+X": case "X": want = XYZ.BasisX; break;
                    case "-X": want = XYZ.BasisX.Negate(); break;
                    case "+Y": case "Y": want = XYZ.BasisY; break;
                    case "-Y": want = XYZ.BasisY.Negate(); break;
                    case "+Z": case "Z": want = XYZ.BasisZ; break;
                    case "-Z": want = XYZ.BasisZ.Negate(); break;
                    default: throw Error(n, "face must be one of +X -X +Y -Y +Z -Z.");
                }
                var geo = host.get_Geometry(new Options()) ?? throw Error(n, "the host has no geometry.");
                var f = geo.OfType<Solid>().SelectMany(s => s.Faces.Cast<Face>()).OfType<PlanarFace>()
                    .FirstOrDefault(p => p.FaceNormal.IsAlmostEqualTo(want, 1e-6));
                return f ?? throw Error(n, "the host has no face " + face + ".");
            }

            void ReadLink(Document doc, XElement n)
            {
                Document target;
                var file = Str(n, "file");
                var title = Str(n, "document");
                if (file != null)
                {
                    var full = LinkFile(doc, n, file);
                    var docs = files[full];
                    target = title == null ? docs.FirstOrDefault() : docs.FirstOrDefault(d => d.Title == title);
                    if (target == null) throw Error(n, "no document " + (title ?? "") + " in " + full);
                }
                else
                {
                    if (title == null) throw Error(n, "<Link> needs document= (and/or file=).");
                    target = documents.FirstOrDefault(d => d.Title == title && docFiles[d] == docFiles[doc]) ?? documents.FirstOrDefault(d => d.Title == title)
                        ?? throw Error(n, "no document titled \"" + title + "\".");
                }
                if (target == doc) throw Error(n, "a document cannot link itself.");
                var link = doc.AddLink(target, TransformOf(n), Str(n, "name") ?? target.Title + ".rvt", Str(n, "uniqueId"));
                ApplyCommon(doc, link, n);
            }

            string LinkFile(Document doc, XElement n, string file)
            {
                var full = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(docFiles[doc]), Expand(file)));
                if (!File.Exists(full)) throw Error(n, "link file not found: " + full);
                return full;
            }

            static void RunNew(List<Action> list, int from)
            {
                // runs (and removes) the actions added since `from` (a family file built while the add-in runs)
                var fresh = list.Skip(from).ToList();
                list.RemoveRange(from, fresh.Count);
                foreach (var a in fresh) a();
            }

            Transform TransformOf(XElement n)
            {
                Transform t;
                var bx = Vector(n, "basisX"); var by = Vector(n, "basisY"); var bz = Vector(n, "basisZ");
                if (bx != null || by != null)
                {
                    if (bx == null || by == null) throw Error(n, "give both basisX and basisY.");
                    t = Transform.Identity;
                    t.BasisX = bx; t.BasisY = by; t.BasisZ = bz ?? bx.CrossProduct(by);
                }
                else t = Transform.CreateRotation(XYZ.BasisZ, Deg(n, "rotation", 0));
                t.Origin = Point(n, "origin", true) ?? XYZ.Zero;
                return t;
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
                        var e = Find(doc, elName) ?? throw Error(s, "selected element \"" + elName + "\" not found in \"" + doc.Title + "\".");
                        ids.Add(e.Id);
                    }
                    else
                    {
                        var li = Find(doc, linkName) as RevitLinkInstance ?? throw Error(s, "\"" + linkName + "\" is not a link instance of \"" + doc.Title + "\".");
                        var ld = li.GetLinkDocument() ?? throw Error(s, "the link \"" + linkName + "\" has no document.");
                        var e = Find(ld, elName) ?? throw Error(s, "element \"" + elName + "\" not found in linked \"" + ld.Title + "\".");
                        linked.Add(Tuple.Create(li, e));
                    }
                }
                uidoc.Selection.SetElementIds(ids);
                foreach (var l in linked) uidoc.Selection.AddLinkedElement(l.Item1, l.Item2);
            }

            void RegisterFamilyFile(XElement ff)
            {
                var path = Expand(Req(ff, "path"));
                var category = Category(ff, Str(ff, "category") ?? "GenericModel");
                var symbols = ff.Elements("Symbol").ToList();
                app.RegisterFamilyFile(path, fam =>
                {
                    var doc = fam.Document;
                    if (category != BuiltInCategory.OST_GenericModel) fam.SetCategory(category);
                    if (!names.ContainsKey(doc)) names[doc] = new Dictionary<string, Element>();
                    if (symbols.Count == 0) doc.AddSymbol(fam, fam.Name);
                    int from = deferredRefs.Count;
                    foreach (var sn in symbols) ReadSymbol(doc, fam, sn);
                    RunNew(deferredRefs, from);
                });
            }

            // ---- common children: parameters, entities, identity ----
            void Register(Document doc, XElement n, Element e)
            {
                var name = Str(n, "name");
                if (name != null && !names[doc].ContainsKey(name)) names[doc][name] = e;
            }

            void ApplyCommon(Document doc, Element e, XElement n, string[] skip = null)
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
                    if (skip != null && skip.Contains(kind)) continue;
                    if (kind == "Param") SetParam(doc, e, c);
                    else if (kind == "Entity") ReadEntity(doc, e, c);
                    else throw Error(c, "unknown element <" + kind + "> in <" + n.Name.LocalName + ">.");
                }
            }

            void SetParam(Document doc, Element e, XElement p)
            {
                var existing = e.LookupParameter(Req(p, "name"));
                var pd = ParseParam(doc, p, existing);
                bool sameKind = existing != null && existing.StorageType == pd.Type && p.Attribute("guid") == null && p.Attribute("builtIn") == null
                    && p.Attribute("spec") == null && p.Attribute("readOnly") == null;
                if (sameKind) existing.SetInitialValue(pd.Value);
                else e.AddParameter(pd.Name, pd.Type, pd.Value, pd.Guid, pd.BuiltIn, pd.ReadOnly, pd.Spec, pd.Unit, null, pd.Visible);
            }

            sealed class ParamDef
            {
                public string Name; public StorageType Type; public object Value; public Guid? Guid; public BuiltInParameter BuiltIn;
                public bool ReadOnly, Visible; public ForgeTypeId Spec, Unit;
            }

            /// <summary>existing: a parameter of that name already on the element; its storage type and spec are the defaults.</summary>
            ParamDef ParseParam(Document doc, XElement p, Parameter existing = null)
            {
                var pd = new ParamDef { Name = Req(p, "name"), ReadOnly = Bool(p, "readOnly", false), Visible = Bool(p, "visible", true), BuiltIn = BuiltInParameter.INVALID };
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
                    typeName = s == "length" || s == "number" || s == "angle" ? "Double" : s == "yesno" || s == "integer" ? "Integer" : "String";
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
                    case "text": pd.Spec = SpecTypeId.String.Text; break;
                    case "integer": pd.Spec = SpecTypeId.Int.Integer; break;
                    default: throw Error(p, "unknown spec \"" + specName + "\" (Length, Number, Angle, YesNo, Text, Integer).");
                }
                var g = Str(p, "guid");
                if (g != null) pd.Guid = ParseGuid(p, g);
                var bip = Str(p, "builtIn");
                if (bip != null) pd.BuiltIn = Enum<BuiltInParameter>(p, bip);
                var raw = Str(p, "value") ?? p.Value;
                switch (pd.Type)
                {
                    case StorageType.String: pd.Value = raw ?? string.Empty; break;
                    case StorageType.Double:
                        double d = string.IsNullOrWhiteSpace(raw) ? 0 : Num(p, raw);
                        pd.Value = pd.Spec == SpecTypeId.Length ? d / MmPerFoot : pd.Spec == SpecTypeId.Angle ? d * Math.PI / 180 : d;
                        break;
                    case StorageType.Integer: pd.Value = ParseInt(p, raw); break;
                    case StorageType.ElementId:
                        if (string.IsNullOrWhiteSpace(raw)) pd.Value = ElementId.InvalidElementId;
                        else if (long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out long idv)) pd.Value = new ElementId(idv);
                        else pd.Value = (Find(doc, raw) ?? throw Error(p, "element \"" + raw + "\" not found (it must come first).")).Id;
                        break;
                    default: throw Error(p, "storage type None cannot hold a value.");
                }
                return pd;
            }

            void ReadEntity(Document doc, Element e, XElement n)
            {
                var guid = ParseGuid(n, Req(n, "schema"));
                var schemaName = Str(n, "name");
                var fields = new List<XElement>();
                if (n.Attribute("field") != null)
                    fields.Add(new XElement("Field", new XAttribute("name", Str(n, "field")), new XAttribute("type", "String"),
                        n.Attribute("value") != null ? new XAttribute("value", Str(n, "value")) : null,
                        n.Attribute("ref") != null ? new XAttribute("ref", Str(n, "ref")) : null));
                fields.AddRange(n.Elements().Where(c => c.Name.LocalName == "Field" || c.Name.LocalName == "Map"));
                foreach (var c in n.Elements().Where(c => c.Name.LocalName != "Field" && c.Name.LocalName != "Map"))
                    throw Error(c, "unknown element <" + c.Name.LocalName + "> in <Entity>.");

                var schema = Schema.Lookup(guid);
                if (schema == null)
                {
                    if (string.IsNullOrEmpty(schemaName)) throw Error(n, "the schema " + guid + " is not registered: give its name= to build it.");
                    var sb = new SchemaBuilder(guid);
                    sb.SetSchemaName(schemaName);
                    sb.SetVendorId(Str(n, "vendor") ?? "REVITHOST");
                    sb.SetReadAccessLevel(AccessLevel.Public); sb.SetWriteAccessLevel(AccessLevel.Public);
                    foreach (var f in fields)
                    {
                        if (f.Name.LocalName == "Map") sb.AddMapField(Req(f, "name"), typeof(string), typeof(string));
                        else sb.AddSimpleField(Req(f, "name"), FieldType(f));
                    }
                    schema = sb.Finish();
                }
                else if (schemaName != null && schema.SchemaName != schemaName)
                    warnings.Add("schema " + guid + " is registered as \"" + schema.SchemaName + "\", not \"" + schemaName + "\" (line " + Line(n) + ")");

                // Values are set after every document is read, so that ref= can name any element.
                deferredRefs.Add(() =>
                {
                    var entity = e.GetEntity(schema);
                    if (!entity.IsValid()) entity = new Entity(schema);
                    foreach (var f in fields)
                    {
                        var fname = Req(f, "name");
                        var field = schema.GetField(fname) ?? throw Error(f, "the schema \"" + schema.SchemaName + "\" has no field \"" + fname + "\".");
                        if (f.Name.LocalName == "Map")
                        {
                            var map = new Dictionary<string, string>();
                            foreach (var en in f.Elements("Entry")) map[Req(en, "key")] = Str(en, "value") ?? en.Value;
                            entity.Set<IDictionary<string, string>>(field, map);
                        }
                        else SetField(doc, entity, field, f);
                    }
                    SetEntityOutsideTransaction(e, entity);
                });
            }

            Type FieldType(XElement f)
            {
                switch ((Str(f, "type") ?? "String").ToLowerInvariant())
                {
                    case "string": return typeof(string);
                    case "int": case "int32": case "integer": return typeof(int);
                    case "double": return typeof(double);
                    case "bool": case "boolean": return typeof(bool);
                    case "guid": return typeof(Guid);
                    case "elementid": return typeof(ElementId);
                    default: throw Error(f, "unknown field type \"" + Str(f, "type") + "\" (String, Int32, Double, Boolean, Guid, ElementId).");
                }
            }

            void SetField(Document doc, Entity entity, Field field, XElement f)
            {
                var refName = Str(f, "ref");
                Element refEl = null;
                if (refName != null) refEl = ResolveRef(doc, f, refName);
                var raw = Str(f, "value") ?? f.Value;
                var t = field.ValueType;
                if (t == typeof(string)) entity.Set(field, refEl != null ? refEl.UniqueId : raw ?? string.Empty);
                else if (t == typeof(ElementId)) entity.Set(field, refEl != null ? refEl.Id : new ElementId(long.Parse(raw, CultureInfo.InvariantCulture)));
                else if (t == typeof(int)) entity.Set(field, ParseInt(f, raw));
                else if (t == typeof(double)) entity.Set(field, Num(f, raw));
                else if (t == typeof(bool)) entity.Set(field, ParseInt(f, raw) != 0);
                else if (t == typeof(Guid)) entity.Set(field, ParseGuid(f, raw));
                else throw Error(f, "fields of type " + t.Name + " cannot be written from the model file.");
            }

            Element ResolveRef(Document doc, XElement at, string refName)
            {
                var e = Find(doc, refName);
                if (e != null) return e;
                int colon = refName.IndexOf(':');
                if (colon > 0)
                {
                    var other = documents.FirstOrDefault(d => d.Title == refName.Substring(0, colon));
                    e = Find(other, refName.Substring(colon + 1));
                    if (e != null) return e;
                }
                throw Error(at, "ref \"" + refName + "\" names no element.");
            }

            static void SetEntityOutsideTransaction(Element e, Entity entity)
            {
                // Element.SetEntity needs an open transaction (as in the host): the loader opens one, unless one is
                // already open (a family file loaded by the add-in's Document.LoadFamily inside its transaction).
                try { e.SetEntity(entity); return; }
                catch (Autodesk.Revit.Exceptions.ModificationOutsideTransactionException) { }
                using (var t = new Transaction(e.Document, "RevitHost: load model"))
                {
                    t.Start();
                    e.SetEntity(entity);
                    if (t.Commit() != TransactionStatus.Committed)
                        throw new InvalidOperationException("storing an entity on " + e + " was rolled back: " + string.Join("; ", e.Document.LastFailures.Select(f => f.ToString())));
                }
            }

            // ---- lookups ----
            Element Find(Document doc, string name)
            {
                if (doc == null || name == null) return null;
                if (names.TryGetValue(doc, out var map) && map.TryGetValue(name, out var e)) return e;
                return doc.GetElement(name);
            }

            Level LevelOf(Document doc, XElement n)
            {
                var name = Str(n, "level");
                if (name == null) return null;
                return Find(doc, name) as Level ?? throw Error(n, "level \"" + name + "\" not found (it must come first).");
            }

            FamilySymbol SymbolOf(Document doc, XElement n)
            {
                var name = Req(n, "symbol");
                if (Find(doc, name) is FamilySymbol fs) return fs;
                var matches = doc.Elements.OfType<FamilySymbol>().Where(s => s.Name == name || s.FamilyName + ":" + s.Name == name).ToList();
                if (matches.Count == 1) return matches[0];
                throw Error(n, matches.Count == 0 ? "symbol \"" + name + "\" not found (it must come first)." : "symbol \"" + name + "\" is ambiguous: write Family:Symbol.");
            }

            // ---- value parsing ----
            static string Str(XElement n, string attr) => n.Attribute(attr)?.Value;
            static string Req(XElement n, string attr) => Str(n, attr) ?? throw Error(n, "<" + n.Name.LocalName + "> needs " + attr + "=.");
            static bool Bool(XElement n, string attr, bool dflt)
            {
                var s = Str(n, attr);
                if (s == null) return dflt;
                switch (s.Trim().ToLowerInvariant())
                {
                    case "true": case "yes": case "1": return true;
                    case "false": case "no": case "0": return false;
                    default: throw Error(n, attr + "=\"" + s + "\" is not true/false.");
                }
            }
            static double Num(XElement n, string s)
            {
                if (double.TryParse(s?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
                throw Error(n, "\"" + s + "\" is not a number.");
            }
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
            /// <summary>A point or size in mm, returned in feet.</summary>
            static XYZ Point(XElement n, string attr, bool mm) { var t = Triple(n, attr); return t == null ? null : mm ? t / MmPerFoot : t; }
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
            /// <summary>%VAR% environment variables and {SpecialFolderName} (e.g. {CommonApplicationData}).</summary>
            static string Expand(string path)
            {
                path = Environment.ExpandEnvironmentVariables(path);
                foreach (Environment.SpecialFolder f in System.Enum.GetValues(typeof(Environment.SpecialFolder)))
                {
                    var token = "{" + f + "}";
                    if (path.IndexOf(token, StringComparison.OrdinalIgnoreCase) >= 0)
                        path = System.Text.RegularExpressions.Regex.Replace(path, System.Text.RegularExpressions.Regex.Escape(token), Environment.GetFolderPath(f).Replace("$", "$$"),
                            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                }
                return path;
            }
            static int Line(XObject n) => n is System.Xml.IXmlLineInfo li && li.HasLineInfo() ? li.LineNumber : 0;
            static Exception Error(XObject n, string message) => new FormatException("model file" + (n != null ? ", line " + Line(n) : "") + ": " + message);
        }
    }
}
