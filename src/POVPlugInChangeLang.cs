using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitPOVPlugIn.Data;
using RevitPOVPlugIn.UI.View;
using RevitPOVPlugIn.ViewModel;
using Welvidor.WPFAPI.Views.Utils;

namespace RevitPOVPlugIn
{
	/// <summary>
	/// The settings: language, columns, statuses and the project's own settings file. OK writes the
	/// settings file and keeps the project file and its override flag on the project information.
	/// </summary>
	[Transaction(TransactionMode.Manual)]
	public class POVPlugInChangeLang : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			Document doc = commandData.Application.ActiveUIDocument.Document;
			ExternalCommandPOVPlugin.LoadSettings(doc);

			var projectSettings = new PFVMProjectSettings(doc.ProjectInformation);
			bool isOverride;
			bool.TryParse(projectSettings.IsProjectOverride, out isOverride);
			var vm = new PFVManagerSettingsVM(POVPlugInSettings.Default.readProperties(), POVPlugInSettings.Default.readStatusList(),
				POVPlugInSettings.Default.readAllParameters(), POVPlugInSettings.Default.readLanguage(), projectSettings.ProjectPath, isOverride);
			if (WindowManager.Instance.ShowWindow(new PFVManagerSettingsWindow(), vm, "PFVManagerSettingsVM", true) != true)
				return Result.Cancelled;

			if (!POVPlugInSettings.Default.writesettings(vm))
				return Result.Failed;
			SaveProjectSettings(doc, vm.settingsConfProjectBrowsePath, vm.IsProjectOverride);
			return Result.Succeeded;
		}

		/// <summary>
		/// Keeps the project's settings file and whether it overrides the default on the project
		/// information, as ExternalCommandPOVPlugin.LoadSettings reads them.
		/// </summary>
		internal static void SaveProjectSettings(Document doc, string projectPath, bool isProjectOverride)
		{
			using (Transaction transaction = new Transaction(doc, CPovSettings.POVSaveSettingsTransactionName))
			{
				transaction.Start();
				var projectSettings = new PFVMProjectSettings(doc.ProjectInformation);
				projectSettings.ProjectPath = projectPath;
				projectSettings.IsProjectOverride = isProjectOverride.ToString();
				projectSettings.SaveSettings();
				transaction.Commit();
			}
		}
	}
}
