/*
 * Tests the .xsr import run by POVPlugInXsr.Run against an in-memory document with two provisions
 * and a linked document with one, each carrying an IFC GUID and a status parameter. Import writes
 * a one-line mapping file, builds the model and runs the command while answering every dialog with
 * the given result. When the XsrReportForm appears, Import records the rows of its grid. Tests
 * then check the elements' status, comments and mark, and the rows that were shown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DialogResult = System.Windows.Forms.DialogResult;
using DataGridViewRow = System.Windows.Forms.DataGridViewRow;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitPOVPlugIn.UI.Forms;
using Xunit;

namespace RevitPOVPlugIn.Tests
{
	/// <summary>
	/// The .xsr import on a model with two provisions (A, B) and a link with one, and Files/status.xsr:
	/// rows for A, the link, an unknown GUID, A again, and B with the status "OK" (not an id).
	/// </summary>
	public class XsrTests : IDisposable
	{
		/// <summary>
		/// The mapping path is the add-in's Tekla settings path as a native path; Import writes the
		/// file and Dispose deletes it.
		/// </summary>
		private static readonly string Mapping = Support.Native(CPovSettings.TeklaSettingsTxtFilePath);
		private const string HostA = "1HostProvisionA0000001", HostB = "1HostProvisionB0000001", Linked = "2LinkProvision00000001";
		private FamilyInstance m_a, m_b, m_linked;
		private List<DataRow> m_shown = new List<DataRow>();
		private List<string> m_seen;

		private Result Import(string file, DialogResult press)
		{
			Support.InstallSettings();
			// The single mapping line "MARK;Mark" is what the first test sees as the mark written
			// on A.
			File.WriteAllText(Mapping, "MARK;Mark\n");
			var app = new Application();
			var doc = new Document("Building", null, app);
			var link = new Document("Structure", null, app);
			List<FamilyInstance> provisions = AddProvisions(doc, HostA, HostB);
			m_a = provisions[0];
			m_b = provisions[1];
			m_linked = AddProvisions(link, Linked)[0];
			// The link is added with the identity transform, so its provision keeps the
			// coordinates it has in its own document.
			doc.AddLink(link, Transform.Identity);
			UIDocument uiDoc = new UIApplication(app) { ActiveUIDocument = new UIDocument(doc) }.ActiveUIDocument;

			Result result = Result.Failed;
			// Every dialog gets the given result. When the dialog is the report form, its bound
			// rows are first kept in m_shown, so tests can see what it listed.
			m_seen = Support.AnswerDialogs(() => result = POVPlugInXsr.Run(uiDoc, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Files", file)),
				(form, text) =>
				{
					if (form is XsrReportForm report)
						m_shown = report.Grid.Rows.Cast<DataGridViewRow>().Select(r => ((DataRowView)r.DataBoundItem).Row).ToList();
					return press;
				});
			return result;
		}

		public void Dispose()
		{
			File.Delete(Mapping);
		}

		private static List<FamilyInstance> AddProvisions(Document doc, params string[] ifcGuids)
		{
			// Each document gets its own level, a wall, and a generic model symbol with
			// magiPartTypeId, the Nx_, Ny_, Nz_ and Dir_ parameters, and a status defaulting to
			// "On hold".
			Level level = doc.AddLevel("Level 1", 0);
			HostObject wall = doc.AddHost(BuiltInCategory.OST_Walls, "Wall 1", new XYZ(0, 0, 0), new XYZ(20, 1, 10), level);
			FamilySymbol symbol = doc.AddSymbol(doc.AddFamily("POV", BuiltInCategory.OST_GenericModel), "POV");
			symbol.AddParameter("magiPartTypeId", StorageType.Integer, CPovProperties.magiPartTypeId);
			foreach (string name in new[] { "Nx_", "Ny_", "Nz_", "Dir_" })
				symbol.AddInstanceParameter(name, StorageType.Double, 0.0);
			symbol.AddInstanceParameter("magi_status", StorageType.String, "On hold", CPovProperties.StatusParamGUID);
			return ifcGuids.Select((guid, i) =>
			{
				// Provisions stand 5 units apart along the wall, the i-th at X = 2 + 5i, so the
				// second is at 7.
				FamilyInstance provision = doc.AddFamilyInstance(symbol, new XYZ(2 + 5 * i, 0.5, 3), 0, wall, level);
				provision.SetIfcGuid(guid);
				return provision;
			}).ToList();
		}

		private static string Status(Element e) => e.get_Parameter(CPovProperties.StatusParamGUID).AsString();
		private static string Comments(Element e) => e.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).AsString();
		/// <summary>
		/// Shown finds the shown row by its POVUID cell; Single throws if a GUID was shown twice or
		/// not at all.
		/// </summary>
		private DataRow Shown(string guid) => m_shown.Single(r => (string)r[XsrTableColumns.POVUID.ToString()] == guid);

		[Fact]
		public void OkWritesTheFirstRowOfEachHostGuidATextStatusEmptyAndNothingToLinkedOrUnknownRows()
		{
			// With OK, A gets POVPlugin_086 and its comments and mark. B's status text "OK" shows
			// as POVPlugin_102 and leaves its status empty. The linked row only gets warning
			// POVPlugin_134, leaving the linked element as it was. The five file rows show as
			// four, and the unknown GUID gets POVPlugin_090.
			Assert.Equal(Result.Succeeded, Import("status.xsr", DialogResult.OK));
			Assert.Equal(Resources.POVPlugin_086, Status(m_a));
			Assert.Equal("Checked", Comments(m_a));
			Assert.Equal("M-1", m_a.get_Parameter(BuiltInParameter.ALL_MODEL_MARK).AsString());

			Assert.Equal(Resources.POVPlugin_102, Shown(HostB)[XsrTableColumns.Status.ToString()]);
			Assert.Equal("", Status(m_b));
			Assert.Equal("Text status", Comments(m_b));

			Assert.Equal(Resources.POVPlugin_134, Shown(Linked)[XsrTableColumns.POV_ErrorOrWarnings.ToString()]);
			Assert.Equal("On hold", Status(m_linked));
			Assert.Equal("", Comments(m_linked));

			Assert.Equal(4, m_shown.Count);
			Assert.Equal(Resources.POVPlugin_090, Shown("3UnknownGuid0000000001")[XsrTableColumns.POV_ErrorOrWarnings.ToString()]);
		}

		[Fact]
		public void CancelWritesNothing()
		{
			// Cancel on the report makes the command return Cancelled, and A keeps "On hold" and
			// empty comments.
			Assert.Equal(Result.Cancelled, Import("status.xsr", DialogResult.Cancel));
			Assert.Equal("On hold", Status(m_a));
			Assert.Equal("", Comments(m_a));
		}

		[Fact]
		public void FileWithoutTheGuidColumnIsRefused()
		{
			// A file without the GUID column is refused with one dialog containing POVPlugin_133.
			// The report never appears, so m_shown stays as the empty list it starts as.
			Assert.Equal(Result.Cancelled, Import("noguid.xsr", DialogResult.OK));
			Assert.Contains(Resources.POVPlugin_133, m_seen.Single());
			Assert.Empty(m_shown);
		}
	}
}
