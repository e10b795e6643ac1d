/*
 * Windows Forms progress bar that passes the configured language as its culture to the base bar
 * and takes its cancel button caption from the plug-in resources, for use outside commands.
 */
using RevitPOVPlugIn.Core.ProgressBar;
using System.Windows.Forms;

namespace RevitPOVPlugIn.Core
{
    /// <summary>
    /// 汎用プログレスバー(ICommandとして使わない)
    /// </summary>
    /// 
    public class BWOProgressBar : ProgressBar.ProgressBar
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parentWnd"></param>
        public BWOProgressBar(IWin32Window parentWnd) : base(parentWnd, new System.Globalization.CultureInfo(POVPlugInSettings.Default.readLanguage())) 
        {
            CancelButtonText = Resources.POVPlugin_012;
        }
    }
}
