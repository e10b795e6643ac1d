/*
 * Advances a CProgressBar by one step when disposed, so wrapping a unit of work in a using block
 * counts it once the block ends, and marks the bar as cancelled when that step reports a cancel.
 */
using System;

namespace RevitPOVPlugIn.Core
{
    //Making progress unit
    //<< Example >>
    //using (new CProgressBarStep(progressForm)) {}

    internal class CProgressBarStep : IDisposable
    {
        protected CProgressBar m_progress = null;
        protected bool m_addStats = false;

        public CProgressBarStep(CProgressBar progress)
        {
            m_progress = progress;
            m_addStats = false;
        }

        public CProgressBarStep(CProgressBar progress, bool addStats)
        {
            m_progress = progress;
            m_addStats = addStats;
        }
        public void Dispose()
        {
            //Execute the next process
            if (m_progress != null && !m_progress.step(m_addStats))
            {
                //Cancel accepted
                m_progress.isCanceled = true;
            }
        }
    }
}
