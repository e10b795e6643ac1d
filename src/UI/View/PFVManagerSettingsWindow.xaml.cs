using System.ComponentModel;
using System.Windows;
using Microsoft.Win32;
using RevitPOVPlugIn.ViewModel;
using RevitPOVPlugIn.ViewModels;
using Welvidor.WPFAPI.Views.Utils;

namespace RevitPOVPlugIn.UI.View
{
    /// <summary>
    /// The settings: language, columns, statuses and the settings files. A browse field's
    /// OpenDialog opens the file dialog.
    /// </summary>
    public partial class PFVManagerSettingsWindow : WindowBase
    {
        public PFVManagerSettingsWindow()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The browse fields are made by the view model when the window has loaded (WindowBase).
            var vm = DataContext as PFVManagerSettingsVM;
            if (vm == null)
                return;
            vm.settingsConfBrowse.PropertyChanged += OnBrowsePropertyChanged;
            vm.settingsConfProjectBrowse.PropertyChanged += OnBrowsePropertyChanged;
        }

        private void OnBrowsePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var browse = (CRevBrowseEditAndButtonVM)sender;
            if (e.PropertyName != "OpenDialog" || !browse.OpenDialog)
                return;
            // A project file that does not exist yet is written by the view model.
            var dialog = new SaveFileDialog { Filter = "XML (*.xml)|*.xml", OverwritePrompt = false, FileName = browse.TextField ?? "" };
            browse.BrowseCancelled = dialog.ShowDialog(this) != true;
            browse.BrowseResult = dialog.FileName;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
