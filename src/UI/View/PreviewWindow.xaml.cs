using System.Windows;
using Welvidor.WPFAPI.Views.Utils;

namespace RevitPOVPlugIn.UI.View
{
    /// <summary>
    /// 3D preview of a provision and its host, with status, comment and "create opening".
    /// </summary>
    public partial class PreviewWindow : WindowBase
    {
        public PreviewWindow()
        {
            InitializeComponent();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
