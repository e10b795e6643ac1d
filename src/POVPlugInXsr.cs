using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitPOVPlugIn.UI.Forms;
using RevitPOVPlugIn.Utils;

namespace RevitPOVPlugIn
{
	/// <summary>
	/// The .xsr import: reads a status file, matches its rows to the provisions of the model and its
	/// links by IFC GUID, shows them, and on OK writes them to the provisions of the model.
	/// </summary>
	[Transaction(TransactionMode.Manual)]
	public class POVPlugInXsr : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			using (var dialog = new OpenFileDialog { Title = Resources.POVPlugin_081, Filter = Resources.POVPlugin_084 })
			{
				if (dialog.ShowDialog() != DialogResult.OK)
					return Result.Cancelled;
				return Run(commandData.Application.ActiveUIDocument, dialog.FileName);
			}
		}

		/// <summary>
		/// Reads the file and the provisions, shows the rows, and writes them when the grid is closed
		/// with OK.
		/// </summary>
		internal static Result Run(UIDocument uiDoc, string xsrPath)
		{
			Document doc = uiDoc.Document;
			ExternalCommandPOVPlugin.LoadSettings(doc);
			var data = new XSRData(uiDoc, doc);
			Dictionary<string, Transform> linkedTransform;
			Dictionary<string, Document> linkedDocs;
			DocumentSet documents = ElementFilterUtils.getLinkDocuments(doc, out linkedTransform, out linkedDocs);
			data.LinkedTransform = linkedTransform;

			int count = data.readXSR(xsrPath, CPovSettings.TeklaSettingsTxtFilePath);
			if (count <= 0)
			{
				MessageBox.Show(count == -1 ? Resources.POVPlugin_133 : Resources.POVPlugin_083, Resources.POVPlugin_080, MessageBoxButtons.OK);
				return Result.Cancelled;
			}

			documents.Insert(doc);
			var voids = new Dictionary<string, FamilyInstance>();
			ElementFilterUtils.getVoidElements(documents, voids);
			foreach (Element provision in ElementFilterUtils.getElements(documents, CPovProperties.magiPartTypeId))
				data.readPOV(provision, voids);

			using (var form = new XsrReportForm(data))
			{
				if (form.ShowDialog() != DialogResult.OK)
					return Result.Cancelled;
			}
			return data.writeDataToPOVs(XSRData.m_dataTable) ? Result.Succeeded : Result.Failed;
		}
	}
}
