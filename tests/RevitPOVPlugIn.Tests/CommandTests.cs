using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace RevitPOVPlugIn.Tests
{
	public class AboutAndHelpTests
	{
		private static ExternalCommandData CommandData()
		{
			var app = new Application();
			var doc = new Document("Building", null, app);
			return new ExternalCommandData(new UIApplication(app) { ActiveUIDocument = new UIDocument(doc) });
		}

		[Fact]
		public void AboutShowsNameAndVersion()
		{
			Support.InstallSettings();
			string message = null;
			Result result = Result.Failed;
			var seen = Support.AnswerDialogs(() => result = new POVPlugInAbout().Execute(CommandData(), ref message, new ElementSet()));
			Assert.Equal(Result.Succeeded, result);
			Assert.Contains(CPovSettings.PFVAssemblyVersion, seen.Single());
		}
	}
}
