/*
 * Checks the settings file round trip, how loading fills in mandatory columns and statuses, and
 * the project override kept on a document. The constructor installs the shipped settings and makes
 * a unique temp folder. Save writes a SettingsXMLDB there under a new GUID name and returns its
 * path, which a test either reads back or makes current. Dispose points the settings back at the
 * shipped file and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using RevitPOVPlugIn.Settings;
using Xunit;

namespace RevitPOVPlugIn.Tests
{
	/// <summary>
	/// The settings file and the project override. Each test works on its own files in a temp
	/// folder and makes the shipped settings current again afterwards.
	/// </summary>
	public class SettingsTests : IDisposable
	{
		/// <summary>
		/// A GUID in the folder name keeps each test's files apart, since xUnit creates a new
		/// instance of the class for each test.
		/// </summary>
		private readonly string m_folder = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));

		public SettingsTests()
		{
			Support.InstallSettings();
			Directory.CreateDirectory(m_folder);
		}

		public void Dispose()
		{
			// The shipped file is made current again before the folder is deleted, so later tests
			// do not read settings from a removed file.
			POVPlugInSettings.Default.setCurrentConfigurationPath(CPovSettings.POVSettingsXMLFilePath);
			Directory.Delete(m_folder, true);
		}

		[Fact]
		public void SettingsFileKeepsLanguageStatusesWithLockAndParameters()
		{
			var saved = NewSettings("de", "Approved", "Yes", "On hold", "No");
			// The parameter's Id is the long value of EnumParamterType.byBuiltIn, which the
			// read-back expects as 1.
			saved.Parameters.Add(new ParameterDef("Mark", "ALL_MODEL_MARK", "No", (long)EnumParamterType.byBuiltIn));

			SettingsXMLDB read = new SettingsXMLDB().fromXmlFile<SettingsXMLDB>(Save(saved));

			Assert.Equal("de", read.Language);
			Assert.Equal(new[] { "Approved|Yes", "On hold|No" }, read.StatusItems.Select(s => s.Value + "|" + s.Lock));
			ParameterDef mark = read.Parameters.Single();
			Assert.Equal("Mark|ALL_MODEL_MARK|No|1", mark.Name + "|" + mark.UId + "|" + mark.Visible + "|" + mark.Id);
		}

		[Fact]
		public void LoadingAddsEachMandatoryColumnOnceAndRenamesTheOneFoundByItsUId()
		{
			var settings = NewSettings("en");
			// POVID is given under a custom name and Owner under its resource name, both with
			// Visible "No", plus a built-in Mark. Loading must keep these three first in that
			// order and append each other mandatory column once. It must also rename POVID to
			// POVPlugin_064 while keeping its "No".
			settings.Parameters.Add(new ParameterDef("My ID", PovTableColumns.POVID.ToString(), "No", (long)EnumParamterType.byData));
			settings.Parameters.Add(new ParameterDef(Resources.POVPlugin_001, PovTableColumns.Owner.ToString(), "No", (long)EnumParamterType.byData));
			settings.Parameters.Add(new ParameterDef("Mark", "ALL_MODEL_MARK", "Yes", (long)EnumParamterType.byBuiltIn));

			POVPlugInSettings.Default.setCurrentConfigurationPath(Save(settings));

			var properties = POVPlugInSettings.Default.readProperties();
			Assert.Equal(new[] { "POVID", "Owner", "ALL_MODEL_MARK", "Level", "Status", "Comments", "Size", "Host", "Coordinates",
				"POV_ErrorOrWarnings", "VoidID" }, properties.Select(p => p.Text2));
			Assert.Equal(Resources.POVPlugin_064 + "|No", properties[0].Text1 + "|" + properties[0].Text3);
			Assert.Equal("No", properties[1].Text3);
		}

		[Fact]
		public void StatusesFollowTheBuiltInOnesAndOnlyYesLocks()
		{
			// Statuses come as value, lock pairs, including an empty value and a lower-case "yes"
			// lock. The read list puts the three built-in statuses first and drops the empty one.
			// Only the exact text "Yes" locks, and a null name is not locked.
			POVPlugInSettings.Default.setCurrentConfigurationPath(Save(NewSettings("en", "Approved", "Yes", "", "Yes", "On hold", "yes")));

			Assert.Equal(new[] { Resources.POVPlugin_104, Resources.POVPlugin_105, Resources.POVPlugin_106, "Approved", "On hold" },
				POVPlugInSettings.Default.readStatus());
			Assert.True(POVPlugInSettings.Default.isStatusLocked("Approved"));
			Assert.False(POVPlugInSettings.Default.isStatusLocked("On hold"));
			Assert.False(POVPlugInSettings.Default.isStatusLocked(Resources.POVPlugin_104));
			Assert.False(POVPlugInSettings.Default.isStatusLocked(null));
		}

		[Fact]
		public void ProjectOverrideKeptOnTheProjectInformationMakesItsFileCurrent()
		{
			string projectFile = Save(NewSettings("en", "Project status", "Yes"));
			var doc = new Document("Building", null, new Application());

			// With true, the project file is stored on the document and LoadSettings makes it
			// current, so its status appears. With false, the override is removed and reloading no
			// longer lists that status.
			POVPlugInChangeLang.SaveProjectSettings(doc, projectFile, true);
			ExternalCommandPOVPlugin.LoadSettings(doc);
			Assert.Contains("Project status", POVPlugInSettings.Default.readStatus());

			POVPlugInChangeLang.SaveProjectSettings(doc, projectFile, false);
			ExternalCommandPOVPlugin.LoadSettings(doc);
			Assert.DoesNotContain("Project status", POVPlugInSettings.Default.readStatus());
		}

		/// <summary>Settings with the language and statuses given as value, lock pairs.</summary>
		private static SettingsXMLDB NewSettings(string language, params string[] statuses)
		{
			var settings = new SettingsXMLDB { Language = language, StatusItems = new System.Collections.Generic.List<StatusItem>(),
				Parameters = new System.Collections.Generic.List<ParameterDef>() };
			// statuses is read two at a time, so each value needs a lock after it. The StatusItem
			// id is the pair index: the third and fourth strings give id 1.
			for (int i = 0; i < statuses.Length; i += 2)
				settings.StatusItems.Add(new StatusItem(i / 2, statuses[i]) { Lock = statuses[i + 1] });
			return settings;
		}

		private string Save(SettingsXMLDB settings)
		{
			string path = Path.Combine(m_folder, Guid.NewGuid().ToString("N") + ".xml");
			// The test requires saveToFile to return an empty string; any other text fails the
			// assertion and is shown in its message.
			Assert.Equal("", settings.saveToFile(path));
			return path;
		}
	}
}
