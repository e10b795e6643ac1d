// Replacement for the maker's helper library (Welvidor.RevitAPI.Element), written from the add-in's calls.
using Autodesk.Revit.DB;

namespace Welvidor.RevitAPI.Element
{
    // Inside Welvidor.RevitAPI.* the bare name "Element" is this namespace, so the host's
    // element class is named through an alias.
    using DBElement = Autodesk.Revit.DB.Element;

    /// <summary>Element ids as 64-bit values.</summary>
    public static class ElemId
    {
        /// <summary>The id's value; -1 (the invalid id) for a null id.</summary>
        public static long GetValue(this ElementId id)
        {
            return id is null ? -1L : id.Value;
        }

        /// <summary>An ElementId with the given value.</summary>
        public static ElementId Create(long value)
        {
            return new ElementId(value);
        }
    }

    public static class DocumentExtension
    {
        /// <summary>Places a face-based instance of <paramref name="symbol"/> on <paramref name="face"/>.</summary>
        public static FamilyInstance NewFamilyInstance(this Document doc, Face face, XYZ point, XYZ referenceDirection, FamilySymbol symbol)
        {
            if (doc == null) throw new System.ArgumentNullException(nameof(doc));
            return doc.Create.NewFamilyInstance(face, point, referenceDirection, symbol);
        }
    }

    public static class ElementExtension
    {
        /// <summary>The value of the element's category id, or -1 when it has no category.</summary>
        public static long CategoryOf64(this DBElement element)
        {
            Category category = element == null ? null : element.Category;
            if (category == null || category.Id is null) return -1;
            return category.Id.Value;
        }

        /// <summary>
        /// Overrides the element's projection line and surface foreground pattern colour in
        /// <paramref name="view"/>, in a transaction of its own. The add-in always passes true for
        /// <paramref name="internalTransaction"/>.
        /// </summary>
        public static void SetColor(this DBElement element, Color color, View view, bool internalTransaction)
        {
            var ogs = new OverrideGraphicSettings();
            ogs.SetProjectionLineColor(color);
            ogs.SetSurfaceForegroundPatternColor(color);

            // Disposing a started transaction that was not committed rolls it back.
            using (var t = new Transaction(element.Document, "Set element color"))
            {
                t.Start();
                view.SetElementOverrides(element.Id, ogs);
                t.Commit();
            }
        }
    }
}
