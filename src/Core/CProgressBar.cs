/*
 * Reduces a stream of single-value increments to coarse steps for a delayed progress bar. The
 * constructor checks the range, counts how many steps of stepSize fit in it and, only when there
 * is more than one, starts a ProgressBarWithDelay over 0..numSteps. Each step() call then advances
 * the current value by one and forwards one step to that bar for each completed step not yet
 * shown, returning false on cancel. Dispose stops the bar; without a bar, step() does nothing and
 * reports true.
 */
using System;
using RevitPOVPlugIn;

namespace RevitPOVPlugIn.Core
{
    /// <summary>
    /// Lightweight progress bar wrapper that delegates to ProgressBarWithDelay.
    /// Accumulates step() calls and notifies the underlying bar only when a
    /// full step of stepSize values completes (so the UI updates at reasonable intervals).
    /// </summary>
    public class CProgressBar : IDisposable
    {
        protected ProgressBarWithDelay m_progress = null;
        protected string m_progressText = string.Empty;
        protected int m_startValue = 0;
        protected int m_endValue = 0;
        protected int m_currentValue = 0;
        protected int m_stepSize = 0;
        protected int m_numSteps = 0;
        protected int m_numStepsDone = 0;
        protected int m_numStepsShown = 0;

        public CProgressBar(
          int startValue,
          int endValue,
          int stepSize,
          string headerText,
          string progressText,
          bool allowCancel,
          int delay,
          int completenessThreshold)
        {
            isCanceled = false;

            if (startValue < 0)
                throw new ArgumentException("startValue is invalid");

            if (endValue < 0)
                throw new ArgumentException("endValue is invalid");

            if (startValue > endValue)
                throw new ArgumentException("start/endValue are invalid");

            if (stepSize <= 0)
                throw new ArgumentException("stepSize is invalid");

            if (delay < 0)
                throw new ArgumentException("delay is invalid");

            if (completenessThreshold < 0 || completenessThreshold > 100)
                throw new ArgumentException("completenessThreshold is invalid.");

            if (progressText != null)
                m_progressText = progressText;

            m_startValue = startValue;
            m_endValue = endValue;
            m_currentValue = startValue;
            m_stepSize = stepSize;
            int range = endValue - startValue;
            // Rounds up so a partial last step still counts. Example: start 0, end 10 and stepSize
            // 3 give range 10, which is 3 full steps plus 1 for the remainder of 1, so 4 steps.
            m_numSteps = range / stepSize + ((range % stepSize != 0) ? 1 : 0);
            m_numStepsDone = 0;
            m_numStepsShown = 0;

            // With zero or one step no bar is created at all, so short ranges never open a window.
            if (m_numSteps > 1)
            {
                m_progress = new ProgressBarWithDelay();
                m_progress.start(0, m_numSteps, headerText, progressText, allowCancel, delay, completenessThreshold);
            }
        }

        public void Dispose()
        {
            if (m_progress != null)
            {
                m_progress.stop();
                m_progress = null;
            }
        }

        /// <summary>
        /// Meant to be called once per value; it returns false only when the underlying bar reports
        /// a cancel.
        /// </summary>
        public bool step(bool addStats)
        {
            if (m_progress == null)
                return true;

            m_currentValue++;
            // Steps are counted from the start value. Example: start 0 and stepSize 3 complete a
            // step at values 3, 6 and 9.
            m_numStepsDone = (m_currentValue - m_startValue) / m_stepSize;

            if (m_numStepsDone > m_numStepsShown)
            {
                string text = m_progressText;
                if (addStats)
                    text = string.Format(m_progressText, (" " + m_currentValue.ToString()) + " / " + m_endValue.ToString());

                // Stops early and reports false if the user canceled.
                while (m_numStepsDone > m_numStepsShown)
                {
                    if (!m_progress.step(text))
                        return false;

                    m_numStepsShown++;
                }
            }
            return true;
        }

        public bool isCanceled { get; set; }
    }
}
