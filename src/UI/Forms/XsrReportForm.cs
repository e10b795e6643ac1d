using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using RevitPOVPlugIn.Settings;

namespace RevitPOVPlugIn.UI.Forms
{
	/// <summary>
	/// The rows of an .xsr file over XSRData's table: the columns the settings name, zoom to a row,
	/// and OK (the command writes the rows) or Cancel.
	/// </summary>
	internal class XsrReportForm : Form
	{
		private readonly XSRData m_data;
		internal readonly DataGridView Grid;

		internal XsrReportForm(XSRData data)
		{
			m_data = data;
			Text = Resources.POVPlugin_080;
			Size = new Size(1200, 600);
			StartPosition = FormStartPosition.CenterScreen;

			Grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, ReadOnly = true,
				SelectionMode = DataGridViewSelectionMode.FullRowSelect, DataSource = new BindingSource { DataSource = XSRData.m_dataTable } };
			Grid.DataBindingComplete += (s, e) => SetUpColumns();
			Grid.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) Zoom(Grid.Rows[e.RowIndex]); };

			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
			AddButton(buttons, Resources.POVPlugin_043, DialogResult.None).Click += (s, e) => { if (Grid.CurrentRow != null) Zoom(Grid.CurrentRow); };
			AcceptButton = AddButton(buttons, Resources.POVPlugin_010, DialogResult.OK);
			CancelButton = AddButton(buttons, Resources.POVPlugin_012, DialogResult.Cancel);

			Controls.Add(Grid);
			Controls.Add(buttons);
		}

		/// <summary>
		/// Shows the configured columns under their names and hides the rest (StatusID, POVUID,
		/// DocName).
		/// </summary>
		private void SetUpColumns()
		{
			Dictionary<string, ParameterDef> shown = POVReportForm.ConfiguredColumns();
			foreach (DataGridViewColumn column in Grid.Columns)
			{
				ParameterDef def = null;
				column.Visible = shown.TryGetValue(column.Name, out def) && def.IsVisible();
				if (def != null)
					column.HeaderText = def.Name;
			}
		}

		private void Zoom(DataGridViewRow row)
		{
			m_data.zoomSelectedVoid(((DataRowView)row.DataBoundItem).Row);
		}

		private static Button AddButton(FlowLayoutPanel panel, string text, DialogResult result)
		{
			var button = new Button { Text = text, AutoSize = true, DialogResult = result };
			panel.Controls.Add(button);
			return button;
		}
	}
}
