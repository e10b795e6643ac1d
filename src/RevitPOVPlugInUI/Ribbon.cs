/*
 * Registers the builders work openings panel in Revit's ribbon and handles the add-in's startup
 * and shutdown. OnStartup first starts tracing if it is enabled. It then picks the UI culture from
 * the saved language and falls back to English when no satellite resource assembly exists for it.
 * Last, it builds the panel, whose buttons point by class name at commands in RevitPOVPlugIn.dll
 * in the add-in folder. OnShutdown closes tracing under the same setting that opened it. GDI+
 * bitmaps from the resources are turned into WPF bitmap sources for the button images.
 */
using System;
using System.IO;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autodesk.Revit;
using System.Windows.Interop;
using System.Reflection;
using System.Globalization;
using System.Text;
using MessageBox = System.Windows.Forms.MessageBox;

namespace RevitPOVPlugInUI
{
	[TransactionAttribute(TransactionMode.Manual)]
	[RegenerationAttribute(RegenerationOption.Manual)]
	[Journaling(JournalingMode.UsingCommandData)]

	public class Ribbon : IExternalApplication
	{
		/// <summary>
		/// Both paths are resolved once, from the loaded assembly, and are shared by the culture
		/// check and by every button definition.
		/// </summary>
		private static string m_addInPath = typeof(Ribbon).Assembly.Location;
		private static string m_addInFolderPath = Path.GetDirectoryName(m_addInPath);

		public Result OnStartup(UIControlledApplication application)
		{
			try
			{
				// The Tracing setting is checked again on shutdown so that Close pairs with this
				// Init.
				if (RevitPOVPlugIn.CPovSettings.Tracing > 0)
				{
					RevitPOVPlugIn.BWOTrace.Init();
				}
				
				try
				{
					//Get culture info from settings
					string culture = RevitPOVPlugIn.POVPlugInSettings.Default.readLanguage();
					// For a saved culture of "de" this looks for <add-in folder>\de\<assembly
					// name>.resources.dll; if that file is absent, the culture becomes "en".
					string cultureResFile = m_addInFolderPath + "\\" + culture + "\\" +
						this.GetType().Assembly.GetName().Name + ".resources.dll";
					//Check if the speciefied culture exists
					if (!File.Exists(cultureResFile))
						culture = "en";
					//Set culture info to the program
					CultureInfo cultureInfo = new CultureInfo(culture);
					// This is set before the ribbon is built, because every button label and
					// tooltip is read from Resources in this culture.
					RevitPOVPlugIn.Resources.Culture = cultureInfo;

					// code page file writing support
					Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
				}
				catch (Exception)
				{
					//Inform the user that this plugin could not be started!
					MessageBox.Show(RevitPOVPlugIn.Resources.POVPlugin_019, RevitPOVPlugIn.Resources.POVPlugin_020, System.Windows.Forms.MessageBoxButtons.OK);
					// Startup still reports success here, but the ribbon panel is never created,
					// so the add-in loads without buttons.
					return Result.Succeeded;
				}


				// Any exception while the panel is built is caught by the outer handler, which
				// shows two messages and reports Failed to Revit.
				CreateRibbonPOVPanel(application);
				return Result.Succeeded;

			}
			catch (Exception ex)
			{
				MessageBox.Show("Not Loading BelviLix builders work openings", "BelviLix builders work openings", System.Windows.Forms.MessageBoxButtons.OK);
				MessageBox.Show(ex.Message);
				return Result.Failed;
			}

		}

		public Result OnShutdown(UIControlledApplication application)
		{
			if (RevitPOVPlugIn.CPovSettings.Tracing > 0)
			{
				RevitPOVPlugIn.BWOTrace.Close();
			}
			return Result.Succeeded;
		}

		//Convert images to Bitmapsource, because imagesource property of revit's PUshbutton supports bitmapsource format
		internal static System.Windows.Media.Imaging.BitmapSource ConvertToBitmapSource(System.Drawing.Bitmap gdiPlusBitmap)
		{
			//Convert the GDI+ Bitmap to a BitmapSource that can
			//be display in a WPF Control.
			IntPtr hBitmap = gdiPlusBitmap.GetHbitmap();
			try
			{
				return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
					hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty,
					System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
			}
			finally
			{
				// The bitmap source holds its own copy, so the GDI bitmap is released here.
				DeleteObject(hBitmap);
			}
		}

		[System.Runtime.InteropServices.DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);

		/// <summary>
		/// Builds the panel in order: three small stacked buttons (settings, about, help), a
		/// separator, and a split button that holds the two report commands.
		/// </summary>
		void CreateRibbonPOVPanel(UIControlledApplication application)
		{
			RibbonPanel voidRibbonPanel = application.CreateRibbonPanel(RevitPOVPlugIn.Resources.POVPlugin_025);

			// Each button names its command class by its full name in RevitPOVPlugIn.dll. A class
			// name that does not match would only fail when the button is clicked.
			PushButtonData settingsButtonData = new PushButtonData("Settings", RevitPOVPlugIn.Resources.POVPlugin_026, Path.Combine(m_addInFolderPath, "RevitPOVPlugIn.dll"), "RevitPOVPlugIn.POVPlugInChangeLang");
			PushButtonData aboutButtonData = new PushButtonData("About", RevitPOVPlugIn.Resources.POVPlugin_027, Path.Combine(m_addInFolderPath, "RevitPOVPlugIn.dll"), "RevitPOVPlugIn.POVPlugInAbout");
			PushButtonData helpButtonData = new PushButtonData("Help", RevitPOVPlugIn.Resources.POVPlugin_074, Path.Combine(m_addInFolderPath, "RevitPOVPlugIn.dll"), "RevitPOVPlugIn.POVPlugInHelp");

			settingsButtonData.ToolTip = RevitPOVPlugIn.Resources.POVPlugin_028;
			aboutButtonData.ToolTip = RevitPOVPlugIn.Resources.POVPlugin_029;
			helpButtonData.ToolTip = RevitPOVPlugIn.Resources.POVPlugin_075;

			// The returned items come in the order they were passed, so indexes 0, 1 and 2 are
			// settings, about and help.
			var group = voidRibbonPanel.AddStackedItems(settingsButtonData, aboutButtonData, helpButtonData);
			
			((PushButton)group[0]).Image = ConvertToBitmapSource(RevitPOVPlugIn.Properties.ResourcesImages.settings16x16);
			((PushButton)group[1]).Image = ConvertToBitmapSource(RevitPOVPlugIn.Properties.ResourcesImages.About16x16);
			((PushButton)group[2]).Image = ConvertToBitmapSource(RevitPOVPlugIn.Properties.ResourcesImages.help16x16);
			
			voidRibbonPanel.AddSeparator();

			PushButtonData voidsButtonData = new PushButtonData("Void", RevitPOVPlugIn.Resources.POVPlugin_031, Path.Combine(m_addInFolderPath, "RevitPOVPlugIn.dll"), "RevitPOVPlugIn.ExternalCommandPOVPlugin");
			// Revit shows LargeImage when the button is at full size and Image at small size, so
			// both sizes are supplied.
			voidsButtonData.LargeImage = ConvertToBitmapSource(RevitPOVPlugIn.Properties.ResourcesImages.voids_report_32);
			voidsButtonData.Image = ConvertToBitmapSource(RevitPOVPlugIn.Properties.ResourcesImages.voids_report_16);
			voidsButtonData.ToolTip = RevitPOVPlugIn.Resources.POVPlugin_032;
			voidsButtonData.ToolTipImage = ConvertToBitmapSource(RevitPOVPlugIn.Properties.ResourcesImages.POVTooltip);
			voidsButtonData.LongDescription = RevitPOVPlugIn.Resources.POVPlugin_033;
			

			PushButtonData xsrButtonData= new PushButtonData(".xsr", RevitPOVPlugIn.Resources.POVPlugin_080, Path.Combine(m_addInFolderPath, "RevitPOVPlugIn.dll"), "RevitPOVPlugIn.POVPlugInXsr");
			xsrButtonData.LargeImage = ConvertToBitmapSource(RevitPOVPlugIn.Properties.ResourcesImages.xsr_report_32);
			xsrButtonData.Image = ConvertToBitmapSource(RevitPOVPlugIn.Properties.ResourcesImages.xsr_report_16);
			xsrButtonData.ToolTip = RevitPOVPlugIn.Resources.POVPlugin_089;
			xsrButtonData.ToolTipImage = ConvertToBitmapSource(RevitPOVPlugIn.Properties.ResourcesImages.POVTooltip);
			xsrButtonData.LongDescription = RevitPOVPlugIn.Resources.POVPlugin_088;

			SplitButtonData splitButtonData = new SplitButtonData("Void", RevitPOVPlugIn.Resources.POVPlugin_031);
			SplitButton splitButton = voidRibbonPanel.AddItem(splitButtonData) as SplitButton;
			
			
			// The two report buttons are added in this order, so the voids report comes first in
			// the split button's list.
			splitButton.AddPushButton(voidsButtonData);
			splitButton.AddPushButton(xsrButtonData);
		}

	}
}
