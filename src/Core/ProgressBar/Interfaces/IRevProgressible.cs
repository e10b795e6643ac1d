/*
 * Declares four progress events (started, stepped, ended, reset), each passing
 * CRevProgressEventArgs to subscribers.
 */
using System;

namespace RevitPOVPlugIn.Core.ProgressBar.Interfaces
{
    public interface IRevProgressible
    {
        /// <summary>
        /// Step notifications come from this event, separate from the start, end and reset events.
        /// </summary>
        event EventHandler<CRevProgressEventArgs> progressStepped;
        event EventHandler<CRevProgressEventArgs> progressEnded;
        event EventHandler<CRevProgressEventArgs> progressStarted;
        event EventHandler<CRevProgressEventArgs> progressReset;
    }
}
