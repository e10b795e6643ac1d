/*
 * Runs the add-in's ribbon start-up and shutdown, the about command and the help command against
 * in-memory Revit objects, with Support answering each modal dialog they open. The help test
 * writes shell scripts where the guides should be, so that opening one appends its own path to a
 * record file. The test then reads that file after short pauses to see which guides were opened
 * and in what order.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace RevitPOVPlugIn.Tests
{
	public class AboutAndHelpTests
	{
		/// <summary>
		/// Each call builds a new Application, a document titled "Building" and an active
		/// UIDocument, so each command gets its own document and UI objects.
		/// </summary>
		private static ExternalCommandData CommandData()
		{
			var app = new Application();
			var doc = new Document("Building", null, app);
			return new ExternalCommandData(new UIApplication(app) { ActiveUIDocument = new UIDocument(doc) });
		}

		/// <summary>
		/// Under Mono the ribbon's images fail in WPF imaging; the language and the trace before
		/// them run: the trace that OnStartup opens takes lines until OnShutdown closes it.
		/// </summary>
		[Fact]
		public void LoadingTheAddInSetsTheLanguageAndTracesUntilShutdown()
		{
			Support.InstallSettings();
			string folder = Support.Native(CPovSettings.localTracerFolder);
			// Tracing is switched on before OnStartup so the trace it opens is written to the
			// local tracer folder. The finally block switches it off again even when an assertion
			// fails, since the setting is static and shared by later tests.
			CPovSettings.Tracing = 1;
			try
			{
				var ribbon = new RevitPOVPlugInUI.Ribbon();
				var application = new UIControlledApplication();
				Support.AnswerDialogs(() => ribbon.OnStartup(application));
				Assert.Equal("en", Resources.Culture.Name);
				BWOTrace.WriteLine("while loaded");
				ribbon.OnShutdown(application);
				BWOTrace.WriteLine("after shutdown");
			}
			finally
			{
				CPovSettings.Tracing = 0;
			}
			// The newest trace-*.txt by last write time is taken as the one this run wrote. It
			// must hold the line written while loaded and not the one written after OnShutdown
			// closed it.
			string trace = File.ReadAllText(new DirectoryInfo(folder).GetFiles("trace-*.txt").OrderBy(f => f.LastWriteTimeUtc).Last().FullName);
			Assert.Contains("while loaded", trace);
			Assert.DoesNotContain("after shutdown", trace);
		}

		[Fact]
		public void AboutShowsNameAndVersion()
		{
			Support.InstallSettings();
			string message = null;
			Result result = Result.Failed;
			// result starts as Failed, so the first assertion passes only if Execute returned
			// Succeeded. Single() requires exactly one dialog, whose text must hold the assembly
			// version.
			var seen = Support.AnswerDialogs(() => result = new POVPlugInAbout().Execute(CommandData(), ref message, new ElementSet()));
			Assert.Equal(Result.Succeeded, result);
			Assert.Contains(CPovSettings.PFVAssemblyVersion, seen.Single());
		}
	
		[Fact]
		public void HelpOpensTheGuideInTheSetLanguageElseEnglishElseSaysItIsMissing()
		{
			Support.InstallSettings();
			// Mono opens a document by running it: each guide records that it was opened.
			string record = Path.Combine(Path.GetTempPath(), "help-opened.txt");
			// Deleting the record first means it lists only the guides opened in this test.
			// File.Delete does nothing when the file is absent.
			File.Delete(record);
			string folder = Support.Native(CPovSettings.POVSettingsHelpFolderPath);
			string english = Path.Combine(folder, CPovSettings.POVSettingsHelpFileNameDefault);
			string german = Path.Combine(folder, CPovSettings.POVSettingsHelpFileName + " de.chm");
			Directory.CreateDirectory(folder);
			// With "de" set, the first run should pick the German guide; the finally block puts
			// "en" back for the other tests.
			POVPlugInSettings.Default.writeLanguage("de");
			try
			{
				WriteGuide(english, record);
				WriteGuide(german, record);
				// There are three runs. With both guides, the German one opens; with only the
				// English one, it is the fallback; with neither, the command fails and shows one
				// dialog containing POVPlugin_122.
				Assert.Equal(Result.Succeeded, Run(out var seen));
				File.Delete(german);
				Assert.Equal(Result.Succeeded, Run(out seen));
				File.Delete(english);
				Assert.Equal(Result.Failed, Run(out seen));
				Assert.Contains(Resources.POVPlugin_122, seen.Single());

				// The guides run as separate processes, so the test waits before reading the
				// record. Two lines are expected, German then English, because the third run opens
				// nothing.
				System.Threading.Thread.Sleep(500);
				string[] opened = File.ReadAllLines(record);
				Assert.Equal(2, opened.Length);
				Assert.EndsWith("User Guide de.chm", opened[0]);
				Assert.EndsWith("User Guide en.chm", opened[1]);
			}
			finally
			{
				POVPlugInSettings.Default.writeLanguage("en");
				File.Delete(german);
				File.Delete(english);
			}
		}

		private static void WriteGuide(string path, string record)
		{
			// The script appends its own path ($0) to the record. chmod +x makes it runnable, and
			// WaitForExit ensures that is done before the command tries to open it.
			File.WriteAllText(path, "#!/bin/sh\necho \"$0\" >> '" + record + "'\n");
			System.Diagnostics.Process.Start("chmod", "+x '" + path + "'").WaitForExit();
		}

		private static Result Run(out System.Collections.Generic.List<string> seen)
		{
			string message = null;
			Result result = Result.Failed;
			seen = Support.AnswerDialogs(() => result = new POVPlugInHelp().Execute(CommandData(), ref message, new ElementSet()));
			System.Threading.Thread.Sleep(300);
			return result;
		}
	}
}
