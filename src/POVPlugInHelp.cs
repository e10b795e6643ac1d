using System.Diagnostics;
using System.IO;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Forms;

namespace RevitPOVPlugIn
{
	/// <summary>
	/// Opens the user guide in the set language, else the English one.
	/// </summary>
	[Transaction(TransactionMode.Manual)]
	public class POVPlugInHelp : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			string path = CPovSettings.POVSettingsHelpFolderPath + CPovSettings.POVSettingsHelpFileNameLocalized;
			if (!File.Exists(path))
				path = CPovSettings.POVSettingsHelpFolderPath + CPovSettings.POVSettingsHelpFileNameDefault;
			if (!File.Exists(path))
			{
				MessageBox.Show(Resources.POVPlugin_122, Resources.POVPlugin_074, MessageBoxButtons.OK);
				return Result.Failed;
			}
			Process.Start(path);
			return Result.Succeeded;
		}
	}
}
