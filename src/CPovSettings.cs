/*
 * Builds the plug-in's file locations, transaction names and family names, tracks the last usable
 * view, and keeps two per-user settings in the registry. Paths are composed at run time from the
 * local and common application-data folders plus one fixed subfolder. As a result, each Windows
 * user gets a separate trace folder, while template, help and settings files are shared by every
 * user of the machine. InitApplication must run before lastValidView holds anything, because only
 * the ViewActivated handler it attaches sets that property.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Windows.Forms;
using Welvidor;
using Welvidor.Revit;
using System.Windows;
using System.Windows.Interop;
using WinForms = System.Windows.Forms;
using View = Autodesk.Revit.DB.View;

namespace RevitPOVPlugIn
{
    class CPovSettings
    {
        /// <summary>
        /// Static field initializers run in the order written, so this field must stay above
        /// m_folderPath. If it were moved below, the concatenation would see null and the suffix
        /// would silently drop out of every path.
        /// </summary>
        private static readonly string m_revitVersion = "r2027";
        private static readonly string m_folderPath = @"\BelviLix Group\BelviLix Provision for Voids Manager\" + m_revitVersion;
        /// <summary>
        /// localTracerFolder is a public, writable field, so a caller can redirect the trace paths
        /// that POVTracerTXTFilePath builds afterwards.
        /// </summary>
        public static string localTracerFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + m_folderPath + @"\Tracelogs";
        private static string m_localDataFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + m_folderPath;
        #region REVIT_IDLING_EVENT_FIX
        internal static View lastValidView { get; set; }
        internal static bool activeAddIn { get; set; }
        internal static event EventHandler applicationInitialized;
        /// <summary>
        /// Each call ends with the handler attached exactly once. When the add-in is already
        /// active, the handler is detached first, and removing a delegate that is not attached
        /// leaves the event unchanged. Both branches set run, so applicationInitialized is raised
        /// on every call, with the boxed value true as the sender.
        /// </summary>
        internal static void InitApplication(UIApplication uIApplication)
        {
            bool run = false;
            if(!activeAddIn)
            {
                run= true;

            }else if(activeAddIn)
            {
                uIApplication.ViewActivated -=appViewActivated;
                run=true;
            }
            if(run)
            {
                activeAddIn = true;
                uIApplication.ViewActivated += appViewActivated;
                applicationInitialized(activeAddIn, EventArgs.Empty);

            }

        }
        /// <summary>
        /// Only successful activations of views that are not internal, browser or schedule views
        /// are kept. For example, switching from a floor plan to a schedule or to the project
        /// browser leaves lastValidView on the floor plan.
        /// </summary>
        private static void appViewActivated(object sender, Autodesk.Revit.UI.Events.ViewActivatedEventArgs args)
        {
            if (args.CurrentActiveView.ViewType != ViewType.Internal
            && args.CurrentActiveView.ViewType != ViewType.ProjectBrowser
            && args.CurrentActiveView.ViewType != ViewType.SystemBrowser
            && args.CurrentActiveView.ViewType != ViewType.Schedule
            && args.Status == Autodesk.Revit.DB.Events.RevitAPIEventStatus.Succeeded)
            {
                lastValidView = args.CurrentActiveView;
            }
        }
        #endregion
        #region PFV GLOBALS
        public static string POVSettinsTableName { get { return "Settings"; } }
        /// <summary>
        /// Transaction names come from the resource strings, so they follow the UI culture in
        /// effect at the moment they are read.
        /// </summary>
        public static string POVCreateTransactionName { get { return Resources.POVPlugin_050; } }
		public static string POVUpdateTransactionName { get { return Resources.POVPlugin_051; } }
		public static string voidDeleteTransactionName { get { return Resources.POVPlugin_100; } }
		public static string PFVDeleteTransactionName { get { return Resources.POVPlugin_107; } }
		public static string PFVUpdateTransactionName { get { return Resources.POVPlugin_103; } }
		public static string voidUpdateTemplateTransactionName { get { return Resources.POVPlugin_101; } }
		public static string POVSaveSettingsTransactionName { get { return Resources.POVPlugin_114; } }
		public static string POVSymbolName { get { return "BelviLix_ProvisionOfVoid"; } }
		public static string POVCirVoidSymbolName { get { return "BelviLix_ProvisionOfVoid_CirVoid_v2"; } }
        public static string POVRectVoidSymbolName { get { return "BelviLix_ProvisionOfVoid_RectVoid_v2"; } }
        /// <summary>
        /// The expected template file is the symbol name plus .rfa inside the shared data folder.
        /// Renaming a symbol constant therefore also changes which file is looked for on disk.
        /// </summary>
        public static string POVCirVoidTemplatePath { get { return m_localDataFolder +@"\" + POVCirVoidSymbolName + ".rfa"; } }
        public static string POVRectVoidTemplatePath { get { return m_localDataFolder +@"\" + POVRectVoidSymbolName + ".rfa"; } }
        public static Guid POVUIDSchemaGuid { get { return Guid.Parse("752B80BC-AE31-48B7-B185-8031F9366EBD"); } }
        public static string POVUIDSchemaName { get { return "MagiPOVUIDSchema"; } }
        public static Guid VoidUIDSchemaGuid { get { return Guid.Parse("88E51540-942A-4D28-8487-EE5E4DD1588A"); } }
        public static string VoidUIDSchemaName { get { return "MagiVoidUIDSchema"; } }
        public static string POVSettingsHelpFolderPath { get { return m_localDataFolder +@"\Help\"; } }
        public static string POVSettingsHelpFileNameDefault { get { return POVSettingsHelpFileName + " en.chm"; } }
        /// <summary>
        /// Example: language "de" gives "BelviLix Builders Work Openings Tool User Guide de.chm".
        /// The language is read from the default settings, not from a project override.
        /// </summary>
        public static string POVSettingsHelpFileNameLocalized { get { return POVSettingsHelpFileName + " " + POVPlugInSettings.Default.readLanguage() + ".chm"; } }
        public static string POVSettingsHelpFileName { get { return "BelviLix Builders Work Openings Tool User Guide"; } }
        public static string POVSettingsXMLFilePath { get { return m_localDataFolder +@"\Settings\Settings.xml"; } }
        public static string TeklaSettingsFileName ="\\TeklaSettings.txt";
        public static string TeklaSettingsTxtFilePath { get { return m_localDataFolder + "\\Settings"+ TeklaSettingsFileName; } }
        /// <summary>
        /// A new timestamp is taken on each read, so two reads a second or more apart give two
        /// different file names. A caller that wants a single log file should read this once and
        /// keep the result.
        /// </summary>
        public static string POVTracerTXTFilePath { get { return localTracerFolder +@"\trace-" + DateTime.Now.ToString("yyyy_MM_dd-HH_mm_ss") + ".txt"; } }
		public static string PFVAssemblyVersion { get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }
		/// <summary>
		/// writesettings stores this string as the Format of each saved settings file, next to the
		/// assembly version from PFVAssemblyVersion.
		/// </summary>
		public static string PFVSettingsFormatVersion { get { return "181"; } }
        public static string VoidLockStatus { get { return "sent to production"; } }
        /// <summary>
        /// The getter starts from the default XML path, passes it by ref to the registry read and
        /// returns whatever that call leaves in it. The key sits under HKEY_CURRENT_USER with the
        /// same suffix used for the folders, so the value is per user. The setter only writes the
        /// registry; it neither creates nor moves a file.
        /// </summary>
        public static string settingsFilePath
        {
            get
            {
                string path = POVSettingsXMLFilePath;

                CRegistry.ReadStringFromRegistry(@"HKEY_CURRENT_USER\Software\Welvidor Oy\BuildersWorkOpeningsTool\" + m_revitVersion,
                                                "settingsFilePath", 
                                                ref path);
                return path;                                               
            }
            set
            {
                CRegistry.WriteStringToRegistry(@"HKEY_CURRENT_USER\Software\Welvidor Oy\BuildersWorkOpeningsTool\" + m_revitVersion, "settingsFilePath", value);
            }
        }
       
        /// <summary>
        /// Follows the same pattern as settingsFilePath but with a DWORD: tracingEnabled starts at
        /// 0, and the getter returns whatever the registry read leaves in it.
        /// </summary>
        public static int Tracing
        {
            get
            {
                int tracingEnabled = 0;
                CRegistry.ReadDWORDFromRegistry(@"HKEY_CURRENT_USER\Software\Welvidor Oy\BuildersWorkOpeningsTool\" + m_revitVersion, "Tracing", ref tracingEnabled);
                return tracingEnabled;
            }
            set
            {
                CRegistry.WriteDWORDToRegistry(@"HKEY_CURRENT_USER\Software\Welvidor Oy\BuildersWorkOpeningsTool\" + m_revitVersion, "Tracing", value);
            }
        }
        #endregion
    }

}
