/*
 * Builds closed profile loops as lists of curves joined end to end: a circle from two arcs and a
 * rectangle from four lines, each lying in a plane set by the arguments.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace RevitPOVPlugIn.Utils
{
    class GeometryUtils
    {
        public static List<Curve> createCircularProfile(XYZ center, XYZ normal, double radius)
        {
            Plane plane = Plane.CreateByNormalAndOrigin(normal, center);
            List<Curve> curves = new List<Curve>();
            // The circle is two semicircles, 0 to π and π to 2π, so the second starts where the
            // first ends and the pair closes the loop.
            curves.Add(Arc.Create(plane, radius, 0, Math.PI));
            curves.Add(Arc.Create(plane, radius, Math.PI, 2 * Math.PI));
            return curves;
        }
        public static List<Curve> createRectangularProfile(XYZ center, XYZ xDirection, XYZ yDirection, double length, double width)
        {
            List<Curve> curves = new List<Curve>();
            // Example: center (0,0,0), xDirection (1,0,0), yDirection (0,1,0), length 4, width 2
            // gives p1 (2,1), p2 (2,-1), p3 (-2,-1), p4 (-2,1). Directions are used as given, so
            // non-unit vectors scale the sides.
            XYZ p1 = center.Add(xDirection.Multiply(0.5 * length)).Add(yDirection.Multiply(0.5 * width));
            XYZ p2 = center.Add(xDirection.Multiply(0.5 * length)).Subtract(yDirection.Multiply(0.5 * width));
            XYZ p3 = center.Subtract(xDirection.Multiply(0.5 * length)).Subtract(yDirection.Multiply(0.5 * width));
            XYZ p4 = center.Subtract(xDirection.Multiply(0.5 * length)).Add(yDirection.Multiply(0.5 * width));
            // The lines run p1, p2, p3, p4 and back to p1, closing the loop.
            curves.Add(Line.CreateBound(p1, p2));
            curves.Add(Line.CreateBound(p2, p3));
            curves.Add(Line.CreateBound(p3, p4));
            curves.Add(Line.CreateBound(p4, p1));
            return curves;
        }
    }
}
