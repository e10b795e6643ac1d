/*
 * Loads a semicolon-delimited X-Steel POV export into a DataTable keyed by the POVUID column,
 * fills that table from matching Revit family instances, and writes edited text back to their
 * parameters. The constructor builds the columns from fixed names plus the settings parameters and
 * replaces the static table. readXSR then maps the file's header cells to those columns, using the
 * text mapping file read by GetMappedTeklaAndRevitParameters, and adds one row per unique UID. It
 * also records which parameter definitions were mapped. readPOV only updates rows that readXSR
 * created, and writeDataToPOVs writes back only the recorded definitions, so both depend on
 * readXSR running first. zoomSelectedVoid opens a preview for one row and copies the status and
 * comment chosen there back into the row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitPOVPlugIn.Settings;
using RevitPOVPlugIn.Utils;
using Welvidor.RevitAPI.Element;
using RevitPOVPlugIn.UI.View;
using RevitPOVPlugIn.Core;
using Welvidor.WPFAPI.Views.Utils;
using RevitPOVPlugIn.ViewModel;
using Welvidor.RevitAPI.IFC;

namespace RevitPOVPlugIn
{
    class XSRData
    {
        #region Definition

        /// <summary>
        /// Static, so one id is created when the class is first used and shared by every instance;
        /// zoomSelectedVoid passes it to WindowManager.ShowWindow as the view-model id.
        /// </summary>
        static string m_VmId = Guid.NewGuid().ToString();

        /// <summary>
        /// Only readXSR appends to this list and nothing clears it. writeDataToPOVs writes exactly
        /// these definitions back to the elements, so a row column is written only if it was mapped
        /// from the file.
        /// </summary>
        private List<ParameterDef> SelectedMappedParamDef = new List<ParameterDef>();

        /// <summary>
        /// Public and static: every constructor call replaces it, so all instances and outside
        /// readers see the table built by the most recent construction.
        /// </summary>
        public static DataTable m_dataTable;

        private List<ElementId> m_dummyPOVInstList;

        private List<ElementId> m_voidInsList;

        /// <summary>
        /// Created by the constructor over the document but not started there; desposePOV rolls it
        /// back only if it has been started.
        /// </summary>
        private TransactionGroup m_POVTransaction;

        #endregion


        #region Properties
        /// <summary>
        /// Revit application document
        /// </summary>
        public Document Doc { get; set; }

        /// <summary>
        /// Revit UI Document
        /// </summary>
        public UIDocument UIDoc { get; set; }

        /// <summary>
        /// Linked transform
        /// </summary>
        public Dictionary<string, Transform> LinkedTransform { get; set; }
        #endregion


        #region XSRData
        /// <summary>
        /// The X-Steel to Revit Datatable format
        /// </summary>
        /// <param name="uiDoc"> Revit UI Document</param>
        /// <param name="doc"> Revit Document</param>
        public XSRData(UIDocument uiDoc, Document doc)
        {
            m_dummyPOVInstList = new List<ElementId>();
            m_voidInsList = new List<ElementId>();

            // CaseSensitive affects how row values are compared, such as the primary-key lookup in
            // readXSR's Rows.Contains. UIDs differing only in letter case therefore become
            // separate rows.
            DataTable dataTable = new DataTable();
            dataTable.CaseSensitive = true;

            //POV Plug-In predefined columns
            dataTable.Columns.Add(XsrTableColumns.POVID.ToString(), typeof(Int32));
            // Apart from POVID and StatusID, which are Int32, every predefined column is a string
            // column. POVID is filled later by readPOV with the element id, and StatusID holds the
            // numeric status parsed in readXSR.
            dataTable.Columns.Add(XsrTableColumns.Owner.ToString(), typeof(string));
            dataTable.Columns.Add(XsrTableColumns.Level.ToString(), typeof(string));
            dataTable.Columns.Add(XsrTableColumns.Status.ToString(), typeof(string));
            dataTable.Columns.Add(XsrTableColumns.Comments.ToString(), typeof(string));
            dataTable.Columns.Add(XsrTableColumns.Size.ToString(), typeof(string));
            dataTable.Columns.Add(XsrTableColumns.Host.ToString(), typeof(string));
            dataTable.Columns.Add(XsrTableColumns.Coordinates.ToString(), typeof(string));
            dataTable.Columns.Add(XsrTableColumns.DocName.ToString(), typeof(string));
            dataTable.Columns.Add(XsrTableColumns.VoidID.ToString(), typeof(string));
            dataTable.Columns.Add(XsrTableColumns.POV_ErrorOrWarnings.ToString(), typeof(string));
            dataTable.Columns.Add(XsrTableColumns.POVUID.ToString(), typeof(string));
            // StatusID keeps the raw numeric status beside the display text in Status.
            // writeDataToPOVs reads it to decide whether the Status parameter is set or cleared.
            dataTable.Columns.Add(XsrTableColumns.StatusID.ToString(), typeof(Int32));

            //mapped Parameters as columns
            foreach (ParameterDef elem in POVPlugInSettings.Default.readParameters())
            {
                // Skips blank names, byData parameters and names already present, such as the
                // predefined Status or Owner. Without the duplicate check, Columns.Add would throw
                // for a repeated name.
                if (!string.IsNullOrEmpty(elem.Name) && elem.Id != (long)EnumParamterType.byData && !dataTable.Columns.Contains(elem.Name))
                {
                    // All three branches add a string column, so every settings column holds text
                    // whatever its StorageType. Double values that readPOV assigns later are
                    // stored in these string columns too.
                    if (elem.StorageType == (int)StorageType.String)
                    {
                        dataTable.Columns.Add(new DataColumn(elem.Name, typeof(string)));
                    }
                    else if (elem.StorageType == (int)StorageType.Double)
                    {
                        dataTable.Columns.Add(new DataColumn(elem.Name, typeof(string)));
                    }
                    else
                    {
                        dataTable.Columns.Add(new DataColumn(elem.Name, typeof(string)));
                    }
                }
            }
            //IFC GUID column is primary key
            dataTable.PrimaryKey = new[] { dataTable.Columns[XsrTableColumns.POVUID.ToString()] };
            // Publishes the new table through the static field, replacing any table built earlier
            // together with its rows.
            m_dataTable = dataTable;
            // The group is only created here; constructing it does not start it.
            m_POVTransaction = new TransactionGroup(doc);

            UIDoc = uiDoc;
            Doc = doc;
        }

        /// <summary>
        /// Get the Status string due to the status id
        /// </summary>
        /// <param name="id">the id</param>
        /// <returns>the status string</returns>
        private static string statusIdToString(int id)
        {
            // Maps the five known EPOVStatus values to their resource texts. Any other id,
            // including the -1 that readXSR uses when a status cell cannot be parsed, falls to the
            // POVPlugin_102 text.
            switch (id)
            {
                case (int)EPOVStatus.StatusOk:
                    return Resources.POVPlugin_086;

                case (int)EPOVStatus.StatusToTransfer:
                    return Resources.POVPlugin_087;


                case (int)EPOVStatus.StatusCreated:
                    return Resources.POVPlugin_094;

                case (int)EPOVStatus.StatusModified:
                    return Resources.POVPlugin_095;

                case (int)EPOVStatus.StatusToDelete:
                    return Resources.POVPlugin_096;

                default:
                    return Resources.POVPlugin_102;
            }
        }

        /// <summary>
        /// Read the whole X-Steel POV file to fill a datatable 
        /// </summary>
        /// <param name="filename">X-Steel POV file name</param>
        /// <param name="teklaSettingsFilePath">X-Steel settings text file path</param>
        /// <returns>number of read POV logic elements </returns>
        public int readXSR(string filename, string teklaSettingsFilePath)
        {
            // Returns 0 when the file has fewer than two non-empty lines and -1 when no header
            // cell matches the UId name; in both cases no rows are added. Otherwise it returns the
            // total row count of the shared table, which includes rows added by earlier calls.
            List<string> strElements = new List<string>();

            #region read .xsr File from X-Steel POV export

            // The whole file is read first. Empty lines are dropped, so the first non-empty line
            // is treated as the header and all later ones as data.
            using (FileStream fs = File.OpenRead(filename))
            {
                using (var reader = new StreamReader(fs))
                {
                    while (true)
                    {
                        string line = reader.ReadLine();
                        if (line == null) break;

                        if (line.Length >= 1)
                        {
                            strElements.Add(line);
                        }
                    }
                }
            }

            #endregion

            # region XSR File mapping

            // Keys are X-Steel header names and values are Revit column names. A missing or
            // unreadable mapping file gives an empty dictionary, and then only the UId, STATUS and
            // COMMENT headers are recognised.
            Dictionary<string, string> mappedElements = GetMappedTeklaAndRevitParameters(teklaSettingsFilePath);
            
            string[] splt = new string[0];
            // Split always returns at least one element, so the return of 0 below happens only
            // when the file has no data line after the header.
            if (strElements.Count > 1)
            {
                splt = strElements[0].Split(';');
            }
            if (splt.Length == 0)
            { 
                return 0; 
            }

            int index = 0;
            Dictionary<string, int> mappedXSR = new Dictionary<string, int>();

            int colNum_UId = -1;
            int colNum_Status = -1;
            int colNum_Comment = -1;

            // Each header cell is matched by its position after trimming. For example, for the
            // header "U;STATUS;PROFILE", where U equals the UId resource text and the mapping file
            // has "PROFILE;Size", the loop sets colNum_UId=0 and colNum_Status=1 and maps Size to
            // 2.
            foreach (string elementHdr in splt)
            {
                string strTekla = elementHdr.Trim();
                // The UId column is the row key and is never mapped to a Revit column; the
                // continue skips the mapping lookup for it.
                if (strTekla == Resources.POVPlugin_132) //UId
                {
                    //found use as the main key
                    colNum_UId = index;
                    index++;
                    continue;
                }
                // STATUS and COMMENT are matched by exact, case-sensitive header text. They are
                // remembered here and used only as fallbacks below.
                if (strTekla == "STATUS")
                {
                    colNum_Status = index;
                }
                if (strTekla == "COMMENT")
                {
                    colNum_Comment = index;
                }
                if (mappedElements.TryGetValue(strTekla, out string strRevit))
                {
                    //map the relevant entries        
                    mappedXSR.Add(strRevit, index);
                }
                index++;
            }

            // The mapping file takes precedence: a header's position is used for Status or
            // Comments only if no mapped header already targets that column.
            if (colNum_Status != -1)
            {
                if (!mappedXSR.ContainsKey(XsrTableColumns.Status.ToString()))
                {
                    mappedXSR.Add(XsrTableColumns.Status.ToString(), colNum_Status);
                }
            }
            if (colNum_Comment != -1)
            {
                if (!mappedXSR.ContainsKey(XsrTableColumns.Comments.ToString()))
                {
                    mappedXSR.Add(XsrTableColumns.Comments.ToString(), colNum_Comment);
                }
            }
            // Checked only after the whole header is scanned, so a header without the UId column
            // returns -1 and leaves the table untouched.
            if (colNum_UId == -1)
            {
                //can not map the file
                return -1;
            }
            #endregion

            // build a datatable with the corresponding columns
            Dictionary<string, int> xsrMapTableColumnMap = new Dictionary<string, int>();
            // A mapped file column is kept only if a settings parameter has the same name, the
            // table has that column, and the parameter is visible and not read-only. The Status
            // and Comments fallbacks therefore take effect only when a settings parameter carries
            // that name.
            foreach (ParameterDef elem in POVPlugInSettings.Default.readParameters())
            {
                if (mappedXSR.TryGetValue(elem.Name, out int xsrColumnIndex))
                {
                    if (m_dataTable.Columns.Contains(elem.Name) == true)
                    {
                        if (elem.IsVisible() == true && elem.IsReadOnly == false)
                        {
                            // Status and Owner skip the storage-type test. Any other parameter is
                            // kept only if it stores a string, so mapped numeric parameters are
                            // neither loaded nor written back.
                            if (elem.Name == XsrTableColumns.Status.ToString() || elem.Name == XsrTableColumns.Owner.ToString())
                            {
                                xsrMapTableColumnMap.Add(elem.Name, xsrColumnIndex);
                                // Adding the same definitions that feed the row loop makes
                                // writeDataToPOVs write back exactly the columns that were loaded
                                // from the file.
                                SelectedMappedParamDef.Add(elem);
                            }
                            else if (elem.StorageType == (int)StorageType.String)
                            {
                                xsrMapTableColumnMap.Add(elem.Name, xsrColumnIndex);
                                SelectedMappedParamDef.Add(elem);
                            }
                        }
                    }
                }
            }

            //fill the table  from data !! The colomn mapping is important
            for (int i = 1; i < strElements.Count; i++)
            {
                // Data lines start at index 1 because index 0 is the header.
                string line = strElements[i];
                if (line.Length >= 1)
                {
                    // X-Steel POV file is selected as a semicolon-delimited file data format .xsr
                    string[] arrXsrData = line.Split(';');
                    char[] charsToTrim = { '\"', ' ' };
                    // Quotes and spaces are trimmed from both ends. A line too short to reach the
                    // UId column yields an empty UID and is skipped.
                    string _UID = arrXsrData.Length > colNum_UId ? arrXsrData[colNum_UId].Trim(charsToTrim) : string.Empty;

                    if (!string.IsNullOrEmpty(_UID))
                    {
                        // If a UID repeats, the first row wins: later lines with the same UID, in
                        // this file or from an earlier call on the same table, are ignored.
                        if (!m_dataTable.Rows.Contains(_UID))
                        {
                            DataRow dr = m_dataTable.NewRow();
                            foreach (KeyValuePair<string, int> kvpFound in xsrMapTableColumnMap)
                            {
                                string _colName = kvpFound.Key;
                                int _index = kvpFound.Value;
                                if (arrXsrData.Length > _index)
                                {
                                    // POVID is an Int32 column that readPOV fills from the element
                                    // id, so file text is never written into it.
                                    if (_colName != XsrTableColumns.POVID.ToString())
                                    {
                                        string strVal = arrXsrData[_index];
                                        strVal = strVal.Trim(charsToTrim);
                                        // The status cell is parsed as an integer. For example,
                                        // "2" stores the text for id 2 and StatusID 2, while "x"
                                        // or an empty cell throws and stores the fallback text
                                        // with StatusID -1.
                                        if (_colName == XsrTableColumns.Status.ToString())
                                        {
                                            int _iStatus = 0;
                                            try
                                            {
                                                _iStatus = Convert.ToInt32(strVal);
                                            }
                                            catch (Exception)
                                            {
                                                _iStatus = -1;
                                            }

                                            dr[_colName] = statusIdToString(_iStatus);
                                            dr[XsrTableColumns.StatusID.ToString()] = _iStatus;
                                        }
                                        else
                                        {
                                            dr[_colName] = strVal;
                                        }
                                    }
                                }
                            }
                            // The key is set last, and Rows.Add below succeeds because the UID was
                            // checked as absent above.
                            dr[XsrTableColumns.POVUID.ToString()] = _UID;
                            // Every new row starts with this marker. readPOV replaces it for each
                            // row it matches with an instance, so rows still showing it matched no
                            // instance.
                            dr[XsrTableColumns.POV_ErrorOrWarnings.ToString()] = Resources.POVPlugin_090;
                            m_dataTable.Rows.Add(dr);
                        }
                    }
                }
            }

            return m_dataTable.Rows.Count;
        }

        /// <summary>
        /// Get the mapped X-Steel and Revit parameters from the text file
        /// </summary>
        /// <param name="teklaSettingsFilePath">the file path of the text file</param>
        /// <returns> the mapped X-Steel and Revit parameter </returns>
        public Dictionary<string, string> GetMappedTeklaAndRevitParameters(string teklaSettingsFilePath)
        {
            Dictionary<string, string> mappedElements = new Dictionary<string, string>();
            // Only an existing file whose extension is exactly ".txt" is read. Path.GetExtension
            // keeps the letter case, so ".TXT" gives an empty mapping.
            if (File.Exists(teklaSettingsFilePath) == true && (Path.GetExtension(teklaSettingsFilePath) == ".txt"))
            {
                TextReader txtReader;
                try
                {
                    // Only access denial is caught and turned into an empty mapping; any other
                    // error opening the file propagates to the caller.
                    txtReader = new StreamReader(teklaSettingsFilePath);
                }
                catch (UnauthorizedAccessException)
                {
                    return mappedElements;
                }
                string sLine;
                string[] arrTxtData;
                while ((sLine = txtReader.ReadLine()) != null)
                {
                    // Each line is expected as "X-Steel name;Revit name". Lines with more or fewer
                    // fields are ignored.
                    arrTxtData = sLine.Split(';');
                    if (arrTxtData.Length == 2)
                    {
                        var 
                            strRevit = arrTxtData[1].Trim();
                        var 
                            strTekla = arrTxtData[0].Trim();
                        // The first entry wins for both sides. For example, after "PROFILE;Size",
                        // a later "DIAM;Size" is dropped because Size is already a value, and a
                        // later "PROFILE;Width" is dropped because PROFILE is already a key.
                        if (!mappedElements.ContainsValue(strRevit) && !mappedElements.ContainsKey(strTekla))
                        {
                            mappedElements.Add(strTekla, strRevit);
                        }
                    }
                }
                txtReader.Close();
            }
            return mappedElements;
        }

        /// <summary>
        /// Find POV in datatable by IFC GUID
        /// </summary>
        /// <param name="ifcGuid">IFC GUID search key</param>
        /// <returns>index of row</returns>
        public int findPov(string ifcGuid)
        {
            // Linear scan that returns the row's position, not its key, because readPOV indexes
            // Rows by position. It returns -1 when no row has that value.
            for (int ixRow = 0; ixRow < m_dataTable.Rows.Count; ixRow++)
            {
                // Rows added by readXSR always carry a POVUID, so the cast reads a string for
                // them.
                if ((string)m_dataTable.Rows[ixRow][XsrTableColumns.POVUID.ToString()] == ifcGuid)
                {
                    return ixRow;
                }
            }
            return -1;
        }

        /// <summary>
        /// Read a Revit POV element
        /// </summary>
        /// <param name="elem">POV family instance</param>
        /// <param name="voids">void instances to find the paired opening in</param>
        public void readPOV(Element elem, Dictionary<string, FamilyInstance> voids)
        {
            FamilyInstance
                inst = elem as FamilyInstance;
            // Elements that are not family instances are ignored.
            if (inst == null)
            {
                return;
            }

            string
                elemUid = inst.IfcGUID();
            int
                index = findPov(elemUid);
            // Instances are never added to the table: only rows created by readXSR are completed.
            if (index == -1)
            {
                return;
            }

            DataRow
                dRow = m_dataTable.Rows[index];
            // Documents are compared by title. An instance from any other document, such as a
            // link, gets the POVPlugin_134 text; a host instance has the marker cleared.
            if (inst.Document.Title == Doc.Title)
            {
                dRow[XsrTableColumns.POV_ErrorOrWarnings.ToString()] = string.Empty;
            }
            else
            {
                dRow[XsrTableColumns.POV_ErrorOrWarnings.ToString()] = Resources.POVPlugin_134;
            }

            bool 
                suc = false;
            // POVID and DocName are overwritten on every call. writeDataToPOVs and
            // zoomSelectedVoid later rely on both of them to find the element.
            dRow[XsrTableColumns.POVID.ToString()] = inst.Id.GetValue();
            dRow[XsrTableColumns.DocName.ToString()] = inst.Document.Title;

            //void 
            FamilyInstance
                voidInst = ElementFilterUtils.getPairedOpening(voids, inst, true, out string voidUid);

            // Most branches fill a cell only while it is empty, so values loaded from the file win
            // over the instance's own values. Invisible parameters and parameters without a
            // matching column are skipped.
            foreach (ParameterDef param in POVPlugInSettings.Default.readParameters())
            {
                string elemName = param.Name;
                if (!string.IsNullOrEmpty(elemName))
                {
                    if (param.IsVisible() == true)
                    {
                        if (m_dataTable.Columns.Contains(elemName) == true || m_dataTable.Columns.Contains(param.UId) == true)
                        {
                            if (elemName == XsrTableColumns.Owner.ToString())
                            {
                                if (dRow[elemName].ToString().Length <= 0)
                                {
                                    // Owner is read through its shared-parameter GUID, not by
                                    // name.
                                    dRow[elemName] = inst.getParameterAsString(CPovProperties.OwnerParamGUID, out suc);
                                }
                            }
                            else if (elemName == XsrTableColumns.Level.ToString())
                            {
                                if (dRow[elemName].ToString().Length <= 0)
                                {
                                    dRow[elemName] = inst.getParameterAsString(BuiltInParameter.FAMILY_LEVEL_PARAM, out suc);
                                }
                            }
                            else if (elemName == XsrTableColumns.Status.ToString())
                            {
                                if (dRow[elemName].ToString().Length <= 0)
                                {
                                    // The raw parameter text goes into Status, and StatusID stays
                                    // untouched. If the read fails, the cell is cleared rather
                                    // than left with a partial value.
                                    dRow[elemName] = inst.getParameterAsString(CPovProperties.StatusParamGUID, out suc);
                                    if (suc == false)
                                    {
                                        dRow[elemName] = string.Empty;
                                    }
                                }
                            }
                            else if (elemName == XsrTableColumns.Comments.ToString())
                            {
                                if (dRow[elemName].ToString().Length <= 0)
                                {
                                    // Concatenating string.Empty turns a null result into an empty
                                    // string.
                                    dRow[elemName] = inst.getParameterAsString(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, out suc) + string.Empty;
                                }
                            }
                            else if (elemName == XsrTableColumns.Size.ToString())
                            {
                                if (dRow[elemName].ToString().Length <= 0)
                                {
                                    // -1 is treated as an unknown shape, so the shape is then
                                    // inferred from the parameters that exist: a radius means
                                    // round (0) and a width means rectangular (1).
                                    int iShape = inst.getParameterAsInteger(CPovProperties.IsRectangularParamName);
                                    if (iShape == -1)
                                    {
                                        if (inst.isParameterExist(CPovProperties.RadiusParamName) == true)
                                        {
                                            iShape = 0;
                                        }
                                        else if (inst.isParameterExist(CPovProperties.WidthParamName) == true || inst.isParameterExist(CPovProperties.WidthParamName) == true)
                                        {
                                            iShape = 1;
                                        }
                                    }
                                    // For a round shape, the cell gets twice the converted radius,
                                    // that is the diameter, rounded. Any shape value other than 0
                                    // or 1 leaves the cell empty.
                                    if (iShape == 0)
                                    {
                                        double
                                                dRadius = Utils.UnitUtils.feetTomm(inst.getParameterAsDouble(CPovProperties.RadiusParamName));
                                        dRow[elemName] = Utils.UnitUtils.RoundValue(dRadius * 2);
                                    }
                                    else if (iShape == 1)
                                    {
                                        double
                                            dWidth = Utils.UnitUtils.feetTomm(inst.getParameterAsDouble(CPovProperties.WidthParamName)),
                                            dHeight = Utils.UnitUtils.feetTomm(inst.getParameterAsDouble(CPovProperties.HeightParamName));
                                        // Builds text such as "200x100" from the rounded width and
                                        // height.
                                        dRow[elemName] = Utils.UnitUtils.RoundValue(dWidth) + "x" + Utils.UnitUtils.RoundValue(dHeight);
                                    }
                                }
                            }
                            else if (elemName == XsrTableColumns.Host.ToString())
                            {
                                // Host is never filled from the instance.
                                continue;
                            }
                            else if (elemName == XsrTableColumns.Coordinates.ToString())
                            {
                                if (dRow[elemName].ToString().Length <= 0)
                                {
                                    // The instance is expected to have a point location.
                                    var location = inst.Location as LocationPoint;
                                    XYZ pt = location.Point;

                                    Transform trans;
                                    // Transforms are keyed by document title. When one is found,
                                    // the point is mapped from the linked document's coordinates
                                    // before the conversion.
                                    if (LinkedTransform.TryGetValue(inst.Document.Title, out trans) == true)
                                    {
                                        pt = trans.OfPoint(pt);
                                    }
                                    // The int casts truncate toward zero; for example, 1234.9
                                    // becomes 1234 and -0.7 becomes 0.
                                    dRow[elemName] = String.Format("({0}, {1}, {2})", (int)Utils.UnitUtils.feetTomm(pt).X, (int)Utils.UnitUtils.feetTomm(pt).Y, (int)Utils.UnitUtils.feetTomm(pt).Z);
                                }
                            }
                            else if (param.UId == XsrTableColumns.VoidID.ToString())
                            {
                                // VoidID is addressed by the parameter's UId rather than its name.
                                // The cell stays empty when getPairedOpening found no paired
                                // opening.
                                if (dRow[param.UId].ToString().Length <= 0)
                                {
                                    if (voidInst != null)
                                    {
                                        dRow[param.UId] = voidInst.Id.ToString();
                                    }
                                }
                            }
                            else if (elemName == "IfcGUID")
                            {
                                continue;
                            }
                            else if (param.Id != (long)EnumParamterType.byData)
                            {
                                if (dRow[elemName].ToString().Length <= 0)
                                {
                                    // Double parameters are read as numbers but stored in the
                                    // string column created by the constructor.
                                    if (param.StorageType == (int)StorageType.Double)
                                    {
                                        dRow[param.Name] = inst.getParameterAsDouble(param);
                                    }
                                    else
                                    {
                                        dRow[param.Name] = inst.getParameterAsString(param, out suc);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Roll back the POV transaction group if it has been started
        /// </summary>
        public bool desposePOV()
        {
            // Every path returns false; the only effect is rolling back the group when it has been
            // started.
            if (m_POVTransaction != null)
            {
                if (m_POVTransaction.HasStarted() == true)
                {
                    m_POVTransaction.RollBack();
                    return false;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Write back the POV data
        /// </summary>
        /// <param name="_dTable">POV data table</param>
        /// <returns>success state</returns>
        public bool writeDataToPOVs(DataTable _dTable)
        {
            // The whole loop is in one try block. An exception logs a journal entry, shows a
            // message and returns false, but rows committed before the failure stay committed.
            try
            {
                Document localDoc = Doc;

                foreach (DataRow dr in _dTable.Rows)
                {
                    ElementId elemId = ElementId.InvalidElementId;

                    // Each row gets its own transaction. The continue below leaves the using block
                    // without Commit, and Revit rolls back a started transaction that is disposed
                    // uncommitted.
                    using (Transaction transaction = new Transaction(Doc, CPovSettings.POVUpdateTransactionName))
                    {
                        transaction.Start();

                        // Only rows whose DocName equals the host title are written; rows for
                        // linked documents commit an empty transaction.
                        if (dr[XsrTableColumns.DocName.ToString()].ToString() == Doc.Title)
                        {
                            // An empty POVID means readPOV never matched an instance to this row,
                            // so there is no element to write.
                            if (string.IsNullOrEmpty(dr[XsrTableColumns.POVID.ToString()].ToString()) == true)
                            {
                                continue;
                            }

                            elemId = ElemId.Create(Convert.ToInt64(dr[XsrTableColumns.POVID.ToString()]));
                            if (elemId != ElementId.InvalidElementId)
                            {
                                Element elem = localDoc.GetElement(elemId);
                                if (elem.Id != ElementId.InvalidElementId)
                                {
                                    // In a workshared model, elements owned by another user are
                                    // skipped silently.
                                    if (permissionToEdit(elem.Id) == true)
                                    {
                                        foreach (ParameterDef param in SelectedMappedParamDef)
                                        {
                                            string str = param.Name;
                                            // Only non-empty cells are written, so blanking a cell
                                            // never clears the parameter.
                                            if (dr[str].ToString().Length > 0)
                                            {
                                                Parameter itemParam = null;

                                                if (str == XsrTableColumns.Status.ToString())
                                                {
                                                    itemParam = elem.get_Parameter(CPovProperties.StatusParamGUID);
                                                    if (itemParam != null)
                                                    {
                                                        // The parameter is set only when it stores a string
                                                        // and differs from the row text, which avoids
                                                        // unnecessary changes.
                                                        if (itemParam.AsString() != Convert.ToString(dr[XsrTableColumns.Status.ToString()]) && itemParam.StorageType == StorageType.String)
                                                        {
                                                            int _id = Convert.ToInt32(dr[XsrTableColumns.StatusID.ToString()]);
                                                            // An id at or below StatusNone or at or above
                                                            // StatusDummy, such as the -1 from an unparsable
                                                            // file value, clears the parameter instead of
                                                            // writing the fallback text.
                                                            if (_id <= (int)EPOVStatus.StatusNone || _id >= (int)EPOVStatus.StatusDummy)
                                                            {
                                                                itemParam.Set("");
                                                            }
                                                            else
                                                            {
                                                                itemParam.Set(Convert.ToString(dr[XsrTableColumns.Status.ToString()]));
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (str == XsrTableColumns.Comments.ToString())
                                                {
                                                    itemParam = elem.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
                                                    if (itemParam != null)
                                                    {
                                                        if (itemParam.AsString() != Convert.ToString(dr[XsrTableColumns.Comments.ToString()]) && itemParam.StorageType == StorageType.String)
                                                        {
                                                            itemParam.Set(Convert.ToString(dr[XsrTableColumns.Comments.ToString()]));
                                                        }
                                                    }
                                                }
                                                else if (str == XsrTableColumns.Owner.ToString())
                                                {
                                                    itemParam = elem.get_Parameter(CPovProperties.OwnerParamGUID);
                                                    if (itemParam != null)
                                                    {
                                                        if (itemParam.AsString() != Convert.ToString(dr[XsrTableColumns.Owner.ToString()]) && itemParam.StorageType == StorageType.String)
                                                        {
                                                            itemParam.Set(Convert.ToString(dr[XsrTableColumns.Owner.ToString()]));
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Any other column is written to the instance
                                                    // parameter that the extension method finds for this
                                                    // definition.
                                                    itemParam = (elem as FamilyInstance).getParameter(param);

                                                    if (itemParam != null)
                                                    {
                                                        if (itemParam.AsString() != Convert.ToString(dr[param.Name]) && itemParam.StorageType == StorageType.String)
                                                        {
                                                            itemParam.Set(Convert.ToString(dr[param.Name]));
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        transaction.Commit();
                    }

                }
                return true;
            }
            catch (Exception e)
            {
                Doc.Application.WriteJournalComment("RevitPOVPlugin/XSRData/Write exception:\n" + e.ToString(), false);
                System.Windows.Forms.MessageBox.Show(Resources.POVPlugin_017, Resources.POVPlugin_018, System.Windows.Forms.MessageBoxButtons.OK);
            }
            return false;
        }


        /// <summary>
        /// Select a POV family instance an zoom to it.
        /// </summary>
        /// <param name="_dRow">Dat row with POV data</param>
        public void zoomSelectedVoid(DataRow _dRow)
        {
            try
            {
                // Only rows from the host document are shown.
                if (_dRow[XsrTableColumns.DocName.ToString()].ToString() != Doc.Title)
                {
                    return;
                }

                // An empty POVID means no instance was matched, so there is nothing to show.
                var strUId = _dRow[XsrTableColumns.POVID.ToString()].ToString();
                if (string.IsNullOrEmpty(strUId))
                {
                    return;
                }

                ElementId _elemId = ElemId.Create(Convert.ToInt64(_dRow[XsrTableColumns.POVID.ToString()]));
                // getPOVElement looks the element up in whichever open document has the row's
                // DocName; here that is the host document, because of the check above.
                Element _elem = getPOVElement(_dRow);

                // Selects and shows the element in the UI before the preview opens.
                UIDoc.ShowElements(_elemId);

                if (_elem != null)
                {
                    // The transaction is always rolled back in the finally block, so any model
                    // change made while the preview is open is discarded; only the row values
                    // below survive.
                    using (Transaction transaction = new Transaction(Doc, CPovSettings.POVCreateTransactionName))
                    {
                        transaction.Start();
                        try
                        {
                            PFVCollidingObject      pfvCollidingObject                           = new PFVCollidingObject(_elem);
                            string                  status                                       = _dRow[XsrTableColumns.Status.ToString()].ToString();
                            string                  comments                                     = _dRow[XsrTableColumns.Comments.ToString()].ToString();

                            PreviewWindowVM         previewWindowVM                              = new PreviewWindowVM(pfvCollidingObject, null, false, status, comments);
                            PreviewWindow           previewWindow                                = new PreviewWindow();
                            List<Element>           collidingElements                            = new List<Element> { Doc.GetElement(_elemId) };

                            using (PreviewControlModel previewControlModel = new PreviewControlModel(Doc, previewWindowVM, collidingElements))
                            {
                                // The preview needs at least one 3D view; without one, the user
                                // gets a message and the row is left unchanged.
                                if (previewControlModel.get3DViews().Count > 0)
                                {
                                    previewWindowVM.ViewChanged += previewControlModel.onViewChanged;

                                    // Only a confirmed window updates the row. If no status was
                                    // picked, the original status text is kept. writeDataToPOVs
                                    // later writes these values to the element.
                                    if (WindowManager.Instance.ShowWindow(previewWindow, previewWindowVM, m_VmId, true) == true)
                                    {
                                        _dRow[XsrTableColumns.Status.ToString()]    = previewWindowVM.SelectedStatus?.Description ?? status;
                                        _dRow[XsrTableColumns.Comments.ToString()]  = previewWindowVM.Comment;
                                    }
                                }
                                else
                                {
                                    System.Windows.Forms.MessageBox.Show(Resources.POVPlugin_076, Resources.POVPlugin_016, System.Windows.Forms.MessageBoxButtons.OK);
                                }
                            }

                        }
                        catch
                        {
                            // Rethrowing lets the finally block roll back first. The outer catch
                            // then logs the exception and shows a message.
                            throw;
                        }
                        finally
                        {
                            transaction.RollBack();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Doc.Application.WriteJournalComment("RevitPOVPlugin/POVData/Show exception:\n" + e.ToString(), false);
                System.Windows.Forms.MessageBox.Show(Resources.POVPlugin_015, Resources.POVPlugin_016, System.Windows.Forms.MessageBoxButtons.OK);
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Check if we have the permission to edit the element, element id given
        /// </summary>
        /// <param name="_elemId">element id to check for</param>
        /// <returns>true/false state</returns>
        private bool permissionToEdit(ElementId _elemId)
        {
            // Models that are not workshared are always editable.
            if (Doc.IsWorkshared) 
            {
                // A workshared element counts as editable if it is owned by the current user or by
                // nobody; any other checkout status returns false.
                CheckoutStatus chout_status = WorksharingUtils.GetCheckoutStatus(Doc, _elemId);
                if ((chout_status == CheckoutStatus.OwnedByCurrentUser) || (chout_status == CheckoutStatus.NotOwned))
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// get POV element by datarow data from Revit application
        /// </summary>
        /// <param name="_dRow">POV data from datatable</param>
        /// <returns>the POV element, or null if not found</returns>
        private Element getPOVElement(DataRow _dRow)
        {
            // Returns null when POVUID is empty or no open document has the row's title.
            Element elem = null;
            string povUId = _dRow[XsrTableColumns.POVUID.ToString()].ToString();
            if (!string.IsNullOrEmpty(povUId))
            {
                // Every open document is checked, and if several share the title, the last match
                // wins.
                foreach (Document doc in Doc.Application.Documents)
                {
                    string docName = _dRow[XsrTableColumns.DocName.ToString()].ToString();
                    // Documents are matched by their whole title.
                    if (docName == doc.Title)
                    {
                        // POVUID holds the IFC GUID, so the element is found by its id in POVID.
                        elem = doc.GetElement(ElemId.Create(Convert.ToInt64(_dRow[XsrTableColumns.POVID.ToString()])));
                    }
                }
            }
            // The element may also be null when the id from POVID does not exist in the matched
            // document.
            return elem;
        }
        #endregion
    }
}
