// Stand-in for the host program: `RevitHost.exe MODEL COMMAND` opens a model file, loads the add-in from its manifest, runs one command and prints the model; not the host itself.
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.UI;

namespace RevitHost
{
    public static class Program
    {
        const string Usage =
@"usage: mono RevitHost.exe [--addin DIR|FILE.addin] [--answer-dialogs SECONDS] [--open-file PATH] MODEL [COMMAND]
  MODEL    a model XML file (format: see ModelLoader.cs)
  COMMAND  full class name of an external command of the add-in, e.g. RevitPOVPlugIn.POVPlugInAbout
  --addin DIR           where the .addin manifest is (else $REVITHOST_ADDIN_DIR, else
                        ../../../../../src/bin/Debug/net48 from RevitHost.exe's folder)
  --answer-dialogs SEC  press the default button of WinForms dialogs left open SEC seconds
  --open-file PATH      with --answer-dialogs: the file name typed into a file dialog before it is answered
                        (also $REVITHOST_ANSWER_DIALOGS); by default dialogs wait for a person
exit code: 0 when the command returned Succeeded, 1 otherwise, 2 for a usage or model error";

        [STAThread]
        public static int Main(string[] args)
        {
            var w = Console.Out;
            string addinOpt = null, answerOpt = Environment.GetEnvironmentVariable("REVITHOST_ANSWER_DIALOGS"), openFile = null;
            var rest = new System.Collections.Generic.List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                var a = args[i];
                if (a == "--open-file" && i + 1 < args.Length) { openFile = Path.GetFullPath(args[++i]); continue; }
                if ((a == "--addin" || a == "--answer-dialogs") && i + 1 < args.Length)
                {
                    if (a == "--addin") addinOpt = args[++i]; else answerOpt = args[++i];
                }
                else if (a == "-h" || a == "--help") { w.WriteLine(Usage); return 0; }
                else if (a.StartsWith("--")) { w.WriteLine("unknown option " + a); w.WriteLine(Usage); return 2; }
                else rest.Add(a);
            }
            if (rest.Count < 1 || rest.Count > 2) { w.WriteLine(Usage); return 2; }
            string modelPath = rest[0], command = rest.Count > 1 ? rest[1] : null;

            w.WriteLine("RevitHost (stand-in host program)");
            w.WriteLine("== model " + Path.GetFullPath(modelPath));
            LoadedModel model;
            try { model = ModelLoader.Load(modelPath); }
            catch (Exception ex) { w.WriteLine("model could not be opened:"); AddinHost.WriteException(w, ex, "  "); return 2; }
            foreach (var d in model.Documents)
                w.WriteLine("  document \"" + d.Title + "\": " + d.Elements.Count() + " elements" + (d.IsLinked ? ", linked" : "") + (d == model.Document ? ", active" : ""));
            foreach (var warning in model.Warnings) w.WriteLine("  warning: " + warning);
            var sel = model.UIDocument.Selection;
            w.WriteLine("  selection: " + sel.GetElementIds().Count + " element(s)" + (sel.LinkedElements.Count > 0 ? " + " + sel.LinkedElements.Count + " linked" : ""));

            DialogAnswerer answerer = null;
            if (!string.IsNullOrEmpty(answerOpt))
            {
                if (!double.TryParse(answerOpt, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double secs) || secs < 0)
                { w.WriteLine("--answer-dialogs needs a number of seconds, not \"" + answerOpt + "\""); return 2; }
                try { answerer = new DialogAnswerer(w, TimeSpan.FromSeconds(secs), openFile); w.WriteLine("(dialogs are answered after " + secs + " s)"); }
                catch (Exception ex) { w.WriteLine("dialogs cannot be answered here:"); AddinHost.WriteException(w, ex, "  "); }
            }

            int exit = 1;
            var uic = new UIControlledApplication(model.Application);
            var host = new AddinHost(w, uic);
            try
            {
                w.WriteLine("== add-in");
                var manifests = FindManifests(w, addinOpt);
                foreach (var m in manifests)
                {
                    w.WriteLine("manifest " + m);
                    System.Collections.Generic.List<AddinEntry> entries;
                    try { entries = AddinHost.ReadManifest(m); }
                    catch (Exception ex) { w.WriteLine("  manifest could not be read:"); AddinHost.WriteException(w, ex, "    "); continue; }
                    foreach (var e in entries)
                    {
                        w.WriteLine("  " + e);
                        if (string.Equals(e.Type, "Application", StringComparison.OrdinalIgnoreCase)) host.StartApplication(e);
                        else if (string.Equals(e.Type, "Command", StringComparison.OrdinalIgnoreCase)) host.LoadAssembly(e.AssemblyPath);
                        else w.WriteLine("  unknown AddIn Type \"" + e.Type + "\"");
                    }
                }

                if (command != null)
                {
                    w.WriteLine("== command");
                    if (host.Assemblies.Count == 0) w.WriteLine("command not run: no add-in assembly is loaded");
                    else if (host.RunCommand(command, model.UIApplication) == Result.Succeeded) exit = 0;
                }
                else exit = 0;

                w.WriteLine("== shutdown");
                host.ShutdownAll();
            }
            finally { answerer?.Dispose(); }

            w.WriteLine("== model after the command");
            ModelPrinter.Print(w, model.Application);
            return exit;
        }

        /// <summary>--addin DIR (or a manifest file), else $REVITHOST_ADDIN_DIR, else the add-in project's Debug output; prints where it looked.</summary>
        static System.Collections.Generic.List<string> FindManifests(TextWriter w, string addinOpt)
        {
            string where, how;
            if (addinOpt != null) { where = addinOpt; how = "--addin"; }
            else if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("REVITHOST_ADDIN_DIR"))) { where = Environment.GetEnvironmentVariable("REVITHOST_ADDIN_DIR"); how = "REVITHOST_ADDIN_DIR"; }
            else
            {
                var exeDir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
                where = Path.Combine(exeDir, "..", "..", "..", "..", "..", "src", "bin", "Debug", "net48");
                how = "default";
            }
            where = Path.GetFullPath(where);
            if (File.Exists(where) && where.EndsWith(".addin", StringComparison.OrdinalIgnoreCase))
            {
                w.WriteLine("add-in manifest (" + how + "): " + where);
                return new System.Collections.Generic.List<string> { where };
            }
            w.WriteLine("looking for *.addin in (" + how + "): " + where);
            var found = AddinHost.FindManifests(where);
            if (found.Count == 0) w.WriteLine(Directory.Exists(where) ? "no .addin manifest in " + where : "add-in folder not found: " + where);
            return found;
        }
    }
}
