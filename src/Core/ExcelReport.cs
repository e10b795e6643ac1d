/*
 * Exports the rows of a Windows Forms grid to a one-worksheet Excel workbook through EPPlus, and
 * shows any failure in a message box. Save asks before replacing an existing file. writeData then
 * builds a table from the grid with PurgeData, writes captions as headers with column names as
 * cell comments, writes the values below, and calls setFormating before saving. The cell helpers
 * and setFormating all work on the m_workSheet field, which writeData sets, so they can run only
 * after it has added the worksheet. In the saved sheet, editable and read-only grid cells differ
 * by colour and by sheet protection.
 */
using System;
using System.IO;
using System.Data;

using System.Windows.Forms;
using OfficeOpenXml;

namespace RevitPOVPlugIn.Core
{
    internal class ExcelReport : Report
    {
        #region Variables

        /// <summary>
        /// Worksheet being written; writeData sets it, and every cell helper and setFormating read
        /// it.
        /// </summary>
        private ExcelWorksheet m_workSheet;
        /// <summary>
        /// Workbook of the package opened in writeData, which disposes that package when it
        /// returns.
        /// </summary>
        private ExcelWorkbook m_workbook;
        #endregion

        public override DataTable Open(string path)
        {
            return null;
        }

        public override bool Save(DataTable reportTable, string path)
        {
            try
            {
             
                return false;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "Error");
                return false;
            }
        }

        public override bool Save(DataGridView gridView, string path)
        {
            try
            {
                // A grid without a data source writes nothing, and Save returns false.
                if (gridView.DataSource != null)
                {
                    FileInfo file = new FileInfo(path);
                    if (file.Exists)
                    {
                        bool deleteFile = false;
                        // When the user answers No, the file stays on disk, so the existence check
                        // below fails and Save returns false without writing.
                        if (System.IO.File.Exists(path) == true)
                        {
                            string title = "Save Report PFV Manager";
                            string message = path + " alredy exists. \n Do you want to replace it?";

                            // The localized resource strings replace the literal title and message
                            // set just above.
                            title = Resources.POVPlugin_079;
                            message = path + " "
                                + Resources.POVPlugin_077 // "alredy exists."
                                + "\n"
                                + Resources.POVPlugin_078; //"Do you want to replace it?"

                            DialogResult Result = MessageBox.Show(
                                message,
                                title,
                                MessageBoxButtons.YesNo);

                            if (Result == DialogResult.Yes)
                            {
                                deleteFile = true;
                            }
                        }

                        if (deleteFile == true)
                        {
                            // After deletion, the existence check below passes and the new
                            // workbook is written to the same path.
                            file.Delete();
                        }
                    }

                    // create the file if it doesn't exits
                    if (System.IO.File.Exists(path) == false)
                    {
                        return writeData(gridView, file);
                    }
                }
                return false;

            }
            catch (Exception err)
            {
                // Any exception, including one thrown from writeData or from saving the package,
                // is shown to the user and reported as false.
                MessageBox.Show(err.Message, "Error");
                return false;
            }
        }

        /// <summary>
        /// Writes the purged table into a new worksheet, applies formatting and saves the package
        /// to the file. The using declaration disposes the package when the method returns, and any
        /// exception goes up to Save.
        /// </summary>
        private bool writeData(DataGridView gridView, System.IO.FileInfo file)
        {
            using ExcelPackage excelPackage = new
                ExcelPackage(file);

            m_workbook = excelPackage.Workbook;
            // create and initialize worksheet
            DataTable dt = PurgeData(gridView);

            // add one worksheet to the workbook
            m_workSheet = m_workbook.Worksheets.Add(Resources.POVPlugin_025);

            // Columns Titles - First Row Of The Worksheet
            // Please notice that we are traversing the data table not the datasource of the gridView
            for (int columnIndex = 0; columnIndex < dt.Columns.Count; columnIndex++)
            {
                // Row 1 shows the caption and carries the column name as a cell comment;
                // setCommentOfCell skips an empty name.
                string title = dt.Columns[columnIndex].Caption;
                string comment = dt.Columns[columnIndex].ColumnName;

                setValueOfCell(1, columnIndex + 1, title);
                setCommentOfCell(1, columnIndex + 1, comment);

            }

            // write data
            // The loops are made on the data table not the datasource of the gridView
            for (int rowIndex = 0; rowIndex < dt.Rows.Count; rowIndex++)
            {
                for (int columnIndex = 0; columnIndex < dt.Columns.Count; columnIndex++)
                {

                    // Every value is written as text from ToString, so numbers land as strings and
                    // a DBNull value becomes an empty string.
                    string cellText = dt.Rows[rowIndex][columnIndex].ToString();
                    // Example: table row 0, column 2 lands in Excel row 2, column 3 (cell C2); a
                    // table of 4 rows fills rows 2 to 5.
                    int row = rowIndex + 2; // first row is the title of the column
                    setValueOfCell(row, columnIndex + 1, cellText);// index is one based and not 0 based

                }
            }

            // Formatting runs after all values are written, because AutoFitColumns sizes columns
            // from the cell contents.
            setFormating(gridView, dt);

            // save the document
            excelPackage.Save();


            return true;
        }

        /// <summary>
        /// Styles the header and body, protects the sheet, colours each visible grid cell by its
        /// read-only flag and hides the two id columns. Its only return value is true.
        /// </summary>
        private bool setFormating(DataGridView gridView, DataTable dt)
        {
            // Freezing at row 2, column 1 keeps the header row in view while scrolling, without
            // freezing any column.
            m_workSheet.View.FreezePanes(2, 1);

            // With protection on and selection of locked cells disallowed, only cells unlocked in
            // the grid loop below can be selected or edited.
            m_workSheet.Protection.IsProtected = true;
            m_workSheet.Protection.AllowEditObject = true;
            m_workSheet.Protection.AllowSelectUnlockedCells = true;

            m_workSheet.Protection.AllowAutoFilter = false;
            m_workSheet.Protection.AllowDeleteColumns = false;
            m_workSheet.Protection.AllowDeleteRows = false;
            m_workSheet.Protection.AllowEditScenarios = false;
            m_workSheet.Protection.AllowInsertColumns = false;
            m_workSheet.Protection.AllowInsertHyperlinks = false;
            m_workSheet.Protection.AllowInsertRows = false;
            m_workSheet.Protection.AllowPivotTables = false;
            m_workSheet.Protection.AllowSelectLockedCells = false;
            m_workSheet.Protection.AllowSort = false;




            // formatting

            ExcelRange range;
            //FONT FORMATTING include UPPERBORDERS horizontal alignment
            range = m_workSheet.Cells[1, 1, 1, dt.Columns.Count];

            range.Style.Font.SetFromFont(
                new System.Drawing.Font("Calibri", 12, System.Drawing.FontStyle.Bold));
            range.Style.Font.Color.SetColor(System.Drawing.Color.Black);
            range.Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;

            range.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
            range.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.LemonChiffon);

            range.Style.Border.Left.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
            range.Style.Border.Top.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
            range.Style.Border.Right.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
            range.Style.Border.Bottom.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;

            // rest of Sheet formatting
            range = m_workSheet.Cells[2, 1, dt.Rows.Count + 1, dt.Columns.Count];

            // The body spans rows 2 to Rows.Count + 1; for 4 data rows, that is rows 2 to 5.
            range.Style.Font.SetFromFont(
                new System.Drawing.Font("Calibri", 12, System.Drawing.FontStyle.Regular));

            range.Style.Font.Color.SetColor(System.Drawing.Color.Black);
            range.Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;

            // The solid pattern is set here without a colour; each visible cell gets its own fill
            // in the grid loop below.
            range.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;

            //SETTING BORDER STYLE
            range.Style.Border.Left.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
            range.Style.Border.Top.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
            range.Style.Border.Right.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
            range.Style.Border.Bottom.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
            // The thick outline encloses the header and body together.
            range = m_workSheet.Cells[1, 1, dt.Rows.Count + 1, dt.Columns.Count];
            range.Style.Border.BorderAround(OfficeOpenXml.Style.ExcelBorderStyle.Thick, System.Drawing.Color.Black);

            //END of BORDERS FORMATTING--------------------
            //AUTO FIT COLUMNS WIDTH TO CELLS CONTENT
            // Column_Index is 0 based but EXCEL COLUMNS are not.  
            // Auto Fit takes Excel Column Number
            try
            {
                // Column widths are bounded between 5 and 100, and a failure to auto-fit is
                // ignored so the export still completes.
                range = m_workSheet.Cells[1, 1, dt.Rows.Count + 1, dt.Columns.Count];
                range.AutoFitColumns(5d, 100d);
            }
            catch (Exception)
            {
            }

            // Format Cells of the dataGridViewSource
            // traversing the dataGridSource as dt also contain hidden columns
            for (int grv_row_i = 0; grv_row_i < gridView.RowCount; grv_row_i++)
            {
                // excelColumnIndex advances only on visible cells, so visible grid columns pack
                // into consecutive Excel columns. For example, with grid columns 0, 1 and 2 and
                // column 1 hidden, column 0 goes to A and column 2 goes to B.
                int excelColumnIndex = 1;
                for (int grv_column_i = 0; grv_column_i < gridView.ColumnCount; grv_column_i++)
                {
                    DataGridViewRow dgrow = gridView.Rows[grv_row_i];
                    DataGridViewCell dgCell = dgrow.Cells[grv_column_i];

                    if (dgCell.Visible)
                    {
                        // Grid row i maps to Excel row i + 2, below the header.
                        range = m_workSheet.Cells[grv_row_i + 2, excelColumnIndex, grv_row_i + 2, excelColumnIndex];
                        // Read-only cells stay locked, so under the protection above they cannot
                        // be selected; they show grey text on light blue.
                        if (dgCell.ReadOnly)
                        {
                            range.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                            range.Style.Font.Color.SetColor(System.Drawing.Color.DarkGray);
                            range.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.LightBlue);
                        }
                        else
                        {
                            range.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                            range.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.LightGreen);
                            // Unlocking is what makes this cell editable in the protected sheet.
                            range.Style.Locked = false;
                        }
                        excelColumnIndex++;
                    }
                }
            }
            // hide object ids
            m_workSheet.Column(dt.Columns.IndexOf(PovTableColumns.POVUID.ToString()) + 1).Hidden = true;
            // As with the line above, IndexOf is zero based, and the + 1 turns it into the
            // one-based Excel column number.
            m_workSheet.Column(dt.Columns.IndexOf(PovTableColumns.VoidUID.ToString()) + 1).Hidden = true;

            return true;
        }


        /// <summary>
        /// Returns an empty string rather than null for a cell with no value.
        /// </summary>
        private string getValueOfCell(int rowIndex, int columnIndex)
        {
            object cell = m_workSheet.Cells[rowIndex, columnIndex].Value;
            if (cell == null)
            {
                return "";
            }
            else
            {
                return cell.ToString();
            }
        }

        /// <summary>
        /// Row and column indices are one based, as EPPlus cell addressing expects.
        /// </summary>
        private void setValueOfCell(int rowIndex, int columnIndex, string value)
        {
            m_workSheet.Cells[rowIndex, columnIndex].Value = value;
        }

        private ExcelComment getCommentOfCell(int rowIndex, int columnIndex)
        {
            ExcelRange range = m_workSheet.Cells[rowIndex, columnIndex];

            return range.Comment;
        }

        private void setCommentOfCell(int rowIndex, int columnIndex, string value)
        {
            // Null or empty text adds no comment. Other comments are authored as PFV, and AutoFit
            // sizes each comment box to its text.
            if (!string.IsNullOrEmpty(value))
            {
                var commend = m_workSheet.Cells[rowIndex, columnIndex].AddComment(value, "PFV");
                commend.AutoFit = true;
            }
        }
    }
}
