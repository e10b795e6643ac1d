/*
 * Pairs a settable text field with a button caption and an ICommand, all settable.
 */
using System.Windows.Input;

namespace RevitPOVPlugIn.ViewModels
{
    public interface IRevEditAndButtonVM
    {
        string ButtonText { get; set; }
        string TextField { get; set; }
        ICommand ButtonCommand { get; set; }

    }
}
