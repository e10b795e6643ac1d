using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitPOVPlugIn.Core;
using RevitPOVPlugIn.Data;
using RevitPOVPlugIn.UI.Forms;
using RevitPOVPlugIn.UI.View;
using RevitPOVPlugIn.Utils;
using RevitPOVPlugIn.ViewModels;
using Welvidor.WPFAPI.Views.Utils;

namespace RevitPOVPlugIn
{
	/// <summary>
	/// The voids report: choose the range, read provisions and voids, show and edit them in the grid.
	/// </summary>
	[Transaction(TransactionMode.Manual)]
	public class ExternalCommandPOVPlugin : IExternalCommand
	{
		/// <summary>
		/// The host's main window, owner of the progress dialogs.
		/// </summary>
		public static IWin32Window RevitMainWindowHandle { get; private set; }

		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			UIDocument uiDoc = commandData.Application.ActiveUIDocument;
			Document doc = uiDoc.Document;
			RevitMainWindowHandle = new WindowHandle(commandData.Application.MainWindowHandle);
			LoadSettings(doc);

			var rangeVm = new RangeSelectionWindowVM(ElementFilterUtils.FetchLevels(doc), ElementFilterUtils.FetchDocuments(doc),
				uiDoc.Selection.GetElementIds().Count > 0, doc.IsWorkshared, false);
			if (WindowManager.Instance.ShowWindow(new RangeSelectionWindow(), rangeVm, "RangeSelectionWindowVM", true) != true)
				return Result.Cancelled;

			var noPairedOpening = new Dictionary<ElementId, Element>();
			Dictionary<string, FamilyInstance> voids;
			List<Element> provisions = ElementFilterUtils.FetchElemens(uiDoc, doc, rangeVm.RangeVm, CPovProperties.magiPartTypeId, noPairedOpening, out voids);
			return ReadAndShow(uiDoc, provisions, voids, noPairedOpening, rangeVm.IsIncludeObjectsInClosedWorkset);
		}

		/// <summary>
		/// Makes the project's own settings file current when the project information says so,
		/// else the default settings file.
		/// </summary>
		internal static void LoadSettings(Document doc)
		{
			var projectSettings = new PFVMProjectSettings(doc.ProjectInformation);
			bool isOverride;
			if (bool.TryParse(projectSettings.IsProjectOverride, out isOverride) && isOverride && File.Exists(projectSettings.ProjectPath))
				POVPlugInSettings.Default.setCurrentConfigurationPath(projectSettings.ProjectPath);
			else
				POVPlugInSettings.Default.setCurrentConfigurationPath(CPovSettings.POVSettingsXMLFilePath);
			POVPlugInSettings.Default.init(doc);
		}

		/// <summary>
		/// Reads the provisions and then the voids left unpaired, one element a step under a progress
		/// bar, and shows the grid. OK in the grid commits, anything else rolls back.
		/// </summary>
		internal static Result ReadAndShow(UIDocument uiDoc, List<Element> provisions, Dictionary<string, FamilyInstance> voids,
			Dictionary<ElementId, Element> noPairedOpening, bool includeClosedWorksets)
		{
			POVData data = Read(uiDoc, provisions, voids, noPairedOpening, includeClosedWorksets);
			if (data == null)
				return Result.Cancelled;

			using (var form = new POVReportForm(data))
			{
				return form.ShowDialog() == DialogResult.OK ? Result.Succeeded : Result.Cancelled;
			}
		}

		internal static POVData Read(UIDocument uiDoc, List<Element> provisions, Dictionary<string, FamilyInstance> voids,
			Dictionary<ElementId, Element> noPairedOpening, bool includeClosedWorksets)
		{
			Document doc = uiDoc.Document;
			var data = new POVData(uiDoc, doc);
			Dictionary<string, Transform> linkedTransform;
			Dictionary<string, Document> linkedDocs;
			ElementFilterUtils.getLinkDocuments(doc, out linkedTransform, out linkedDocs);
			POVData.LinkedTransform = linkedTransform;
			POVData.LinkedDocs = linkedDocs;

			using (var progress = new CProgressBar(0, provisions.Count, 1, Resources.POVPlugin_009, Resources.POVPlugin_097, true, 0, 0))
			{
				for (int i = 0; i < provisions.Count;)
				{
					i = data.readPOVs(provisions, voids, noPairedOpening, includeClosedWorksets);
					if (!progress.step(false))
						return null;
				}
			}

			IList<FamilyInstance> unpaired = voids.Values.ToList();
			using (var progress = new CProgressBar(0, unpaired.Count, 1, Resources.POVPlugin_009, Resources.POVPlugin_098, true, 0, 0))
			{
				for (int i = 0; i < unpaired.Count;)
				{
					i = data.readVoids(unpaired, includeClosedWorksets);
					if (!progress.step(false))
						return null;
				}
			}
			return data;
		}

		private class WindowHandle : IWin32Window
		{
			public WindowHandle(IntPtr handle)
			{
				Handle = handle;
			}

			public IntPtr Handle { get; private set; }
		}
	}
}
