using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RevitPOVPlugIn.Core;
using RevitPOVPlugIn.Settings;

namespace RevitPOVPlugIn.UI.Forms
{
	/// <summary>
	/// The voids report grid over POVData's table: the columns the settings name, the actions on the
	/// selected rows, export, and OK (write in one undo step) or Cancel (roll back).
	/// </summary>
	internal class POVReportForm : Form
	{
		private readonly POVData m_data;
		internal readonly DataGridView Grid;

		internal POVReportForm(POVData data)
		{
			m_data = data;
			Text = Resources.POVPlugin_025;
			Size = new Size(1200, 600);
			StartPosition = FormStartPosition.CenterScreen;

			Grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
				SelectionMode = DataGridViewSelectionMode.FullRowSelect, DataSource = new BindingSource { DataSource = POVData.m_dataTable } };
			Grid.DataBindingComplete += (s, e) => SetUpColumns();
			Grid.CellBeginEdit += (s, e) => e.Cancel = !IsEditable(RowOf(Grid.Rows[e.RowIndex]));
			Grid.CellContentClick += OnCellContentClick;
			Grid.CellValueChanged += (s, e) => m_data.isEdited = true;
			Grid.DataError += (s, e) => e.ThrowException = false;

			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
			AddButton(buttons, Resources.POVPlugin_050, (s, e) => m_data.createVoids(SelectedRows()));
			AddButton(buttons, Resources.POVPlugin_051, (s, e) => m_data.update(SelectedRows(), CPovSettings.POVUpdateTransactionName));
			AddButton(buttons, Resources.POVPlugin_100, (s, e) => m_data.update(SelectedRows(), CPovSettings.voidDeleteTransactionName));
			AddButton(buttons, Resources.POVPlugin_103, (s, e) => m_data.update(SelectedRows(), CPovSettings.PFVUpdateTransactionName));
			AddButton(buttons, Resources.POVPlugin_107, (s, e) => m_data.update(SelectedRows(), CPovSettings.PFVDeleteTransactionName));
			AddButton(buttons, Resources.POVPlugin_043, (s, e) => SelectedRows().Take(1).ToList().ForEach(r => m_data.zoomSelectedVoid(r, false)));
			AddButton(buttons, Resources.POVPlugin_079, (s, e) => Export());
			AcceptButton = AddButton(buttons, Resources.POVPlugin_010, (s, e) => { m_data.writeDataToPOVs(POVData.m_dataTable); Close(DialogResult.OK); });
			CancelButton = AddButton(buttons, Resources.POVPlugin_012, (s, e) => Close(DialogResult.Cancel));
			FormClosed += (s, e) => { if (DialogResult != DialogResult.OK) m_data.desposePOV(); };

			Controls.Add(Grid);
			Controls.Add(buttons);
		}

		private void Close(DialogResult result)
		{
			DialogResult = result;
			Close();
		}

		internal List<DataRow> SelectedRows()
		{
			return Grid.SelectedRows.Cast<DataGridViewRow>().OrderBy(r => r.Index).Select(RowOf).ToList();
		}

		/// <summary>
		/// Saves the grid as Excel or, for an .xml name, as XML.
		/// </summary>
		internal void Export(string path)
		{
			Report report = Path.GetExtension(path).ToLowerInvariant() == ".xml" ? (Report)new XMLReport() : new ExcelReport();
			report.Save(Grid, path);
		}

		private void Export()
		{
			using (var dialog = new SaveFileDialog { Filter = "Excel (*.xlsx)|*.xlsx|XML (*.xml)|*.xml", OverwritePrompt = false })
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
					Export(dialog.FileName);
			}
		}

		/// <summary>
		/// Shows the configured columns under their names, hides the rest; the status cell offers
		/// the statuses and the action cell opens the 3D preview.
		/// </summary>
		private void SetUpColumns()
		{
			Dictionary<string, ParameterDef> shown = ConfiguredColumns();
			ReplaceColumn(PovTableColumns.Status.ToString(), new DataGridViewComboBoxColumn
			{
				DataSource = POVPlugInSettings.Default.readStatus().Concat(POVPlugInSettings.Default.getPFVStatus()).Distinct().ToList()
			});
			ReplaceColumn(PovTableColumns.ActionButton.ToString(), new DataGridViewButtonColumn { Text = "3D", UseColumnTextForButtonValue = true, HeaderText = "" });

			foreach (DataGridViewColumn column in Grid.Columns)
			{
				ParameterDef def = null;
				column.Visible = column.Name == PovTableColumns.ActionButton.ToString()
					|| (shown.TryGetValue(column.Name, out def) && def.IsVisible());
				if (def != null)
					column.HeaderText = def.Name;
				column.ReadOnly = column.Name != PovTableColumns.Status.ToString() && column.Name != PovTableColumns.Comments.ToString()
					&& (def == null || def.Id == (long)EnumParamterType.byData || def.IsReadOnly);
			}
		}

		/// <summary>
		/// The settings' parameters by the table column that holds each: a data column by its UId,
		/// a parameter column by its name.
		/// </summary>
		internal static Dictionary<string, ParameterDef> ConfiguredColumns()
		{
			Dictionary<string, ParameterDef> shown = new Dictionary<string, ParameterDef>();
			foreach (ParameterDef def in POVPlugInSettings.Default.readParameters())
			{
				string column = def.Id == (long)EnumParamterType.byData ? def.UId : def.Name;
				if (!string.IsNullOrEmpty(column) && !shown.ContainsKey(column))
					shown.Add(column, def);
			}
			return shown;
		}

		private void ReplaceColumn(string name, DataGridViewColumn column)
		{
			DataGridViewColumn old = Grid.Columns[name];
			if (old == null || old.GetType() == column.GetType())
				return;
			column.Name = name;
			column.DataPropertyName = name;
			int index = old.Index;
			Grid.Columns.Remove(old);
			Grid.Columns.Insert(index, column);
		}

		private void OnCellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			if (e.RowIndex >= 0 && Grid.Columns[e.ColumnIndex].Name == PovTableColumns.ActionButton.ToString())
				m_data.zoomSelectedVoid(RowOf(Grid.Rows[e.RowIndex]), true);
		}

		private static bool IsEditable(DataRow row)
		{
			return row[(int)PovTableColumns.IsPOVEditable] as bool? ?? false;
		}

		private static DataRow RowOf(DataGridViewRow row)
		{
			return ((DataRowView)row.DataBoundItem).Row;
		}

		private static Button AddButton(FlowLayoutPanel panel, string text, EventHandler click)
		{
			var button = new Button { Text = text, AutoSize = true };
			button.Click += click;
			panel.Controls.Add(button);
			return button;
		}
	}
}
