// Replacement for the maker's helper library (try_UI_model_view.Models), written from the add-in's calls.
using Autodesk.Revit.DB;

namespace try_UI_model_view.Models
{
    public static class ElementIterGeneric
    {
        /// <summary>The element of <paramref name="doc"/> with id <paramref name="id"/> as a <typeparamref name="T"/>, or null.</summary>
        public static T FetchElement<T>(Document doc, long id) where T : Element
        {
            if (doc == null) return null;
            return doc.GetElement(new ElementId(id)) as T;
        }
    }
}
