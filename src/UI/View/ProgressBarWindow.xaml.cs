/*
 * Shows a progress bar window whose Process method sets the bar's range and pushes the current
 * count through the window's dispatcher.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Welvidor.WPFAPI.Views.Utils;

namespace RevitPOVPlugIn.UI.View
{
    /// <summary>
    /// Interakční logika pro ProgressBarWindow.xaml
    /// </summary>
    public partial class ProgressBarWindow : WindowBase
    {
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);

        public ProgressBarWindow()
        {
            InitializeComponent();
        }

        public void Process(double count, double max)
        {
            // The window is hidden when the count reaches the maximum, but the bar is still
            // updated afterwards, so Process(10, 10) both hides it and sets the value to 10.
            if (count == max) Hide();
            ProgressBar1.Minimum = 0;
            ProgressBar1.Maximum = max;
            var updatePbDelegate = new UpdateProgressBarDelegate(ProgressBar1.SetValue);
            // Invoking at Background priority lets queued higher-priority dispatcher work, such as
            // rendering, run before the value is set.
            Dispatcher.Invoke(updatePbDelegate,
                DispatcherPriority.Background,
                new object[] {RangeBase.ValueProperty, count});
        }
    }
}
