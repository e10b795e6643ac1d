using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RevitPOVPlugIn.Core;

internal class RevitElementGeomatery(Element element, bool isSymbolGeometry, Transform transform)
{
    private List<Solid> m_solids;
    private Element m_element = element;

    private bool m_isSymbolGeometry = isSymbolGeometry;

    private Transform m_transform = transform;

    //! Returns a list of solids that belong to the element.
    public List<Solid> solids
    {
        // Each read rebuilds the list and queries the element's geometry again, so callers should
        // keep the result rather than read this property repeatedly.
        get
        {
            m_solids = new List<Solid>();
            getElementSolids();
            return m_solids;
        }
    }

    public bool getElementSolids()
    {
        // Check for valid element.
        if (m_element == null)
        {
            return false;
        }

        // Get element geometry. Element must be valid.
        var options = new Options
        {
            ComputeReferences = true,
            IncludeNonVisibleObjects = false,
            DetailLevel = ViewDetailLevel.Fine
        };

        var geometryElement = m_element.get_Geometry(options);

        return fetchGeometries(geometryElement);
    }

    private bool fetchGeometries(GeometryElement gElem)
    {
        // Check for valid geometry object.
        if (gElem == null)
        {
            return false;
        }

        // Iterate through nested geometry objects.
        foreach (var gObject in gElem)
        {
            // Each top-level object goes to the GeometryObject overload, which keeps only solids.
            // Nested instances are expanded in the pass below.
            fetchGeometries(gObject);
        }

        // Check of gElem is instance of element geometry.
        if (gElem.IsElementGeometry)
        {
            // Iteratate through geometry instances.
            foreach (var gObject in gElem)
            {
                var gInstance = gObject as GeometryInstance;

                if (gInstance != null)
                {
                    // Symbol geometry stays in the family's own coordinates. Instance geometry is
                    // already placed in the model and is then moved again by m_transform.
                    var gInstanceElem = m_isSymbolGeometry ? gInstance.GetSymbolGeometry() : gInstance.GetInstanceGeometry().GetTransformed(m_transform);

                    fetchGeometries(gInstanceElem);
                }
            }
        }

        return true;
    }

    private void fetchGeometries(GeometryObject gObject)
    {
        //Get a solid from geometry, check its faces
        if (gObject is Solid solid)
        {
            // Solids with no faces are skipped, so only solids with surfaces reach the list.
            if (!solid.Faces.IsEmpty)
            {
                m_solids.Add(solid);
            }

            return;
        }
    }

    // Calculates bounding box of the current elements
    //! Takes elements and adds an extra bit of space around them based on the extensions_feet.
    public static BoundingBoxXYZ boundingBoxOfElements(List<Element> elements, double extensions_feet = 0)
    {
        // Check list size
        if (elements.Count == 0)
        {
            // An empty list gives null. Null is also returned when no element yields a bounding
            // box.
            return null;
        }

        // Variables that are going to be caculated
        XYZ min = null;
        XYZ max = null;
        BoundingBoxXYZ bbox;

        foreach (var e in elements)
        {
            if (e.IsValidObject)
            {
                // A null view asks for the model extents rather than the extents in a particular
                // view.
                var e_bb = e.get_BoundingBox(null);
                // Check if the bounding box is not null (e.g. null for a ViewSchedule)
                if (e_bb != null)
                {
                    // Initialize values to be the bounding box of first element
                    if (min == null || max == null)
                    {
                        min = new XYZ(e_bb.Min.X, e_bb.Min.Y, e_bb.Min.Z);
                        max = new XYZ(e_bb.Max.X, e_bb.Max.Y, e_bb.Max.Z);
                    }

                    // if proper values are smaller/ larger, then reassign them
                    if (e_bb.Min.X < min.X) min = new XYZ(e_bb.Min.X, min.Y, min.Z);
                    if (e_bb.Min.Y < min.Y) min = new XYZ(min.X, e_bb.Min.Y, min.Z);
                    if (e_bb.Min.Z < min.Z) min = new XYZ(min.X, min.Y, e_bb.Min.Z);
                    if (e_bb.Max.X > max.X) max = new XYZ(e_bb.Max.X, max.Y, max.Z);
                    if (e_bb.Max.Y > max.Y) max = new XYZ(max.X, e_bb.Max.Y, max.Z);
                    if (e_bb.Max.Z > max.Z) max = new XYZ(max.X, max.Y, e_bb.Max.Z);
                }
            }
        }

        bbox = new BoundingBoxXYZ();
        if (min != null && max != null)
        {
            // Padding runs along the unit diagonal, not per axis. For example, min (0,0,0), max
            // (3,4,0) and 5 feet give dir (0.6,0.8,0), max (6,8,0) and min (-3,-4,0); the flat Z
            // axis gets no padding.
            var dir = max.Subtract(min).Normalize();
            bbox.Max = max.Add(dir.Multiply(extensions_feet));
            bbox.Min = min.Subtract(dir.Multiply(extensions_feet));

            return bbox;
        }

        return null;
    }
}
