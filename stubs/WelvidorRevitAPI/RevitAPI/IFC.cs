// Replacement for the maker's helper library (Welvidor.RevitAPI.IFC), written from the add-in's calls.
using Autodesk.Revit.DB;

namespace Welvidor.RevitAPI.IFC
{
    // Inside Welvidor.RevitAPI.* the bare name "Element" is the namespace Welvidor.RevitAPI.Element.
    using DBElement = Autodesk.Revit.DB.Element;

    public static class IfcExtension
    {
        /// <summary>
        /// The element's IFC GUID: the built-in IFC_GUID parameter; null when it does not hold a
        /// non-empty string.
        /// </summary>
        public static string IfcGUID(this DBElement element)
        {
            string guid = StringOf(element.get_Parameter(BuiltInParameter.IFC_GUID));
            return string.IsNullOrEmpty(guid) ? null : guid;
        }

        private static string StringOf(Parameter parameter)
        {
            if (parameter == null || parameter.StorageType != StorageType.String) return null;
            string value = parameter.AsString();
            return value == null ? null : value.Trim();
        }
    }
}
