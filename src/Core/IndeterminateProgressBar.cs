using System.Windows.Forms;

namespace RevitPOVPlugIn.Core
{
    /// <summary>
    /// Shows an indeterminate progress bar without tracking step values.
    /// </summary>
    public class IndeterminateProgressBar : System.IDisposable
    {
        private BWOProgressBar m_bar;
        private IWin32Window m_owner;

        public IndeterminateProgressBar()
        {
            m_bar = null;
        }

        public void Dispose()
        {
            stop();
        }

        public void start(string headerText, string progressText, bool cancelButtonEnabled)
        {
            // Any bar already shown is closed first, so only one bar exists per instance.
            stop();
            // Uses the main Revit window when no owner was set. setOwner must run before start.
            m_bar = new BWOProgressBar(m_owner ?? ExternalCommandPOVPlugin.RevitMainWindowHandle);
            m_bar.StartIndeterminate(headerText, progressText, cancelButtonEnabled);
        }

        public void stop()
        {
            if (m_bar != null)
            {
                m_bar.Stop();
                m_bar = null;
            }
        }

        public bool isStarted()
        {
            return m_bar != null;
        }

        public void setProgressText(string progressText)
        {
            if (m_bar != null)
                m_bar.Update(progressText);
        }

        /// <summary>
        /// Returns true if the user has canceled (or bar is gone entirely).
        /// Automatically stops the bar when it detects cancellation.
        /// </summary>
        public bool checkIsCanceled()
        {
            // A missing bar counts as cancelled, so polling loops also exit when the bar was never
            // started or is already stopped.
            if (m_bar == null)
                return true;

            // Stopping here means later calls keep returning true through the null check.
            if (m_bar.IsCancel())
            {
                stop();
                return true;
            }

            return false;
        }

        public void setOwner(IWin32Window owner)
        {
            m_owner = owner;
        }
    }
}
