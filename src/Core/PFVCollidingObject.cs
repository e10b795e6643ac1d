/*
 * Wraps a Revit element with what is needed to display it: its element type, looked up by type id
 * in the element's document; the type and category names; and a 200 by 200 preview image converted
 * to a BitmapSource. All of these values are read once, in the constructor.
 */
namespace RevitPOVPlugIn.Core
{
    class PFVCollidingObject
    {
        public Autodesk.Revit.DB.Element element { get; private set; }
        public Autodesk.Revit.DB.ElementType elementType { get; private set; }

        public string typeName { get; private set; }
        public string categoryName { get; private set; }

        public System.Windows.Media.Imaging.BitmapSource typePreviewImage { get; private set; }


        public PFVCollidingObject(Autodesk.Revit.DB.Element element)
        {
            this.element = element;

            Autodesk.Revit.DB.ElementId typeId = element.GetTypeId();
            Autodesk.Revit.DB.Document doc = element.Document;

            this.elementType = doc.GetElement(typeId) as Autodesk.Revit.DB.ElementType;
            this.typeName = elementType.Name;
            this.categoryName = elementType.Category.Name;

            var size = new System.Drawing.Size(200, 200);

            this.typePreviewImage = Utils.CommonUtil.ConvertToBitmapSource(elementType.GetPreviewImage(size));
        }
    }
}
