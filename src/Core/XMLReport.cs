using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using RevitPOVPlugIn.Properties;

namespace RevitPOVPlugIn.Core;

/// <summary>
/// XMLReport class is derived class from Report class and it has purpose of saving reports in XML format.
/// </summary>
internal class XMLReport : Report
{
    public override DataTable Open(string path)
    {
        DataTable dt = null;
        try
        {
            // Create a DataTable and read a schema.
            dt = new DataTable("POVData");

            // The schema is read first so column names and types exist before the rows are loaded.
            dt.ReadXmlSchema(path);

            // Populate the table.
            dt.ReadXml(path);
        }
        catch (Exception exc)
        {
            // Errors are shown to the user, and the table is still returned, possibly with no
            // columns or rows.
            MessageBox.Show(exc.Message, "Error");
        }

        return dt;
    }

    public override bool Save(DataTable reportTable, string path)
    {
        try
        {
            // Check if report table exists.
            if (reportTable != null)
            {
                // Create a DataTable.
                var dt = new DataTable();

                // Copy name and type for all columns to new DataTable.
                foreach (DataColumn column in reportTable.Columns)
                {
                    // Only names and types are copied; keys, constraints and expressions are not.
                    dt.Columns.Add(column.ColumnName, column.DataType);
                }

                // Copy all rows from original DataTable to new DataTable.
                foreach (DataRow row in reportTable.Rows)
                {
                    var newRow = dt.NewRow();

                    for (var i = 0; i < row.ItemArray.Length; i++)
                    {
                        // Values are copied by position, which matches because the columns were
                        // added in the same order.
                        newRow[i] = row[i];
                    }

                    dt.Rows.Add(newRow);
                }

                // Purge data from new DataTable. Except column headers.
                var purgedDT = PurgeData(dt);

                // Set DataTable name property.
                purgedDT.TableName = "POVData";

                // Save file to the disk.
                purgedDT.WriteXml(path, XmlWriteMode.WriteSchema);
                return true;
            }
            return false;
        }
        catch (Exception exc)
        {
            MessageBox.Show(exc.Message, "Error");
            return false;
        }
    }

    public override bool Save(DataGridView gridView, string path)
    {
        try
        {
            // Check if DataGridView has some data.
            if (gridView.DataSource != null)
            {
                // Purge data before saving.
                var dt = PurgeData(gridView);

                // Set DataTable name property.
                dt.TableName = "POVData";
                var binding = gridView.DataSource as BindingSource;
                if (binding != null)
                {
                    // The grid's current filter string goes into the file as the table's XML
                    // namespace.
                    dt.Namespace = binding.Filter;
                }

                var save = true;

                // An existing file is overwritten only if the user answers Yes. A No answer still
                // returns true.
                if (File.Exists(path))
                {
                    var message = path + " " + Resources.POVPlugin_077 + "\n" + Resources.POVPlugin_078;
                    var title = Resources.POVPlugin_079;

                    var dialogResult = MessageBox.Show(message, title, MessageBoxButtons.YesNo);

                    save = dialogResult == DialogResult.Yes;
                }

                if (save)
                {
                    // Save file to the disk.
                    dt.WriteXml(path, XmlWriteMode.WriteSchema);
                }

                return true;
            }
            return false;
        }
        catch (Exception exc)
        {
            MessageBox.Show(exc.Message, "Error");
            return false;
        }
    }
}
