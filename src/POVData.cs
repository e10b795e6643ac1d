/*
 * Keeps a shared table of provision instances and their paired void openings, fills it one element
 * at a time, and writes edits from it back to the model. A caller first loops readPOVs and then
 * readVoids, each returning the next cursor position; readVoids finds rows by the provision
 * UniqueId that readPOVs stored as the key. writeDataToPOVs, update and createVoids run their
 * changes inside one TransactionGroup whose name records the kind of work pending, with a separate
 * Transaction for each step; a false result rolls back the whole group. The static LinkedTransform
 * and LinkedDocs maps must be set before reading.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Welvidor.RevitAPI.Element;
using RevitPOVPlugIn.Core;
using RevitPOVPlugIn.Data;
using RevitPOVPlugIn.Settings;
using RevitPOVPlugIn.UI.View;
using RevitPOVPlugIn.ViewModel;
using RevitPOVPlugIn.Utils;
using Welvidor.BelviLix.Trace;
using System.Reflection;
using System.Windows.Forms;
using Welvidor.WPFAPI.Message;
using UnitUtils = RevitPOVPlugIn.Utils.UnitUtils;
using ParameterUtils = RevitPOVPlugIn.Utils.ParameterUtils;
using PFVFamilyType = RevitPOVPlugIn.Data.PFVFamilySettings.FamilyTypes;

namespace RevitPOVPlugIn
{
    internal class POVData
    {
        public Document Doc { get; set; }
        public UIDocument UIDoc { get; set; }
        /// <summary>
        /// Static, so it is shared by all instances and replaced each time the constructor runs.
        /// Rows are keyed by POVUID, and the fixed columns are read and written by casting
        /// PovTableColumns values to column indexes.
        /// </summary>
        public static DataTable m_dataTable;
        /// <summary>
        /// Set to true by readPOVs when a paired provision and void differ in parameters, by
        /// writeDataToPOVs when created voids are kept, and by both preview operations. When the
        /// group is not running, writeDataToPOVs starts an update group only if this flag is true;
        /// otherwise it writes nothing.
        /// </summary>
        public bool isEdited { get; set; }
        /// <summary>
        /// Maps a document title to the transform used for its elements; a missing title means
        /// Identity. readPOVs, readVoids and updateSelectedPFV call TryGetValue on it directly, so
        /// it must be assigned before they run. getTransform also accepts null.
        /// </summary>
        public static Dictionary<string, Transform> LinkedTransform { get; set; }
        /// <summary>
        /// Maps document titles to documents. GetWorkSetOpenedState uses it for elements that are
        /// not in Doc and returns null when the title is absent.
        /// </summary>
        public static Dictionary<string, Document> LinkedDocs { get; set; }
        /// <summary>
        /// Ids of highlight shapes built by getPOVInstanceInCurentDoc. deleteDummy deletes them all
        /// and empties the list only after the delete succeeds.
        /// </summary>
        private List<ElementId> m_dummyPOVInstList;
        /// <summary>
        /// Ids of voids made by createVoid(List). When the count is non-zero, writeDataToPOVs and
        /// update keep the creation work by assimilating the running create group.
        /// </summary>
        private List<ElementId> m_voidInsList;
        /// <summary>
        /// Void family types cached by getVoidFamilySymbol, one per shape, so each is looked up
        /// once per POVData. A null result is not cached, so the lookup is tried again on the next
        /// call.
        /// </summary>
        private FamilySymbol m_VoidFamilySy_Rect;
        private FamilySymbol m_VoidFamilySy_Cir;
        /// <summary>
        /// One group for all edits of the session. Its name marks the kind of work pending:
        /// createVoids gives it the create name, createDummyForZoom starts it under its own name,
        /// and writeDataToPOVs or update rename and assimilate it. desposePOV rolls it back.
        /// </summary>
        private TransactionGroup m_POVTransaction;
        /// <summary>
        /// Cursor into the list given to readPOVs. Each call handles one element and advances the
        /// cursor by one; only the constructor resets it.
        /// </summary>
        private int m_currentPOV;
        /// <summary>
        /// Cursor for readVoids, handled the same way as m_currentPOV.
        /// </summary>
        private int m_currentVoid;
        /// <summary>
        /// Created once when the type is first used and shared by all instances, so every preview
        /// window is shown under the same id.
        /// </summary>
        private static string m_VmId = Guid.NewGuid().ToString();
        
        /// <summary>
        /// Builds the table, resets both cursors and creates the transaction group without starting
        /// it. The fixed columns are added in PovTableColumns order because rows are indexed by the
        /// enum value cast to int. Adding or reordering a column here without the same change to
        /// the enum shifts every indexed access.
        /// </summary>
        public POVData(UIDocument uiDoc, Document doc)
        {
            m_dummyPOVInstList = new List<ElementId>();
            m_voidInsList = new List<ElementId>();

            DataTable dTable = new DataTable();
            // Case-sensitive, so Find on the POVUID key and the LIKE filter in readVoids treat
            // UniqueIds that differ only in letter case as different.
            dTable.CaseSensitive = true;

            dTable.Columns.Add(PovTableColumns.POVID.ToString(), typeof(Int64));
            dTable.Columns.Add(PovTableColumns.Owner.ToString(), typeof(String));
            dTable.Columns.Add(PovTableColumns.Level.ToString(), typeof(String));
            dTable.Columns.Add(PovTableColumns.Status.ToString(), typeof(String));
            dTable.Columns.Add(PovTableColumns.Comments.ToString(), typeof(String));
            dTable.Columns.Add(PovTableColumns.Size.ToString(), typeof(String));
            dTable.Columns.Add(PovTableColumns.Host.ToString(), typeof(String));
            dTable.Columns.Add(PovTableColumns.Coordinates.ToString(), typeof(String));
            dTable.Columns.Add(PovTableColumns.Width.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.Radius.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.Length.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.Height.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.IsRectangular.ToString(), typeof(int));
            dTable.Columns.Add(PovTableColumns.LocX.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.LocY.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.LocZ.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.Rotation.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.VRotation.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.DocName.ToString(), typeof(String));
            dTable.Columns.Add(PovTableColumns.DummyID.ToString(), typeof(Int64));
            dTable.Columns.Add(PovTableColumns.VoidID.ToString(), typeof(Int64));
            dTable.Columns.Add(PovTableColumns.IsPOVEditable.ToString(), typeof(bool));
            dTable.Columns.Add(PovTableColumns.IsHostEditable.ToString(), typeof(bool));
            dTable.Columns.Add(PovTableColumns.POV_Normal_X.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.POV_Normal_Y.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.POV_Normal_Z.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.POV_Front_Dir.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.POV_Version.ToString(), typeof(int));
            dTable.Columns.Add(PovTableColumns.POV_HandOrientationX.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.POV_HandOrientationY.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.POV_HandOrientationZ.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.POV_FacingOrientationX.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.POV_FacingOrientationY.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.POV_FacingOrientationZ.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.POV_ErrorOrWarnings.ToString(), typeof(String));
            dTable.Columns.Add(PovTableColumns.HostElementID.ToString(), typeof(Int64));
            dTable.Columns.Add(PovTableColumns.POVUID.ToString(), typeof(String));
            dTable.Columns.Add(PovTableColumns.VoidUID.ToString(), typeof(String));
            dTable.Columns.Add(PovTableColumns.MC_Bottom_Elevation_d.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.MC_Bottom_Elevation_abs_d.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.MC_Installation_Elevation_d.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.MC_Installation_Elevation_abs_d.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.MC_Top_Elevation_d.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.MC_Top_Elevation_abs_d.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.VoidDocName.ToString(), typeof(String));
            dTable.Columns.Add(PovTableColumns.POV_AdditionalLength.ToString(), typeof(Double));
            dTable.Columns.Add(PovTableColumns.IsVoidEditable.ToString(), typeof(bool));
            dTable.Columns.Add(PovTableColumns.MC_Provision_Type.ToString(), typeof(String));
            dTable.Columns.Add(PovTableColumns.MC_Provision_Host.ToString(), typeof(String));
            dTable.Columns.Add(PovTableColumns.MC_Fire_Rating.ToString(), typeof(String));

            //PFV Revit settings
            foreach (ParameterDef apara in POVPlugInSettings.Default.readParameters())
            {
                if (string.IsNullOrEmpty(apara.Name)
                    || apara.Id == 0
                    || dTable.Columns.Contains(apara.Name))
                {
                    continue;
                }
                

                if (apara.StorageType == ((int)StorageType.String))
                {
                    dTable.Columns.Add(new DataColumn(apara.Name, typeof(string)));
                }
                else if (apara.StorageType == ((int)StorageType.Double))
                {
                    dTable.Columns.Add(new DataColumn(apara.Name, typeof(string)));
                }
                else
                {
                    dTable.Columns.Add(new DataColumn(apara.Name, typeof(string)));
                }
            }

            // Added after the configured columns, so its position depends on how many of them
            // exist.
            dTable.Columns.Add(PovTableColumns.ActionButton.ToString(), typeof(String));

            // The POVUID key makes Rows.Find work by UniqueId and makes Rows.Add throw for a
            // duplicate or null key; readPOVs checks Find before adding.
            DataColumn[] keyColumn = new DataColumn[1];
            keyColumn[0] = dTable.Columns[(int)PovTableColumns.POVUID];
            dTable.PrimaryKey = keyColumn;

            m_dataTable = dTable;
            m_currentPOV = 0;
            m_currentVoid = 0;
            
            // Created on the document but not started; the methods below start it when needed.
            m_POVTransaction = new TransactionGroup(doc);
            UIDoc = uiDoc;
            Doc = doc;
        }

        /// <summary>
        /// Handles the element at the cursor and returns the advanced cursor, so the caller loops
        /// until the result reaches elemList.Count. A cursor past the end, or an element that is
        /// not a FamilyInstance, adds nothing but still advances. An element listed in
        /// ListWhichHasNoPairedOpening is not searched for a void, and its entry is removed so it
        /// is used only once. When includeObjectsInClosedWkSetState is false, pairs in closed
        /// worksets are skipped or flagged as described below.
        /// </summary>
        public int readPOVs(List<Element> elemList,
            Dictionary<string, FamilyInstance> voids,
            Dictionary<ElementId, Element> ListWhichHasNoPairedOpening,
            bool includeObjectsInClosedWkSetState)
        {
            Element elem = null;
            if (elemList.Count > m_currentPOV)
            {
                elem = elemList[m_currentPOV];
            }

            DataRow dRow = m_dataTable.NewRow();
            var PovFamilyInstance = elem as FamilyInstance;
            

            if (PovFamilyInstance != null)
            {
                // Transform of the element's document, looked up by title. Elements of the open
                // model, or of a document not in the map, use Identity.
                Transform linkedTransForm;
                if (!LinkedTransform.TryGetValue(PovFamilyInstance.Document.Title, out linkedTransForm))
                {
                    linkedTransForm = Transform.Identity;
                }

                FamilyInstance Voidfamilyinstance = null;
                bool runProcess = true;
                if (ListWhichHasNoPairedOpening.ContainsKey(elem.Id))
                {
                    runProcess = false;
                    ListWhichHasNoPairedOpening.Remove(elem.Id);
                }

                if (runProcess)
                {
                    string error;
                    // Returns the paired void or null. The error text goes to the warnings column
                    // and is replaced below when a void is found and checked.
                    Voidfamilyinstance = ElementFilterUtils.getPairedOpening(voids, PovFamilyInstance, false, out error);
                    dRow[(int)PovTableColumns.POV_ErrorOrWarnings] = error;
                }

                string workSetStateMessage = null;

                // Rules when closed worksets are excluded: provision and void both closed, or
                // provision closed with no void, skips the element; provision closed with void
                // open gives message 135; provision open with void closed gives 136. A void in a
                // non-workshared document with a closed provision gives 135; a closed void with a
                // non-workshared provision gives 136. When a state that is needed comes back null,
                // no skip or message results.
                if (!includeObjectsInClosedWkSetState)
                {
                    if (PovFamilyInstance.Document.IsWorkshared)
                    {
                        string workSetState = GetWorkSetOpenedState(PovFamilyInstance);
                        if (workSetState != null)
                        {
                            if (Voidfamilyinstance != null)
                            {
                                if (Voidfamilyinstance.Document.IsWorkshared)
                                {
                                    string voidWorkSetState = GetWorkSetOpenedState(Voidfamilyinstance);
                                    if (voidWorkSetState != null)
                                    {
                                        if ((workSetState == "closed") && (voidWorkSetState == "closed"))
                                        {
                                            // Skipping still advances the cursor so the caller's
                                            // loop moves on; no row is added.
                                            m_currentPOV++;
                                            return m_currentPOV;
                                        }
                                        else if ((workSetState == "closed") && (voidWorkSetState == "opened"))
                                        {
                                            workSetStateMessage = Resources.POVPlugin_135;
                                        }
                                        else if ((workSetState == "opened") && (voidWorkSetState == "closed"))
                                        {
                                            workSetStateMessage = Resources.POVPlugin_136;
                                        }
                                    }
                                }
                                else if (workSetState == "closed")
                                {
                                    workSetStateMessage = Resources.POVPlugin_135;
                                }
                            }
                            else
                            {
                                if (workSetState == "closed")
                                {
                                    m_currentPOV++;
                                    return m_currentPOV;
                                }
                            }
                        }
                    }
                    else if ((Voidfamilyinstance != null) && (Voidfamilyinstance.Document.IsWorkshared))
                    {
                        string voidWorkSetState = GetWorkSetOpenedState(Voidfamilyinstance);
                        if (voidWorkSetState != null)
                        {
                            if (voidWorkSetState == "closed")
                            {
                                workSetStateMessage = Resources.POVPlugin_136;
                            }
                        }
                    }
                }

                // Wraps the instance together with its document's transform; the wrapper's values
                // fill the columns below.
                POVElement POV = new POVElement(PovFamilyInstance, linkedTransForm);
                dRow[(int)PovTableColumns.POVID] = POV.id;
                dRow[(int)PovTableColumns.POVUID] = POV.uId;
                dRow[(int)PovTableColumns.Owner] = POV.owner;
                dRow[(int)PovTableColumns.MC_Fire_Rating] = POV.FireRating;
                dRow[(int)PovTableColumns.MC_Provision_Type] = POV.ProvisionType;    // "MC_Provision_Type"
                dRow[(int)PovTableColumns.MC_Provision_Host] = POV.ProvisionHost;    // "MC_Provision_Host"

                dRow[(int)PovTableColumns.Level] = POV.level;

                // A non-empty status is also registered in the settings' status list. An empty one
                // is stored as an empty string rather than DBNull.
                string povStatus = POV.status;
                if (!string.IsNullOrEmpty(povStatus))
                {
                    dRow[(int)PovTableColumns.Status] = povStatus;
                    POVPlugInSettings.Default.addPFVStatus(povStatus);
                }
                else
                {
                    dRow[(int)PovTableColumns.Status] = string.Empty;
                }

                dRow[(int)PovTableColumns.Comments] = POV.comments;

                // Shape 0 is circular, and Size shows the rounded diameter: radius_mm 50 gives
                // RoundValue(100). Shape 1 is rectangular, and Size joins the rounded width and
                // height with x, so 200 and 100 give 200x100 when RoundValue keeps whole numbers.
                // Any other shape leaves Size, Radius, Width and Height as DBNull.
                int shape = POV.shape;
                dRow[(int)PovTableColumns.IsRectangular] = shape;
                if (shape == 0)  // circular
                {
                    double radius = POV.radius_mm;
                    dRow[(int)PovTableColumns.Radius] = radius;
                    dRow[(int)PovTableColumns.Size] = UnitUtils.RoundValue(radius * 2);
                }
                else if (shape == 1) // rectangular
                {
                    var width = POV.width_mm;
                    var height = POV.height_mm;
                    dRow[(int)PovTableColumns.Width] = width;
                    dRow[(int)PovTableColumns.Height] = height;
                    dRow[(int)PovTableColumns.Size] = UnitUtils.RoundValue(width) + "x" + UnitUtils.RoundValue(height);
                }

                // Fills the configured columns from the instance's parameters. A setting mapped to
                // Status is skipped, so the value read above is kept. Double parameters are read
                // as numbers and all others as text, with the error flag ignored.
                foreach (ParameterDef aParam in POVPlugInSettings.Default.readParameters())
                {
                    if (string.IsNullOrEmpty(aParam.Name) || aParam.Id == 0)
                    {
                        continue;
                    }

                    if (aParam.Name.Equals(PovTableColumns.Status.ToString()))
                    {
                        // Ignore custom parameter mapping to Status
                        continue;
                    }
                    
                    if (aParam.StorageType == ((int)StorageType.Double))
                    {
                        dRow[aParam.Name] = ParameterUtils.getParameterAsDouble(PovFamilyInstance, aParam);
                    }
                    else
                    {
                        bool error = false;
                        dRow[aParam.Name] = ParameterUtils.getParameterAsString(PovFamilyInstance, aParam, out error);
                    }
                }

                // Coordinates shows the point converted by feetTomm and cast to int, which
                // truncates toward zero: 1234.9 becomes 1234 and -0.7 becomes 0. LocX, LocY and
                // LocZ keep internal feet, and Rotation holds the location's angle in radians. An
                // instance without a point location leaves all of these as DBNull.
                var location = PovFamilyInstance.Location as LocationPoint;
                var point = location?.Point;
                if (location != null)
                {
                    dRow[(int)PovTableColumns.Coordinates] = String.Format("({0}, {1}, {2})", (int)UnitUtils.feetTomm(point).X,
                    (int)UnitUtils.feetTomm(point).Y, (int)UnitUtils.feetTomm(point).Z);
                    dRow[(int)PovTableColumns.LocX] = point.X;
                    dRow[(int)PovTableColumns.LocY] = point.Y;
                    dRow[(int)PovTableColumns.LocZ] = point.Z;
                    dRow[(int)PovTableColumns.Rotation] = location.Rotation;
                }
                dRow[(int)PovTableColumns.VRotation] = POV.vRotation;
                dRow[(int)PovTableColumns.Length] = POV.length_mm;
                dRow[(int)PovTableColumns.POV_AdditionalLength] = POV.additionalLength_mm;
                dRow[(int)PovTableColumns.DocName] = PovFamilyInstance.Document.Title;
                // 0 means no highlight shape exists yet; createDummyPOV builds one only while this
                // value is 0.
                dRow[(int)PovTableColumns.DummyID] = 0;

                dRow[(int)PovTableColumns.POV_Normal_X] = POV.normal.X;
                dRow[(int)PovTableColumns.POV_Normal_Y] = POV.normal.Y;
                dRow[(int)PovTableColumns.POV_Normal_Z] = POV.normal.Z;
                dRow[(int)PovTableColumns.POV_Front_Dir] = POV.frontAngle;
                dRow[(int)PovTableColumns.POV_Version] = POV.version;
                dRow[(int)PovTableColumns.POV_HandOrientationX] = POV.handOrientation.X;
                dRow[(int)PovTableColumns.POV_HandOrientationY] = POV.handOrientation.Y;
                dRow[(int)PovTableColumns.POV_HandOrientationZ] = POV.handOrientation.Z;
                dRow[(int)PovTableColumns.POV_FacingOrientationX] = POV.facingOrientation.X;
                dRow[(int)PovTableColumns.POV_FacingOrientationY] = POV.facingOrientation.Y;
                dRow[(int)PovTableColumns.POV_FacingOrientationZ] = POV.facingOrientation.Z;

                // The provision is editable only when it belongs to the open model and
                // permissionToEdit allows it. Provisions from linked documents are never editable
                // here.
                if (PovFamilyInstance.Document.Title == Doc.Title)
                {
                    dRow[(int)PovTableColumns.IsPOVEditable] = CommonUtil.permissionToEdit(Doc, PovFamilyInstance.UniqueId);
                }
                else
                {
                    dRow[(int)PovTableColumns.IsPOVEditable] = false;
                }

                // Defaults, overwritten below when a void or host is found and is editable.
                dRow[(int)PovTableColumns.IsHostEditable] = false;
                dRow[(int)PovTableColumns.IsVoidEditable] = false;

                // Versions 2 and 3 hold the elevations in internal units, so they are converted
                // with feetTomm; version 1 values are stored as read. Other versions leave these
                // columns DBNull.
                if (POV.version == (int)POVVersion.version2 || POV.version == (int)POVVersion.version3)
                {
                    dRow[(int)PovTableColumns.MC_Bottom_Elevation_d] = UnitUtils.feetTomm(ParameterUtils.getParameterAsDouble(PovFamilyInstance, CPovProperties.MC_Bottom_Elevation_V2));  //MC_Bottom_Elevation_d
                    dRow[(int)PovTableColumns.MC_Bottom_Elevation_abs_d] = UnitUtils.feetTomm(ParameterUtils.getParameterAsDouble(PovFamilyInstance, CPovProperties.MC_Bottom_Elevation_abs_V2)); //MC_Bottom_Elevation_abs_d
                    dRow[(int)PovTableColumns.MC_Installation_Elevation_d] = UnitUtils.feetTomm(ParameterUtils.getParameterAsDouble(PovFamilyInstance, CPovProperties.MC_Installation_Elevation_V2));  //MC_Installation_Elevation_d
                    dRow[(int)PovTableColumns.MC_Installation_Elevation_abs_d] = UnitUtils.feetTomm(ParameterUtils.getParameterAsDouble(PovFamilyInstance, CPovProperties.MC_Installation_Elevation_abs_V2));    //MC_Installation_Elevation_abs_d
                    dRow[(int)PovTableColumns.MC_Top_Elevation_d] = UnitUtils.feetTomm(ParameterUtils.getParameterAsDouble(PovFamilyInstance, CPovProperties.MC_Top_Elevation_V2));   //MC_Top_Elevation_d
                    dRow[(int)PovTableColumns.MC_Top_Elevation_abs_d] = UnitUtils.feetTomm(ParameterUtils.getParameterAsDouble(PovFamilyInstance, CPovProperties.MC_Top_Elevation_abs_V2));     //MC_Top_Elevation_abs_d
                }
                else if (POV.version == (int)POVVersion.version1)
                {
                    dRow[(int)PovTableColumns.MC_Bottom_Elevation_d] = ParameterUtils.getParameterAsDouble(PovFamilyInstance, CPovProperties.MC_Bottom_Elevation_V1);  //MC_Bottom_Elevation_d
                    dRow[(int)PovTableColumns.MC_Bottom_Elevation_abs_d] = ParameterUtils.getParameterAsDouble(PovFamilyInstance, CPovProperties.MC_Bottom_Elevation_abs_V1); //MC_Bottom_Elevation_abs_d
                    dRow[(int)PovTableColumns.MC_Installation_Elevation_d] =  ParameterUtils.getParameterAsDouble(PovFamilyInstance, CPovProperties.MC_Installation_Elevation_V1);  //MC_Installation_Elevation_d
                    dRow[(int)PovTableColumns.MC_Installation_Elevation_abs_d] =  ParameterUtils.getParameterAsDouble(PovFamilyInstance, CPovProperties.MC_Installation_Elevation_abs_V1);    //MC_Installation_Elevation_abs_d
                    dRow[(int)PovTableColumns.MC_Top_Elevation_d] =  ParameterUtils.getParameterAsDouble(PovFamilyInstance, CPovProperties.MC_Top_Elevation_V1);   //MC_Top_Elevation_d
                    dRow[(int)PovTableColumns.MC_Top_Elevation_abs_d] = ParameterUtils.getParameterAsDouble(PovFamilyInstance, CPovProperties.MC_Top_Elevation_abs_V1);     //MC_Top_Elevation_abs_d
                }

                // With a paired void, the void's Host fills the host columns. A void without a
                // host gets HostElementID -1, which createVoid reports as having no host.
                if (Voidfamilyinstance != null)
                {
                    dRow[(int)PovTableColumns.VoidID] = ElemId.GetValue(Voidfamilyinstance.Id);
                    dRow[(int)PovTableColumns.VoidUID] = Voidfamilyinstance.UniqueId;
                    dRow[(int)PovTableColumns.VoidDocName] = Voidfamilyinstance.Document.Title;

                    if (Voidfamilyinstance.Document.Title == Doc.Title)
                    {
                        dRow[(int)PovTableColumns.IsVoidEditable] = CommonUtil.permissionToEdit(Doc, Voidfamilyinstance.UniqueId);
                    }
                    else
                    {
                        dRow[(int)PovTableColumns.IsVoidEditable] = false;
                    }

                    Element hostElem = Voidfamilyinstance.Host;
                    if (hostElem != null)
                    {
                        dRow[(int)PovTableColumns.Host] = ElementFilterUtils.getHostString(hostElem);
                        dRow[(int)PovTableColumns.HostElementID] = ElemId.GetValue(hostElem.Id);
                        dRow[(int)PovTableColumns.IsHostEditable] = CommonUtil.permissionToEdit(Doc, hostElem.UniqueId);
                    }
                    else
                    {
                        dRow[(int)PovTableColumns.HostElementID] = -1;
                    }

                    string pairingBuildersObjectMessage = String.Empty;

                    // checkPairedIsMatched writes its findings into the message, which replaces
                    // the pairing error stored earlier. isEdited latches: once one pair differs in
                    // parameters it stays true, and the check is not run for later pairs.
                    bool isPOVisMatched = BuildersPairingObjectUtiles.checkPairedIsMatched(PovFamilyInstance, Voidfamilyinstance, POV, ref pairingBuildersObjectMessage);

                    if (!isEdited)
                    {
                        isEdited = !BuildersPairingObjectUtiles.checkPairedParameterEqual(POV, Voidfamilyinstance);
                    }

                    dRow[(int)PovTableColumns.POV_ErrorOrWarnings] = pairingBuildersObjectMessage;
                }
                else
                {
                    // Without a void, the host is searched in the open model and its linked
                    // documents in turn, using each document's transform. The first document with
                    // exactly one intersecting element supplies the host, and its title goes to
                    // VoidDocName. Several elements put their host strings, joined together, into
                    // the warnings column and stop the search. No element sets HostElementID to -1
                    // and moves on to the next document. An exception stores its message and -1.
                    try
                    {
                        List<Document> HostAndLinkedDocs = ElementFilterUtils.GetHostAndLinkedDocuments(Doc);
                        foreach (Document doc in HostAndLinkedDocs)
                        {
                            if (!LinkedTransform.TryGetValue(doc.Title, out linkedTransForm))
                            {
                                linkedTransForm = Transform.Identity;
                            }
                            List<Element> elements = ElementFilterUtils.getIntersectedElements(doc, POV, linkedTransForm, true);
                            if (elements.Count == 1)
                            {
                                var e = elements[0];
                                dRow[(int)PovTableColumns.Host] = ElementFilterUtils.getHostString(e);
                                dRow[(int)PovTableColumns.HostElementID] = ElemId.GetValue(e.Id);
                                dRow[(int)PovTableColumns.VoidDocName] = e.Document.Title;
                                dRow[(int)PovTableColumns.IsHostEditable] = CommonUtil.permissionToEdit(Doc, e.UniqueId);
                                break;
                            }
                            else if (elements.Count > 0)
                            {
                                string errorMessage = "";
                                foreach (Element ae in elements)
                                {
                                    errorMessage += ElementFilterUtils.getHostString(ae);
                                }
                                dRow[(int)PovTableColumns.POV_ErrorOrWarnings] = errorMessage;
                                break;
                            }
                            else
                            {
                                dRow[(int)PovTableColumns.HostElementID] = -1;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        dRow[(int)PovTableColumns.POV_ErrorOrWarnings] = e.Message;
                        dRow[(int)PovTableColumns.HostElementID] = -1;
                    }
                }

                // A row is added only for a new key. For an existing key the row is dropped, and
                // later changes to it, including the workset message, are not kept. Pipe collar
                // provisions whose family is a sleeve are also left out of the table.
                if (m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID]) == null)
                {
                    PFVFamilySettings settings = new PFVFamilySettings(PovFamilyInstance.Symbol.Family);
                    bool isPipeCollar = (POV.version == (int)POVJointsVersions.PipeCollar && settings.FamilyType == PFVFamilyType.Sleeve);

                    if (!isPipeCollar)
                    {
                        m_dataTable.Rows.Add(dRow);
                    }
                }
                
                // The workset message is appended to any existing warning after an ampersand, so a
                // warning X becomes X & followed by the message. DBNull reads as an empty string,
                // so an unset column simply takes the message.
                if (workSetStateMessage != null)
                {
                    if (string.IsNullOrEmpty(dRow[(int)PovTableColumns.POV_ErrorOrWarnings].ToString()))
                    {
                        dRow[(int)PovTableColumns.POV_ErrorOrWarnings] = workSetStateMessage;
                    }
                    else
                    {
                        dRow[(int)PovTableColumns.POV_ErrorOrWarnings] += " & " + workSetStateMessage;
                    }
                }
            }

            m_currentPOV++;
            return m_currentPOV;
        }
        /// <summary>
        /// Handles the void at the cursor and returns the advanced cursor, like readPOVs, which
        /// must run first. The provision UniqueId stored in the void's extensible storage is used
        /// both to find the provision in the open model and to find the row readPOVs keyed by it. A
        /// found row gets the void, host and match message; otherwise a row is created or updated
        /// as described below.
        /// </summary>
        public int readVoids(IList<FamilyInstance> elemList, bool includeObjectsInClosedWkSetState)
        {
            Element elem = null;
            if (elemList.Count > m_currentVoid)
            {
                elem = elemList[m_currentVoid];
            }

            var VoidFamilyInstance = elem as FamilyInstance;
            if (VoidFamilyInstance != null)
            {
                string pOVGuid = ExtensibleStorageUtils.readDataFromInstanceAsString(VoidFamilyInstance,
                    CPovSettings.POVUIDSchemaGuid,
                    CPovSettings.POVUIDSchemaName,
                    CPovSettings.POVUIDSchemaName);
                // GetElement by UniqueId looks only in the open model, so a provision from a
                // linked document gives null here even when its row exists.
                Element POVelem = Doc.GetElement(pOVGuid);

                DataRow aDRow = null;
                if (m_dataTable.Rows != null)
                {
                    aDRow = m_dataTable.Rows.Find(pOVGuid);
                }

                string workSetStateMessage = null;

                // Same rules as in readPOVs: both closed, or no provision element with a closed
                // void, skips the void. Provision closed with void open gives 135, and provision
                // open with void closed gives 136. A closed void with a non-workshared provision
                // gives 136, and a closed provision with a non-workshared void gives 135.
                if (!includeObjectsInClosedWkSetState)
                {
                    if (VoidFamilyInstance.Document.IsWorkshared)
                    {
                        string voidWorkSetState = GetWorkSetOpenedState(VoidFamilyInstance);
                        if (voidWorkSetState != null)
                        {
                            if (POVelem != null)
                            {
                                if (POVelem.Document.IsWorkshared)
                                {
                                    string povWorkSetState = GetWorkSetOpenedState(POVelem);
                                    if (povWorkSetState != null)
                                    {
                                        if ((povWorkSetState == "closed") && (voidWorkSetState == "closed"))
                                        {
                                            m_currentVoid++;
                                            return m_currentVoid;
                                        }
                                        else if ((povWorkSetState == "closed") && (voidWorkSetState == "opened"))
                                        {
                                            workSetStateMessage = Resources.POVPlugin_135;
                                        }
                                        else if ((povWorkSetState == "opened") && (voidWorkSetState == "closed"))
                                        {
                                            workSetStateMessage = Resources.POVPlugin_136;
                                        }
                                    }
                                }
                                else if (voidWorkSetState == "closed")
                                {
                                    workSetStateMessage = Resources.POVPlugin_136;
                                }
                            }
                            else
                            {
                                if (voidWorkSetState == "closed")
                                {
                                    m_currentVoid++;
                                    return m_currentVoid;
                                }
                            }
                        }
                    }
                    else if ((POVelem != null) && (POVelem.Document.IsWorkshared))
                    {
                        string povWorkSetState = GetWorkSetOpenedState(POVelem);
                        if (povWorkSetState != null)
                        {
                            if (povWorkSetState == "closed")
                            {
                                workSetStateMessage = Resources.POVPlugin_135;
                            }
                        }
                    }
                }

                // Reached when the provision is not in the open model or has no row. A new row is
                // prepared, keyed by the stored provision UniqueId and with POVID left as DBNull;
                // the checks further down decide whether it is added.
                if ((POVelem == null) || (aDRow == null))
                {
                    aDRow = m_dataTable.NewRow();
                    aDRow[(int)PovTableColumns.POVUID] = pOVGuid;

                    aDRow[(int)PovTableColumns.VoidID] = ElemId.GetValue(VoidFamilyInstance.Id);
                    aDRow[(int)PovTableColumns.VoidUID] = VoidFamilyInstance.UniqueId;
                    aDRow[(int)PovTableColumns.IsPOVEditable] = false;
                    aDRow[(int)PovTableColumns.VoidDocName] = VoidFamilyInstance.Document.Title;

                    if (VoidFamilyInstance.Document.Title == Doc.Title)
                    {
                        aDRow[(int)PovTableColumns.IsVoidEditable] = CommonUtil.permissionToEdit(Doc, VoidFamilyInstance.UniqueId);
                    }
                    else
                    {
                        aDRow[(int)PovTableColumns.IsVoidEditable] = false;
                    }

                    Element hostElem = VoidFamilyInstance.Host;
                    if (hostElem != null)
                    {
                        aDRow[(int)PovTableColumns.Host] = ElementFilterUtils.getHostString(hostElem);
                        aDRow[(int)PovTableColumns.HostElementID] = ElemId.GetValue(hostElem.Id);
                        aDRow[(int)PovTableColumns.IsHostEditable] =
                            CommonUtil.permissionToEdit(Doc, hostElem.UniqueId);
                    }
                    else
                    {
                        aDRow[(int)PovTableColumns.Host] = "";
                        aDRow[(int)PovTableColumns.HostElementID] = -1;
                        aDRow[(int)PovTableColumns.IsHostEditable] = false;
                    }

                    string PovProvisionUnmatchedError = "Provision is missing from the project";

                    // Changes to update from void when the status of the void is updated.
                    double isLocked = ParameterUtils.getParameterAsInteger(VoidFamilyInstance, CPovProperties.MC_Lock_Void);
                    if (isLocked == 1)
                    {
                        string statusOnLock = POVPlugInSettings.Default.readStatusList().Find(item => item.Text2 == "Yes").Text1;
                        if (!string.IsNullOrEmpty(statusOnLock))
                        {
                            aDRow[(int)PovTableColumns.Status] = statusOnLock;
                        }
                    }

                    // Default warning for a void without a provision row. Rows updated below get
                    // the result of the pairing check instead.
                    aDRow[(int)PovTableColumns.POV_ErrorOrWarnings] = PovProvisionUnmatchedError;
                    if (m_dataTable.Rows.Find(aDRow[(int)PovTableColumns.POVUID]) == null)
                    {
                        // No row has this key, so the LIKE filter looks for rows whose VoidUID
                        // contains this void's UniqueId. No match means the void is new to the
                        // table, and the row is added. A match means the void is already listed
                        // under another key, so the new row is not added.
                        DataRow[] results = m_dataTable.Select(String.Format("{0} LIKE '%{1}%'", PovTableColumns.VoidUID.ToString(), VoidFamilyInstance.UniqueId));
                        if (results == null || results.Length == 0)
                        {
                            m_dataTable.Rows.Add(aDRow);
                        }
                        else if (results.Length == 1)
                        {
                            pOVGuid = results[0][(int)PovTableColumns.POVUID].ToString();
                        }
                    }
                    else
                    {
                        // The key exists but the provision is not in the open model, such as a
                        // linked one. The existing row gets the void columns, and the provision is
                        // looked up in the open document whose title equals DocName, with the last
                        // match winning. When the provision is found, its pairing is checked
                        // again.
                        m_dataTable.Rows.Find(pOVGuid)[(int)PovTableColumns.VoidID] = ElemId.GetValue(VoidFamilyInstance.Id);
                        m_dataTable.Rows.Find(pOVGuid)[(int)PovTableColumns.VoidUID] = VoidFamilyInstance.UniqueId;
                        m_dataTable.Rows.Find(pOVGuid)[(int)PovTableColumns.VoidDocName] = VoidFamilyInstance.Document.Title;

                        Document POVDoc = Doc;
                        if (m_dataTable.Rows.Find(pOVGuid)[(int)PovTableColumns.DocName].ToString() != POVDoc.Title)
                        {
                            foreach (Document doc in Doc.Application.Documents)
                            {
                                if (m_dataTable.Rows.Find(pOVGuid)[(int)PovTableColumns.DocName].ToString() == doc.Title)
                                {
                                    POVDoc = doc;
                                }
                            }
                        }

                        //after change the status/comment of a void by element editor only.
                        Element findPOVElem = POVDoc.GetElement(pOVGuid);
                        if (findPOVElem != null)
                        {
                            string pairingBuildersObjectMessage = string.Empty;
                            var povInstance = findPOVElem as FamilyInstance;
                            Transform linkedTransForm;
                            if (!LinkedTransform.TryGetValue(povInstance.Document.Title, out linkedTransForm))
                            {
                                linkedTransForm = Transform.Identity;
                            }
                            POVElement POV = new POVElement(povInstance, linkedTransForm);
                            bool isPOVisMatched = BuildersPairingObjectUtiles.checkPairedIsMatched(povInstance, VoidFamilyInstance, POV, ref pairingBuildersObjectMessage);

                            m_dataTable.Rows.Find(pOVGuid)[(int)PovTableColumns.POV_ErrorOrWarnings] = pairingBuildersObjectMessage;
                        }
                    }
                }
                else
                {
                    // Provision and row were both found. The row gets the void columns and, if the
                    // void has a host, the host columns; without a host the earlier host values
                    // stay. The warning is replaced by the pairing check, or by an empty string
                    // when the element is not a FamilyInstance.
                    m_dataTable.Rows.Find(pOVGuid)[(int)PovTableColumns.VoidID] = ElemId.GetValue(VoidFamilyInstance.Id);
                    m_dataTable.Rows.Find(pOVGuid)[(int)PovTableColumns.VoidUID] = VoidFamilyInstance.UniqueId;
                    m_dataTable.Rows.Find(pOVGuid)[(int)PovTableColumns.VoidDocName] = VoidFamilyInstance.Document.Title;

                    Element hostElem = VoidFamilyInstance.Host;
                    if (hostElem != null)
                    {
                        m_dataTable.Rows.Find(pOVGuid)[(int)PovTableColumns.Host] = ElementFilterUtils.getHostString(hostElem);
                        m_dataTable.Rows.Find(pOVGuid)[(int)PovTableColumns.HostElementID] = ElemId.GetValue(hostElem.Id);
                        m_dataTable.Rows.Find(pOVGuid)[(int)PovTableColumns.IsHostEditable] =
                            CommonUtil.permissionToEdit(Doc, hostElem.UniqueId);
                    }

                    string pairingBuildersObjectMessage = string.Empty;

                    var povInstance = POVelem as FamilyInstance;
                    if (povInstance != null)
                    {
                        Transform linkedTransForm;
                        if (!LinkedTransform.TryGetValue(povInstance.Document.Title, out linkedTransForm))
                        {
                            linkedTransForm = Transform.Identity;
                        }
                        POVElement POV = new POVElement(povInstance, linkedTransForm);
                        BuildersPairingObjectUtiles.checkPairedIsMatched(povInstance, VoidFamilyInstance, POV, ref pairingBuildersObjectMessage);
                    }
                    m_dataTable.Rows.Find(pOVGuid)[(int)PovTableColumns.POV_ErrorOrWarnings] = pairingBuildersObjectMessage;
                }

                // aDRow is either the row from the table or the one built above; the message is
                // appended the same way as in readPOVs.
                if (workSetStateMessage != null)
                {
                    if (string.IsNullOrEmpty(aDRow[(int)PovTableColumns.POV_ErrorOrWarnings].ToString()))
                    {
                        aDRow[(int)PovTableColumns.POV_ErrorOrWarnings] = workSetStateMessage;
                    }
                    else
                    {
                        aDRow[(int)PovTableColumns.POV_ErrorOrWarnings] += " & " + workSetStateMessage;
                    }
                }
            }

            m_currentVoid++;
            return m_currentVoid;
        }

        /// <summary>
        /// Returns opened or closed for the element's workset, or null when the state cannot be
        /// read: the document title matches neither Doc nor a LinkedDocs entry, the workset id is
        /// invalid, or the table or workset is missing. Documents are matched by title, so open
        /// documents that share a title resolve to the same entry.
        /// </summary>
        public string GetWorkSetOpenedState(Element elem)
        {
            WorksetId worksetId = null;
            WorksetTable worksetTable = null;

            if (elem.Document.Title == Doc.Title)
            {
                worksetId = Doc.GetWorksetId(elem.Id);
                worksetTable = Doc.GetWorksetTable();
            }
            else
            {
                Document doc;
                if (LinkedDocs.TryGetValue(elem.Document.Title, out doc))
                {
                    worksetId = doc.GetWorksetId(elem.Id);
                    worksetTable = doc.GetWorksetTable();
                }
                else
                {
                    return null;
                }
            }

            if (worksetId != WorksetId.InvalidWorksetId)
            {
                if (worksetTable != null)
                {
                    Workset workSet = worksetTable.GetWorkset(worksetId);
                    if (workSet != null)
                    {
                        if (workSet.IsOpen)
                        {
                            return "opened";
                        }
                        return "closed";
                    }
                    return null;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Commits the table edits as one undo step. A group still named for creation first has its
        /// highlight shapes deleted, and is assimilated when voids were created, which also sets
        /// isEdited. If the group is then idle, an update group starts only when isEdited is true,
        /// so an unedited session returns true without writing anything. A group still running is
        /// renamed to the update name, such as one left by zoom or by a creation that made no
        /// voids. Under that name the table is written, the shapes are deleted and the group is
        /// assimilated.
        /// </summary>
        public bool writeDataToPOVs(DataTable _dTable)
        {
            bool result = true;
            try
            {
                if (m_POVTransaction.HasStarted() && m_POVTransaction.GetName() == CPovSettings.POVCreateTransactionName)
                {
                    // &= evaluates both sides, so deleteDummy runs even after an earlier step has
                    // failed.
                    result &= deleteDummy();
                    if (m_voidInsList.Count > 0)
                    {
                        // Assimilate merges the group's transactions into one undo item under the
                        // group's name.
                        m_POVTransaction.SetName(CPovSettings.POVCreateTransactionName);
                        m_POVTransaction.Assimilate();
                        isEdited = true;
                    }
                }
                
                if (!m_POVTransaction.HasStarted())
                {
                    if(isEdited)
                        m_POVTransaction.Start(CPovSettings.POVUpdateTransactionName);
                }
                else
                {
                    m_POVTransaction.SetName(CPovSettings.POVUpdateTransactionName);
                }

                if (m_POVTransaction.HasStarted() && m_POVTransaction.GetName() == CPovSettings.POVUpdateTransactionName)
                {
                    result &= writePOVs(_dTable);
                    result &= deleteDummy();

                    if (m_POVTransaction.HasStarted() && m_POVTransaction.GetName() == CPovSettings.POVUpdateTransactionName)
                    {
                        m_POVTransaction.Assimilate();
                    }
                }

                // A failed step rolls back the whole group, including creations and writes already
                // committed inside it.
                if (!result)
                {
                    desposePOV();
                }
                
                return result;
            }
            catch (Exception e)
            {
                BWOTrace.WriteLine(MTraceLevel.Error, "RevitPOVPlugin/POVData/Write exception:\n" + e.ToString());
                desposePOV();
                return false;
            }
        }

        /// <summary>
        /// Runs one kind of batch edit inside the group, chosen by transactioName: the update name
        /// updates voids, the PFV update name updates provisions, and the two delete names delete
        /// voids or provisions. A create group that made voids is assimilated first, so the
        /// creation stays a separate undo step; without voids it is renamed instead. An unknown
        /// name does nothing but still starts or renames the group and assimilates it. Any
        /// exception is swallowed, rolls back the group and returns false.
        /// </summary>
        public bool update(List<DataRow> _dRowList, string transactioName)
        {
            bool result = true;
            try
            {
                if (m_POVTransaction.HasStarted() && m_POVTransaction.GetName() == CPovSettings.POVCreateTransactionName)
                {
                    if (m_voidInsList.Count > 0)
                    {
                        m_POVTransaction.SetName(CPovSettings.POVCreateTransactionName);
                        m_POVTransaction.Assimilate();
                    }
                }

                if (!m_POVTransaction.HasStarted())
                {
                    m_POVTransaction.Start(transactioName);
                }
                else
                {
                    m_POVTransaction.SetName(transactioName);
                }

                if (m_POVTransaction.HasStarted() && m_POVTransaction.GetName() == transactioName)
                {
                    if (transactioName == CPovSettings.POVUpdateTransactionName)
                    {
                        result = result && updateSelectedVoids(_dRowList);
                    }
                    else if (transactioName == CPovSettings.PFVUpdateTransactionName)
                    {
                        result = result && updateSelectedPFV(_dRowList);
                    }
                    else if (transactioName == CPovSettings.voidDeleteTransactionName)
                    {
                        result = result && deleteSelectedVoids(_dRowList);
                    }
                    else if (transactioName == CPovSettings.PFVDeleteTransactionName)    //  Deleteting dataRows from PFVs
                    {
                        result = result && deleteSelectedPFVs(_dRowList);
                    }

                    if (m_POVTransaction.HasStarted() && m_POVTransaction.GetName() == transactioName)
                    {
                        m_POVTransaction.Assimilate();
                    }
                }

                if (!result)
                {
                    desposePOV();
                }
                return result;
            }
            catch (Exception)
            {
                desposePOV();
                return false;
            }
        }


        /// <summary>
        /// Starts the group, or renames it, under the create name and creates a void for each row.
        /// In a workshared model whose active workset is not editable the user can cancel, which
        /// returns false and leaves the group running. Otherwise the result is shown in a message
        /// box, and true is returned even when nothing was created. The group stays open for
        /// writeDataToPOVs or update to assimilate.
        /// </summary>
        public bool createVoids(List<DataRow> _dRowList)
        {
            if (!m_POVTransaction.HasStarted())
            {
                m_POVTransaction.Start(CPovSettings.POVCreateTransactionName);
            }
            else
            {
                m_POVTransaction.SetName(CPovSettings.POVCreateTransactionName);
            }

            if (Doc.IsWorkshared)
            {
                WorksetTable wTable = Doc.GetWorksetTable();
                Workset ws = wTable.GetWorkset(wTable.GetActiveWorksetId());
                if (!ws.IsEditable)
                {
                    var dialogResult = MessageBox.Show(Resources.POVPlugin_137,
                        Resources.POVPlugin_009, MessageBoxButtons.OKCancel);

                    if (dialogResult == DialogResult.Cancel)
                    {
                        return false;
                    }
                }
            }
            if (m_POVTransaction.HasStarted() && m_POVTransaction.GetName() == CPovSettings.POVCreateTransactionName)
            {
                var creatVoid = createVoid(_dRowList);
                var notCreatVoid = _dRowList.Count - creatVoid;
                string resultMessage = "";

                // With 5 rows and 3 created, the message shows created 3 and not created 2. With 4
                // rows and none created, it shows only not created 4. An empty list shows not
                // created 0.
                if (creatVoid > 0 && notCreatVoid > 0)
                {
                    resultMessage = String.Format("{0} : {1} , {2} : {3}", Resources.POVPlugin_036, creatVoid, Resources.POVPlugin_037, notCreatVoid);
                }
                else if (creatVoid > 0 && notCreatVoid == 0)
                {
                    resultMessage = String.Format("{0} : {1}", Resources.POVPlugin_036, creatVoid);
                }
                else
                {
                    resultMessage = String.Format("{0} : {1}", Resources.POVPlugin_037, notCreatVoid);
                }

                MessageBox.Show(resultMessage, Resources.POVPlugin_009, MessageBoxButtons.OK, MessageBoxIcon.None);
                return true;
            }
            return false;
        }
        

        /// <summary>
        /// dispose transaction called in exception case only
        /// </summary>
        public bool desposePOV()
        {
            if (m_POVTransaction != null)
            {
                if (m_POVTransaction.HasStarted())
                {
                    m_POVTransaction.RollBack();
                    return false;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the void of each row through deleteSelectedVoid, one progress step per row. The
        /// per-row results are not checked. Only a cancel in the progress bar stops the loop and
        /// returns false, and deletions already made stay inside the group.
        /// </summary>
        public bool deleteSelectedVoids(List<DataRow> _dRowList)
        {
            using (new MTraceFunc(BWOTrace.TraceId, MethodBase.GetCurrentMethod()))
            {
                int itemIndex = 0;
                using (CProgressBar progressBar = new CProgressBar(0, _dRowList.Count, 1, Resources.POVPlugin_009, Resources.POVPlugin_119, true, 0, 95))
                {
                    BWOTrace.WriteLine("progress bar start");
                    while (itemIndex < _dRowList.Count)
                    {
                        string progressBarMessage = string.Format(Resources.POVPlugin_119, " " + itemIndex.ToString() + " / " + _dRowList.Count.ToString());
                        using (new CProgressBarStep(progressBar, true))
                        {
                            DataRow aDRow = _dRowList[itemIndex];
                            ElementId aVoidInsId = ElementId.InvalidElementId;
                            deleteSelectedVoid(aDRow);

                            itemIndex++;
                        }
                        if (progressBar.isCanceled)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// The given row is matched to the table row by POVUID, so the caller may pass a copy. The
        /// void is resolved by VoidUID in the open model and must be editable. A void that is
        /// missing, not editable or under a locked status is left alone, and true is still
        /// returned. After deletion, a row with a provision key keeps the provision and has its
        /// void columns cleared; a row with an empty key is removed. A missing table row raises an
        /// exception, which is caught with a message and false.
        /// </summary>
        public bool deleteSelectedVoid(DataRow dRow)
        {
            try
            {
                Document doc = Doc;
                
                DataRow aVoidDataRow = m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID]);
                
                string voidGuid = aVoidDataRow[(int)PovTableColumns.VoidUID].ToString();
                FamilyInstance aVoidIns = null;
                if (!string.IsNullOrEmpty(voidGuid))
                {
                    BWOTrace.WriteLine("Get Element Uid :" + voidGuid);
                    Element elem = doc.GetElement(voidGuid);

                    if (elem != null)
                    {
                        if (CommonUtil.permissionToEdit(Doc, elem.UniqueId))
                        {
                            aVoidIns = elem as FamilyInstance;
                        }
                    }
                }

                if (aVoidIns != null) // if void instance is valid then only check for status locked
                {
                    // A void in another document cannot be deleted here, so false is returned.
                    if (aVoidIns.Document.Title != Doc.Title)
                    {
                        return false;
                    }

                    bool bIsStatusLocked = POVPlugInSettings.Default.isStatusLocked(aVoidDataRow[(int)PovTableColumns.Status].ToString());
                    if (aVoidIns != null && !bIsStatusLocked)
                    {
                        BWOTrace.WriteLine("Delete Element Uid :" + voidGuid);
                        // Each deletion commits its own transaction inside the group, so rolling
                        // back the group undoes it.
                        using (Transaction subTrans = new Transaction(Doc, CPovSettings.POVUpdateTransactionName))
                        {
                            subTrans.Start();
                            if (aVoidIns != null)
                            {
                                Doc.Delete(aVoidIns.Id);
                            }
                            subTrans.Commit();
                        }

                        if (!string.IsNullOrEmpty(aVoidDataRow[(int)PovTableColumns.POVUID].ToString()))
                        {
                            //Since POV Exist
                            m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID])[(int)PovTableColumns.VoidID] = 0;
                            m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID])[(int)PovTableColumns.VoidUID] = "";
                            m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID])[(int)PovTableColumns.POV_ErrorOrWarnings] = "";
                        }
                        else
                        {
                            //Since Their is no POV
                            m_dataTable.Rows.Remove(m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID]));
                        }
                    }
                }
                return true;
            }
            catch(Exception e)
            {
                Doc.Application.WriteJournalComment("RevitPOVPlugin/POVData/Delete exception:\n" + e.ToString(), false);
                Doc.Application.WriteJournalComment("RevitPOVPlugin/POVData/Write exception:\n" + e.ToString(), false);
                MessageBox.Show(Resources.POVPlugin_017,
                        Resources.POVPlugin_018, MessageBoxButtons.OK, MessageBoxIcon.None);
                return false;
            }
        }
        
        /// <summary>
        /// Same loop as deleteSelectedVoids, calling deleteSelectedPFV for each row.
        /// </summary>
        public bool deleteSelectedPFVs(List<DataRow> _dRowList)
        {
            using (new MTraceFunc(BWOTrace.TraceId, MethodBase.GetCurrentMethod()))
            {
                int itemIndex = 0;
                using (CProgressBar progressBar = new CProgressBar(0, _dRowList.Count, 1, Resources.POVPlugin_009, Resources.POVPlugin_121, true, 0, 95))
                {
                    BWOTrace.WriteLine("progress bar start");
                    while (itemIndex < _dRowList.Count)
                    {
                        using (new CProgressBarStep(progressBar, true))
                        {
                            DataRow aDRow = _dRowList[itemIndex];
                            ElementId aPOVInsId = ElementId.InvalidElementId;
                            deleteSelectedPFV(aDRow);

                            itemIndex++;
                        }
                        if (progressBar.isCanceled)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Deleting Pass through floor and ceiling
        /// </summary>
        /// <param name="dRow"></param>
        /// <returns></returns>
        public bool deleteSelectedPFV(DataRow dRow)
        {
            try
            {
                Document doc = Doc;

                DataRow aVoidDataRow = m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID]);

                string povGuid = aVoidDataRow[(int)PovTableColumns.POVUID].ToString();
                FamilyInstance aPOVIns = null;
                
                if (!string.IsNullOrEmpty(povGuid))
                {
                    BWOTrace.WriteLine("Get Element Uid :" + povGuid);
                    Element elem = doc.GetElement(povGuid);

                    if (elem != null)
                    {
                        if (CommonUtil.permissionToEdit(Doc, elem.UniqueId))
                        {
                            aPOVIns = elem as FamilyInstance;
                        }
                    }
                }
                
                if (aPOVIns != null) // if provision instance is valid then only delete provision instance
                {
                    if (aPOVIns.Document.Title != Doc.Title)
                    {
                        return false;
                    }

                    if (aPOVIns != null)
                    {
                        BWOTrace.WriteLine("Delete Element Uid :" + povGuid);
                        using (Transaction subTrans = new Transaction(Doc, CPovSettings.POVUpdateTransactionName))
                        {
                            subTrans.Start();
                            if (aPOVIns != null)
                            {
                                Doc.Delete(aPOVIns.Id);
                            }
                            subTrans.Commit();
                        }

                        if (!string.IsNullOrEmpty(aVoidDataRow[(int)PovTableColumns.VoidUID].ToString()))
                        {
                            //Since POV Exist
                            m_dataTable.Rows.Find(aVoidDataRow[(int)PovTableColumns.POVUID])[(int)PovTableColumns.POVID] = 0;
                            m_dataTable.Rows.Find(aVoidDataRow[(int)PovTableColumns.POVUID])[(int)PovTableColumns.POV_ErrorOrWarnings] = "";
                            m_dataTable.Rows.Find(aVoidDataRow[(int)PovTableColumns.POVUID])[(int)PovTableColumns.IsPOVEditable] = false;
                        }
                        else
                        {
                            //Since Their is no POV
                            m_dataTable.Rows.Remove(m_dataTable.Rows.Find(aVoidDataRow[(int)PovTableColumns.POVUID]));
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Doc.Application.WriteJournalComment("RevitPOVPlugin/POVData/Delete exception:\n" + e.ToString(), false);
                BWOTrace.WriteLine(MTraceLevel.Error, "RevitPOVPlugin/POVData/Write exception:\n" + e.ToString());
                MessageBox.Show(Resources.POVPlugin_017,
                        Resources.POVPlugin_018, MessageBoxButtons.OK, MessageBoxIcon.None);
                return false;
            }
        }

        /// <summary>
        /// Same loop as deleteSelectedVoids, calling updateSelectedVoid for each row.
        /// </summary>
        public bool updateSelectedVoids(List<DataRow> _dRowList)
        {
            using (new MTraceFunc(BWOTrace.TraceId, MethodBase.GetCurrentMethod()))
            {
                int itemIndex = 0;
                using (CProgressBar progressBar = new CProgressBar(0, _dRowList.Count, 1, Resources.POVPlugin_009, Resources.POVPlugin_123, true, 0, 95))
                {
                    BWOTrace.WriteLine("progress bar start");
                    while (itemIndex < _dRowList.Count)
                    {
                        using (new CProgressBarStep(progressBar, true))
                        {
                            DataRow aDRow = _dRowList[itemIndex];
                            ElementId aVoidInsId = ElementId.InvalidElementId;
                            updateSelectedVoid(aDRow);

                            itemIndex++;
                        }
                        if (progressBar.isCanceled)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Brings a void in line with its row. A row without POVID, as readVoids builds for a void
        /// whose provision is gone, has its void deleted and the row removed unless the status is
        /// locked. Otherwise the void must be in the open model and hosted. It is recreated when
        /// its shape differs from IsRectangular, or resized when checkPairedIsSameSize fails, and
        /// then moved and rotated as needed. Each correction clears the row's warning.
        /// </summary>
        public bool updateSelectedVoid(DataRow dRow)
        {
            try
            {
                Document doc = Doc;

                DataRow aVoidDataRow = m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID]);

                string voidGuid = aVoidDataRow[(int)PovTableColumns.VoidUID].ToString();
                FamilyInstance aVoidIns = null;
                if (!string.IsNullOrEmpty(voidGuid))
                {
                    BWOTrace.WriteLine("Get Element Uid :" + voidGuid);
                    Element elem = doc.GetElement(voidGuid);
                    if (elem != null)
                    {
                        if (CommonUtil.permissionToEdit(Doc, elem.UniqueId))
                        {
                            aVoidIns =  elem as FamilyInstance;
                        }
                    }
                }

                if (string.IsNullOrEmpty(aVoidDataRow[(int)PovTableColumns.POVID].ToString()))
                {
                    bool bIsStatusLocked = POVPlugInSettings.Default.isStatusLocked(aVoidDataRow[(int)PovTableColumns.Status].ToString());
                    if (aVoidIns != null && !bIsStatusLocked) // if void instance is valid then only check for status locked
                    {
                        if (aVoidIns.Document.Title != Doc.Title)
                        {
                            return false;
                        }
                        BWOTrace.WriteLine("delete Element Uid :" + voidGuid);
                        using (Transaction subTrans = new Transaction(Doc, CPovSettings.POVUpdateTransactionName))
                        {
                            subTrans.Start();
                            if (aVoidIns != null)
                            {
                                Doc.Delete(aVoidIns.Id);
                            }
                            subTrans.Commit();
                        }
                        // Delete DataRow
                        m_dataTable.Rows.Remove(m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID]));
                    }
                }
                else
                {
                    BWOTrace.WriteLine("update Element");

                    if (aVoidIns != null)
                    {
                        if (aVoidIns.Document.Title != Doc.Title)
                        {
                            return false;
                        }

                        Element hostElement = aVoidIns.Host;
                        // Size and placement are both derived from the host, so a void without a
                        // host returns false.
                        if (hostElement == null)
                        {
                            return false;
                        }
                        //**********************************************************************************************
                        string linkName = Convert.ToString(dRow[(int)PovTableColumns.DocName]);
                        FamilyInstance povInstance = POVElement.getPOVFamilyInstance(aVoidDataRow, Doc);
                        POVElement aPOV = new POVElement(povInstance, getTransform(linkName));
                        VoidElement aVoid = new VoidElement(aVoidIns, getTransform(aVoidIns.Document.Title));
                        if (aPOV == null)
                        {
                            return false;
                        }

                        // A void with the radius parameter counts as circular (0) and any other as
                        // rectangular (1), the same coding as IsRectangular. A circular void on a
                        // row with IsRectangular 1 is therefore recreated.
                        int VoidshapeValue = ParameterUtils.isParameterExist(aVoidIns, 
                            CPovProperties.RadiusParamName) ? 0 : 1;
                        int shapeValue = Convert.ToInt32(aVoidDataRow[(int)PovTableColumns.IsRectangular]);
                        
                        if (VoidshapeValue != shapeValue)
                        {
                            BWOTrace.WriteLine("update Element shape (recreate)");
                            if (!recreateVoidWithNewShape(aVoidDataRow, aVoidIns, out aVoidIns))
                            {
                                return false;
                            }
                            if (aVoidIns == null)
                            {
                                return false;
                            }
                            aVoid = new VoidElement(aVoidIns, getTransform(aVoidIns.Document.Title));
                            m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID])[(int)PovTableColumns.POV_ErrorOrWarnings] = "";
                        }
                        else if (!BuildersPairingObjectUtiles.checkPairedIsSameSize(aVoidIns, aVoidDataRow))
                        {
                            BWOTrace.WriteLine("update Element size");
                            using (Transaction subTrans = new Transaction(Doc, CPovSettings.POVUpdateTransactionName))
                            {
                                // Length is swapped for the void length computed through the host
                                // while parameters are written, then restored so the table still
                                // shows the provision length. For example, a row length of 300
                                // might be written as 250 and shown again as 300 afterwards.
                                double length_mm = Convert.ToDouble(aVoidDataRow[(int)PovTableColumns.Length]);
                                aVoidDataRow[(int)PovTableColumns.Length] = ElementFaceUtils.CalculateVoidLength_mm(hostElement, aPOV);
                                subTrans.Start();
                                Doc.Regenerate();
                                
                                ParameterUtils.addParamterValues(aVoidIns, aVoidDataRow);

                                Doc.Regenerate();
                                subTrans.Commit();
                                aVoidDataRow[(int)PovTableColumns.Length] = length_mm;
                            }
                            m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID])[(int)PovTableColumns.POV_ErrorOrWarnings] = "";
                        }
                        if (!BuildersPairingObjectUtiles.checkPairedIsInSameLocation(aVoidIns, povInstance, aVoid, aPOV))
                        {
                            BWOTrace.WriteLine("update Element location (move)");
                            XYZ showPoint = null;
                            using (Transaction subTrans = new Transaction(Doc, CPovSettings.POVUpdateTransactionName))
                            {
                                subTrans.Start();
                                Doc.Delete(aVoidIns.Id);
                                Autodesk.Revit.DB.Face hostFace = ElementFaceUtils.GetFaceForHost(hostElement, aPOV, out showPoint);
                                subTrans.RollBack();
                            }
                            // Moves the void to the point and writes the row's parameters again,
                            // then refreshes both wrappers and records their placement in the
                            // void's settings.
                            moveInstance(aVoidIns, showPoint);
                            using (Transaction subTrans = new Transaction(Doc, CPovSettings.POVUpdateTransactionName))
                            {
                                subTrans.Start();
                                Doc.Regenerate();
                                
                                ParameterUtils.addParamterValues(aVoidIns, aVoidDataRow);

                                Doc.Regenerate();
                                subTrans.Commit();
                            }

                            aPOV = new POVElement(povInstance, getTransform(linkName));
                            aVoid = new VoidElement(aVoidIns, getTransform(aVoidIns.Document.Title));
                            SaveInstanceSettings(aVoidIns, aPOV, aVoid);
                            m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID])[(int)PovTableColumns.POV_ErrorOrWarnings] = "";
                        }

                        if (!BuildersPairingObjectUtiles.checkPairedIsInSameOrientation(aVoidIns, povInstance, aVoid, aPOV))
                        {
                            BWOTrace.WriteLine("update Element dirrection (rotate)");
                            // Turns the void about its own axis toward the provision's direction
                            // and facing.
                            rotateVoidInstance(aVoidIns, aPOV.direction, aPOV.faceDirection);

                            aPOV = new POVElement(povInstance, getTransform(linkName));
                            aVoid = new VoidElement(aVoidIns, getTransform(aVoidIns.Document.Title));
                            SaveInstanceSettings(aVoidIns, aPOV, aVoid);
                            m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID])[(int)PovTableColumns.POV_ErrorOrWarnings] = "";
                        }
                        //*********************************************************************************************
                    }
                }
                return true;
            }
            catch(Exception e)
            {
                BWOTrace.WriteLine(MTraceLevel.Error, "RevitPOVPlugin/POVData/update exception:\n" + e.ToString());
                Doc.Application.WriteJournalComment("RevitPOVPlugin/POVData/update exception:\n" + e.ToString(), false);
                MessageBox.Show(Resources.POVPlugin_017,
                        Resources.POVPlugin_018, MessageBoxButtons.OK, MessageBoxIcon.None);

                return false;
            }
        }

        /// <summary>
        /// Replaces a void whose shape is wrong. The old void is deleted in its own transaction,
        /// and VoidID and VoidUID are cleared because createVoid refuses a row that already names a
        /// void. The new instance is returned through newVoidFamiIns. False means creation or
        /// lookup failed after the old void was already deleted.
        /// </summary>
        private bool recreateVoidWithNewShape(DataRow dRow, FamilyInstance voidFamiIns, out FamilyInstance newVoidFamiIns)
        {
            newVoidFamiIns = null;
            try
            {
                if (voidFamiIns.Document.Title != Doc.Title)
                {
                    return false;
                }

                ElementId aVoidInsId = ElementId.InvalidElementId;
                // Delete Old
                using (Transaction subTrans = new Transaction(Doc, CPovSettings.POVUpdateTransactionName))
                {
                    subTrans.Start();
                    Doc.Delete(voidFamiIns.Id);
                    subTrans.Commit();
                }
                //Recreate 
                dRow[(int)PovTableColumns.VoidID] = 0;
                dRow[(int)PovTableColumns.VoidUID] = "";

                if (!createVoid(dRow, out aVoidInsId))
                {
                    return false;
                }

                newVoidFamiIns = Doc.GetElement(aVoidInsId) as FamilyInstance;
                return (newVoidFamiIns != null);
            }
            catch (Exception e)
            {
                BWOTrace.WriteLine(MTraceLevel.Error, "RevitPOVPlugin/POVData/recreateVoidWithNewShape exception:\n" + e.ToString());
                Doc.Application.WriteJournalComment("RevitPOVPlugin/POVData/recreateVoidWithNewShape exception:\n" + e.ToString(), false);
                return false;
            }
        }

        /// <summary>
        /// Rotates the provision about the line through its location along its own direction. The
        /// angle is the plane angle from faceDirection to its facing orientation, measured about
        /// the negated direction. When its direction agrees with the given one within 0.002 rad,
        /// the angle is measured about the direction and a quarter turn is added, so a measured 0.5
        /// becomes about 2.07. The antiparallel case keeps the default angle. Angles up to 0.00001
        /// rad cause no rotation and no commit, and true is still returned.
        /// </summary>
        private bool rotatePFVInstance(FamilyInstance pfvFamiIns, XYZ direction, XYZ faceDirection)
        {
            // Changed to POV direction only
            POVElement aPFV = new POVElement(pfvFamiIns, Transform.Identity);

            using (Transaction aCollarTrans = new Transaction(Doc, CPovSettings.POVCreateTransactionName))
            {
                XYZ negatedDirection = aPFV.direction.Negate();
                Line axis = Line.CreateUnbound(aPFV.location_ft, aPFV.direction);
                double angle = faceDirection.AngleOnPlaneTo(pfvFamiIns.FacingOrientation, negatedDirection);
                double anAngDirDif = Math.Abs(aPFV.direction.AngleTo(direction));
                if (anAngDirDif < 0.002) // 0.00286479 for 0.16 degrees
                {
                    angle = faceDirection.AngleOnPlaneTo(pfvFamiIns.FacingOrientation, aPFV.direction) + (Math.PI / 2);
                }
                else if (Math.Abs(anAngDirDif - Math.PI) < 0.002) // 0.00286479 for 0.16 degrees
                {
                    angle = faceDirection.AngleOnPlaneTo(pfvFamiIns.FacingOrientation, negatedDirection);
                }

                try
                {
                    aCollarTrans.Start();
                    var location = pfvFamiIns.Location as LocationPoint;
                    if (angle > 0.00001)
                    {
                        ElementTransformUtils.RotateElement(Doc, pfvFamiIns.Id, axis, angle);
                        aCollarTrans.Commit();
                    }
                    return true;
                }
                catch (Exception e)
                {
                    aCollarTrans.RollBack();
                    Doc.Application.WriteJournalComment("RevitPOVPlugin/POVData/Create exception:\n" + e.ToString(), false);
                    return false;
                }
            }
        }

        /// <summary>
        /// Updating Pass through floor and ceiling
        /// </summary>
        /// <param name="_dRowList"></param>
        /// <returns></returns>
        public bool updateSelectedPFV(List<DataRow> _dRowList)
        {
            // Same loop as deleteSelectedVoids, calling the single-row updateSelectedPFV for each
            // row.
            using (new MTraceFunc(BWOTrace.TraceId, MethodBase.GetCurrentMethod()))
            {
                Document doc = Doc;
                int itemIndex = 0;
                using (CProgressBar progressBar = new CProgressBar(0, _dRowList.Count, 1, Resources.POVPlugin_009, Resources.POVPlugin_125, true, 0, 95))
                {
                    BWOTrace.WriteLine("progress bar start");
                    while (itemIndex < _dRowList.Count)
                    {
                        using (new CProgressBarStep(progressBar, true))
                        {
                            DataRow aDRow = _dRowList[itemIndex];
                            ElementId aVoidInsId = ElementId.InvalidElementId;
                            updateSelectedPFV(aDRow);

                            itemIndex++;
                        }
                        if (progressBar.isCanceled)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// aVoidIns is the element found by the row's VoidUID, looked up in the document named by
        /// VoidDocName, and aPOVIns is the element found by POVUID in the open document. The second
        /// element is moved, resized and rotated to match the first.
        /// </summary>
        public bool updateSelectedPFV(DataRow dRow)
        {
            try
            {
                Document ActiveDoc = Doc;
                Document voidDoc = Doc;

                DataRow aVoidDataRow = m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID]);

                string voidGuid = aVoidDataRow[(int)PovTableColumns.VoidUID].ToString();
                string povGuid = aVoidDataRow[(int)PovTableColumns.POVUID].ToString();

                FamilyInstance aPOVIns = null;
                FamilyInstance aVoidIns = null;
                if (!string.IsNullOrEmpty(voidGuid))
                {
                    if (aVoidDataRow[(int)PovTableColumns.VoidDocName].ToString() != voidDoc.Title)
                    {
                        foreach (Document doc in Doc.Application.Documents)
                        {
                            if (aVoidDataRow[(int)PovTableColumns.VoidDocName].ToString() == doc.Title)
                            {
                                voidDoc = doc;
                            }
                        }
                    }

                    Element voidElem = voidDoc.GetElement(voidGuid);
                    if (voidElem != null)
                    {
                        aVoidIns = voidElem as FamilyInstance;
                    }
                }
                if (!string.IsNullOrEmpty(povGuid))
                {
                    BWOTrace.WriteLine("Get Element UId :" + povGuid);
                    Element elem = ActiveDoc.GetElement(povGuid);
                    // GetElement returns null for a UniqueId that is not in the open document, such
                    // as a linked provision's.
                    if (elem != null && elem.Id != ElementId.InvalidElementId)
                    {
                        if (CommonUtil.permissionToEdit(Doc, elem.UniqueId))
                        {
                            aPOVIns = elem as FamilyInstance;
                        }
                    }
                }

                if (string.IsNullOrEmpty(aVoidDataRow[(int)PovTableColumns.VoidUID].ToString()))
                {
                    bool bIsStatusLocked = aVoidDataRow[(int)PovTableColumns.Status].ToString() == Resources.POVPlugin_106;
                    if (aPOVIns != null && bIsStatusLocked)
                    {
                        BWOTrace.WriteLine("delete Element ");
                        if (aPOVIns.Document.Title != Doc.Title)
                        {
                            return false;
                        }
                        using (Transaction subTrans = new Transaction(Doc, CPovSettings.POVUpdateTransactionName))
                        {
                            subTrans.Start();
                            if (aPOVIns != null)
                            {
                                Doc.Delete(aPOVIns.Id);
                            }
                            subTrans.Commit();
                        }
                        // Delete DataRow
                        m_dataTable.Rows.Remove(m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID]));
                    }
                }
                else
                {
                    BWOTrace.WriteLine("update Element");
                    if ((aVoidIns != null) && (aPOVIns != null))
                    {
                        if (aPOVIns.Document.Title != Doc.Title)
                        {
                            return false;
                        }

                        Transform povTransForm;
                        if (!LinkedTransform.TryGetValue(aPOVIns.Document.Title, out povTransForm))
                        {
                            povTransForm = Transform.Identity;
                        }

                        Transform voidTransForm;
                        if (!LinkedTransform.TryGetValue(aVoidIns.Document.Title, out voidTransForm))
                        {
                            voidTransForm = Transform.Identity;
                        }

                        POVElement pov = new POVElement(aPOVIns, povTransForm);
                        VoidElement aVoid = new VoidElement(aVoidIns, voidTransForm);

                        if (!BuildersPairingObjectUtiles.checkPairedIsInSameLocation(aVoidIns, aPOVIns, aVoid, pov))
                        {
                            BWOTrace.WriteLine("update Element location (rotate)");

                            LocationPoint aLocShowpoint = aVoidIns.Location as LocationPoint;
                            // The void's point is mapped by its document's transform before the
                            // provision in the open model is moved onto it.
                            XYZ point = voidTransForm.OfPoint(aLocShowpoint.Point);
                            moveInstance(aPOVIns, point);
                            pov = new POVElement(aPOVIns, povTransForm);
                            // Only the provision placement is recorded; the void group of the
                            // settings keeps its stored values.
                            SaveInstanceSettings(aPOVIns, pov, null);
                            m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID])[(int)PovTableColumns.POV_ErrorOrWarnings] = "";
                        }

                        if (!BuildersPairingObjectUtiles.checkPairedIsSameSize(aVoidIns,pov, aVoid))
                        {
                            BWOTrace.WriteLine("update Element size");
                            using (Transaction subTrans = new Transaction(Doc, CPovSettings.POVUpdateTransactionName))
                            {
                                subTrans.Start();
                                Doc.Regenerate();
                                
                                // Copies the size parameters from the void to the provision.
                                ParameterUtils.addParamterValues(aPOVIns, aVoidIns);

                                Doc.Regenerate();
                                subTrans.Commit();
                            }
                            m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID])[(int)PovTableColumns.POV_ErrorOrWarnings] = "";
                        }
                        
                        

                        if (!BuildersPairingObjectUtiles.checkPairedIsInSameOrientation(aVoidIns, aPOVIns, aVoid, pov))
                        {
                            // Other versions are not rotated, but the wrapper, settings and
                            // warning are still refreshed below.
                            if (pov.version == (int)POVJointsVersions.PipeCollar)
                            {
                                BWOTrace.WriteLine("update Element direction (rotate)");
                                rotatePFVInstance(aPOVIns, aVoid.direction, aVoid.faceDirection);
                            }

                            pov = new POVElement(aPOVIns, povTransForm);
                            SaveInstanceSettings(aPOVIns, pov, null);
                            m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID])[(int)PovTableColumns.POV_ErrorOrWarnings] = "";
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                BWOTrace.WriteLine(MTraceLevel.Error, "RevitPOVPlugin/POVData/update exception:\n" + e.ToString());
                Doc.Application.WriteJournalComment("RevitPOVPlugin/POVData/Write exception:\n" + e.ToString(), false);
                MessageBox.Show(Resources.POVPlugin_017,
                        Resources.POVPlugin_018, MessageBoxButtons.OK, MessageBoxIcon.None);
                return false;
            }
        }

        /// <summary>
        /// Returns Identity when the map is null or lacks the title. TryGetValue sets the out value
        /// to null on a miss, so it is reset to Identity.
        /// </summary>
        public static Transform getTransform(string docName)
        {
            Transform linkedTransForm = Transform.Identity;
            if (LinkedTransform != null && (!LinkedTransform.TryGetValue(docName, out linkedTransForm)))
            {
                linkedTransForm = Transform.Identity;
            }
            return linkedTransForm;
        }

        /// <summary>
        /// Using user interface
        /// </summary>
        /// <param name="_dTable"></param>
        /// <returns></returns>
        private bool writePOVs(DataTable _dTable)
        {
            try
            {
                Document doc = Doc;
                
                foreach (DataRow dRow in _dTable.Rows)
                {
                    string povGuid = dRow[(int)PovTableColumns.POVUID].ToString();
                    string voidGuid = dRow[(int)PovTableColumns.VoidUID].ToString();

                    using (Transaction subTrans = new Transaction(Doc, CPovSettings.POVUpdateTransactionName))
                    {
                        subTrans.Start();
                        if (Convert.ToBoolean(dRow[(int)PovTableColumns.IsPOVEditable]) && !string.IsNullOrEmpty(povGuid))
                        {
                            Element povElem = doc.GetElement(povGuid);
                            if (povElem != null)
                            {
                                if (CommonUtil.permissionToEdit(Doc, povElem.UniqueId))
                                {
                                    // Status is found through its shared parameter GUID, and
                                    // comments through the built-in instance comments parameter.
                                    Parameter aPara = povElem.get_Parameter(CPovProperties.StatusParamGUID);
                                    if (aPara != null)
                                    {
                                        if(aPara.AsString() != Convert.ToString(dRow[(int)PovTableColumns.Status]))
                                            aPara.Set(Convert.ToString(dRow[(int)PovTableColumns.Status]));
                                    }
                                    
                                    aPara = null;
                                    aPara = povElem.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
                                    if (aPara != null)
                                    {
                                        if (aPara.AsString() != Convert.ToString(dRow[(int)PovTableColumns.Comments]))
                                            aPara.Set(Convert.ToString(dRow[(int)PovTableColumns.Comments]));
                                    }

                                    // Configured parameters that are editable are found by name;
                                    // read-only or missing ones are skipped. Double values are
                                    // held in the row as millimetres and compared in internal feet
                                    // with a tolerance of 0.1 mm. A row value of 1000, for
                                    // example, is written only when the parameter differs from
                                    // 1000 mm by more than 0.1 mm.
                                    foreach (ParameterDef aParam in POVPlugInSettings.Default.readParameters())
                                    {
                                        if (string.IsNullOrEmpty(aParam.Name) || !aParam.IsEditable())
                                        {
                                            continue;
                                        }

                                        aPara = povElem.LookupParameter(aParam.Name);
                                        if (aPara == null || aPara.IsReadOnly)
                                        {
                                            continue;
                                        }

                                        if (aParam.StorageType == ((int)StorageType.String))
                                        {
                                            if (aPara.AsString() != Convert.ToString(dRow[aParam.Name]))
                                                aPara.Set(Convert.ToString(dRow[aParam.Name]));
                                        }
                                        else if (aParam.StorageType == ((int)StorageType.Double))
                                        {
                                            if (Math.Abs(aPara.AsDouble() - UnitUtils.mmTofeet(Convert.ToDouble(dRow[aParam.Name]))) > UnitUtils.mmTofeet(0.1))
                                                aPara.Set(UnitUtils.mmTofeet(Convert.ToDouble(dRow[aParam.Name])));
                                        }
                                    }
                                }
                            }
                        }

                        if (Convert.ToBoolean(dRow[(int)PovTableColumns.IsVoidEditable]) && !string.IsNullOrEmpty(voidGuid))
                        {
                            Element voidElem = doc.GetElement(voidGuid);
                            if (voidElem != null )
                            {
                                if( CommonUtil.permissionToEdit(Doc, voidElem.UniqueId))
                                {
                                    // A locked status sets the void's lock parameter to 1; this
                                    // method never sets it back.
                                    if (POVPlugInSettings.Default.isStatusLocked(dRow[(int)PovTableColumns.Status].ToString()))
                                    {
                                        ParameterUtils.setParameter(voidElem, CPovProperties.MC_Lock_Void, 1);
                                    }

                                    Parameter aPara = null;

                                    // Provision host, provision type, fire rating and owner are
                                    // copied from the row to the void.
                                    aPara = voidElem.get_Parameter(CPovProperties.MC_Provision_Host);
                                    if (aPara != null)
                                    {
                                        if (aPara.AsString() != Convert.ToString(dRow[(int)PovTableColumns.MC_Provision_Host]))
                                            aPara.Set(Convert.ToString(dRow[(int)PovTableColumns.MC_Provision_Host]));
                                    }

                                    aPara = voidElem.get_Parameter(CPovProperties.MC_Provision_Type);
                                    if (aPara != null)
                                    {
                                        if (aPara.AsString() != Convert.ToString(dRow[(int)PovTableColumns.MC_Provision_Type]))
                                            aPara.Set(Convert.ToString(dRow[(int)PovTableColumns.MC_Provision_Type]));
                                    }

                                    aPara = voidElem.get_Parameter(CPovProperties.MC_Fire_Rating);
                                    if (aPara != null)
                                    {
                                        if (aPara.AsString() != Convert.ToString(dRow[(int)PovTableColumns.MC_Fire_Rating]))
                                            aPara.Set(Convert.ToString(dRow[(int)PovTableColumns.MC_Fire_Rating]));
                                    }

                                    aPara = voidElem.get_Parameter(CPovProperties.OwnerParamGUID);
                                    if (aPara != null)
                                    {
                                        if (aPara.AsString() != Convert.ToString(dRow[(int)PovTableColumns.Owner]))
                                            aPara.Set(Convert.ToString(dRow[(int)PovTableColumns.Owner]));
                                    }
                                }
                            }
                        }

                        subTrans.Commit();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                BWOTrace.WriteLine(MTraceLevel.Error, "RevitPOVPlugin/POVData/Write exception:\n" + e.ToString());
                Doc.Application.WriteJournalComment("RevitPOVPlugin/POVData/Write exception:\n" + e.ToString(), false);
                MessageBox.Show(Resources.POVPlugin_017,
                        Resources.POVPlugin_018, MessageBoxButtons.OK, MessageBoxIcon.None);
                return false;
            }
        }

        /// <summary>
        /// Shows the row's element, or opens the 3D preview when is3DPreVisible is true. The
        /// element is the provision when it is in the open model, or its void when POVID is empty
        /// or 0. Next comes the void when that is in the open model, then an existing highlight
        /// shape from DummyID, and last a new shape built through createDummyForZoom, which starts
        /// the group. Errors are written to the journal and shown as a message, not rethrown.
        /// </summary>
        public void zoomSelectedVoid(DataRow _dRow, bool is3DPreVisible)
        {
            try
            {
                ElementId aPOVInsId = null;
                string voidId = _dRow[(int)PovTableColumns.VoidID].ToString();

                if (_dRow[(int)PovTableColumns.DocName].ToString() == Doc.Title)
                {
                    string povID = _dRow[(int)PovTableColumns.POVID].ToString();

                    if (!string.IsNullOrEmpty(povID) && povID != "0")
                    {
                        aPOVInsId = ElemId.Create(Convert.ToInt64(_dRow[(int)PovTableColumns.POVID]));
                    }
                    else
                    {
                        aPOVInsId = ElemId.Create(Convert.ToInt64(_dRow[(int)PovTableColumns.VoidID]));
                    }
                }
                else if (_dRow[(int)PovTableColumns.VoidDocName].ToString() == Doc.Title
                    && !string.IsNullOrEmpty(voidId) && voidId != "0")
                {
                    aPOVInsId = ElemId.Create(Convert.ToInt64(_dRow[(int)PovTableColumns.VoidID]));
                }
                else if (!string.IsNullOrEmpty(_dRow[(int)PovTableColumns.DummyID].ToString()))
                {
                    if (Convert.ToInt64(_dRow[(int)PovTableColumns.DummyID]) > 0)
                    {
                        aPOVInsId = ElemId.Create(Convert.ToInt64(_dRow[(int)PovTableColumns.DummyID]));
                    }
                    else
                    {
                        aPOVInsId = createDummyForZoom(_dRow).Id;
                    }
                }
                else
                {
                    aPOVInsId = createDummyForZoom(_dRow).Id;
                }

                // The provision is found by POVUID in any open document; without it no preview is
                // shown.
                var povelement = getPOVElement(_dRow);
                if (!is3DPreVisible)
                {
                    UIDoc.ShowElements(aPOVInsId);
                }


                if (povelement != null)
                {
                    if (is3DPreVisible)
                    {
                        string status = _dRow[(int)PovTableColumns.Status].ToString();
                        string comment = _dRow[(int)PovTableColumns.Comments].ToString();
                        PreviewControlModel previewCtrl = null;
                        List<ElementId> selElemIds = null;

                        // The highlight shape is created and committed before the preview
                        // transaction starts, so the rollback below does not remove it. It is
                        // deleted explicitly afterwards.
                        DirectShape dShape = HighlightElementByDirectShape(_dRow, Doc, true);

                        using (Transaction subTrans = new Transaction(Doc, CPovSettings.POVCreateTransactionName))
                        {
                            subTrans.Start();
                            
                            try
                            {
                                PFVCollidingObject povData = new PFVCollidingObject(povelement);
                                PFVCollidingObject hostData = null;

                                Element hostElem;
                                if (getHostElement(_dRow, out hostElem))
                                {
                                    hostData = new PFVCollidingObject(hostElem);
                                }

                                // True for a row with no void but an editable host; the value is
                                // passed to the preview model.
                                bool isDummyOrLinkPOV = (string.IsNullOrEmpty(_dRow[(int)PovTableColumns.VoidUID].ToString())
                                    && !string.IsNullOrEmpty(_dRow[(int)PovTableColumns.Host].ToString())
                                    && Convert.ToBoolean(_dRow[(int)PovTableColumns.IsHostEditable]));

                                var vm = new PreviewWindowVM(povData, hostData, isDummyOrLinkPOV, status, comment);
                                var window = new PreviewWindow();

                                var povelements = new List<Element>();
                                selElemIds = new List<ElementId>();
                                povelements.Add(Doc.GetElement(aPOVInsId));
                                selElemIds.Add(aPOVInsId);

                                using (previewCtrl = new PreviewControlModel(Doc, vm, povelements))
                                {
                                    // Messages from the preview are handled while the window is
                                    // shown. HandleOperation assigns the status and comment locals
                                    // through its out parameters, and the finally block copies
                                    // them to the row.
                                    Messenger.Default.Register<GenericMessage<Tuple<OperationMessage, string, string>>>(this, msg =>
                                    {
                                        HandleOperation(msg?.Content, _dRow, previewCtrl, subTrans, selElemIds, out status, out comment);
                                    });

                                    UIDoc.Selection.SetElementIds(selElemIds);
                                    // The preview needs at least one 3D view. View settings are
                                    // saved first so the preview can change them.
                                    if (previewCtrl.get3DViews().Count > 0)
                                    {
                                        previewCtrl.saveViewSettings(); // save original views, because we do some setting of views in PWV
                                        vm.ViewChanged += previewCtrl.onViewChanged;

                                        Welvidor.WPFAPI.Views.Utils.WindowManager.Instance.ShowWindow(window, vm, m_VmId, true);
                                    }
                                    else
                                    {
                                        MessageBox.Show(Resources.POVPlugin_076, Resources.POVPlugin_016, MessageBoxButtons.OK, MessageBoxIcon.None);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                            finally
                            {
                                // On every path the handler is removed and changes made inside
                                // subTrans are rolled back.
                                Messenger.Default.UnRegister(this);
                                Doc.Regenerate();
                                subTrans.RollBack();

                                /* we need this in the On Cancel case (that's when we change parameters and Rollback them)
                                   we don't use this in yhe case with transaction.Start() after rollback outside this window */
                                _dRow[(int)PovTableColumns.Status] = status;
                                _dRow[(int)PovTableColumns.Comments] = comment;
                            }

                            if (dShape != null)
                            {
                                using (Transaction tx = new Transaction(Doc, "Removing DirectShape for Openings Preview"))
                                {
                                    tx.Start();
                                    Doc.Delete(dShape.Id);
                                    tx.Commit();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Doc.Application.WriteJournalComment("RevitPOVPlugin/POVData/Show exception:\n" + e.ToString(), false);
                MessageBox.Show(Resources.POVPlugin_015,
                        Resources.POVPlugin_016, MessageBoxButtons.OK, MessageBoxIcon.None);
            }
        }

        /// <summary>
        /// Resolves HostElementID, which must be positive, so -1 and 0 give false. The host is
        /// looked up in the first open document titled VoidDocName, or in Doc. readPOVs stores the
        /// host's document title in VoidDocName when a row has no void.
        /// </summary>
        private bool getHostElement(DataRow row, out Element hostElem)
        {
            hostElem = null;
            long hostID = Convert.ToInt64(row[(int)PovTableColumns.HostElementID]);
            if (hostID > 0)
            {
                Document hostDoc = Doc;
                if (row[(int)PovTableColumns.VoidDocName].ToString() != Doc.Title)
                {
                    foreach (Document doc in Doc.Application.Documents)
                    {
                        if (row[(int)PovTableColumns.VoidDocName].ToString() == doc.Title)
                        {
                            hostDoc = doc;
                            break;
                        }
                    }
                }

                hostElem = hostDoc.GetElement(ElemId.Create(hostID));
                if (hostElem != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Applies one preview message, and a null tuple leaves both outputs empty.
        /// SaveStatusAndComment copies status and comment to the row and the outputs and sets
        /// isEdited. CreateOpening does the same, then rolls back the preview transaction, because
        /// createVoids runs its own transactions and only one transaction can be open in a
        /// document. It then creates the void and starts the preview transaction again, so the
        /// caller's final rollback has one to end. Other operations leave the outputs empty.
        /// </summary>
        private void HandleOperation(Tuple<OperationMessage, string, string> tuple, DataRow dataRow, PreviewControlModel previewCtrl, Transaction subTrans, List<ElementId> selElemIds, out string statusOut, out string commentOut)
        {
            statusOut = string.Empty;
            commentOut = string.Empty;

            if (tuple?.Item1 == null)
            {
                MTrace.WriteLine("Tuple is null in HandleOperation method.");
                return;
            }
            OperationMessage operation = tuple.Item1;
            string status = tuple.Item2;
            string comment = tuple.Item3;

            switch (operation)
            {
                case OperationMessage.SaveStatusAndComment:
                    dataRow[(int)PovTableColumns.Status] = statusOut = status;
                    dataRow[(int)PovTableColumns.Comments] = commentOut = comment;
                    isEdited = true;
                    break;
                    
                case OperationMessage.CreateOpening:
                    dataRow[(int)PovTableColumns.Status] = statusOut = status;
                    dataRow[(int)PovTableColumns.Comments] = commentOut = comment;

                    previewCtrl.saveViewSettings(); // we changed views back to original - now we WANT to change them!
                    subTrans.RollBack();
                    CreateVoidFromPreviewDialog(dataRow);
                    subTrans.Start();

                    UIDoc.Selection.SetElementIds(selElemIds);
                    // reset clipping box settings
                    previewCtrl.onViewChanged(previewCtrl, new EventArgs());

                    isEdited = true;
                    break;
            }
        }

        private void CreateVoidFromPreviewDialog(DataRow dataRow)
        {
            // The result of createVoids is ignored. It reports through its own message box and
            // leaves the group running under the create name.
            createVoids(new List<DataRow>() { dataRow });
        }

        /// <summary>
        /// Builds a highlight shape only when the row's DummyID is 0, and returns null otherwise.
        /// The provision is wrapped with its document's transform. The new id is stored in the
        /// table row found by POVUID, so later calls reuse the shape.
        /// </summary>
        private Element createDummyPOV(DataRow _dRow)
        {
            Element element = null;
            if (Convert.ToInt64(_dRow[(int)PovTableColumns.DummyID]) == 0)
            {
                string linkName = Convert.ToString(_dRow[(int)PovTableColumns.DocName]);
                POVElement aPOV = new POVElement(POVElement.getPOVFamilyInstance(_dRow, Doc), getTransform(linkName));

                element = createDummyDirectShape(Doc, aPOV);
            }

            if (m_dataTable.Rows.Find(_dRow[(int)PovTableColumns.POVUID]) != null && element != null)
            {
                m_dataTable.Rows.Find(_dRow[(int)PovTableColumns.POVUID])[(int)PovTableColumns.DummyID] = ElemId.GetValue(element.Id);
            }

            return element;
        }        

        #region Create dummy from aPOVElement

        /// <summary>
        /// Extrudes the two-loop profile along the provision direction by its length, which gives a
        /// hollow tube whose wall is thickness_mm thick. A 200 by 100 rectangle with the default 2
        /// mm has a 196 by 96 opening.
        /// </summary>
        public static Solid createDummySolid(POVElement povElement, double thickness_mm = 2)
        {
            SolidOptions solidOption = new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId);

            return GeometryCreationUtilities.CreateExtrusionGeometry(
                createProfile(povElement, thickness_mm),
                povElement.direction,
                povElement.length_ft,
                solidOption);
        }

        /// <summary>
        /// Creates a generic model shape in its own committed transaction, so no other transaction
        /// may be open in doc when this is called.
        /// </summary>
        public DirectShape createDummyDirectShape(
            Autodesk.Revit.DB.Document doc,
            POVElement povElement,
            double thickness_mm = 2)
        {
            Solid solid = createDummySolid(povElement, thickness_mm);
            
            // Create the DirectShape
            using (Autodesk.Revit.DB.Transaction t = new Autodesk.Revit.DB.Transaction(doc, "Create dummy direct shape"))
            {
                t.Start();

                DirectShape dShape = DirectShape.CreateElement(
                    doc, 
                    new Autodesk.Revit.DB.ElementId(
                        Autodesk.Revit.DB.BuiltInCategory.OST_GenericModel));

                dShape.ApplicationId = "Application id";
                dShape.ApplicationDataId = "Geometry object id";
                dShape.SetShape(new GeometryObject[] { solid });

                t.Commit();

                return dShape;
            }
        }

        /// <summary>
        /// Returns an outer and an inner loop through the provision location, with the inner loop
        /// one wall thickness smaller. For a circle the radii are r and r minus the thickness, such
        /// as 50 mm and 48 mm. For a rectangle both sizes shrink by twice the thickness. The
        /// rectangle is built from facing and width_vector, the normal crossed with facing, which
        /// is perpendicular to both. The inner sizes must stay positive.
        /// </summary>
        public static IList<CurveLoop> createProfile(POVElement povElement, double thickness_mm)
        {
            List<CurveLoop> profile = new List<CurveLoop>();
            
            var origin = povElement.location_ft;
            var normal = povElement.direction.Normalize();
            var facing = povElement.faceDirection.Normalize();
            var width_vector = normal.CrossProduct(facing).Normalize();
            var width_ft = povElement.width_ft;
            var height_ft = povElement.height_ft;
            var radius_ft = povElement.radius_ft;

            if (povElement.shape == 0)  // circular
            {
                profile.Add(CurveLoop.Create(GeometryUtils.createCircularProfile(origin, normal, radius_ft)));
                profile.Add(CurveLoop.Create(GeometryUtils.createCircularProfile(origin, normal, radius_ft - (UnitUtils.mmTofeet(thickness_mm)))));
            }
            else // assume rectangular
            {
                profile.Add(CurveLoop.Create(GeometryUtils.createRectangularProfile(origin, facing, width_vector, width_ft, height_ft)));
                profile.Add(CurveLoop.Create(GeometryUtils.createRectangularProfile(origin, facing, width_vector, width_ft - UnitUtils.mmTofeet(2.0 * thickness_mm), height_ft - UnitUtils.mmTofeet(2.0 * thickness_mm))));
            }
            return profile;
        }

        /// 
        /// Delete all dummies when rollback the transaction
        /// 
        private bool deleteDummy()
        {
            bool result = false;

            using (Autodesk.Revit.DB.Transaction subTrans = new Autodesk.Revit.DB.Transaction(Doc))
            {
                subTrans.Start("Delete Dummies");
                try
                {
                    if (m_dummyPOVInstList.Count > 0)
                    {
                        Doc.Delete(m_dummyPOVInstList);
                        m_dummyPOVInstList.Clear();
                        result = true;
                    }
                    else
                    {
                        result = true;
                    }
                    subTrans.Commit();

                }
                catch (Exception)
                {
                    subTrans.RollBack();
                    result = false;
                }
            }
            return result;
        }
        #endregion

        #region Host Geometry Manipulation

        /// <summary>
        /// Joins host and provision geometry in its own transaction when the host is a
        /// FamilyInstance or runAny is true, attaching the failure preprocessor before commit.
        /// Failures are rolled back and only written to the journal.
        /// </summary>
        private void joinGeometry(Element host, Element pov, bool runAny)
        {
            using (Transaction subTrans = new Transaction(Doc, "Creating Openings"))
            {
                try
                {
                    if ((host is FamilyInstance) | runAny)
                    {
                        subTrans.Start();
                        JoinGeometryUtils.JoinGeometry(Doc, host, pov);
                        Autodesk.Revit.DB.FailureHandlingOptions failOpt = subTrans.GetFailureHandlingOptions();
                        failOpt.SetFailuresPreprocessor(new ErrorANDWarrnigsPreprocessor());
                        subTrans.SetFailureHandlingOptions(failOpt.SetClearAfterRollback(true));
                        subTrans.Commit();
                    }
                }
                catch (Exception e)
                {
                    subTrans.RollBack();
                    Doc.Application.WriteJournalComment("RevitPOVPlugin/POVData/Create exception:\n" + e.ToString(), false);
                }
            }            
        }

        /// <summary>
        /// Undoes a join under the same conditions and with the same failure handling as
        /// joinGeometry.
        /// </summary>
        private void unjoinGeometry(Element host, Element pov, bool runAny)
        {
            using (Transaction subTrans = new Transaction(Doc, "Creating Openings"))
            {
                try
                {
                    if ((host is FamilyInstance) | runAny)
                    {
                        subTrans.Start();
                        JoinGeometryUtils.UnjoinGeometry(Doc, host, pov);
                        Autodesk.Revit.DB.FailureHandlingOptions failOpt = subTrans.GetFailureHandlingOptions();
                        failOpt.SetFailuresPreprocessor(new ErrorANDWarrnigsPreprocessor());
                        subTrans.SetFailureHandlingOptions(failOpt.SetClearAfterRollback(true));
                        subTrans.Commit();
                    }
                }
                catch (Exception e)
                {
                    subTrans.RollBack();
                    Doc.Application.WriteJournalComment("RevitPOVPlugin/POVData/Create exception:\n" + e.ToString(), false);
                }
            }            
        }
        #endregion

        #region Creation of void

        /// <summary>
        /// Creates the void for the given data row in its host element
        /// </summary>
        /// <param name="dRow">DataRow of the POV</param>
        /// <param name="voidId">Id of the created void</param>
        /// <returns>Whether failed or success</returns>
        private bool createVoid(DataRow dRow, out ElementId voidId)
        {
            voidId = ElementId.InvalidElementId;

            try
            {
                FamilySymbol voidFamilySy = null;
                FamilyInstance famiInsVoid = null;

                if (dRow[(int)PovTableColumns.VoidUID].ToString() != "")
                {
                    m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID])[(int)PovTableColumns.POV_ErrorOrWarnings] =
                        Resources.POVPlugin_060;
                    return false;
                }

                Element hostElem = null;
                long HostElementID = Convert.ToInt64(dRow[(int)PovTableColumns.HostElementID]);
                if (HostElementID == -1)
                {
                    m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID])[(int)PovTableColumns.POV_ErrorOrWarnings] =
                        Resources.POVPlugin_061;
                    return false;
                }
                else
                {
                    hostElem = Doc.GetElement(ElemId.Create(HostElementID));
                }

                bool bHostEditable = false;
                
                if (hostElem != null)
                {
                    bHostEditable = CommonUtil.permissionToEdit(Doc, hostElem.UniqueId);
                }
                else
                {
                    m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID])[(int)PovTableColumns.POV_ErrorOrWarnings] =
                        Resources.POVPlugin_061;
                    return false;
                }

                BWOTrace.WriteLine("Host Editable :" + bHostEditable.ToString());
                if (hostElem != null && bHostEditable)
                {
                    string linkName = Convert.ToString(dRow[(int)PovTableColumns.DocName]);
                    POVElement aPOV = new POVElement(POVElement.getPOVFamilyInstance(dRow, Doc), getTransform(linkName));

                    XYZ showPoint = null;
                    Face hostFace = ElementFaceUtils.GetFaceForHost(hostElem, aPOV, out showPoint);

                    if (hostFace == null)
                    {
                        BWOTrace.WriteLine("Host face not found");
                        m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID])[(int)PovTableColumns.POV_ErrorOrWarnings] =
                            Resources.POVPlugin_062;
                        return false;
                    }

                    voidFamilySy = getVoidFamilySymbol(dRow);
                    if ((voidFamilySy != null) && (dRow[(int)PovTableColumns.VoidUID].ToString() == ""))
                    {
                        bool isRolledBack;
                        // Length holds the computed void length only while createVoidInstance
                        // writes parameters; afterwards it gets the provision length back.
                        dRow[(int)PovTableColumns.Length] = ElementFaceUtils.CalculateVoidLength_mm(hostElem, aPOV);
                        famiInsVoid = createVoidInstance(hostFace, showPoint, aPOV.faceDirection, voidFamilySy, dRow, out isRolledBack);
                        dRow[(int)PovTableColumns.Length] = aPOV.length_mm; // Restore value to the dRow datatable
                        if (isRolledBack)
                        {
                            BWOTrace.WriteLine("error occurred in while creating family need to continue");
                            return false;
                        }
                        
                        string povGUID = null;
                        string voidGUID = null;
                        
                        if (famiInsVoid != null)
                        {
                            // voidId, and with it the true result, depends on the move succeeding.
                            if (moveInstance(famiInsVoid, showPoint))
                            {
                                voidId = famiInsVoid.Id;
                            }

                            LocationPoint moveshowpoint = famiInsVoid.Location as LocationPoint;

                            VoidElement aVoid = new VoidElement(famiInsVoid, Transform.Identity);
                            SaveInstanceSettings(famiInsVoid, aPOV, aVoid);

                            povGUID = dRow[(int)PovTableColumns.POVUID].ToString();
                            voidGUID = famiInsVoid.UniqueId;
                        }
                        updateVoidIDToTable(dRow, famiInsVoid);
                        if (!string.IsNullOrEmpty(povGUID) && !string.IsNullOrEmpty(voidGUID))
                        {
                            // Each side stores the other's UniqueId; readVoids later reads the
                            // provision id from the void.
                            updateUniqueIDs(povGUID, voidGUID);
                        }
                        //**********************************************************************************************************

                        // To deal with cases where the Host is of FamilyType then we need to unjoin geometry of
                        // both Passthrough floor and the Host FamilyType
                        if (hostElem != null && hostElem is FamilyInstance)
                        {
                            unjoinGeometry(hostElem, getPOVInstanceInCurentDoc(dRow), false);

                        }
                        //**********************************************************************************************************//
                    }
                    else
                    {
                        m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID])[(int)PovTableColumns.POV_ErrorOrWarnings] =
                            Resources.POVPlugin_063;
                    }
                }

                if (voidId != ElementId.InvalidElementId)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                BWOTrace.WriteLine(MTraceLevel.Error, "RevitPOVPlugin/POVData/Create exception:\n" + e.ToString());
                Doc.Application.WriteJournalComment("RevitPOVPlugin/POVData/Create exception:\n" + e.ToString(), false);
                return false;
            }
        }

        /// <summary>
        /// Creates a void for each row and returns how many succeeded. The new ids are added to
        /// m_voidInsList only when the loop completes. A cancel returns 0 without adding them,
        /// while those voids stay inside the running group.
        /// </summary>
        private int createVoid(List<DataRow> _dRowList)
        {
            using (new MTraceFunc(BWOTrace.TraceId, MethodBase.GetCurrentMethod()))
            {
                List<ElementId> elemIdList = new List<ElementId>();
                int itemIndex = 0;
                using (CProgressBar progressBar = new CProgressBar(0, _dRowList.Count, 1, Resources.POVPlugin_009, Resources.POVPlugin_127, true, 0, 95))
                {
                    BWOTrace.WriteLine("progress bar start");
                    while (itemIndex < _dRowList.Count)
                    {
                        using (new CProgressBarStep(progressBar, true))
                        {
                            DataRow aDRow = _dRowList[itemIndex];
                            ElementId aVoidInsId = ElementId.InvalidElementId;

                            if (createVoid(aDRow, out aVoidInsId))
                            {
                                elemIdList.Add(aVoidInsId);
                            }

                            itemIndex++;
                        }
                        if (progressBar.isCanceled)
                        {
                            return 0;
                        }
                    }
                }

                m_voidInsList.AddRange(elemIdList);

                return elemIdList.Count;
            }

        }

        /// <summary>
        /// Places the void family on the host face at the point, using the provision facing as
        /// reference direction. It regenerates so the new instance's parameters can be written,
        /// then commits with the failure preprocessor. If the preprocessor makes the commit roll
        /// back, the instance is discarded, the first failure message goes to the row's warnings
        /// and isRolledBack is set. An exception does the same without a message.
        /// </summary>
        private FamilyInstance createVoidInstance(Autodesk.Revit.DB.Face hostedFace, XYZ pointOnFace, XYZ povFaceDirection, FamilySymbol voidFamilySy, DataRow dRow, out bool isRolledBack)
        {
            FamilyInstance aVoidFamI = null;
            isRolledBack = false;
            using (Transaction subTrans = new Transaction(Doc, CPovSettings.POVCreateTransactionName))
            {
                subTrans.Start();
                try
                {
                    aVoidFamI = Welvidor.RevitAPI.Element.DocumentExtension.NewFamilyInstance(Doc, hostedFace, pointOnFace, povFaceDirection, voidFamilySy);

                    Doc.Regenerate();
                    aVoidFamI = ParameterUtils.addParamterValues(aVoidFamI, dRow);
                    Autodesk.Revit.DB.FailureHandlingOptions failOpt = subTrans.GetFailureHandlingOptions();
                    ErrorANDWarrnigsPreprocessor er = new ErrorANDWarrnigsPreprocessor();
                    failOpt.SetFailuresPreprocessor(er);
                    subTrans.SetFailureHandlingOptions(failOpt.SetClearAfterRollback(true));
                    subTrans.Commit();
                    if (subTrans.GetStatus() == Autodesk.Revit.DB.TransactionStatus.RolledBack)  // This happens if there were errors - do not create the Void
                    {
                        aVoidFamI = null;
                        if (er?.failedMessages()?.Count > 0)
                        {
                            m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID])[(int)PovTableColumns.POV_ErrorOrWarnings] =
                            er.failedMessages()[0];
                        }
                        isRolledBack = true;
                    }
                }
                catch (Exception e)
                {
                    subTrans.RollBack();
                    isRolledBack = true;
                    Doc.Application.WriteJournalComment("RevitPOVPlugin/POVData/Create exception:\n" + e.ToString(), false);
                }
            }
            return aVoidFamI;
        }

        /// <summary>
        /// Both UniqueIds are resolved in the open model only. If neither element is found, no
        /// transaction starts and false is returned. Otherwise the provision gets the void's
        /// UniqueId and the void gets the provision's, each only when editable, and true is
        /// returned even if neither was editable.
        /// </summary>
        private bool updateUniqueIDs(string povInsUId, string voidInsUId)
        {
            using (Transaction subTrans = new Transaction(Doc))
            {
                FamilyInstance povInstance = Doc.GetElement(povInsUId) as FamilyInstance;    // only works in the current opened document
                FamilyInstance VoidInstance = Doc.GetElement(voidInsUId) as FamilyInstance;  // only works in the current opened document
                if (povInstance != null || VoidInstance != null)
                {
                    subTrans.Start(CPovSettings.POVUpdateTransactionName);

                    if (povInstance != null)
                    {
                        if (CommonUtil.permissionToEdit(Doc, povInstance.UniqueId))
                        {
                            ExtensibleStorageUtils.storeDataInInstance(povInstance,
                                CPovSettings.VoidUIDSchemaGuid,
                                CPovSettings.VoidUIDSchemaName,
                                CPovSettings.VoidUIDSchemaName,
                                voidInsUId);
                        }
                    }

                    if (VoidInstance != null)
                    {
                        if (CommonUtil.permissionToEdit(Doc, VoidInstance.UniqueId))
                        {
                            ExtensibleStorageUtils.storeDataInInstance(VoidInstance,
                            CPovSettings.POVUIDSchemaGuid,
                            CPovSettings.POVUIDSchemaName,
                            CPovSettings.POVUIDSchemaName,
                            povInsUId);
                        }
                    }

                    subTrans.Commit();

                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Moves the instance so its location point lands on pointtoMove. The vector is current
        /// minus target, negated for the move: from (10,0,0) to (12,1,0) the difference (-2,-1,0)
        /// becomes a move of (2,1,0). Distances up to 0.00001 ft are neither moved nor committed,
        /// and true is still returned. An instance without a point location throws inside the try
        /// and returns false.
        /// </summary>
        private bool moveInstance(FamilyInstance instance, XYZ pointtoMove)
        {
            using (Transaction subTrans = new Transaction(Doc, CPovSettings.POVCreateTransactionName))
            {
                try
                {
                    subTrans.Start();
                    var aLocShowpoint = instance.Location as LocationPoint;
            
                    XYZ movingDirection = aLocShowpoint.Point.Subtract(pointtoMove);
                    if (movingDirection.GetLength() > 0.00001)
                    {
                        ElementTransformUtils.MoveElement(Doc, instance.Id, movingDirection.Negate());
                        subTrans.Commit();
                    }
                    return true;
                }
                catch (Exception e)
                {
                    subTrans.RollBack();
                    Doc.Application.WriteJournalComment("RevitPOVPlugin/POVData/Create exception:\n" + e.ToString(), false);
                    return false;
                }
            }
        }

        /// <summary>
        /// Works like rotatePFVInstance, but the default angle is measured about the void's own
        /// direction. In the antiparallel case it is measured about the negated direction, and a
        /// quarter turn is added. The parallel case adds the quarter turn as well, so a measured
        /// 1.0 rad becomes about 2.57 rad.
        /// </summary>
        private bool rotateVoidInstance(FamilyInstance instance, XYZ direction, XYZ faceDirection)
        {
            // Changed to POV direction only
            VoidElement aVoid = new VoidElement(instance, Transform.Identity);
            using (Transaction aCollarTrans = new Transaction(Doc, CPovSettings.POVCreateTransactionName))
            {
                XYZ negatedDirection = aVoid.direction.Negate();

                Line axis = Line.CreateUnbound(aVoid.location_ft, aVoid.direction);
                double angle = faceDirection.AngleOnPlaneTo(instance.FacingOrientation, aVoid.direction);
                double anAngDirDif = Math.Abs(aVoid.direction.AngleTo(direction));
                if (anAngDirDif < 0.002) // 0.00286479 for 0.16 degrees
                {
                    angle = faceDirection.AngleOnPlaneTo(instance.FacingOrientation, aVoid.direction) + (Math.PI / 2);
                }
                else if (Math.Abs(anAngDirDif - Math.PI) < 0.002) // 0.00286479 for 0.16 degrees
                {
                    angle = faceDirection.AngleOnPlaneTo(instance.FacingOrientation, negatedDirection) + (Math.PI / 2);
                }

                try
                {
                    aCollarTrans.Start();
                    var location = instance.Location as LocationPoint;
                    if (angle > 0.00001)
                    {
                        ElementTransformUtils.RotateElement(Doc, instance.Id, axis, angle);
                        aCollarTrans.Commit();
                    }
                    return true;
                }
                catch (Exception e)
                {
                    aCollarTrans.RollBack();
                    Doc.Application.WriteJournalComment("RevitPOVPlugin/POVData/Create exception:\n" + e.ToString(), false);
                    return false;
                }
            }
        }

        /// <summary>
        /// Writes the void id and UniqueId into the table row with the same key. Nothing happens
        /// when the row is not in the table or the instance is null, and errors are only written to
        /// the journal.
        /// </summary>
        private void updateVoidIDToTable(DataRow dRow, FamilyInstance famiInsVoid)
        {
            try
            {
                if (m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID]) != null && famiInsVoid != null)
                {
                    m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID])[(int)PovTableColumns.VoidID]
                        = ElemId.GetValue(famiInsVoid.Id);
                    m_dataTable.Rows.Find(dRow[(int)PovTableColumns.POVUID])[(int)PovTableColumns.VoidUID]
                        = famiInsVoid.UniqueId;
                }
            }
            catch (Exception e)
            {
                Doc.Application.WriteJournalComment("RevitPOVPlugin/POVData/Create exception:\n" + e.ToString(), false);
            }
        }


        /// <summary>
        /// Gets the element to zoom to, starting the transaction group if needed
        /// </summary>
        /// <param name="_dRow"></param>
        /// <returns></returns>
        private Element createDummyForZoom(DataRow _dRow)
        {
            if (!m_POVTransaction.HasStarted())
            {
                m_POVTransaction.Start("create Dummy For Zoom");
            }

            if (m_POVTransaction.HasStarted())
            {
                return getPOVInstanceInCurentDoc(_dRow);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// With DummyID above 0, the existing shape is looked up in the open model. Otherwise a new
        /// shape is built and its id recorded for deleteDummy. DummyID is then read again:
        /// createDummyPOV writes the new id into the table row, so when _dRow is that row the shape
        /// is returned. If DummyID is still 0, an element of the open model with the row's POVID
        /// replaces it when one is found.
        /// </summary>
        private Element getPOVInstanceInCurentDoc(DataRow _dRow)
        {
            Element povIns = null;
            Element dummyPOVInstance = null;
            // Take the aPOV from the current document instead of the dummy when possible
            if (Convert.ToInt64(_dRow[(int)PovTableColumns.DummyID]) > 0)
            {
                Element currDocElem = Doc.GetElement(ElemId.Create(Convert.ToInt64(_dRow[(int)PovTableColumns.DummyID])));

                if (currDocElem != null)
                {
                    povIns = currDocElem;
                }
            }
            else
            {
                dummyPOVInstance = createDummyPOV(_dRow);
            }

            if (dummyPOVInstance != null)
            {
                povIns = dummyPOVInstance;
                m_dummyPOVInstList.Add(povIns.Id);
            }

            if (Convert.ToInt64(_dRow[(int)PovTableColumns.DummyID]) == 0)
            {
                Element currDocElem = Doc.GetElement(ElemId.Create(Convert.ToInt64(_dRow[(int)PovTableColumns.POVID])));
                if (currDocElem != null)
                {
                    povIns = currDocElem;
                }
            }

            return povIns;
        }

        /// <summary>
        /// Returns the cached type for the row's shape, or finds it through findFamily with the
        /// configured symbol name and template path inside a committed transaction. IsRectangular
        /// values other than 0 and 1 give null.
        /// </summary>
        private FamilySymbol getVoidFamilySymbol(DataRow _dRow)
        {
            FamilySymbol voidFamilySy = null;
            if (Convert.ToInt32(_dRow[(int)PovTableColumns.IsRectangular]) == 0) // Circular
            {
                if (m_VoidFamilySy_Cir != null)
                {
                    voidFamilySy = m_VoidFamilySy_Cir;
                }
                else
                {
                    using (Transaction subTrans = new Transaction(Doc, "Creating Openings"))
                    {
                        subTrans.Start();
                        voidFamilySy = ElementFilterUtils.findFamily(Doc, CPovSettings.POVCirVoidSymbolName,
                            CPovSettings.POVCirVoidTemplatePath);
                        subTrans.Commit();
                    }
                    m_VoidFamilySy_Cir = voidFamilySy;
                }
            }
            else if (Convert.ToInt32(_dRow[(int)PovTableColumns.IsRectangular]) == 1) // Rectangular
            {
                if (m_VoidFamilySy_Rect != null)
                {
                    voidFamilySy = m_VoidFamilySy_Rect;
                }
                else
                {
                    using (Transaction subTrans = new Transaction(Doc, "Creating Openings"))
                    {
                        subTrans.Start();
                        voidFamilySy = ElementFilterUtils.findFamily(Doc, CPovSettings.POVRectVoidSymbolName,
                            CPovSettings.POVRectVoidTemplatePath);
                        subTrans.Commit();
                    }
                    m_VoidFamilySy_Rect = voidFamilySy;
                }
            }
            return voidFamilySy;
        }

        #endregion

        /// <summary>
        /// Looks up the provision by POVUID in every open document whose title matches DocName, so
        /// DocName Model.rvt matches a document titled Model. When several match, the last in
        /// enumeration order wins. An empty POVUID or no match gives null.
        /// </summary>
        private Element getPOVElement(DataRow _dRow)
        {
            Element povElem = null;
            string povguid = _dRow[(int)PovTableColumns.POVUID].ToString();
            if (!string.IsNullOrEmpty(povguid))
            {
                foreach (Document doc in Doc.Application.Documents)
                {
                    string linkName = _dRow[(int)PovTableColumns.DocName].ToString();
                    // The stored name is the title with or without the file extension.
                    if (linkName == doc.Title || System.IO.Path.GetFileNameWithoutExtension(linkName) == doc.Title) // sometimes it is 'TemplateName.rvt' ..sometimes 'TemplateName'
                    {
                        povElem = doc.GetElement(povguid);
                    }
                }
            }
            return povElem;
        }

        /// <summary>
        /// Stores the provision placement when povElement is given and the void placement when
        /// voidElement is given; a null argument leaves that group as stored. The save runs in its
        /// own committed transaction on UIDoc.Document, so no other transaction may be open there.
        /// </summary>
        private void SaveInstanceSettings(Autodesk.Revit.DB.FamilyInstance instance,
            POVElement povElement,
            VoidElement voidElement)
        {
            var instanceSettings = new Data.PFVMInstanceSettings(instance);
            if (povElement != null)
            {
                instanceSettings.PFVXYZLocation = povElement.location_ft;
                instanceSettings.PFVXYZDirection = povElement.direction;
                instanceSettings.PFVXYZFrontDirection = povElement.faceDirection;
            }

            if (voidElement != null)
            {
                instanceSettings.VoidXYZLocation = voidElement.location_ft;
                instanceSettings.VoidXYZDirection = voidElement.direction;
                instanceSettings.VoidXYZFrontDirection = voidElement.faceDirection;
            }

            using (Transaction subTrans = new Transaction(UIDoc.Document, CPovSettings.POVSaveSettingsTransactionName))
            {
                subTrans.Start();
                instanceSettings.SaveSettings();
                subTrans.Commit();
            }
        }

        /// <summary>
		/// Creates a DirectShape for the POV of the data row and applies a highlight color to it.
		/// </summary>
		/// <param name="dataRow">The data row</param>
        /// <param name="doc">The document the direct shape is created in</param>
        /// <returns>The created direct shape.</returns>
        private DirectShape HighlightElementByDirectShape(DataRow dataRow, Document doc, bool internalTransaction = true)
        {
            if (doc?.ActiveView == null || dataRow == null)
            {
                return null;
            }
            var linkName = Convert.ToString(dataRow[(int)PovTableColumns.DocName]);
            var povInstance = POVElement.getPOVFamilyInstance(dataRow, Doc);
            POVElement aPOV = new POVElement(povInstance, getTransform(linkName));
            aPOV.Scale(2);
            var dShape = createDummyDirectShape(doc, aPOV, 5);

            if (dShape != null)
            {
                dShape.SetColor(new Color(50, 255, 50), doc.ActiveView, internalTransaction);
            }
            return dShape;
        }

    }
}
