/*
 * Exercises the voids report on the sample model loaded from Models/sample.xml. Read collects
 * provisions and voids from the host document and its links and builds POVData as the command
 * does, filling the static POVData.m_dataTable that Row searches by each instance's UniqueId.
 * Press shows a POVReportForm over that data, selects the named provisions' rows and clicks the
 * button with the given text, answering any dialogs that follow. Tests change the model with Move
 * or transactions before reading, then check table cells, element positions in millimetres, or
 * files written by Export.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using OfficeOpenXml;
using RevitHost;
using RevitPOVPlugIn.Core;
using RevitPOVPlugIn.UI.Forms;
using RevitPOVPlugIn.Utils;
using Xunit;

namespace RevitPOVPlugIn.Tests
{
	/// <summary>
	/// The voids report (jobs 2 to 10) on the host program's sample model: reading as the command
	/// does for the whole project, then the grid's actions on the selected rows.
	/// </summary>
	public class VoidsReportTests : IDisposable
	{
		/// <summary>
		/// Each test gets a fresh model from the same file, since xUnit makes a new instance per
		/// test; one test replaces it with an edited copy.
		/// </summary>
		private LoadedModel m_model = ModelLoader.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Models", "sample.xml"));
		private POVReportForm m_form;

		public void Dispose()
		{
			m_form?.Dispose();
		}

		private Document Doc => m_model.Document;

		/// <summary>
		/// Instances are looked up by name, and inside a linked model when document names it.
		/// </summary>
		private FamilyInstance Instance(string name, string document = null) => m_model.Get<FamilyInstance>(name, document);

		/// <summary>
		/// Model lengths are in feet; multiplying by MmPerFoot gives millimetres for the
		/// assertions, and Move divides to go back.
		/// </summary>
		private static XYZ Mm(XYZ feet) => feet * ModelLoader.MmPerFoot;

		private POVData Read(bool includeClosedWorksets = false)
		{
			Support.InstallSettings();
			// The host document is added to its linked documents so provisions and voids are
			// gathered from every model.
			DocumentSet documents = ElementFilterUtils.getLinkDocuments(Doc);
			documents.Insert(Doc);
			List<Element> provisions = ElementFilterUtils.getElements(documents, CPovProperties.magiPartTypeId);
			var voids = new Dictionary<string, FamilyInstance>();
			ElementFilterUtils.getVoidElements(documents, voids);
			// LoadSettings runs before Read so the document's settings are current while the rows
			// are built.
			ExternalCommandPOVPlugin.LoadSettings(Doc);
			POVData data = null;
			Support.AnswerDialogs(() => data = ExternalCommandPOVPlugin.Read(new UIDocument(Doc), provisions, voids, new Dictionary<ElementId, Element>(), includeClosedWorksets));
			return data;
		}

		private DataRow Row(string provision, string document = null)
		{
			// Rows.Find searches the table's primary key with the instance's UniqueId and returns
			// null when no row has it, which the closed-workset test relies on.
			return POVData.m_dataTable.Rows.Find(Instance(provision, document).UniqueId);
		}

		/// <summary>
		/// Reads, shows the grid, selects the provisions' rows (a linked one as "name@document") and
		/// presses the action.
		/// </summary>
		private List<string> Press(string action, params string[] provisions)
		{
			// The form is created on the first Press and reused afterwards, so later presses in a
			// test act on the same grid and data. A form a test created itself is used as it is.
			m_form = m_form ?? new POVReportForm(Read());
			m_form.Show();
			m_form.Grid.ClearSelection();
			foreach (DataGridViewRow row in m_form.Grid.Rows)
				row.Selected = provisions.Any(p => ((DataRowView)row.DataBoundItem).Row == Row(p.Split('@')[0], p.Split('@').Skip(1).FirstOrDefault()));
			// The button is found by its text in the form's only FlowLayoutPanel; Single throws if
			// no button, or more than one, has that text.
			Button button = m_form.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == action);
			// The click runs inside AnswerDialogs, so the returned list holds the texts of the
			// dialogs the action showed.
			return Support.AnswerDialogs(button.PerformClick);
		}

		private void Move(Element element, XYZ byMm)
		{
			// Moving needs an open transaction; the offset is given in millimetres and converted
			// back to feet.
			using (var t = new Transaction(Doc, "move"))
			{
				t.Start();
				ElementTransformUtils.MoveElement(Doc, element.Id, byMm / ModelLoader.MmPerFoot);
				t.Commit();
			}
		}

		[Fact]
		public void ReadingListsProvisionsWithSizeHostAndPairing()
		{
			Read();
			// There are three rows: POV-1 paired with VOID-1, POV-2 with no void and with a
			// width-by-height size, and POV-MEP-1 from the MEP link.
			Assert.Equal(3, POVData.m_dataTable.Rows.Count);
			DataRow paired = Row("POV-1"), unpaired = Row("POV-2"), linked = Row("POV-MEP-1", "MEP");
			Assert.Equal(Instance("VOID-1").Id.Value, paired[(int)PovTableColumns.VoidID]);
			Assert.Equal("200", paired[(int)PovTableColumns.Size]);
			Assert.Equal("300x200", unpaired[(int)PovTableColumns.Size]);
			Assert.Equal(DBNull.Value, unpaired[(int)PovTableColumns.VoidID]);
			Assert.Equal(m_model.Get("Wall W1").Id.Value, unpaired[(int)PovTableColumns.HostElementID]);
			// The linked provision stands under the floor only in the host model's coordinates.
			Assert.Equal(m_model.Get("Floor F1").Id.Value, linked[(int)PovTableColumns.HostElementID]);
			Assert.False((bool)linked[(int)PovTableColumns.IsPOVEditable]);
		}

		[Fact]
		public void ReadingReportsAVoidThatNoLongerMatchesItsProvision()
		{
			// VOID-1 is moved 300 mm along X away from POV-1 before reading. Only POV-1's row gets
			// a warning containing "location"; POV-2 has no void, so its warning cell stays empty.
			Move(Instance("VOID-1"), new XYZ(300, 0, 0));
			Read();
			Assert.Contains("location", Row("POV-1")[(int)PovTableColumns.POV_ErrorOrWarnings].ToString());
			Assert.Equal(string.Empty, Row("POV-2")[(int)PovTableColumns.POV_ErrorOrWarnings].ToString());
		}

		/// <summary>
		/// VOID-1 has lost its pairing, and a void of the linked model comes first among those
		/// offered: the overlap search still looks in every model.
		/// </summary>
		[Fact]
		public void ReadingPairsAVoidByOverlapWhenVoidsOfSeveralModelsAreOffered()
		{
			XDocument model = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Models", "sample.xml"));
			// A void VOID-MEP, with a provision reference entity, is added to the MEP document of
			// a copy of the sample. The copy is saved to a temp file and loaded in place of
			// m_model, and the file is deleted once loaded.
			model.Root.Elements("Document").Single(d => (string)d.Attribute("title") == "MEP").Add(
				XElement.Parse("<Family name='Void' category='GenericModel'><Symbol name='Void'/></Family>"),
				XElement.Parse("<Instance name='VOID-MEP' symbol='Void' location='0,0,0'><Entity schema='" + CPovSettings.POVUIDSchemaGuid
					+ "' field='" + CPovSettings.POVUIDSchemaName + "' ref='MEP Level 0'/></Instance>"));
			string path = Path.Combine(Path.GetTempPath(), "linked-void-" + Guid.NewGuid() + ".xml");
			model.Save(path);
			m_model = ModelLoader.Load(path);
			File.Delete(path);
			using (var t = new Transaction(Doc, "unpair"))
			{
				t.Start();
				// VOID-1's provision reference is set to "lost" and POV-1's void reference is
				// emptied, so Read can pair them only by overlap.
				ExtensibleStorageUtils.storeDataInInstance(Instance("VOID-1"), CPovSettings.POVUIDSchemaGuid, CPovSettings.POVUIDSchemaName, CPovSettings.POVUIDSchemaName, "lost");
				ExtensibleStorageUtils.storeDataInInstance(Instance("POV-1"), CPovSettings.VoidUIDSchemaGuid, CPovSettings.VoidUIDSchemaName, CPovSettings.VoidUIDSchemaName, "");
				t.Commit();
			}
			Read();
			Assert.Equal(Instance("VOID-1").Id.Value, Row("POV-1")[(int)PovTableColumns.VoidID]);
		}

		[Fact]
		public void ProvisionInAClosedWorksetIsDroppedUnlessAsked()
		{
			// The new workset is created closed (false). POV-2, moved into it, has no row in a
			// default read and has one when closed worksets are included.
			Workset closed = Doc.AddWorkset("Closed", false);
			Instance("POV-2").SetWorkset(closed.Id);
			Read();
			Assert.Null(Row("POV-2"));
			Read(true);
			Assert.NotNull(Row("POV-2"));
		}

		[Fact]
		public void CreatingAVoidPlacesItOnTheHostAtTheProvisionWithItsSize()
		{
			// Pressing POVPlugin_050 on POV-2 puts the new void's id in its VoidID cell. The void
			// must be hosted on Wall W1 at X 6000 mm and Z 1200 mm, 300 by 200 mm like the
			// "300x200" size read before, and at least one dialog must appear.
			var shown = Press(Resources.POVPlugin_050, "POV-2");
			var created = (FamilyInstance)Doc.GetElement(new ElementId((long)Row("POV-2")[(int)PovTableColumns.VoidID]));
			Assert.Equal("Wall W1", created.Host.Name);
			XYZ at = Mm(((LocationPoint)created.Location).Point);
			Assert.Equal(6000, at.X, 1);
			Assert.Equal(1200, at.Z, 1);
			Assert.Equal(300, ParameterUtils.getParameterAsDouble(created, CPovProperties.WidthParamName) * ModelLoader.MmPerFoot, 1);
			Assert.Equal(200, ParameterUtils.getParameterAsDouble(created, CPovProperties.HeightParamName) * ModelLoader.MmPerFoot, 1);
			Assert.NotEmpty(shown);
		}

		[Fact]
		public void UpdatingVoidsAndProvisionsMovesOneToTheOther()
		{
			// POV-1 moves 500 mm, and POVPlugin_051 brings VOID-1 to 2500 mm. VOID-1 then moves by
			// -1000 mm, and POVPlugin_103 brings POV-1 to 1500 mm, so each action moves one
			// element onto the other.
			Move(Instance("POV-1"), new XYZ(500, 0, 0));
			Press(Resources.POVPlugin_051, "POV-1");
			Assert.Equal(2500, Mm(((LocationPoint)Instance("VOID-1").Location).Point).X, 1);

			Move(Instance("VOID-1"), new XYZ(-1000, 0, 0));
			Press(Resources.POVPlugin_103, "POV-1");
			Assert.Equal(1500, Mm(((LocationPoint)Instance("POV-1").Location).Point).X, 1);

			// A linked provision is not in the open document: nothing is updated and nothing fails.
			Assert.Empty(Press(Resources.POVPlugin_103, "POV-MEP-1@MEP"));
		}

		[Fact]
		public void DeletingVoidsKeepsTheLockedOnesAndDeletingProvisionsRemovesThem()
		{
			// The first status whose lock (Text2) is "Yes" serves as the locked one. With it on
			// POV-1's row, POVPlugin_100 leaves VOID-1 in place; with POVPlugin_104 it deletes
			// VOID-1 and clears the VoidUID cell.
			string locked = POVPlugInSettings.Default.readStatusList().First(s => s.Text2 == "Yes").Text1;
			m_form = new POVReportForm(Read());
			FamilyInstance voidInstance = Instance("VOID-1"), provision = Instance("POV-2");
			Row("POV-1")[(int)PovTableColumns.Status] = locked;
			Press(Resources.POVPlugin_100, "POV-1");
			Assert.True(voidInstance.IsValidObject);

			Row("POV-1")[(int)PovTableColumns.Status] = Resources.POVPlugin_104;
			Press(Resources.POVPlugin_100, "POV-1");
			Assert.False(voidInstance.IsValidObject);
			Assert.Equal(string.Empty, Row("POV-1")[(int)PovTableColumns.VoidUID].ToString());

			Press(Resources.POVPlugin_107, "POV-2");
			Assert.False(provision.IsValidObject);
		}

		[Fact]
		public void ExportWritesTheVisibleColumnsToExcelAndXml()
		{
			m_form = new POVReportForm(Read());
			m_form.Show();
			string folder = Path.Combine(Path.GetTempPath(), "report-" + Guid.NewGuid());
			Directory.CreateDirectory(folder);
			m_form.Export(Path.Combine(folder, "report.xlsx"));
			m_form.Export(Path.Combine(folder, "report.xml"));

			// The expected headers are the visible grid columns without the action button column.
			// The sheet must list them in order in row 1 and end at row 4, a header plus three
			// rows.
			var visible = m_form.Grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible && c.Name != PovTableColumns.ActionButton.ToString()).Select(c => c.HeaderText).ToList();
			using (var excel = new ExcelPackage(new FileInfo(Path.Combine(folder, "report.xlsx"))))
			{
				ExcelWorksheet sheet = excel.Workbook.Worksheets.First();
				var headers = Enumerable.Range(1, visible.Count).Select(i => sheet.Cells[1, i].Text).ToList();
				Assert.Equal(visible, headers);
				Assert.Equal(4, sheet.Dimension.End.Row);
			}
			// The XML export is read back with XMLReport, which must give three rows with the
			// visible headers as the first captions. A copy of the whole data table is then saved
			// and reopened to check that round trip too.
			DataTable xml = new XMLReport().Open(Path.Combine(folder, "report.xml"));
			Assert.Equal(3, xml.Rows.Count);
			Assert.Equal(visible, xml.Columns.Cast<DataColumn>().Take(visible.Count).Select(c => c.Caption));
			Assert.True(new XMLReport().Save(POVData.m_dataTable.Copy(), Path.Combine(folder, "table.xml")));
			Assert.Equal(3, new XMLReport().Open(Path.Combine(folder, "table.xml")).Rows.Count);
			Directory.Delete(folder, true);
		}

		[Fact]
		public void OkWritesTheEditedStatusAndCancelLeavesTheModelAsItWas()
		{
			// The status parameter of POV-1 is read by this GUID after OK.
			var status = new Guid("1ec2b84b-7a85-465a-82ae-0320d62b649d");
			m_form = new POVReportForm(Read());
			m_form.Show();
			// The status is edited through POV-1's grid cell; pressing POVPlugin_010 must then
			// write it to the element's parameter.
			m_form.Grid.Rows.Cast<DataGridViewRow>().Single(r => ((DataRowView)r.DataBoundItem).Row == Row("POV-1"))
				.Cells[PovTableColumns.Status.ToString()].Value = Resources.POVPlugin_105;
			Press(Resources.POVPlugin_010);
			Assert.Equal(Resources.POVPlugin_105, Instance("POV-1").get_Parameter(status).AsString());

			// A second form on a fresh read creates a void for POV-2 and is then closed with
			// POVPlugin_012. Afterwards only one hosted family instance remains, so the created
			// void is not kept.
			m_form = new POVReportForm(Read());
			Press(Resources.POVPlugin_050, "POV-2");
			Press(Resources.POVPlugin_012);
			Assert.Equal(1, Doc.Elements.OfType<FamilyInstance>().Count(i => i.Host != null));
		}
	}
}
