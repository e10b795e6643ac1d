using System;

namespace RevitPOVPlugIn.Core.ProgressBar
{
    /// <summary>
    /// Progress of a long operation: its text, step count and size; a listener sets cancelled to
    /// stop it.
    /// </summary>
    public class CRevProgressEventArgs : EventArgs
    {
        public CRevProgressEventArgs(string message, int maxCount, int step)
        {
            this.message = message;
            this.maxCount = maxCount;
            this.step = step;
        }

        public string message { get; private set; }
        public int maxCount { get; private set; }
        public int step { get; private set; }
        public bool cancelled { get; set; }
    }
}
