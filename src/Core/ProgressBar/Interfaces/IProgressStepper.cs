/*
 * Contract for objects that advance a progress count by one step per call.
 */
namespace RevitPOVPlugIn.Core.ProgressBar.Interfaces
{
    public interface IProgressStepper
    {
        void Step();
    }
}
