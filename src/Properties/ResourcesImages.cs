using System.Drawing;

namespace RevitPOVPlugIn.Properties
{
	/// <summary>
	/// The ribbon's button images: blank placeholders of the sizes the ribbon shows.
	/// </summary>
	internal static class ResourcesImages
	{
		internal static Bitmap settings16x16 { get { return new Bitmap(16, 16); } }
		internal static Bitmap About16x16 { get { return new Bitmap(16, 16); } }
		internal static Bitmap help16x16 { get { return new Bitmap(16, 16); } }
		internal static Bitmap voids_report_16 { get { return new Bitmap(16, 16); } }
		internal static Bitmap voids_report_32 { get { return new Bitmap(32, 32); } }
		internal static Bitmap xsr_report_16 { get { return new Bitmap(16, 16); } }
		internal static Bitmap xsr_report_32 { get { return new Bitmap(32, 32); } }
		internal static Bitmap POVTooltip { get { return new Bitmap(64, 64); } }
	}
}
