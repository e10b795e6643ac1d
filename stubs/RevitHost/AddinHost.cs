// Stand-in for the host program: reads .addin manifests, loads add-in assemblies, starts their applications and runs external commands; not the host itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    /// <summary>One &lt;AddIn&gt; entry of a manifest.</summary>
    public sealed class AddinEntry
    {
        public string Type { get; set; }
        public string Name { get; set; }
        /// <summary>As written in the manifest.</summary>
        public string Assembly { get; set; }
        /// <summary>Resolved: absolute, relative to the manifest's folder.</summary>
        public string AssemblyPath { get; set; }
        public string FullClassName { get; set; }
        public string AddInId { get; set; }
        public string VendorId { get; set; }
        public override string ToString() =>
            "AddIn Type=" + Type + " Name=\"" + Name + "\" Assembly=" + Assembly + " FullClassName=" + FullClassName + " AddInId=" + AddInId + " VendorId=" + VendorId;
    }

    /// <summary>Loads add-ins the way the host does and runs their commands; everything it does is written to Log.</summary>
    public sealed class AddinHost
    {
        readonly List<Assembly> assemblies = new List<Assembly>();
        readonly List<Tuple<AddinEntry, IExternalApplication>> started = new List<Tuple<AddinEntry, IExternalApplication>>();
        readonly HashSet<string> probeDirs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public AddinHost(TextWriter log, UIControlledApplication controlledApplication)
        {
            Log = log ?? TextWriter.Null;
            ControlledApplication = controlledApplication ?? throw new ArgumentNullException(nameof(controlledApplication));
            AppDomain.CurrentDomain.AssemblyResolve += Resolve;
        }

        public TextWriter Log { get; }
        public UIControlledApplication ControlledApplication { get; }
        public IReadOnlyList<Assembly> Assemblies => assemblies;

        // ---- manifests ----
        /// <summary>Reads every AddIn entry of a manifest file.</summary>
        public static List<AddinEntry> ReadManifest(string manifestPath)
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(manifestPath));
            var root = XDocument.Load(manifestPath).Root;
            if (root == null || root.Name.LocalName != "RevitAddIns") throw new FormatException(manifestPath + ": the root element must be <RevitAddIns>.");
            var list = new List<AddinEntry>();
            foreach (var a in root.Elements("AddIn"))
            {
                string V(string n) => a.Element(n)?.Value?.Trim();
                var asm = V("Assembly") ?? "";
                list.Add(new AddinEntry
                {
                    Type = a.Attribute("Type")?.Value ?? "", Name = V("Name"),
                    Assembly = asm, AssemblyPath = asm.Length == 0 ? "" : Path.GetFullPath(Path.IsPathRooted(asm) ? asm : Path.Combine(dir, asm)),
                    FullClassName = V("FullClassName"), AddInId = V("AddInId"), VendorId = V("VendorId"),
                });
            }
            return list;
        }

        /// <summary>The .addin files of the folder, sorted by name.</summary>
        public static List<string> FindManifests(string dir) =>
            Directory.Exists(dir) ? Directory.GetFiles(dir, "*.addin").OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList() : new List<string>();

        // ---- loading ----
        /// <summary>Assembly.LoadFrom; null (with "add-in assembly not found: PATH") when the file is missing.</summary>
        public Assembly LoadAssembly(string path)
        {
            if (!File.Exists(path)) { Log.WriteLine("add-in assembly not found: " + path); return null; }
            probeDirs.Add(Path.GetDirectoryName(path));
            try
            {
                var asm = Assembly.LoadFrom(path);
                assemblies.Add(asm);
                Log.WriteLine("loaded " + asm.FullName + " from " + path);
                return asm;
            }
            catch (Exception ex)
            {
                Log.WriteLine("add-in assembly could not be loaded: " + path);
                WriteException(Log, ex, "  ");
                return null;
            }
        }

        Assembly Resolve(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name).Name;
            var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            if (loaded != null) return loaded;
            foreach (var dir in probeDirs.ToList())
            {
                var p = Path.Combine(dir, name + ".dll");
                if (File.Exists(p)) { try { return Assembly.LoadFrom(p); } catch (Exception) { } }
            }
            return null;
        }

        /// <summary>
        /// Creates the application class of an Application entry and calls OnStartup; prints the result (or the
        /// exception) and the ribbon the add-in made. Returns false when nothing was started.
        /// </summary>
        public bool StartApplication(AddinEntry entry)
        {
            var asm = LoadAssembly(entry.AssemblyPath);
            if (asm == null) return false;
            Type type;
            try { type = asm.GetType(entry.FullClassName, false); }
            catch (Exception ex) { Log.WriteLine("application class " + entry.FullClassName + " could not be loaded:"); WriteException(Log, ex, "  "); return false; }
            if (type == null) { Log.WriteLine("application class not found: " + entry.FullClassName + " in " + asm.GetName().Name); return false; }
            IExternalApplication application;
            try
            {
                var o = Activator.CreateInstance(type);
                application = o as IExternalApplication;
                if (application == null) { Log.WriteLine(type.FullName + " does not implement IExternalApplication"); return false; }
            }
            catch (Exception ex) { Log.WriteLine("creating " + type.FullName + " threw:"); WriteException(Log, ex, "  "); return false; }

            int panelsBefore = ControlledApplication.RibbonPanels.Count;
            Log.WriteLine("OnStartup " + type.FullName);
            try
            {
                var r = application.OnStartup(ControlledApplication);
                Log.WriteLine("  Result: " + r);
            }
            catch (Exception ex)
            {
                Log.WriteLine("  OnStartup threw:");
                WriteException(Log, ex, "    ");
            }
            // started even when it failed: the host still calls OnShutdown on it
            started.Add(Tuple.Create(entry, application));
            PrintRibbon(Log, ControlledApplication, panelsBefore);
            return true;
        }

        /// <summary>OnShutdown of every started application, in reverse order.</summary>
        public void ShutdownAll()
        {
            for (int i = started.Count - 1; i >= 0; i--)
            {
                var app = started[i].Item2;
                Log.WriteLine("OnShutdown " + app.GetType().FullName);
                try { Log.WriteLine("  Result: " + app.OnShutdown(ControlledApplication)); }
                catch (Exception ex) { Log.WriteLine("  OnShutdown threw:"); WriteException(Log, ex, "    "); }
            }
            started.Clear();
        }

        // ---- commands ----
        /// <summary>The command type by full name in the loaded add-in assemblies (null when none has it).</summary>
        public Type FindCommandType(string fullName)
        {
            foreach (var a in assemblies)
            {
                try { var t = a.GetType(fullName, false); if (t != null) return t; }
                catch (Exception) { }
            }
            return null;
        }

        /// <summary>Creates the command and calls Execute; prints "Result: X", the message and what the command left behind.</summary>
        public Result? RunCommand(string fullName, UIApplication uiApp)
        {
            Log.WriteLine("Command " + fullName);
            var type = FindCommandType(fullName);
            if (type == null) { Log.WriteLine("  command class not found: " + fullName); return null; }
            // Revit refuses to run an external command class that has no Transaction attribute.
            // This stub still creates and runs the command, and only logs that the attribute is
            // missing.
            var ta = type.GetCustomAttributes(typeof(TransactionAttribute), false).OfType<TransactionAttribute>().FirstOrDefault();
            Log.WriteLine("  transaction mode: " + (ta == null ? "(no Transaction attribute: the host would refuse this command)" : ta.Mode.ToString()));
            IExternalCommand command;
            try
            {
                command = Activator.CreateInstance(type) as IExternalCommand;
                if (command == null) { Log.WriteLine("  " + type.FullName + " does not implement IExternalCommand"); return null; }
            }
            catch (Exception ex) { Log.WriteLine("  creating " + type.FullName + " threw:"); WriteException(Log, ex, "    "); return null; }

            var app = uiApp.Application;
            int journalBefore = app.JournalComments.Count;
            string message = string.Empty;
            Result? result = null;
            try
            {
                // When Execute returns Failed, Revit shows the message to the user and highlights
                // the elements the command put into the ElementSet. This stub passes a fresh empty
                // ElementSet and never reads it back. It only writes the message to the log,
                // whatever the result.
                result = command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
                Log.WriteLine("  Result: " + result);
            }
            catch (Exception ex)
            {
                Log.WriteLine("  Execute threw:");
                WriteException(Log, ex, "    ");
            }
            Log.WriteLine("  message: " + (message == null ? "(null)" : "\"" + message + "\""));
            foreach (var c in app.JournalComments.Skip(journalBefore)) Log.WriteLine("  journal: " + c.Replace("\n", "\n           "));
            var uidoc = uiApp.ActiveUIDocument;
            if (uidoc != null)
            {
                var sel = uidoc.Selection;
                Log.WriteLine("  selection after: " + Describe(uidoc.Document, sel.GetElementIds())
                    + (sel.LinkedElements.Count > 0 ? " + linked " + string.Join(", ", sel.LinkedElements.Select(l => "\"" + l.Item1.Name + "\":#" + l.Item2.Id)) : ""));
                if (sel.Prompts.Count > 0) Log.WriteLine("  pick prompts: " + string.Join(" | ", sel.Prompts.Select(p => "\"" + p + "\"")));
                if (uidoc.ShownElementHistory.Count > 0) Log.WriteLine("  ShowElements: " + string.Join(" | ", uidoc.ShownElementHistory.Select(ids => Describe(uidoc.Document, ids))));
            }
            return result;
        }

        static string Describe(Document doc, ICollection<ElementId> ids) =>
            ids.Count == 0 ? "(none)" : string.Join(", ", ids.Select(i => "#" + i + (doc.GetElement(i) is Element e ? " \"" + e.Name + "\"" : "")));

        // ---- printing ----
        public static void PrintRibbon(TextWriter w, UIControlledApplication uic, int fromPanel = 0)
        {
            var panels = uic.RibbonPanels.Skip(fromPanel).ToList();
            if (panels.Count == 0) { w.WriteLine("  (no ribbon panel)"); return; }
            foreach (var p in panels)
            {
                w.WriteLine("  panel \"" + p.Name + "\" tab=\"" + p.TabName + "\"");
                bool inStack = false;
                foreach (var item in p.Entries)
                {
                    if (item.IsStacked && !inStack) w.WriteLine("    stacked:");
                    inStack = item.IsStacked;
                    PrintItem(w, item, item.IsStacked ? "      " : "    ");
                }
            }
        }

        static void PrintItem(TextWriter w, RibbonItem item, string indent)
        {
            if (item is RibbonSeparator) { w.WriteLine(indent + "separator"); return; }
            var line = indent + item.ItemType + " \"" + item.Name + "\" text=\"" + item.ItemText + "\"";
            if (item is PushButton pb) line += " class=" + pb.ClassName + " assembly=" + Path.GetFileName(pb.AssemblyName ?? "");
            if (item is RibbonButton rb) line += " image=" + (rb.HasImage ? "yes" : "no") + " largeImage=" + (rb.HasLargeImage ? "yes" : "no");
            if (item.HasToolTipImage) line += " toolTipImage=yes";
            if (!string.IsNullOrEmpty(item.ToolTip)) line += " tooltip=\"" + item.ToolTip + "\"";
            w.WriteLine(line);
            if (item is PulldownButton pd)
            {
                if (item is SplitButton sb && sb.CurrentButton != null) w.WriteLine(indent + "  current: \"" + sb.CurrentButton.Name + "\"");
                foreach (var sub in pd.Entries) PrintItem(w, sub, indent + "  ");
            }
        }

        /// <summary>"Type: message" for the exception and each inner one, then the innermost one's first stack lines.</summary>
        public static void WriteException(TextWriter w, Exception ex, string indent)
        {
            var e = ex; string prefix = "";
            Exception innermost = ex;
            while (e != null)
            {
                w.WriteLine(indent + prefix + e.GetType().FullName + ": " + e.Message);
                if (e is ReflectionTypeLoadException rtl)
                    foreach (var le in rtl.LoaderExceptions.Where(x => x != null).Take(5)) w.WriteLine(indent + "  loader: " + le.GetType().FullName + ": " + le.Message);
                innermost = e;
                e = e.InnerException; prefix = "inner: ";
            }
            var stack = (innermost.StackTrace ?? "").Split('\n').Select(s => s.TrimEnd()).Where(s => s.Length > 0).Take(12).ToList();
            foreach (var s in stack) w.WriteLine(indent + "  " + s.Trim());
        }
    }
}
