// Stand-in for the CAD host's API (Autodesk.Revit.DB collectors and filters): plain, in-memory; not the host itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class ElementFilter
    {
        internal abstract bool Matches(Element e);
    }

    public class ElementClassFilter : ElementFilter
    {
        readonly Type type;
        public ElementClassFilter(Type type)
        {
            if (type == null || !typeof(Element).IsAssignableFrom(type)) throw new Exceptions.ArgumentException("The type must be an Element type.");
            this.type = type;
        }
        internal override bool Matches(Element e) => type.IsInstanceOfType(e);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        readonly ElementId categoryId;
        public ElementCategoryFilter(BuiltInCategory category) { categoryId = new ElementId(category); }
        internal override bool Matches(Element e) => e.Category != null && e.Category.Id == categoryId;
    }

    public class ElementMulticategoryFilter : ElementFilter
    {
        readonly HashSet<long> ids;
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) { ids = new HashSet<long>(categories.Select(c => (long)c)); }
        internal override bool Matches(Element e) => e.Category != null && ids.Contains(e.Category.Id.Value);
    }

    public class FamilyInstanceFilter : ElementFilter
    {
        readonly ElementId symbolId;
        public FamilyInstanceFilter(Document document, ElementId familySymbolId)
        {
            if (!(document.GetElement(familySymbolId) is FamilySymbol)) throw new Exceptions.ArgumentException("The id is not the id of a family symbol.");
            symbolId = familySymbolId;
        }
        internal override bool Matches(Element e) => e is FamilyInstance fi && fi.GetTypeId() == symbolId;
    }

    /// <summary>Elements whose bounding box overlaps the outline (boxes touching count).</summary>
    public class BoundingBoxIntersectsFilter : ElementFilter
    {
        readonly Outline outline;
        public BoundingBoxIntersectsFilter(Outline outline)
        {
            if (outline == null || outline.IsEmpty) throw new Exceptions.ArgumentException("The outline is empty.");
            this.outline = outline;
        }
        internal override bool Matches(Element e)
        {
            var bb = e.get_BoundingBox(null);
            return bb != null && outline.Intersects(new Outline(bb.Min, bb.Max));
        }
    }

    /// <summary>
    /// Filters narrow the collector itself (each call returns this); it is read when enumerated.
    /// With a view id only elements visible in that view pass (View.IsElementVisible).
    /// </summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        readonly Document doc;
        readonly View view;
        readonly List<Func<Element, bool>> filters = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document)
        {
            doc = document ?? throw new Exceptions.ArgumentNullException("document");
        }
        public FilteredElementCollector(Document document, ElementId viewId) : this(document)
        {
            view = document.GetElement(viewId) as View ?? throw new Exceptions.ArgumentException("The id is not the id of a view of the document.");
        }

        public FilteredElementCollector WherePasses(ElementFilter filter) { filters.Add((filter ?? throw new Exceptions.ArgumentNullException("filter")).Matches); return this; }
        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));
        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));
        public FilteredElementCollector WhereElementIsNotElementType() { filters.Add(e => !(e is ElementType)); return this; }

        /// <summary>
        /// With no filter applied, this stub yields every element that is not deleted (and, given a
        /// view, visible in it). Revit instead throws an InvalidOperationException when a collector
        /// is enumerated or read with ToElements before any filter is applied.
        /// </summary>
        IEnumerable<Element> Items() => doc.Elements.Where(e =>
            (view == null || view.IsElementVisible(e)) && filters.All(f => f(e))).ToList();

        public IList<Element> ToElements() => Items().ToList();
        public IEnumerator<Element> GetEnumerator() => Items().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
