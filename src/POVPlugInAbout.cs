using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Forms;

namespace RevitPOVPlugIn
{
	/// <summary>
	/// Shows the add-in's name and version.
	/// </summary>
	[Transaction(TransactionMode.Manual)]
	public class POVPlugInAbout : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			MessageBox.Show(Resources.POVPlugin_025 + "\n" + string.Format(Resources.POVPlugin_030, CPovSettings.PFVAssemblyVersion),
				Resources.POVPlugin_027, MessageBoxButtons.OK);
			return Result.Succeeded;
		}
	}
}
