/*
 * Abstract base for reading and writing a POV list as a DataTable: subclasses implement Open and
 * both Save overloads and may override isValid. The two PurgeData helpers cut data down to what is
 * written out, one by copying visible grid columns into a new table, the other by removing
 * internal columns from an existing table in place.
 */
using System.Data;
using System.Windows.Forms;

namespace RevitPOVPlugIn.Core
{
    /// <summary>
    /// Interface for Report that creates/saves/loads POV list
    /// </summary>
    ///
    internal abstract class Report
    {
        public abstract DataTable Open(string path);

        public abstract bool Save(DataTable reportTable, string path);
        public abstract bool Save(DataGridView gridView, string path);

        /// <summary>
        /// The default accepts every table, including an empty one.
        /// </summary>
        public virtual bool isValid(DataTable reportTable)
        {
            return true;
        }
        /// <summary>
        /// Copies every grid row into a new table whose columns are the visible grid columns except
        /// the action button and void document name, with each header text kept as the caption.
        /// </summary>
        protected virtual DataTable PurgeData(DataGridView gridView)
        {
            DataTable table = new DataTable();
            foreach (DataGridViewColumn col in gridView.Columns)
            {
                if (col.Name == PovTableColumns.ActionButton.ToString() ||
                  col.Name == PovTableColumns.VoidDocName.ToString() ||
                  !col.Visible) continue;

                DataColumn newCol = table.Columns.Add(col.Name);
                newCol.Caption = col.HeaderText;
            }
            // These two id columns are always added, even when hidden in the grid, so the grid
            // must have columns with these names or the cell lookup below throws.
            table.Columns.Add(PovTableColumns.POVUID.ToString());
            table.Columns.Add(PovTableColumns.VoidUID.ToString());

            // add rows
            foreach (DataGridViewRow row in gridView.Rows)
            {
                DataRow newRow = table.NewRow();
                foreach (DataColumn col in table.Columns)
                {
                    // Values are matched by column name, not by position.
                    newRow[col.ColumnName] = row.Cells[col.ColumnName].Value;
                }

                table.Rows.Add(newRow);
            }

            return table;
        }

        /// <summary>
        /// Removes internal geometry, location, orientation, document and UI columns from the given
        /// table and returns the same instance, so the caller's table is changed as well.
        /// </summary>
        protected virtual DataTable PurgeData(DataTable table)
        {
            DataTable purgedTable = table;

            // Columns.Remove throws when a name is absent, so the table must contain every column
            // listed here.
            purgedTable.Columns.Remove(PovTableColumns.Width.ToString());
            purgedTable.Columns.Remove(PovTableColumns.Radius.ToString());
            purgedTable.Columns.Remove(PovTableColumns.Length.ToString());
            purgedTable.Columns.Remove(PovTableColumns.Height.ToString());
            purgedTable.Columns.Remove(PovTableColumns.IsRectangular.ToString());

            purgedTable.Columns.Remove(PovTableColumns.LocX.ToString());
            purgedTable.Columns.Remove(PovTableColumns.LocY.ToString());
            purgedTable.Columns.Remove(PovTableColumns.LocZ.ToString());
            purgedTable.Columns.Remove(PovTableColumns.Rotation.ToString());
            purgedTable.Columns.Remove(PovTableColumns.VRotation.ToString());


            purgedTable.Columns.Remove(PovTableColumns.DocName.ToString());
            purgedTable.Columns.Remove(PovTableColumns.DummyID.ToString());
            purgedTable.Columns.Remove(PovTableColumns.IsPOVEditable.ToString());
            purgedTable.Columns.Remove(PovTableColumns.IsHostEditable.ToString());

            purgedTable.Columns.Remove(PovTableColumns.POV_Normal_X.ToString());
            purgedTable.Columns.Remove(PovTableColumns.POV_Normal_Y.ToString());
            purgedTable.Columns.Remove(PovTableColumns.POV_Normal_Z.ToString());
            purgedTable.Columns.Remove(PovTableColumns.POV_Front_Dir.ToString());
            purgedTable.Columns.Remove(PovTableColumns.POV_Version.ToString());
            purgedTable.Columns.Remove(PovTableColumns.POV_HandOrientationX.ToString());
            purgedTable.Columns.Remove(PovTableColumns.POV_HandOrientationY.ToString());
            purgedTable.Columns.Remove(PovTableColumns.POV_HandOrientationZ.ToString());
            purgedTable.Columns.Remove(PovTableColumns.POV_FacingOrientationX.ToString());
            purgedTable.Columns.Remove(PovTableColumns.POV_FacingOrientationY.ToString());
            purgedTable.Columns.Remove(PovTableColumns.POV_FacingOrientationZ.ToString());
            purgedTable.Columns.Remove(PovTableColumns.HostElementID.ToString());

            purgedTable.Columns.Remove(PovTableColumns.ActionButton.ToString());
            purgedTable.Columns.Remove(PovTableColumns.VoidDocName.ToString());

            return purgedTable;
        }
    }
}
