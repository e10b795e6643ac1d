// Stand-in for the host program: `RevitHost.exe MODEL COMMAND` opens a model file, loads the add-in from its manifest, runs one command and prints the model; not the host itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.UI;

namespace RevitHost
{
    public static class Program
    {
        const string Usage =
@"usage: mono RevitHost.exe [--answer-dialogs SECONDS] [--open-file PATH] MODEL COMMAND
  MODEL    a model XML file (format: see ModelLoader.cs)
  COMMAND  full class name of an external command of the add-in, e.g. RevitPOVPlugIn.POVPlugInAbout
  --answer-dialogs SEC  press the default button of WinForms dialogs left open SEC seconds;
                        by default dialogs wait for a person
  --open-file PATH      with --answer-dialogs: the file name typed into a file dialog before it is answered
the .addin manifest is read from ../../../../../src/bin/Debug/net48 (from RevitHost.exe's folder)
exit code: 0 when the command returned Succeeded, 1 otherwise, 2 for a usage or model error";

        [STAThread]
        public static int Main(string[] args)
        {
            var w = Console.Out;
            string answerOpt = null, openFile = null;
            var rest = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                var a = args[i];
                if (a == "--open-file" && i + 1 < args.Length) openFile = Path.GetFullPath(args[++i]);
                else if (a == "--answer-dialogs" && i + 1 < args.Length) answerOpt = args[++i];
                else if (a == "-h" || a == "--help") { w.WriteLine(Usage); return 0; }
                else if (a.StartsWith("--")) { w.WriteLine("unknown option " + a); w.WriteLine(Usage); return 2; }
                else rest.Add(a);
            }
            if (rest.Count != 2) { w.WriteLine(Usage); return 2; }
            string modelPath = rest[0], command = rest[1];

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
            if (answerOpt != null)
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
                foreach (var m in FindManifests(w))
                {
                    w.WriteLine("manifest " + m);
                    List<AddinEntry> entries;
                    try { entries = AddinHost.ReadManifest(m); }
                    catch (Exception ex) { w.WriteLine("  manifest could not be read:"); AddinHost.WriteException(w, ex, "    "); continue; }
                    foreach (var e in entries)
                    {
                        w.WriteLine("  " + e);
                        // Manifests for the real host may also hold AddIn entries of Type Command,
                        // which it registers as external commands; here any entry other than
                        // Application is only reported and not loaded.
                        if (string.Equals(e.Type, "Application", StringComparison.OrdinalIgnoreCase)) host.StartApplication(e);
                        else w.WriteLine("  unknown AddIn Type \"" + e.Type + "\"");
                    }
                }

                w.WriteLine("== command");
                if (host.Assemblies.Count == 0) w.WriteLine("command not run: no add-in assembly is loaded");
                else if (host.RunCommand(command, model.UIApplication) == Result.Succeeded) exit = 0;

                w.WriteLine("== shutdown");
                host.ShutdownAll();
            }
            finally { answerer?.Dispose(); }

            w.WriteLine("== model after the command");
            ModelPrinter.Print(w, model.Application);
            return exit;
        }

        /// <summary>The manifests in the add-in project's Debug output; prints where it looked.</summary>
        static List<string> FindManifests(TextWriter w)
        {
            var exeDir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            var where = Path.GetFullPath(Path.Combine(exeDir, "..", "..", "..", "..", "..", "src", "bin", "Debug", "net48"));
            w.WriteLine("looking for *.addin in (default): " + where);
            var found = AddinHost.FindManifests(where);
            if (found.Count == 0) w.WriteLine(Directory.Exists(where) ? "no .addin manifest in " + where : "add-in folder not found: " + where);
            return found;
        }
    }
}
