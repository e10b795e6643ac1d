/*
 * View model for a WPF settings window. It lets the user edit the properties to print and a status
 * list, pick a language, and view two configuration file paths, one global and one per project.
 * The constructor fills the lists from the caller's data, and OnWindowLoaded creates the two
 * browse fields and hooks their BrowseAccepted events. A handler runs when a path is accepted or
 * IsProjectOverride changes. It points POVPlugInSettings at the chosen file, or writes current
 * settings when the project file is missing, then rebuilds the lists. propertiesList must always
 * be set before allPropertiesList, because the filter on the all-properties view reads
 * propertiesList.
 */
using System.Collections.Generic;
using System.Windows.Data;
using System.Linq;
using System.Data;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Welvidor.WPFAPI.ViewModels;
using System.Windows.Forms;
using Welvidor.WPFAPI.Utils;
using System.Collections.ObjectModel;
using System;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using RevitPOVPlugIn.ViewModels;
using RevitPOVPlugIn;


namespace RevitPOVPlugIn.ViewModel
{
    class PFVManagerSettingsVM : WindowVM
    {
        /// <summary>
        /// Each rebuild of allPropertiesList wraps this same list again, so its in-place sort and
        /// the IsVisible flags set by the filter land on it.
        /// </summary>
        private List<SimpleItemVM> m_allPropertiesItems; //Keep all available properties , even new one

        /// <summary>
        /// Constructor
        /// </summary>
        public PFVManagerSettingsVM(List<SimpleItemVM> properites, List<SimpleItemVM> status,
            List<SimpleItemVM> allProperites, string language, string projectPath, bool isProjectOverride)
        {
                m_allPropertiesItems = allProperites;
                // The properties view is created before the all-properties view, because setting
                // the filter in createAllProperitesList at once calls visibilityFilter, which
                // reads propertiesList.
                SetPropertyValue(() => propertiesList, createProperitesList(properites));
                SetPropertyValue(() => allPropertiesList, createAllProperitesList(allProperites));
                SetPropertyValue(() => statusList, createStatusList(status));
                SetPropertyValue(() => languages, createLanguages(language));
                SetPropertyValue(() => voidLock, createVoidLock());
                SetPropertyValue(() => Visible, createVisible());
                IsSettingsConfBrowseEnabled = false;
                // Kept here so OnWindowLoaded can use it as the first text of the project browse
                // field.
                settingsConfProjectBrowsePath = projectPath;
                // If the browse view models are still null, the setter only updates
                // OverrideStatusText, because the list reload needs a browse field.
                IsProjectOverride = isProjectOverride;    

                addPropertiesCmd = new RelayCommand(addproperties);
                addStatusCmd = new RelayCommand(addstatus);
                // Only property deletion has a can-execute check; status rows can always be
                // deleted.
                deletePropertiesCmd = new RelayCommand(deleteproperties, candeletepropertiesCommandExecute);
                deleteStatusCmd = new RelayCommand(deletestatus);
                oKCommand = new RelayCommand((object param) => { okCommandExecute(); }, (object param) => { return canOkCommandExecute(); });                
        }

        public override void OnWindowLoaded()
        {
            base.OnWindowLoaded();
            // Must be set before IsProjectOverride next turns false, since the setter copies this
            // text into OverrideStatusText.
            DisabledText = Resources.POVPlugin_112;

            if (settingsConfBrowse == null)
            {
                SetPropertyValue(() => settingsConfBrowse, new CRevBrowseEditAndButtonVM(Resources.POVPlugin_111));
            }
            // A field that already has text keeps it; only an empty one gets the default global
            // path.
            if (String.IsNullOrEmpty(settingsConfBrowse.TextField))
            {
                settingsConfBrowse.TextField = CPovSettings.POVSettingsXMLFilePath;
            }
            settingsConfBrowse.BrowseAccepted += onsettingsConfBrowsePathTextFieldModified;
            if (settingsConfProjectBrowse == null)
            {
                SetPropertyValue(() => settingsConfProjectBrowse, new CRevBrowseEditAndButtonVM(Resources.POVPlugin_111));
            }
            if (String.IsNullOrEmpty(settingsConfProjectBrowse.TextField))
            {
                // Falls back to the project path given to the constructor.
                settingsConfProjectBrowse.TextField = settingsConfProjectBrowsePath;
            }
            settingsConfProjectBrowse.BrowseAccepted += onsettingsConfProjectBrowsePathTextFieldModified;


            // The path properties are synced from the fields, so they hold the text actually
            // shown, not just the defaults.
            settingsConfBrowsePath = settingsConfBrowse.TextField;
            settingsConfProjectBrowsePath = settingsConfProjectBrowse.TextField;
            // Only the project field shows a browse button, so the global path is shown but cannot
            // be browsed here.
            settingsConfProjectBrowse.ButtonVisibility = true;
            settingsConfBrowse.ButtonVisibility = false;
        }

        #region Data
        /// <summary>
        /// Written only by OnWindowLoaded and the browse handlers.
        /// </summary>
        public string settingsConfBrowsePath { get; private set; }
        public string settingsConfProjectBrowsePath { get; private set; }

        public RelayCommand addPropertiesCmd { get; set; }
        public RelayCommand addStatusCmd { get; set; }
        public RelayCommand deletePropertiesCmd { get; set; }
        public RelayCommand deleteStatusCmd { get; set; }
        public RelayCommand oKCommand { get; internal set; }

        public ListCollectionView allPropertiesList
        {
            get { return PropertyValue(() => allPropertiesList); }
            set { SetPropertyValue(() => allPropertiesList, value); }
        }
        public ListCollectionView propertiesList
        {
            get { return PropertyValue(() => propertiesList); }
            set { SetPropertyValue(() => propertiesList, value); }
        }
        public ObservableCollection<SimpleItemVM> statusList
        {
            get { return PropertyValue(() => statusList); }
            set { SetPropertyValue(() => statusList, value); }
        }

        public SimpleItemVM selectedLanguage
        {
            get { return PropertyValue(() => selectedLanguage); }
            set { SetPropertyValue(() => selectedLanguage, value); }
        }
        public ObservableCollection<SimpleItemVM> languages
        {
            get { return PropertyValue(() => languages); }
            set { SetPropertyValue(() => languages, value); }
        }
        public ObservableCollection<SimpleItemVM> voidLock
        {
            get { return PropertyValue(() => voidLock); }
            set { SetPropertyValue(() => voidLock, value); }
        }
        public ObservableCollection<SimpleItemVM> Visible
        {
            get { return PropertyValue(() => Visible); }
            set { SetPropertyValue(() => Visible, value); }
        }

        public CRevBrowseEditAndButtonVM settingsConfBrowse
        {
            get { return PropertyValue(() => settingsConfBrowse); }
            set { SetPropertyValue(() => settingsConfBrowse, value); }
        }
        public CRevBrowseEditAndButtonVM settingsConfProjectBrowse
        {
            get { return PropertyValue(() => settingsConfProjectBrowse); }
            set { SetPropertyValue(() => settingsConfProjectBrowse, value); }
        }
        public bool useProjectOverride
        {
            get { return PropertyValue(() => useProjectOverride); }
            set { SetPropertyValue(() => useProjectOverride, value); }
        }
        public string OverrideStatusText
        {
            get { return PropertyValue(() => OverrideStatusText); }
            set { SetPropertyValue(() => OverrideStatusText, value); }
        }

        public string DisabledText { get; set; }
        public bool IsSettingsConfBrowseEnabled
        {
            get { return PropertyValue(() => IsSettingsConfBrowseEnabled); }
            set { SetPropertyValue(() => IsSettingsConfBrowseEnabled, value); }
        }
        public bool IsProjectOverride
        {
            get { return PropertyValue(() => IsProjectOverride); }
            set 
            {
                // The old value is read before the set, so the branch below can tell whether the
                // value really changed.
                var wasProjectOverride = IsProjectOverride;
                SetPropertyValue(() => IsProjectOverride, value);

                // The branch runs on a real change, or on any set while the status text is still
                // empty, such as the first set. Going false to true clears the text and reloads
                // from the project file. Going true to false shows DisabledText and reloads from
                // the global file.
                if (wasProjectOverride!=value || String.IsNullOrEmpty(OverrideStatusText))
                {
                    if (IsProjectOverride)
                    {
                        OverrideStatusText = "";                    
                        if (settingsConfProjectBrowse != null)
                        {
                            onsettingsConfProjectBrowsePathTextFieldModified(null, null);
                        }
                    }
                    else
                    {
                        OverrideStatusText = DisabledText;
                        if (settingsConfBrowse != null)
                        {
                            onsettingsConfBrowsePathTextFieldModified(null, null);
                        }
                    }
                }
            }
        }

        #endregion
        #region Commands

        /// <summary>
        /// OK Button
        /// </summary>
        public void okCommandExecute()
        {
            // Refresh runs visibilityFilter again for every item, so each IsVisible matches the
            // current propertiesList.
            allPropertiesList.Refresh();
        }
        private bool canOkCommandExecute()
        {
            // take care of order, please
            if (!InUse)
                return true;

            // When InUse is false, ValidateProperties is not called at all.
            return ValidateProperties();
        }

        #endregion
        #region Utils

        /// <summary>
        /// Builds a new list on each read, holding the same item objects. Entries that are not
        /// SimpleItemVM are skipped, and so are rows with empty Text1, such as the last row that
        /// deleteproperties cleared instead of removing.
        /// </summary>
        public List<SimpleItemVM> properites
        {
            get
            {
                List<SimpleItemVM> properites = new List<SimpleItemVM>();
                foreach (object o in propertiesList)
                {
                    SimpleItemVM item = o as SimpleItemVM;
                    if (item != null)
                    {
                        if (!String.IsNullOrEmpty(item.Text1))
                        {
                            properites.Add(item);
                        }
                    }
                }
                return properites;
            }
        }
        /// <summary>
        /// Same rules as properites: a new list on each read, with no non-SimpleItemVM entries and
        /// no rows with empty Text1.
        /// </summary>
        public List<SimpleItemVM> status
        {
            get
            {
                List<SimpleItemVM> status = new List<SimpleItemVM>();
                foreach (object o in statusList)
                {
                    SimpleItemVM item = o as SimpleItemVM;
                    if (item != null)
                    {
                        if (!String.IsNullOrEmpty(item.Text1))
                        {
                            status.Add(item);
                        }
                    }
                }
                return status;
            }
        }
        /// <summary>
        /// The parameter is only checked for null; its value is not used otherwise.
        /// </summary>
        public void addproperties(Object buttonObj)
        {
            if (buttonObj == null)
                return;

            SimpleItemVM simpleItem = new SimpleItemVM("", "", "Yes", -1);
            if (simpleItem != null)
            {
                simpleItem.IsEditable = true; // Turn on the editable template
                // AddNewItem leaves the view in an add transaction (IsAddingNew) until CommitNew
                // or CancelNew, which the delete methods below call. The new row's Id of -1 lets
                // candeletepropertiesCommandExecute allow its deletion.
                propertiesList.AddNewItem(simpleItem);
            }
        }
        public void addstatus(Object buttonObj)
        {
            if (buttonObj == null)
                return;

            // A parameter that is not a SimpleItemVM appends a row at the end. A SimpleItemVM
            // inserts the new row right after that item.
            SimpleItemVM item = buttonObj as SimpleItemVM;
            if (item == null)
            {
                // Add new line
                statusList.Add(new SimpleItemVM("", "No", -1));
            }
            else
            {
                // Insert new line
                int index = statusList.IndexOf(item);
                // Example: with [A, B], clicking A's button gives index 0 and puts the new row at
                // 1, so the list becomes [A, new, B]. An item not in the list gives -1, and
                // nothing is added.
                if (index >= 0)
                {
                    statusList.Insert(index + 1, new SimpleItemVM("", "No", -1));
                }
            }
        }
        public void deleteproperties(Object buttonObj)
        {
            if (buttonObj == null)
                return;

            SimpleItemVM item = buttonObj as SimpleItemVM;
            if (item != null)
            {
                // Keep min 1 line
                if (propertiesList.Count == 1 )
                {
                    item.Text1 = "";
                }
                else
                {
                    // Checks the list state
                    if (propertiesList.IsAddingNew)
                    {
                        propertiesList.CommitNew();
                    }
                    if (propertiesList.IsEditingItem)
                    {
                        propertiesList.CommitEdit();
                    }
                    // if not in editing mode 
                    if (!propertiesList.IsAddingNew && !propertiesList.IsEditingItem)
                    {
                        // Removes the item whose button was clicked
                        propertiesList.Remove(item);
                    }                
                }
            }
        }
        /// <summary>
        /// Besides answering, this method commits any pending add or edit in the view each time the
        /// command is queried.
        /// </summary>
        public bool candeletepropertiesCommandExecute(Object buttonObj)
        {
            if (buttonObj == null)
                return false;

            SimpleItemVM item = buttonObj as SimpleItemVM;
            if (item != null)
            {
                // Checks the list state
                if (propertiesList.IsAddingNew)
                {
                    propertiesList.CommitNew();
                }
                if (propertiesList.IsEditingItem)
                {
                    propertiesList.CommitEdit();
                }
                // if not in editing mode 
                if (!propertiesList.IsAddingNew && !propertiesList.IsEditingItem)
                {
                    // Only rows with a nonzero Id can be deleted. Rows from addproperties have Id
                    // -1, so they qualify, while Id 0 rows stay locked.
                    if (item.Id != 0)
                    {
                        return true;
                    }
                    else
                        return false;
                }
            }
            return false;
        }
        public void deletestatus(Object buttonObj)
        {
            if (buttonObj == null)
                return;

            SimpleItemVM item = buttonObj as SimpleItemVM;
            if (item != null)
            {
                
                // Keep min 1 line
                if (statusList.Count == 1)
                {
                    item.Text1 = "";
                }
                else
                    statusList.Remove(item);
            }
        }
        /// <summary>
        /// Sets IsVisible as a side effect and returns it. If propertiesList is still null, the
        /// item's existing flag is returned unchanged.
        /// </summary>
        private bool visibilityFilter(Object obj)
        {
            SimpleItemVM item = obj as SimpleItemVM;
            if ((item != null) && (propertiesList != null))
            {
                // item is visible only if is not in propertieslist (case sensitive).
                item.IsVisible = !((propertiesList.SourceCollection.Cast<SimpleItemVM>().ToList())
                                  .Contains(item, new SimpleItemVMComparer()));
            }
            return item.IsVisible;
        }

        /// <summary>
        /// Manage properties list & view
        /// </summary>
        /// <param name="value"></param>
        private ListCollectionView createProperitesList(List<SimpleItemVM> value)
        {
            // contains property List for print
            ListCollectionView propertiesList = new ListCollectionView(value);
            // The handler reads the allPropertiesList property when the event fires, so it
            // refreshes whichever view is current at that time, not the one that existed when this
            // list was built.
            propertiesList.CurrentChanged += (sender, eventArgs) => {
                allPropertiesList.Refresh();
            };
            return propertiesList;
        }

        /// <summary>
        /// Manage status list 
        /// </summary>
        /// <param name="value"></param>
        private ObservableCollection <SimpleItemVM> createStatusList(List<SimpleItemVM> value)
        {
            // contains status List // at least one members
            if (value != null)
                if (value.Count == 0)
                {
                    // An empty input gets one blank row added to the caller's own list, so the
                    // status grid always has a row to edit.
                    value.Add(new SimpleItemVM("", "No", -1));
                }

            return new ObservableCollection<SimpleItemVM>(value); 
        }

        /// <summary>
        /// Manage all list & view
        /// </summary>
        /// <param name="value"></param>
        private ListCollectionView createAllProperitesList(List<SimpleItemVM> value)
        {
            // Sorts all properties persistent by they identifier
            value.Sort();

            // contains All properties in order to add propérties
            ListCollectionView allPropertiesList = new ListCollectionView(value);

            // Filter : only one lines for each description
            allPropertiesList.Filter = visibilityFilter;

            return allPropertiesList;
        }

        /// <summary>
        /// Manage languages
        /// </summary>
        /// <param name="defaultLang">The default vs user lang</param>
        private ObservableCollection<SimpleItemVM> createLanguages(string defaultLang)
        {
            ObservableCollection<SimpleItemVM> languages = new ObservableCollection<SimpleItemVM>();
            //Text1: user reable language; Text2: language code; Id: position
            languages.Add(new SimpleItemVM("English", "en", 0));

            languages.Add(new SimpleItemVM("Deutsch", "de", 1));

            languages.Add(new SimpleItemVM("Français", "fr", 2));

            languages.Add(new SimpleItemVM("ру́сский", "ru", 3));


            languages.Add(new SimpleItemVM("中文", "zh-CN", 4));

            languages.Add(new SimpleItemVM("Español", "es", 5));

            languages.Add(new SimpleItemVM("Italiano", "it", 6));

            foreach (SimpleItemVM item in languages)
            {
                // The code must match exactly. For example, "de" selects Deutsch, but "zh" does
                // not match "zh-CN", and with no match selectedLanguage is left as it was.
                if (item.Text2 == defaultLang)
                {
                    // Setting the selection here is a side effect of building the list, which
                    // happens in the constructor.
                    selectedLanguage = item;
                    break;
                }
            }
            return languages;
        }

        /// <summary>
        /// Manage voidLock
        /// </summary>
        private ObservableCollection<SimpleItemVM> createVoidLock()
        {
            ObservableCollection<SimpleItemVM> value = new ObservableCollection <SimpleItemVM>();
            //Text1: user reable void lock description; Text2: void lock reel value; Id: position in the list
            SimpleItemVM item;

            // Text2 holds the stored value ("Yes" or "No"), while Id 1 or 0 gives the entry's
            // place in the list.
            item = new SimpleItemVM("yes", "Yes", 1);
            value.Add(item);

            item = new SimpleItemVM("no", "No", 0);
            value.Add(item);
            return value;
        }

        /// <summary>
        /// Manage visible
        /// </summary>
        private ObservableCollection<SimpleItemVM> createVisible()
        {
            ObservableCollection<SimpleItemVM> value = new ObservableCollection<SimpleItemVM>();

            // Built with the four-argument SimpleItemVM constructor, unlike the void lock list,
            // but with the same Id order: 1 for yes, 0 for no.
            SimpleItemVM item = new SimpleItemVM("yes", "Yes", "Yes", 1);
            value.Add(item);

            item = new SimpleItemVM("no", "No", "No", 0);
            value.Add(item);
            return value;
        }

        /// <summary>
        /// Also called with null arguments from the IsProjectOverride setter; neither argument is
        /// read.
        /// </summary>
        private void onsettingsConfBrowsePathTextFieldModified(Object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(settingsConfBrowse.TextField))
            {
                settingsConfBrowsePath = settingsConfBrowse.TextField;
                // A path to a file that does not exist still updates settingsConfBrowsePath, but
                // the settings keep their current configuration file, and the lists below are
                // reloaded from that one.
                if (File.Exists(settingsConfBrowsePath))
                {
                    POVPlugInSettings.Default.setCurrentConfigurationPath(settingsConfBrowsePath);
                }

                // Rebuilt in this order so that allPropertiesList, built last, filters against the
                // newly loaded propertiesList.
                SetPropertyValue(() => propertiesList, createProperitesList(POVPlugInSettings.Default.readProperties()));
                SetPropertyValue(() => statusList, createStatusList(POVPlugInSettings.Default.readStatusList()));
                SetPropertyValue(() => allPropertiesList, createAllProperitesList(m_allPropertiesItems));
            }
        }
        private void onsettingsConfProjectBrowsePathTextFieldModified(Object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(settingsConfProjectBrowse.TextField))
            {
                settingsConfProjectBrowsePath = settingsConfProjectBrowse.TextField;
                // For a project path with no file yet, the current state is written out through
                // writesettings with this view model, and the lists below are read back
                // afterwards.
                if (!File.Exists(settingsConfProjectBrowsePath))
                {
                    POVPlugInSettings.Default.writesettings(this);
                }
                else
                {
                    POVPlugInSettings.Default.setCurrentConfigurationPath(settingsConfProjectBrowsePath);
                }

                // Same rebuild order as in the global handler: properties, then status, then the
                // filtered all-properties view.
                SetPropertyValue(() => propertiesList, createProperitesList(POVPlugInSettings.Default.readProperties()));
                SetPropertyValue(() => statusList, createStatusList(POVPlugInSettings.Default.readStatusList()));
                SetPropertyValue(() => allPropertiesList, createAllProperitesList(m_allPropertiesItems));
            }
        }
        #endregion
    }

    /// <summary>
    /// Used by visibilityFilter to match properties by their displayed text.
    /// </summary>
    public class SimpleItemVMComparer : IEqualityComparer<SimpleItemVM>
    {

        public bool Equals(SimpleItemVM x, SimpleItemVM y)
        {
            // Compares only Text1, using ordinal, case-sensitive string equality; Id and the other
            // fields are ignored. Enumerable.Contains with a comparer calls only this Equals.
            return x.Text1 == y.Text1;
        }

        public int GetHashCode(SimpleItemVM obj)
        {
            // Hashes on Id, not on Text1.
            return obj.Id.GetHashCode();
        }
    }
}
