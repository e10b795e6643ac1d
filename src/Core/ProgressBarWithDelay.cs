/*
 * Postpones showing a ThreadedProgressBar until enough time has passed, and skips it entirely if
 * the work is nearly done by then. start() validates and records the range, texts and limits and
 * restarts the timer. Each step() advances the current value, then checkDelay() decides whether to
 * create the bar; once the bar exists, the step is forwarded to it and its cancel result is
 * returned, and until then every step returns true. start() must come before step() or stop(),
 * which otherwise throw; stop() closes the window but leaves the counter usable, while reset() and
 * Dispose() also end the in-progress state.
 */
using System;
using System.Windows.Forms;
using RevitPOVPlugIn.Core.ProgressBar.Interfaces;
using RevitPOVPlugIn.Core.ProgressBar;

namespace RevitPOVPlugIn.Core
{
    /// <summary>
    /// Shows a progress bar only after a configurable delay, and not at all once
    /// enough of the total work is already complete, so quick operations never flash the bar.
    /// </summary>
    public class ProgressBarWithDelay : IProgressStepper, System.IDisposable
    {
        protected ThreadedProgressBar m_progressBar = null;
        protected int m_delay = 0;
        protected int m_completenessThreshold = 0;
        protected int m_startValue = 0;
        protected int m_endValue = 0;
        protected int m_currentValue = 0;
        protected string m_headerText = string.Empty;
        protected string m_progressText = string.Empty;
        protected bool m_allowCancel = false;
        protected bool m_inProgress = false;
        protected DateTime m_startTime = DateTime.Now;
        protected IWin32Window m_owner;

        public ProgressBarWithDelay() { }

        public void Dispose()
        {
            reset();
        }

        public void start(int startValue, int endValue, string headerText, string progressText, bool allowCancel)
        {
            // Zero delay and zero threshold disable both checks, so the bar appears on the first
            // step.
            start(startValue, endValue, headerText, progressText, allowCancel, 0, 0);
        }

        public void start(
          int startValue,
          int endValue,
          string headerText,
          string progressText,
          bool allowCancel,
          int delay,
          int completenessThreshold)
        {
            if (startValue < 0)
                throw new ArgumentException("startValue is invalid.");

            if (endValue < 0)
                throw new ArgumentException("endValue is invalid.");

            if (startValue > endValue)
                throw new ArgumentException("endValue is invalid.");

            if (delay < 0)
                throw new ArgumentException("delay is invalid.");

            if (completenessThreshold < 0 || completenessThreshold > 100)
                throw new ArgumentException("completenessThreshold is invalid.");

            // Stops and drops the current bar and marks the bar as not in progress, so a restart
            // gets fresh timing and may delay again.
            reset();

            m_startValue = startValue;
            m_endValue = endValue;
            m_headerText = string.IsNullOrEmpty(headerText) ? string.Empty : headerText;
            m_progressText = string.IsNullOrEmpty(progressText) ? string.Empty : progressText;
            m_allowCancel = allowCancel;
            m_delay = delay;
            m_completenessThreshold = completenessThreshold;
            m_startTime = DateTime.Now;
            m_currentValue = m_startValue;
            // step, stop and checkDelay throw InvalidOperationException until this flag is set.
            m_inProgress = true;
        }

        public bool step()
        {
            if (!m_inProgress)
                throw new InvalidOperationException("init must be called before step");

            m_currentValue++;
            // The delay check runs after the increment, so completeness already includes this
            // step; if the bar is created here, this same call forwards the step to it.
            checkDelay();

            if (m_progressBar == null)
                return true;

            return m_progressBar.step();
        }

        public bool step(string text)
        {
            if (!m_inProgress)
                throw new InvalidOperationException("init must be called before step");

            m_currentValue++;
            checkDelay();

            if (m_progressBar == null)
                return true;

            return m_progressBar.step(text);
        }

        public virtual void Step()
        {
            step();
        }

        /// <summary>
        /// Closes the bar but keeps m_inProgress and the bar reference, so later steps still count
        /// values and checkDelay does not create a new bar.
        /// </summary>
        public void stop()
        {
            if (!m_inProgress)
                throw new InvalidOperationException("init must be called before stop");

            if (m_progressBar != null)
                m_progressBar.stop();
        }

        /// <summary>
        /// Takes effect only for a bar created after this call, since the owner is applied in
        /// checkDelay.
        /// </summary>
        public void setOwner(IWin32Window owner)
        {
            m_owner = owner;
        }

        protected void reset()
        {
            if (m_progressBar != null)
            {
                m_progressBar.stop();
                m_progressBar = null;
            }

            m_inProgress = false;
        }

        /// <summary>
        /// Creates the underlying ThreadedProgressBar once the delay has passed, unless the
        /// completeness threshold has already been reached. Called after each step.
        /// </summary>
        protected void checkDelay()
        {
            if (!m_inProgress)
                throw new InvalidOperationException("init must be called before checkDelay");

            if (m_progressBar != null)
                return;

            // Example: threshold 90 with 95 of 100 values done means the bar is never shown, even
            // if the delay has passed.
            if (m_completenessThreshold != 0 && completeness() >= m_completenessThreshold)
                return;

            // The delay is compared against elapsed seconds since start().
            if (m_delay != 0 && (DateTime.Now - m_startTime).TotalSeconds < m_delay)
                return;

            m_progressBar = new ThreadedProgressBar();

            if (m_owner != null)
                m_progressBar.setOwner(m_owner);

            // A bar created late covers only the remaining work. Example: range 10..100 with the
            // bar appearing at 30 gives a bar over 10..80.
            m_progressBar.start(m_startValue, m_startValue + m_endValue - m_currentValue, 1,
                m_headerText, m_progressText, m_allowCancel);
        }

        /// <summary>
        /// Returns the share of the range done as a truncated whole percentage. Example: range
        /// 10..110 at value 60 gives 50; values at or past the end clamp to 100.
        /// </summary>
        protected int completeness()
        {
            if (m_currentValue <= m_startValue)
                return 0;

            if (m_currentValue >= m_endValue)
                return 100;

            return (int)((double)(m_currentValue - m_startValue) / (double)(m_endValue - m_startValue) * 100.0);
        }
    }
}
