/*
 * Two positions for a range list: to the right or at the bottom.
 */
namespace RevitPOVPlugIn.UI.View
{
    public enum RangeListPosition
    {
        Right = 0,
        Bottom = 1
    }
}
