/*
 * Converts between millimetres and Revit's internal feet for single values and points, and rounds
 * values away from zero. Revit's class of the same name is always written with its full namespace
 * so it is not confused with this one.
 */
using Autodesk.Revit.DB;
using System;

namespace RevitPOVPlugIn.Utils
{
    class UnitUtils
    {
        public static double feetTomm(double _feetValue)
        {
            return Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(_feetValue, UnitTypeId.Millimeters);

        }
        public static int RoundValue(double _Value)
        {
            // Midpoints round away from zero: 2.5 gives 3 and -2.5 gives -3.
            return (int) Math.Round(_Value, MidpointRounding.AwayFromZero);

        }
        public static XYZ feetTomm(XYZ _feetValue)
        {
            XYZ mmValue= new XYZ(feetTomm(_feetValue.X), feetTomm(_feetValue.Y), feetTomm(_feetValue.Z));
            // Unlike the scalar overload, each coordinate is rounded to whole millimetres, so 1 ft
            // (304.8 mm) becomes 305.
            return new XYZ(Math.Round(mmValue.X, MidpointRounding.AwayFromZero), Math.Round(mmValue.Y, MidpointRounding.AwayFromZero), Math.Round(mmValue.Z, MidpointRounding.AwayFromZero));
        }

        public static double mmTofeet(double _mmValue)
        {
            // Example: 304.8 mm gives 1.0 ft. The result is not rounded.
            return Autodesk.Revit.DB.UnitUtils.ConvertToInternalUnits(_mmValue, UnitTypeId.Millimeters);
        }
        public static XYZ mmTofeet(XYZ _mmValue)
        {
            return new XYZ(mmTofeet(_mmValue.X), mmTofeet(_mmValue.Y), mmTofeet(_mmValue.Z));

        }
    }
}
