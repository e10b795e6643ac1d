/*
 * Drives a BWOProgressBar window either by direct calls or by events from an IRevProgressible. In
 * direct mode, start() opens the window, and step() counts calls and refreshes the window only on
 * each multiple of the step size. On a cancel, step() closes the window and returns false. In
 * event mode, the second constructor subscribes handlers that map started, stepped, ended and
 * reset events onto the same start, step, stop and reset methods, and Dispose removes them again.
 * Updates and steps do nothing once the window is closed.
 */
using System.Windows.Forms;
using RevitPOVPlugIn.Core.ProgressBar.Interfaces;
using RevitPOVPlugIn.Core.ProgressBar;

namespace RevitPOVPlugIn.Core
{
    /// <summary>
    /// Wraps BWOProgressBar and optionally subscribes to a progressible's events.
    /// Throttles step updates so only every Nth step drives the UI.
    /// </summary>
    public class ThreadedProgressBar : System.IDisposable
    {
        private BWOProgressBar m_bar;
        private int m_endValue;
        private int m_currentStep;
        private int m_step;
        private IRevProgressible m_progressible;
        private string m_headerText;
        private IWin32Window m_owner;

        public ThreadedProgressBar()
        {
            m_bar = null;
            m_endValue = 0;
            m_step = 0;
            m_currentStep = 0;
            m_progressible = null;
            m_headerText = null;
        }

        /// <summary>
        /// The header is kept because onStart has no header in its event arguments and reuses this
        /// one.
        /// </summary>
        public ThreadedProgressBar(IRevProgressible progressible, string header)
        {
            if (string.IsNullOrEmpty(header))
                throw new System.ArgumentException("Header can't be null or empty.", "header");

            m_bar = null;
            m_endValue = 0;
            m_step = 1;
            m_currentStep = 0;
            m_progressible = progressible;
            m_headerText = header;

            progressible.progressStarted += new System.EventHandler<CRevProgressEventArgs>(onStart);
            progressible.progressStepped += new System.EventHandler<CRevProgressEventArgs>(onProgress);
            progressible.progressEnded += new System.EventHandler<CRevProgressEventArgs>(onEnd);
            progressible.progressReset += new System.EventHandler<CRevProgressEventArgs>(onReset);
        }

        public void Dispose()
        {
            stop();

            if (m_progressible != null)
            {
                // Removing a freshly created delegate works because delegates compare equal by
                // target and method.
                m_progressible.progressStarted -= new System.EventHandler<CRevProgressEventArgs>(onStart);
                m_progressible.progressStepped -= new System.EventHandler<CRevProgressEventArgs>(onProgress);
                m_progressible.progressEnded -= new System.EventHandler<CRevProgressEventArgs>(onEnd);
                m_progressible.progressReset -= new System.EventHandler<CRevProgressEventArgs>(onReset);
            }
        }

        public void start(
          int startValue,
          int endValue,
          int step,
          string headerText,
          string progressText,
          bool cancelButtonEnabled)
        {
            // Any earlier window is closed first, so repeated starts never leave two windows open.
            stop();

            m_endValue = endValue;
            m_step = step;
            // The counter restarts at zero whatever startValue is, while the window's position
            // starts at startValue.
            m_currentStep = 0;

            // Without an owner set, the Revit main window handle owns the window.
            m_bar = new BWOProgressBar(m_owner ?? ExternalCommandPOVPlugin.RevitMainWindowHandle);
            m_bar.Start(headerText, progressText, startValue, endValue, startValue, cancelButtonEnabled);
        }

        public void stop()
        {
            if (m_bar != null)
            {
                m_bar.Stop();
                m_bar = null;
            }
        }

        public void reset(int startValue, int endValue, int step, string progressText)
        {
            if (m_bar != null)
            {
                m_bar.Update(startValue, endValue, startValue, progressText);
                // Unlike start, the counter is set to startValue here; with no window open the
                // call changes nothing.
                m_currentStep = startValue;
                m_endValue = endValue;
                m_step = step;
            }
        }

        /// <summary>
        /// Advances the counter by one and refreshes the bar when a step boundary passed.
        /// Returns false if the user canceled.
        /// </summary>
        public bool step(string progressText)
        {
            if (m_bar == null)
                return true;

            m_currentStep++;
            // Throttles updates: with step 5 the window refreshes at counts 5, 10 and 15, and
            // cancel is only checked at those counts too.
            if ((m_currentStep % m_step) == 0)
            {
                if (progressText != null)
                    m_bar.Update(m_currentStep, progressText);
                else
                    m_bar.Update(m_currentStep);

                if (m_bar == null)
                    return true;

                if (m_bar.IsCancel())
                {
                    stop();
                    return false;
                }
            }
            return true;
        }

        public bool step()
        {
            return step(null);
        }

        private bool isStarted()
        {
            return m_bar != null;
        }

        /// <summary>
        /// A closed window counts as final, so callers treat a canceled or stopped bar as finished.
        /// </summary>
        public bool isFinalStep()
        {
            return m_currentStep >= m_endValue || m_bar == null;
        }

        public void setProgressText(string progressText)
        {
            if (m_bar != null)
                m_bar.Update(progressText);
        }

        public void setOwner(IWin32Window owner)
        {
            m_owner = owner;
        }

        private void onEnd(object sender, CRevProgressEventArgs pArgs)
        {
            stop();
        }

        private void onProgress(object sender, CRevProgressEventArgs pArgs)
        {
            bool ret = true;

            if (string.IsNullOrEmpty(pArgs.message))
                ret = step();
            else
                ret = step(pArgs.message);

            // A cancel is passed back to the raiser through the event arguments; otherwise the
            // window closes by itself once the counter reaches the end value.
            if (!ret)
            {
                pArgs.cancelled = true;
            }
            else if (isFinalStep())
            {
                stop();
            }
        }

        private void onStart(object sender, CRevProgressEventArgs pArgs)
        {
            // Cancel is always enabled for event-driven bars, and the range runs from zero to the
            // event's maxCount.
            start(0, pArgs.maxCount, pArgs.step, m_headerText, pArgs.message, true);
        }

        private void onReset(object sender, CRevProgressEventArgs pArgs)
        {
            reset(0, pArgs.maxCount, pArgs.step, pArgs.message);
        }
    }
}
