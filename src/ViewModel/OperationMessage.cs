/*
 * Names two operations: creating an opening, and saving status and comment.
 */
namespace RevitPOVPlugIn.ViewModel
{
    public enum OperationMessage
    {
        CreateOpening,
        SaveStatusAndComment
    }
}
