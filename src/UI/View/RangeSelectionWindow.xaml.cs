/*
 * Lets the user pick a range with radio buttons whose Tag holds a RangeType name. On load, the
 * button matching RangeVM.Range is checked; checking a button writes its parsed Tag back, and OK
 * closes with a true result.
 */
using System.Windows;
using System.Windows.Controls;
using RevitPOVPlugIn.ViewModels;
using Welvidor.WPFAPI.Views.Utils;

namespace RevitPOVPlugIn.UI.View
{
    /// <summary>
    /// Range choice of the voids report: the range buttons set RangeVM.Range.
    /// </summary>
    public partial class RangeSelectionWindow : WindowBase
    {
        public RangeSelectionWindow()
        {
            InitializeComponent();
        }

        private RangeVM RangeVm
        {
            get { return (DataContext as RangeSelectionWindowVM)?.RangeVm; }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A button is checked only when its Tag equals the range's enum name; with no RangeVM,
            // every button is cleared.
            foreach (RadioButton button in RangeButtons.Children)
                button.IsChecked = RangeVm != null && RangeVm.Range.ToString() == (string)button.Tag;
        }

        private void OnRangeChecked(object sender, RoutedEventArgs e)
        {
            // Each Tag must spell a RangeType member exactly, or Enum.Parse throws.
            if (RangeVm != null)
                RangeVm.Range = (RangeType)System.Enum.Parse(typeof(RangeType), (string)((RadioButton)sender).Tag);
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
