// Replacement for the maker's helper library (Welvidor.RevitAPI.Common), written from the add-in's calls.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Welvidor.RevitAPI.Common
{
    // Inside Welvidor.RevitAPI.* the bare name "Element" is the namespace Welvidor.RevitAPI.Element.
    using DBElement = Autodesk.Revit.DB.Element;

    /// <summary>Elements of a category in a document or a view.</summary>
    public static class ElementIter
    {
        /// <summary>The instances (not types) of the category in the document.</summary>
        public static List<DBElement> ElementInstances(Document doc, BuiltInCategory category)
        {
            return ElementInstances(doc, category, null, false);
        }

        /// <summary>The elements of the category in the document; types too when <paramref name="includeTypes"/>.</summary>
        public static List<DBElement> ElementInstances(Document doc, BuiltInCategory category, bool includeTypes)
        {
            return ElementInstances(doc, category, null, includeTypes);
        }

        /// <summary>
        /// The elements of the category visible in view <paramref name="viewId"/> (the whole
        /// document when the id is null); types too when <paramref name="includeTypes"/>.
        /// </summary>
        public static List<DBElement> ElementInstances(Document doc, BuiltInCategory category, ElementId viewId, bool includeTypes)
        {
            FilteredElementCollector collector = (viewId is null
                ? new FilteredElementCollector(doc)
                : new FilteredElementCollector(doc, viewId)).OfCategory(category);
            return (includeTypes ? collector : collector.WhereElementIsNotElementType()).ToList();
        }
    }

    /// <summary>The current selection as elements.</summary>
    public static class SelectionExtension
    {
        /// <summary>The selected elements of <paramref name="doc"/>, in selection order.</summary>
        public static List<DBElement> SelectionElements(this Selection selection, Document doc)
        {
            return selection.GetElementIds().Select(doc.GetElement).ToList();
        }

        /// <summary>Replaces the selection with <paramref name="elements"/>.</summary>
        public static void SetSelection(this Selection selection, IEnumerable<DBElement> elements)
        {
            selection.SetElementIds(elements.Select(e => e.Id).ToList());
        }
    }
}
