/*
 * Stores the placement of a provision and of its void on one element as text fields of a schema,
 * three numbers separated by single spaces per field. The public XYZ properties convert to and
 * from that text through StringToXYZ and XYZToString; locations also pass through feetTomm when
 * written and mmTofeet when read, while direction and facing vectors are kept as given.
 * IsVoidDataExist and IsPFVDataExist tell whether all three fields of a group are filled. Values
 * are read and written through the base class's GetValue and SetValue under fixed key names, and
 * this class never saves them itself.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.ExtStorage;

namespace RevitPOVPlugIn.Data
{
    public class PFVMInstanceSettings : ElementSettings
    {
        public PFVMInstanceSettings(Element instance)
            : base(instance, SchemaFactory.GetSchema(
                SchemaFactory.SchemaId_PFVMElementSettings,
                SchemaFactory.schemaNamePFVM))
        { }

        /// <summary>
        /// True only when location, direction and facing of the void all read back non-empty; if
        /// any one of the three is empty, the flag is false.
        /// </summary>
        public bool IsVoidDataExist
        {
            get
            {
                return (!string.IsNullOrEmpty(VoidLocation)
                        && !string.IsNullOrEmpty(VoidDirection)
                        && !string.IsNullOrEmpty(VoidFrontDirection));
            }
        }

        public bool IsPFVDataExist
        {
            get
            {
                return (!string.IsNullOrEmpty(PFVLocation)
                        && !string.IsNullOrEmpty(PFVDirection)
                        && !string.IsNullOrEmpty(PFVFrontDirection));
            }
        }

        /// <summary>
        /// Set and get are inverse unit conversions around the stored text, so a value read back
        /// differs from the one written only by the four-decimal rounding in XYZToString.
        /// </summary>
        public XYZ PFVXYZLocation
        {
            get
            {
                return Utils.UnitUtils.mmTofeet(StringToXYZ(PFVLocation));
            }

            set
            {
                PFVLocation = XYZToString(Utils.UnitUtils.feetTomm(value));
            }
        }

        public XYZ PFVXYZDirection
        {
            // Direction vectors are stored without unit conversion, rounded to four decimals.
            get { return StringToXYZ(PFVDirection); }
            set { PFVDirection = XYZToString(value); }
        }

        public XYZ PFVXYZFrontDirection
        {
            get { return StringToXYZ(PFVFrontDirection); }
            set { PFVFrontDirection = XYZToString(value); }
        }

        public XYZ VoidXYZLocation
        {
            get
            {
                return Utils.UnitUtils.mmTofeet(StringToXYZ(VoidLocation));
            }

            set
            {
                VoidLocation = XYZToString(Utils.UnitUtils.feetTomm(value));
            }
        }

        public XYZ VoidXYZDirection
        {
            get { return StringToXYZ(VoidDirection); }
            set { VoidDirection = XYZToString(value); }
        }

        public XYZ VoidXYZFrontDirection
        {
            get { return StringToXYZ(VoidFrontDirection); }
            set { VoidFrontDirection = XYZToString(value); }
        }

        /// <summary>
        /// Each getter and setter pair uses the same key literal, so the two must change together
        /// or a written value will not be read back.
        /// </summary>
        private string PFVLocation
        {
            get { return GetValue("PFVLocation"); }
            set { SetValue("PFVLocation", value); }
        }

        private string PFVDirection
        {
            get { return GetValue("PFVDirection"); }
            set { SetValue("PFVDirection", value); }
        }

        private string PFVFrontDirection
        {
            get { return GetValue("PFVFrontDirection"); }
            set { SetValue("PFVFrontDirection", value); }
        }

        private string VoidLocation
        {
            get { return GetValue("VoidLocation"); }
            set { SetValue("VoidLocation", value); }
        }

        private string VoidDirection
        {
            get { return GetValue("VoidDirection"); }
            set { SetValue("VoidDirection", value); }
        }

        private string VoidFrontDirection
        {
            get { return GetValue("VoidFrontDirection"); }
            set { SetValue("VoidFrontDirection", value); }
        }

        /// <summary>
        /// location strings are stored concatination of 
        /// X Y Z 
        ///  '0.01 0.02 0.003'
        /// </summary>
        /// <param name="xyzText"></param>
        /// <returns></returns>
        private XYZ StringToXYZ(string xyzText)
        {
            // An empty or null text gives XYZ.Zero. The text is split on single spaces, so "1 2 3"
            // gives (1,2,3), while "1  2 3", with two spaces, splits into four parts and throws
            // FormatException.
            XYZ location = XYZ.Zero;
            if (string.IsNullOrEmpty(xyzText))
            {
                return location;
            }

            string[] valArray = xyzText.Split(' ');
            if (valArray.Length != 3)
            {
                throw new FormatException(
                    "component count mismatch. "
                    + "Expected 3 components but got "
                    + valArray.Length.ToString());
            }
            location = new XYZ(ToDouble(valArray[0]),
                    ToDouble(valArray[1]),
                    ToDouble(valArray[2]));

            return location;
        }

        /// <summary>
        /// When TryParse fails, result is left at 0, so a component that cannot be parsed becomes 0
        /// instead of throwing. The invariant culture means the decimal point is '.', and
        /// NumberStyles.Any also accepts thousands separators, so "1,000" gives 1000.
        /// </summary>
        private double ToDouble(string val)
        {
            double result = 0.0;

            double.TryParse(val, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture,
                out result);

            return result;
        }

        /// <summary>
        /// Each component is rounded to four decimals and written with the invariant culture, so
        /// (1.23456, 0, -2) becomes "1.2346 0 -2". A null vector is written as "0.0 0.0 0.0", which
        /// StringToXYZ reads back as zero.
        /// </summary>
        private string XYZToString(XYZ xyz)
        {
            if (xyz != null)
            {
                System.Globalization.CultureInfo culture =
                        System.Globalization.CultureInfo.InvariantCulture;
                return string.Format("{0} {1} {2}",
                    Math.Round(xyz.X, 4).ToString(culture),
                    Math.Round(xyz.Y, 4).ToString(culture),
                    Math.Round(xyz.Z, 4).ToString(culture));
            }

            return "0.0 0.0 0.0";
        }


    }
}
