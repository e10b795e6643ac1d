// Replacement for the maker's helper library (Welvidor.RevitAPI.Common), written from the add-in's calls.
using System;
using System.Collections.Generic;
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
        /// document when the id is null or invalid); types too when <paramref name="includeTypes"/>.
        /// </summary>
        public static List<DBElement> ElementInstances(Document doc, BuiltInCategory category, ElementId viewId, bool includeTypes)
        {
            if (doc == null) throw new ArgumentNullException(nameof(doc));
            bool inView = !(viewId is null) && viewId.Value != ElementId.InvalidElementId.Value;
            FilteredElementCollector collector = inView
                ? new FilteredElementCollector(doc, viewId)
                : new FilteredElementCollector(doc);
            collector = collector.OfCategory(category);
            if (!includeTypes) collector = collector.WhereElementIsNotElementType();
            var result = new List<DBElement>();
            foreach (DBElement e in collector)
            {
                if (e != null) result.Add(e);
            }
            return result;
        }
    }

    /// <summary>The current selection as elements.</summary>
    public static class SelectionExtension
    {
        /// <summary>The selected elements found in <paramref name="doc"/>, in selection order.</summary>
        public static List<DBElement> SelectionElements(this Selection selection, Document doc)
        {
            if (selection == null) throw new ArgumentNullException(nameof(selection));
            if (doc == null) throw new ArgumentNullException(nameof(doc));
            var result = new List<DBElement>();
            ICollection<ElementId> ids = selection.GetElementIds();
            if (ids == null) return result;
            foreach (ElementId id in ids)
            {
                if (id is null) continue;
                DBElement e = doc.GetElement(id);
                if (e != null) result.Add(e);
            }
            return result;
        }

        /// <summary>Replaces the selection with <paramref name="elements"/> (none when null).</summary>
        public static void SetSelection(this Selection selection, IEnumerable<DBElement> elements)
        {
            if (selection == null) throw new ArgumentNullException(nameof(selection));
            var ids = new List<ElementId>();
            var seen = new HashSet<long>();
            if (elements != null)
            {
                foreach (DBElement e in elements)
                {
                    if (e == null || e.Id is null) continue;
                    if (seen.Add(e.Id.Value)) ids.Add(e.Id);
                }
            }
            selection.SetElementIds(ids);
        }
    }
}
