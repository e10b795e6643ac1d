/*
 * Supplies fixed parameter names, other strings and shared-parameter GUIDs as static read-only
 * properties whose getters each return a literal. Because they are properties rather than const
 * fields, their values are read at run time and are not copied into calling code when it compiles.
 * The names fall into three sets: an unsuffixed set, the set in the instance region and the set in
 * the type region. These sets spell the same quantity differently, so a lookup has to use the set
 * that matches the parameter it wants.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.XPath;
using static System.Resources.ResXFileRef;

namespace RevitPOVPlugIn
{
    /// <summary>
    /// Only static members are declared and none of them keeps state, so each read returns the same
    /// value.
    /// </summary>
    internal class CPovProperties
    {
        /// <summary>
        /// Length, width, height and radius names in this set end in an underscore. The matching
        /// names in the instance and type regions use other spellings.
        /// </summary>
        public static string LengthParamName { get { return "Length_"; } }
        public static string WidthParamName { get { return "Width_"; } }
        public static string HeightParamName { get { return "Height_"; } }
        public static string RadiusParamName { get { return "Radius_"; } }
        /// <summary>
        /// Owner and status each come as both a name and a GUID. A Revit shared parameter is
        /// matched exactly by its GUID, so a GUID lookup still finds it when another parameter has
        /// the same name.
        /// </summary>
        public static string OwnerParamName { get { return "magi_owner"; } }
        public static string StatusParamName { get { return "magi_status"; } }

        /// <summary>
        /// Guid.Parse runs again on every read. A malformed literal would therefore throw
        /// FormatException at its first access rather than when the class loads. Otherwise each
        /// read gives an equal value.
        /// </summary>
        public static System.Guid OwnerParamGUID { get { return System.Guid.Parse("77b1ced3-74d5-48c4-91d5-b7cf53a1879a"); } }
        public static System.Guid StatusParamGUID { get { return System.Guid.Parse("1ec2b84b-7a85-465a-82ae-0320d62b649d"); } }

        public static string VRotationParamName { get { return "VRotation_"; } }
        public static string IsRectangularParamName { get { return "IsRectangular_"; } }
        /// <summary>
        /// POVPlugInSettings.init(Document) passes this number to both ElementFilterUtils
        /// parameter-collection calls, so changing it changes which parameters end up in the
        /// settings' parameter dictionary.
        /// </summary>
        public static int magiPartTypeId { get { return 852; } }

        //Center direction parameters
        public static string NormalXParamName { get { return "Nx_"; } }
        /// <summary>
        /// Y and Z follow the same short pattern as X and differ only in the axis letter.
        /// </summary>
        public static string NormalYParamName { get { return "Ny_"; } }
        public static string NormalZParamName { get { return "Nz_"; } }
        //Rotation parameters
        public static string DirectionParamName { get { return "Dir_"; } }

        //additional length parameters
        public static string AdditionalLengthParamName { get { return "additional_length_"; } }
        #region Symol Instance paramters
        /// <summary>
        /// Each of these four instance names has a GUID in the next four properties, in the same
        /// order: length, width, height and radius.
        /// </summary>
        public static string LengthParamName_Ins { get { return "magi_length_instance"; } }
        public static string WidthParamName_Ins { get { return "magi_width_instance"; } }
        public static string HeightParamName_Ins { get { return "magi_height_instance"; } }
        public static string RadiusParamName_Ins { get { return "magi_radius_instance"; } }
        public static System.Guid LengthParam_Ins_GUID { get { return System.Guid.Parse("521ea72f-ef4c-4b7a-a6ba-9af0f37455ee"); } }
        public static System.Guid WidthParam_Ins_GUID { get { return System.Guid.Parse("d6f7a489-4b1d-4d79-b432-efb84d24cfd6"); } }
        public static System.Guid HeightParam_Ins_GUID { get { return System.Guid.Parse("f1a59a56-9530-48a2-85ac-8ac2a7a4837a"); } }
        public static System.Guid RadiusParam_Ins_GUID { get { return System.Guid.Parse("81f3f0a9-870f-40b4-bcc0-433a2db576cc"); } }
        public static string byInstance_Ins { get { return "byInstance"; } }

        public static string VRotationParamName_Ins { get { return "VRotation_Ins"; } }
        public static string IsRectangularParamName_Ins { get {return "IsRectangular_Ins";} }

        //Center direction parameters
        public static string NormalXParamName_Ins { get { return "Center Direction X Instance"; } }
        /// <summary>
        /// The unsuffixed set uses short names for the center direction. The instance and type sets
        /// spell the names out, and the two differ only in their final word, Instance or Type.
        /// </summary>
        public static string NormalYParamName_Ins { get { return "Center Direction Y Instance"; } }
        public static string NormalZParamName_Ins { get { return "Center Direction Z Instance"; } }
        //Rotation parameters
        public static string DirectionParamName_Ins { get { return "Face Direction Instance"; } }

        //additional length parameters
        public static string AdditionalLengthParamName_Ins { get { return "magi_additional_length"; } }
        /// <summary>
        /// In this class only the instance additional-length name has a matching GUID. The type-set
        /// additional-length name has none.
        /// </summary>
        public static System.Guid AdditionalLengthParam_Ins_GUID { get { return System.Guid.Parse("a1891c1e-b4be-4358-9188-9f809102166f"); } }
        #endregion
        #region Symol Type paramters
        /// <summary>
        /// The length, width, height, radius and VRotation type names end in _Tp. The center and
        /// face direction names end in the word Type, and the additional length name ends in _Type.
        /// </summary>
        public static string LengthParamName_Tp { get { return "Length_Tp"; } }
        public static string WidthParamName_Tp { get { return "Width_Tp"; } }
        public static string HeightParamName_Tp { get { return "Height_Tp"; } }
        public static string RadiusParamName_Tp { get { return "Radius_Tp"; } }
        public static string VRotationParamName_Tp { get { return "VRotation_Tp"; } }
        public static string IsRectangularParamName_Tp { get { return "IsRectangular_"; } }

        //Center direction parameters
        public static string NormalXParamName_Tp { get { return "Center Direction X Type"; } }
        public static string NormalYParamName_Tp { get { return "Center Direction Y Type"; } }
        public static string NormalZParamName_Tp { get { return "Center Direction Z Type"; } }
        //Rotation parameters
        public static string DirectionParamName_Tp { get { return "Face Direction Type"; } }

        //additional length parameters
        public static string AdditionalLengthParamName_Tp { get { return "magi_additional_length_Type"; } }
        #endregion

        /// <summary>
        /// This lock entry is a name, while every elevation, provision type, fire rating and
        /// provision host entry after it is a GUID only. The V1 and V2 sets give the same six
        /// elevation roles different GUIDs. Because a shared-parameter lookup by GUID is exact, a
        /// parameter bound under one set is not found through the other.
        /// </summary>
        public static string MC_Lock_Void { get { return "MC Lock Void"; } }
        //MC Bottom Elevation (relative to Belvilix level)
        public static System.Guid MC_Bottom_Elevation_V2 { get { return System.Guid.Parse("e70a9c1f-89c8-486e-bfd6-9037236c24e3"); } }
        //MC Bottom Elevation Absolut
        public static System.Guid MC_Bottom_Elevation_abs_V2 { get { return System.Guid.Parse("d544b195-0780-407c-a396-3f4dacd1f088"); } }
        //MC Installation Elevation (relative to Belvilix level)
        public static System.Guid MC_Installation_Elevation_V2 { get { return System.Guid.Parse("56b28644-c460-46bf-af0c-2bb1e923edfb"); } }
        //MC Installation Absolut
        public static System.Guid MC_Installation_Elevation_abs_V2 { get { return System.Guid.Parse("9960d8f5-301a-4a3f-9593-98b319293a60"); } }
        //MC Top Elevation (relative to Belvilix level)
        public static System.Guid MC_Top_Elevation_V2 { get { return System.Guid.Parse("14328688-9e6e-4e3e-8f9d-d2defb15d71a"); } }
        //MC Top Elevation Absolut
        public static System.Guid MC_Top_Elevation_abs_V2 { get { return System.Guid.Parse("0768cd72-451e-42df-b971-e855dcfe492b"); } }
        //MC Bottom Elevation (relative to Belvilix level)
        public static System.Guid MC_Bottom_Elevation_V1 { get { return System.Guid.Parse("0f65e530-7117-40f4-9ea5-05ca29b15cb8"); } }
        //MC Bottom Elevation Absolut
        public static System.Guid MC_Bottom_Elevation_abs_V1 { get { return System.Guid.Parse("16b760ca-c4ad-40a2-94a4-44a7168a21e0"); } }
        //MC Installation Elevation (relative to Belvilix level)
        public static System.Guid MC_Installation_Elevation_V1 { get { return System.Guid.Parse("9053ce73-ff50-4109-ad42-4326a1f55f55"); } }
        //MC Installation Absolut
        public static System.Guid MC_Installation_Elevation_abs_V1 { get { return System.Guid.Parse("a4de2e62-a3e4-4880-b58b-54fb9e3c9422"); } }
        //MC Top Elevation (relative to Belvilix level)
        public static System.Guid MC_Top_Elevation_V1 { get { return System.Guid.Parse("08d65c36-43ab-45ca-964d-a2873031e77d"); } }
        //MC Top Elevation Absolut
        public static System.Guid MC_Top_Elevation_abs_V1 { get { return System.Guid.Parse("f2d42f06-ab7a-4743-8f38-0291f305621a"); } }
        //MC Provision Type
        public static System.Guid MC_Provision_Type { get { return System.Guid.Parse("8f1b2b2a-480b-4b7c-8c80-f1b024900108"); } }
        //MC Fire Rating
        public static System.Guid MC_Fire_Rating { get { return System.Guid.Parse("8ef7ce10-01a3-46b4-9fe0-53a3023598e7"); } }
        //MC Provision Host
        public static System.Guid MC_Provision_Host { get { return System.Guid.Parse("874a24dc-6b3f-46d8-a349-38e70cd70a60"); } }



    }
}
