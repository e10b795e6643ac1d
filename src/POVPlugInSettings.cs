/*
 * Keeps the plug-in's column and status settings in memory and writes them back to XML. One lazily
 * created instance holds two SettingsXMLDB objects. The default one is loaded from the shared file
 * on first access; the current one starts as that same object and is replaced only when
 * setCurrentConfigurationPath loads a project file that exists. init(Document) gathers parameters
 * from the document and its links into a name-keyed dictionary, which readAllParameters lists and
 * writesettings uses to classify columns. Mandatory data columns are added again after each load.
 */
using Welvidor.WPFAPI.ViewModels;
using RevitPOVPlugIn.Settings;
using RevitPOVPlugIn.Utils;
using RevitPOVPlugIn.ViewModel;
using System;
using System.Windows.Forms;
using System.IO;
using IO = System.IO;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Autodesk.Revit.UI;
using System.Xml.Serialization;
using WinForms = System.Windows.Forms;

namespace RevitPOVPlugIn
{
    sealed internal class POVPlugInSettings
    {
        /// <summary>
        /// Both paths start at the shared settings file. setCurrentConfigurationPath changes only
        /// the current path, and no method here reassigns the default path.
        /// </summary>
        private static string m_xmlDbFilePathDefault = CPovSettings.POVSettingsXMLFilePath;
        private static string m_xmlDbFilePathCurrent = CPovSettings.POVSettingsXMLFilePath;

        /// <summary>
        /// m_xmlDbDefault and m_xmlDbCurrent may refer to one object. While they do, a change made
        /// through either field is seen through the other, including the mandatory columns that
        /// AddDefaultColumns adds.
        /// </summary>
        private SettingsXMLDB m_xmlDbDefault;
        private SettingsXMLDB m_xmlDbCurrent;
        /// <summary>
        /// Statuses that addPFVStatus adds during the session. They live only in memory, and
        /// writesettings does not save them.
        /// </summary>
        private List<string> m_pfvStatus;
        /// <summary>
        /// Keyed by parameter name. The dictionary stays empty until init(Document) fills it, so
        /// getAllParameters, readAllParameters and the classification in writesettings see nothing
        /// before that call.
        /// </summary>
        private Dictionary<string, Parameter> m_allParamters;

        #region Singleton
        private POVPlugInSettings()
        {
        }

        private static POVPlugInSettings defaultInstance = null;

        /// <summary>
        /// The first read creates the instance and runs init(), so the default file is loaded once
        /// per session. Later reads return the same object even if the file has changed since.
        /// </summary>
        public static POVPlugInSettings Default
        {
            get
            {
                if (defaultInstance == null) //first time being created
                {
                    defaultInstance = new POVPlugInSettings();
                    defaultInstance.init();
                }
                return defaultInstance;
            }
        }
        #endregion

        /// <summary>
        /// If the file is missing, m_xmlDbCurrent keeps its previous contents, which may still be
        /// the default object. Mandatory columns are added in both cases, because a loaded file
        /// need not contain them.
        /// </summary>
        internal void setCurrentConfigurationPath(string xmlDbPath)
        {
            m_xmlDbFilePathCurrent = xmlDbPath;
            if (m_xmlDbCurrent == null)
            {
                m_xmlDbCurrent = new SettingsXMLDB();
            }
            if (File.Exists(m_xmlDbFilePathCurrent))
            {
                m_xmlDbCurrent = m_xmlDbCurrent.fromXmlFile<SettingsXMLDB>(m_xmlDbFilePathCurrent);
            }
            AddDefaultColumns();
        }
        /// <summary>
        /// After loading, current and default are one object until setCurrentConfigurationPath
        /// replaces current or writesettings reassigns the fields.
        /// </summary>
        private void init()
        {
            try
            {
                m_xmlDbDefault = new SettingsXMLDB();
                m_allParamters = new Dictionary<string, Parameter>();
                m_pfvStatus = new List<string>();
                m_xmlDbDefault = m_xmlDbDefault.fromXmlFile<SettingsXMLDB>(m_xmlDbFilePathDefault);
                m_xmlDbCurrent = m_xmlDbDefault;
                AddDefaultColumns();
            }
            catch (Exception)
            {
                WinForms.MessageBox.Show(Resources.POVPlugin_021, Resources.POVPlugin_009);
                // Without a readable default file the current settings hold just the mandatory columns.
                m_xmlDbCurrent = new SettingsXMLDB();
                AddDefaultColumns();
            }
        }

        /// <summary>
        /// The dictionary is rebuilt from scratch on each call, filled first from the host document
        /// and then from its linked documents. For each configured column whose name matches a
        /// collected parameter, the stored storage type (as its int value) and the read-only flag
        /// are refreshed. Columns with no match keep whatever the file held.
        /// </summary>
        internal void init(Document doc)
        {
            m_allParamters = new Dictionary<string, Parameter>();
            ElementFilterUtils.getAllInstanceParamters(doc, CPovProperties.magiPartTypeId, m_allParamters);
            ElementFilterUtils.getAllInstanceParamtersLinkDocuments(doc, CPovProperties.magiPartTypeId, m_allParamters);

            if (m_xmlDbCurrent.Parameters != null && m_xmlDbCurrent.Parameters.Count > 0)
            {
                foreach (var para in m_xmlDbCurrent.Parameters)
                {
                    if (!string.IsNullOrEmpty(para.Name))
                    {
                        Parameter parameter = null;
                        if (m_allParamters.TryGetValue(para.Name, out parameter))
                        {
                            para.StorageType = (int)parameter.StorageType;
                            para.IsReadOnly = parameter.IsReadOnly;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// A status is added only if it is neither among those readStatus returns (the three
        /// built-in ones plus the configured ones) nor already in this list. Repeated calls with
        /// the same text therefore add it once.
        /// </summary>
        internal void addPFVStatus(string status)
        {

            if (!Default.readStatus().Contains(status) && !m_pfvStatus.Contains(status))
            {
                m_pfvStatus.Add(status);
            }
        }
        /// <summary>
        /// Returns a copy, so callers cannot change the session list through it.
        /// </summary>
        internal string[] getPFVStatus()
        {
            return m_pfvStatus.ToArray();
        }
        /// <summary>
        /// Returns a new list of the values each time, which is empty when no parameters have been
        /// collected.
        /// </summary>
        internal List<Parameter> getAllParameters()
        {
            if (m_allParamters.Count > 0)
            {
                return new List<Parameter>(m_allParamters.Values);
            }
            else
            {
                return new List<Parameter>();
            }
        }
        /// <summary>
        /// Each parameter becomes one item whose second text identifies it. A built-in parameter
        /// gives its BuiltInParameter name; otherwise a shared one gives its GUID; otherwise it
        /// counts as a project parameter with an empty identifier. writesettings uses the same
        /// order, so a parameter is classified the same way on reading and on saving.
        /// </summary>
        internal List<SimpleItemVM> readAllParameters()
        {
            List<SimpleItemVM> simpleItems = new List<SimpleItemVM>();

            if (m_allParamters.Count > 0)
            {
                foreach (Parameter parameter in m_allParamters.Values)
                {
                    SimpleItemVM simpleItem = null;

                    var def =  parameter.Definition as InternalDefinition;
                    if (def.BuiltInParameter != BuiltInParameter.INVALID)
                    {
                        simpleItem = new SimpleItemVM(parameter.Definition.Name, @def.BuiltInParameter.ToString(), (long)EnumParamterType.byBuiltIn);
                    }
                    else if (parameter.IsShared)
                    {
                        simpleItem = new SimpleItemVM(parameter.Definition.Name, parameter.GUID.ToString(), (long)EnumParamterType.bySharedGuid);
                    }
                    else
                    {
                        simpleItem = new SimpleItemVM(parameter.Definition.Name, "", (long)EnumParamterType.byProject);
                    }
                    if (simpleItem != null)
                    {
                        simpleItems.Add(simpleItem);
                    }
                }
            }
            return simpleItems;
        }
        /// <summary>
        /// The language comes only from the default settings, never from a project file. A null
        /// default object and an empty value both give en.
        /// </summary>
        internal string readLanguage()
        {
            if (m_xmlDbDefault != null)
            {
                try
                {
                    if (string.IsNullOrEmpty(m_xmlDbDefault.Language))
                    {
                        return "en";
                    }
                    return m_xmlDbDefault.Language;
                }
                catch(Exception)
                {
                    WinForms.MessageBox.Show(Resources.POVPlugin_049, Resources.POVPlugin_009);
                    return "en";
                }
            }
            else
            {
                return "en";
            }
        }
        /// <summary>
        /// The existence check uses CPovSettings.POVSettingsXMLFilePath, while saving uses
        /// m_xmlDbFilePathDefault; both hold the same path. The whole default object is saved, not
        /// just the language, so any other unsaved change in it reaches disk too.
        /// </summary>
        internal void writeLanguage(string lang)
        {
            if (string.IsNullOrEmpty(lang))
            {
                WinForms.MessageBox.Show(Resources.POVPlugin_049, Resources.POVPlugin_009);
                return;
            }
            if(File.Exists(CPovSettings.POVSettingsXMLFilePath))
            {
                m_xmlDbDefault.Language = lang;
                m_xmlDbDefault.saveToFile(m_xmlDbFilePathDefault);
            }
            else
            {
                WinForms.MessageBox.Show(Resources.POVPlugin_049, Resources.POVPlugin_009);
            }
        }
        /// <summary>
        /// The three resource statuses always come first, even when no settings are loaded, and
        /// non-empty configured values follow in file order. For example, two configured statuses
        /// give five entries. As a side effect, a missing status list is replaced by an empty one.
        /// </summary>
        internal string[] readStatus()
        {
            List<string> items = new List<string>();
            items.Add(Resources.POVPlugin_104);
            items.Add(Resources.POVPlugin_105);
            items.Add(Resources.POVPlugin_106);

            if (m_xmlDbCurrent == null)
            {
                return items.ToArray();
            }
            

            if (m_xmlDbCurrent.StatusItems != null)
            {
                foreach (var statusItem in m_xmlDbCurrent.StatusItems)
                {
                    if (!string.IsNullOrEmpty(statusItem.Value))
                    {
                        items.Add(statusItem.Value);
                    }
                }
            }
            else
            {
                m_xmlDbCurrent.StatusItems = new List<StatusItem>();
            }
            return items.ToArray();
        }
        /// <summary>
        /// Unlike readStatus, only configured statuses are listed here. index counts every entry,
        /// empty ones included, so it stays equal to the position in StatusItems. For example,
        /// values A, empty, B give items with indexes 0 and 2.
        /// </summary>
        internal List<SimpleItemVM> readStatusList()
        {
            List<SimpleItemVM> items = new List<SimpleItemVM>();
            if (m_xmlDbCurrent == null)
            {
                return items;
            }
            int index = 0;
            if (m_xmlDbCurrent.StatusItems != null)
            {
                foreach (var statusItem in m_xmlDbCurrent.StatusItems){
                    if (!string.IsNullOrEmpty(statusItem.Value))
                    {
                        items.Add(new SimpleItemVM(statusItem.Value,statusItem.Lock,index));
                    }
                    index++;
                }
            }
            else
            {
                m_xmlDbCurrent.StatusItems = new List<StatusItem>();
            }
            return items;
        }

        /// <summary>
        /// A status is locked only when its configured entry's lock text is exactly Yes. The
        /// comparison is ordinal and case-sensitive, so yes gives false. The built-in statuses are
        /// absent from readStatusList and are never reported locked. With duplicate names, only the
        /// first entry counts.
        /// </summary>
        internal bool isStatusLocked(string selectedStatus)
        {
            if(string.IsNullOrEmpty(selectedStatus))
            {
                return false;
            }
            SimpleItemVM selectedStatusItem = readStatusList().Find(item => item.Text1 == selectedStatus);

            if (selectedStatusItem == null)
            {
                return false;
            }

            if (string.Equals(selectedStatusItem.Text2, "Yes"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the live list, so changes made by the caller change the current settings. When
        /// the list is null, a new empty list that is not attached to the settings is returned
        /// instead.
        /// </summary>
        internal List<ParameterDef> readParameters()
        {
            if (m_xmlDbCurrent.Parameters == null)
            {
                return new List<ParameterDef>();
            }
            return m_xmlDbCurrent.Parameters;
        }
        /// <summary>
        /// Columns of the byData kind are marked not editable and get role 1; every other kind is
        /// editable with role 0. A missing parameter list is replaced by an empty one.
        /// </summary>
        internal List<SimpleItemVM> readProperties()
        {
            List<SimpleItemVM> items = new List<SimpleItemVM>();
            if (m_xmlDbCurrent == null)
            {
                return items;
            }

            if (m_xmlDbCurrent.Parameters != null)
            {
                int index = 0;
                foreach (var para in m_xmlDbCurrent.Parameters)
                {
                    SimpleItemVM item = new SimpleItemVM(para.Name,para.UId,para.Visible,para.Id);
                    item.IsEditable = item.Id != (long)EnumParamterType.byData;
                    item.Role = item.Id == (long)EnumParamterType.byData ? 1 : 0;
                    items.Add(item);
                    index++;
                }
            }
            else
            {
                m_xmlDbCurrent.Parameters = new List<ParameterDef>();
            }
            return items;
        }
        private void AddDefaultColumns()
        {
            // Adds ten columns, each of the byData kind with visibility Yes, in this order: POV
            // id, owner, level, status, comments, size, host, coordinates, errors or warnings, and
            // void id.
            if (m_xmlDbCurrent?.Parameters == null){
                m_xmlDbCurrent.Parameters = new List<ParameterDef>();
            }
            //add manadotory paramters

            ParameterDef def = new ParameterDef(Resources.POVPlugin_064, PovTableColumns.POVID.ToString(), "Yes", (long)EnumParamterType.byData);
            m_xmlDbCurrent.AddParameter(def);

            def = new ParameterDef(Resources.POVPlugin_001, PovTableColumns.Owner.ToString(), "Yes", (long)EnumParamterType.byData);
            m_xmlDbCurrent.AddParameter(def);

            def = new ParameterDef(Resources.POVPlugin_002, PovTableColumns.Level.ToString(), "Yes", (long)EnumParamterType.byData);
            m_xmlDbCurrent.AddParameter(def);

            def = new ParameterDef(Resources.POVPlugin_003, PovTableColumns.Status.ToString(), "Yes", (long)EnumParamterType.byData);
            m_xmlDbCurrent.AddParameter(def);

            def = new ParameterDef(Resources.POVPlugin_004, PovTableColumns.Comments.ToString(), "Yes", (long)EnumParamterType.byData);
            m_xmlDbCurrent.AddParameter(def);

            def = new ParameterDef(Resources.POVPlugin_005, PovTableColumns.Size.ToString(), "Yes", (long)EnumParamterType.byData);
            m_xmlDbCurrent.AddParameter(def);

            def = new ParameterDef(Resources.POVPlugin_006, PovTableColumns.Host.ToString(), "Yes", (long)EnumParamterType.byData);
            m_xmlDbCurrent.AddParameter(def);

            def = new ParameterDef(Resources.POVPlugin_007, PovTableColumns.Coordinates.ToString(), "Yes", (long)EnumParamterType.byData);
            m_xmlDbCurrent.AddParameter(def);

            def = new ParameterDef(Resources.POVPlugin_059, PovTableColumns.POV_ErrorOrWarnings.ToString(), "Yes", (long)EnumParamterType.byData);
            m_xmlDbCurrent.AddParameter(def);

            def = new ParameterDef(Resources.POVPlugin_069, PovTableColumns.VoidID.ToString(), "Yes", (long)EnumParamterType.byData);
            m_xmlDbCurrent.AddParameter(def);

        }

        /// <summary>
        /// Rebuilds the current settings from the view model, replacing all of its columns and
        /// statuses. When either the view model or the current settings is null, nothing is written
        /// but true is still returned. Any exception shows a message and returns false.
        /// </summary>
        internal bool writesettings(PFVManagerSettingsVM settings)
        {
            try
            {
                if (m_xmlDbCurrent != null && settings != null )
                {
                    m_xmlDbCurrent.Parameters.Clear();
                    m_xmlDbCurrent.StatusItems.Clear();

                    m_xmlDbCurrent.Language = settings.selectedLanguage.Text2;

                    foreach (var prop in settings.properites)
                    {
                        if (!string.IsNullOrEmpty(prop.Text1))
                        {
                            {
                                Parameter parameter = null;

                                ParameterDef def = new ParameterDef(prop.Text1, prop.Text2, prop.Text3, prop.Id);


                                // A column that is not byData and whose name matches a collected
                                // parameter takes its identifier and kind from the live parameter,
                                // with the same precedence as readAllParameters; the view model's
                                // own identifier is then ignored. byData columns and unknown names
                                // are stored exactly as given.
                                if (m_allParamters.TryGetValue(prop.Text1, out parameter) && def.Id != (long)EnumParamterType.byData)
                                {
                                    var dfn = parameter.Definition as InternalDefinition;
                                    if (dfn.BuiltInParameter != BuiltInParameter.INVALID)
                                    {
                                        def = new ParameterDef(prop.Text1, dfn.BuiltInParameter.ToString(), prop.Text3, (long)EnumParamterType.byBuiltIn);
                                    }
                                    else if (parameter.IsShared)
                                    {
                                        def = new ParameterDef(prop.Text1, parameter.GUID.ToString(), prop.Text3, (long)EnumParamterType.bySharedGuid);
                                    }
                                    else
                                    {
                                        def = new ParameterDef(prop.Text1, string.Empty, prop.Text3, (long)EnumParamterType.byProject);
                                    }
                                }
                                m_xmlDbCurrent.Parameters.Add(def);
                            }
                        }
                    }
                    // Status indexes are renumbered from 0 over non-empty rows only. For example,
                    // rows Open, empty, Closed are saved as 0 Open and 1 Closed, so after a save
                    // the indexes in readStatusList have no gaps.
                    int si = 0;
                    foreach (var item in settings.status)
                    {
                        if (!string.IsNullOrEmpty(item.Text1))
                        {
                            StatusItem sitem = new StatusItem( si,item.Text1);
                            sitem.Lock =item.Text2;
                            m_xmlDbCurrent.StatusItems.Add(sitem);
                            si++;
                        }
                    }
                    m_xmlDbCurrent.Version = CPovSettings.PFVAssemblyVersion;
                    m_xmlDbCurrent.Format = CPovSettings.PFVSettingsFormatVersion;
                    // A project override goes to its own file. The language is still written to
                    // the default file, since readLanguage only reads the default; a default that is
                    // still the same object as current is read again first, so it keeps its own
                    // columns and statuses.
                    if (settings.IsProjectOverride)
                    {
                        m_xmlDbCurrent.saveToFile(settings.settingsConfProjectBrowsePath);
                        if (m_xmlDbDefault == m_xmlDbCurrent)
                        {
                            m_xmlDbDefault = m_xmlDbDefault.fromXmlFile<SettingsXMLDB>(m_xmlDbFilePathDefault);
                        }
                        writeLanguage(settings.selectedLanguage.Text2);
                    }
                    else
                    {
                        // Saving as the default makes the two fields one object again and writes
                        // it to the path the view model chose. That path need not be the file the
                        // default was first loaded from.
                        m_xmlDbDefault = m_xmlDbCurrent;
                        m_xmlDbDefault.saveToFile(settings.settingsConfBrowsePath);
                    }
                }
                return true;
            }catch(Exception)
            {
                WinForms.MessageBox.Show(Resources.POVPlugin_049, Resources.POVPlugin_009);
                return false;
            }
            
        }
    }
}
