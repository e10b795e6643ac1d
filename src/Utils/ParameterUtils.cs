/*
 * Reads, writes and classifies family parameters on POV and void elements. getPOVVersion and
 * getVoidVersion infer a version from which parameters an instance carries. The addParamterValues
 * overloads copy DataRow cells or another instance's sizes into type or instance parameters,
 * branching on the row's POV_Version and IsRectangular columns; millimetre cells are converted to
 * internal feet first. All writes go through setParameter, which skips parameters the element
 * lacks and returns false. Getters find a parameter by name, GUID, built-in id or ParameterDef and
 * fall back to "N/A", 0 or -1 when it is missing.
 */
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Unit;
using RevitPOVPlugIn.Settings;
using System;
using System.Data;


using Welvidor.RevitAPI.Element;
namespace RevitPOVPlugIn.Utils
{
    /// <summary>
    /// Helpers whose first parameter is marked this can also be called as extension methods, and
    /// the code here mixes both call styles.
    /// </summary>
    static class ParameterUtils
    {

        #region POV parameters
        /// <summary>
        /// The tests run in a fixed order (version1, then version2, then version3), and the first
        /// one that passes wins, so the result depends on this order.
        /// </summary>
        public static POVVersion getPOVVersion(FamilyInstance _famiIns)
        {

            // VRotation alone is enough for version1, even if all the normal and direction
            // parameters are also present.
            if (isParameterExist( _famiIns, CPovProperties.VRotationParamName))
            {
                return POVVersion.version1;
            }
            else
            {
                // Version2 needs all four: NormalX, NormalY, NormalZ and Direction. Example: the
                // three normals without Direction, on a category other than mechanical equipment,
                // ends in notValid.
                if (isParameterExist(_famiIns, CPovProperties.NormalXParamName) &&
                    isParameterExist(_famiIns, CPovProperties.NormalYParamName) &&
                    isParameterExist(_famiIns, CPovProperties.NormalZParamName) &&
                    isParameterExist(_famiIns, CPovProperties.DirectionParamName))
                {
                    return POVVersion.version2;
                }else if(_famiIns .CategoryOf64()== (long)BuiltInCategory.OST_MechanicalEquipment)
                {
                    // Reached only when both parameter tests fail. The category id from
                    // CategoryOf64 is compared as a long with the built-in mechanical equipment
                    // category, so version3 needs no POV parameters at all.
                    return POVVersion.version3;
                }
            }

            // notValid is returned only for an instance that matches none of the three tests.
            return POVVersion.notValid;
        }
        #endregion

        #region VOID Parameters
        /// <summary>
        /// Unlike getPOVVersion, this never returns notValid: an instance with none of the tested
        /// parameters is reported as version1. Tests run from newest to oldest: version4, then
        /// version3, then version2.
        /// </summary>
        public static POVVersion getVoidVersion(FamilyInstance _famiIns)
        {


            // Version4 needs all three of fire rating, provision type and provision host, and it
            // is checked before lock void.
            if (isParameterExist(_famiIns, CPovProperties.MC_Fire_Rating) && isParameterExist(_famiIns, CPovProperties.MC_Provision_Type) && isParameterExist(_famiIns, CPovProperties.MC_Provision_Host) )
            {
                return POVVersion.version4;
            }
            else if (isParameterExist(_famiIns, CPovProperties.MC_Lock_Void))
            {
                // The lock void parameter alone gives version3, whatever elevation parameters are
                // also present.
                return POVVersion.version3;
            }
            else
            {
                // Version2 needs all six bottom, installation and top elevation parameters, in
                // both their plain and abs forms; missing any one falls through to version1.
                if (isParameterExist(_famiIns, CPovProperties.MC_Bottom_Elevation_V2) &&
                    isParameterExist(_famiIns, CPovProperties.MC_Bottom_Elevation_abs_V2) &&
                    isParameterExist(_famiIns, CPovProperties.MC_Installation_Elevation_V2) &&
                    isParameterExist(_famiIns, CPovProperties.MC_Installation_Elevation_abs_V2) &&
                    isParameterExist(_famiIns, CPovProperties.MC_Top_Elevation_V2) &&
                    isParameterExist(_famiIns, CPovProperties.MC_Top_Elevation_abs_V2))
                {
                    return POVVersion.version2;
                }
            }

            return POVVersion.version1;
        }
        #endregion

        #region Add values

        /// <summary>
        /// Family only parameters
        /// </summary>
        public static FamilySymbol addParamterValues(FamilySymbol _famiSy, System.Data.DataRow _dRow)
        {

            // Row cells are read by the integer value of PovTableColumns, so the table's column
            // order must match that enum. Millimetre cells go through mmTofeet because
            // Parameter.Set(double) takes internal feet, so 304.8 becomes 1.0. A DBNull cell makes
            // Convert throw InvalidCastException.
            setParameter(_famiSy, CPovProperties.LengthParamName_Tp, UnitUtils.mmTofeet(Convert.ToDouble(_dRow[(int)PovTableColumns.Length])));
            setParameter(_famiSy, CPovProperties.AdditionalLengthParamName_Tp, UnitUtils.mmTofeet(Convert.ToDouble(_dRow[(int)PovTableColumns.POV_AdditionalLength])));
            // The IsRectangular flag is written as an integer and read again below to choose
            // between width and height or radius.
            setParameter(_famiSy, CPovProperties.IsRectangularParamName_Tp, Convert.ToInt32(_dRow[(int)PovTableColumns.IsRectangular]));
            // The version cell is compared with POVVersion values. A row of any other version
            // writes neither the rotation nor the normal and direction parameters.
            if (Convert.ToInt32(_dRow[(int)PovTableColumns.POV_Version]) == (int)POVVersion.version1)
            {
                setParameter(_famiSy, CPovProperties.VRotationParamName_Tp, UnitUtils.mmTofeet(Convert.ToDouble(_dRow[(int)PovTableColumns.VRotation])));
            }
            else if (Convert.ToInt32(_dRow[(int)PovTableColumns.POV_Version]) == (int)POVVersion.version2)
            {

                // The normal comes from CommonUtil.getNormal. Its components and the front
                // direction are written without unit conversion.
                XYZ normal = CommonUtil.getNormal(_dRow);

                setParameter(_famiSy, CPovProperties.NormalXParamName_Tp, normal.X);
                setParameter(_famiSy, CPovProperties.NormalYParamName_Tp, normal.Y);
                setParameter(_famiSy, CPovProperties.NormalZParamName_Tp, normal.Z);
                setParameter(_famiSy, CPovProperties.DirectionParamName_Tp, Convert.ToDouble(_dRow[(int)PovTableColumns.POV_Front_Dir]));
            }

            // Only 1 and 0 are handled; any other IsRectangular value leaves every size parameter
            // untouched.
            if (Convert.ToInt32(_dRow[(int)PovTableColumns.IsRectangular]) == 1)
            {
                setParameter(_famiSy, CPovProperties.WidthParamName_Tp, UnitUtils.mmTofeet(Convert.ToDouble(_dRow[(int)PovTableColumns.Width])));
                setParameter(_famiSy, CPovProperties.HeightParamName_Tp, UnitUtils.mmTofeet(Convert.ToDouble(_dRow[(int)PovTableColumns.Height])));
            }
            else if (Convert.ToInt32(_dRow[(int)PovTableColumns.IsRectangular]) == 0)
            {
                setParameter(_famiSy, CPovProperties.RadiusParamName_Tp, UnitUtils.mmTofeet(Convert.ToDouble(_dRow[(int)PovTableColumns.Radius])));
            }



            // Returns the same symbol it was given. A failed write is not reported, because
            // setParameter's false result is ignored.
            return _famiSy;
        }
        /// <summary>
        /// Copies sizes from a void instance onto the POV instance's GUID parameters. Both sides
        /// hold internal units, so values are copied without conversion.
        /// </summary>
        public static FamilyInstance addParamterValues(FamilyInstance _famiInsPOV,FamilyInstance _famiInsVoid)
        {
            // Each copy runs only when the void has the named parameter. A missing source
            // parameter therefore leaves the POV value as it was instead of writing 0.
            if (isParameterExist(_famiInsVoid,CPovProperties.LengthParamName))
            {
                setParameter(_famiInsPOV, CPovProperties.LengthParam_Ins_GUID, getParameterAsDouble(_famiInsVoid, CPovProperties.LengthParamName));
            }
            // Radius takes priority: when the void has a radius parameter, width and height are
            // not copied even if present.
            if (isParameterExist(_famiInsVoid, CPovProperties.RadiusParamName))
            {
                setParameter(_famiInsPOV, CPovProperties.RadiusParam_Ins_GUID, getParameterAsDouble(_famiInsVoid, CPovProperties.RadiusParamName));
            }
            else
            {
                if (isParameterExist(_famiInsVoid, CPovProperties.WidthParamName))
                {
                    setParameter(_famiInsPOV, CPovProperties.WidthParam_Ins_GUID, getParameterAsDouble(_famiInsVoid, CPovProperties.WidthParamName));
                }
                if (isParameterExist(_famiInsVoid, CPovProperties.HeightParamName))
                {
                    setParameter(_famiInsPOV, CPovProperties.HeightParam_Ins_GUID, getParameterAsDouble(_famiInsVoid, CPovProperties.HeightParamName));
                }
            
            }
            return _famiInsPOV;
        }
        /// <summary>
        /// Instance only parameters
        /// </summary>
        public static FamilyInstance addInstanceParamterValues(FamilyInstance _famiIns, System.Data.DataRow _dRow)
        {

            // The instance counterpart of the symbol overload: same columns and the same
            // millimetre-to-feet conversion, written to the _Ins names and GUIDs.
            setParameter(_famiIns, CPovProperties.LengthParam_Ins_GUID, UnitUtils.mmTofeet(Convert.ToDouble(_dRow[(int)PovTableColumns.Length])));
            setParameter(_famiIns, CPovProperties.AdditionalLengthParam_Ins_GUID, UnitUtils.mmTofeet(Convert.ToDouble(_dRow[(int)PovTableColumns.POV_AdditionalLength])));
            setParameter(_famiIns, CPovProperties.IsRectangularParamName_Ins, Convert.ToInt32(_dRow[(int)PovTableColumns.IsRectangular]));
          
            // Version1 writes the rotation and version2 writes the normal and front direction;
            // other versions write neither.
            if (Convert.ToInt32(_dRow[(int)PovTableColumns.POV_Version]) == (int)POVVersion.version1)
            {
                setParameter(_famiIns, CPovProperties.VRotationParamName_Ins, UnitUtils.mmTofeet(Convert.ToDouble(_dRow[(int)PovTableColumns.VRotation])));

            }
            else if (Convert.ToInt32(_dRow[(int)PovTableColumns.POV_Version]) == (int)POVVersion.version2)
            {
                XYZ normal = CommonUtil.getNormal(_dRow);
                setParameter(_famiIns, CPovProperties.NormalXParamName_Ins, normal.X);
                setParameter(_famiIns, CPovProperties.NormalYParamName_Ins, normal.Y);
                setParameter(_famiIns, CPovProperties.NormalZParamName_Ins, normal.Z);
                setParameter(_famiIns, CPovProperties.DirectionParamName_Ins, Convert.ToDouble(_dRow[(int)PovTableColumns.POV_Front_Dir]));
            }

            // IsRectangular 1 writes width and height, 0 writes radius, and any other value writes
            // no size.
            if (Convert.ToInt32(_dRow[(int)PovTableColumns.IsRectangular]) == 1)
            {
                setParameter(_famiIns, CPovProperties.WidthParam_Ins_GUID, UnitUtils.mmTofeet(Convert.ToDouble(_dRow[(int)PovTableColumns.Width])));
                setParameter(_famiIns, CPovProperties.HeightParam_Ins_GUID, UnitUtils.mmTofeet(Convert.ToDouble(_dRow[(int)PovTableColumns.Height])));
            }
            else if (Convert.ToInt32(_dRow[(int)PovTableColumns.IsRectangular]) == 0)
            {
                setParameter(_famiIns, CPovProperties.RadiusParam_Ins_GUID, UnitUtils.mmTofeet(Convert.ToDouble(_dRow[(int)PovTableColumns.Radius])));
            }

            // Written last and without condition, so byInstance_Ins becomes 1 even when the row's
            // shape flag matched neither branch.
            setParameter(_famiIns, CPovProperties.byInstance_Ins, 1);
            return _famiIns;
        }

       
        /// <summary>
        /// Fills a void instance from a row: the six elevations first, then length, shape flag,
        /// orientation and size. It uses the plain parameter names rather than the _Tp or _Ins
        /// ones.
        /// </summary>
        public static FamilyInstance addParamterValues(FamilyInstance _famiIns, System.Data.DataRow _dRow)
        {
            // Each elevation cell is in millimetres and converted to feet. Converting the two
            // installation elevations into locals first gives the same values as converting them
            // inline.
            double installationElevation = UnitUtils.mmTofeet(Convert.ToDouble(_dRow[(int)PovTableColumns.MC_Installation_Elevation_d]));
            setParameter(_famiIns, CPovProperties.MC_Bottom_Elevation_V2, UnitUtils.mmTofeet(Convert.ToDouble(_dRow[(int)PovTableColumns.MC_Bottom_Elevation_d])));
            double installationElevationAbs = UnitUtils.mmTofeet(Convert.ToDouble(_dRow[(int)PovTableColumns.MC_Installation_Elevation_abs_d]));

            setParameter(_famiIns, CPovProperties.MC_Bottom_Elevation_abs_V2, UnitUtils.mmTofeet(Convert.ToDouble(_dRow[(int)PovTableColumns.MC_Bottom_Elevation_abs_d])));

            setParameter(_famiIns, CPovProperties.MC_Installation_Elevation_V2, installationElevation);
            setParameter(_famiIns, CPovProperties.MC_Installation_Elevation_abs_V2, installationElevationAbs);
            setParameter(_famiIns, CPovProperties.MC_Top_Elevation_V2, UnitUtils.mmTofeet(Convert.ToDouble(_dRow[(int)PovTableColumns.MC_Top_Elevation_d])));
            setParameter(_famiIns, CPovProperties.MC_Top_Elevation_abs_V2, UnitUtils.mmTofeet(Convert.ToDouble(_dRow[(int)PovTableColumns.MC_Top_Elevation_abs_d])));

            // Unlike the POV overloads, no additional length is written here.
            setParameter(_famiIns, CPovProperties.LengthParamName, UnitUtils.mmTofeet(Convert.ToDouble(_dRow[(int)PovTableColumns.Length])));
            setParameter(_famiIns, CPovProperties.IsRectangularParamName, Convert.ToInt32(_dRow[(int)PovTableColumns.IsRectangular]));
            if (Convert.ToInt32(_dRow[(int)PovTableColumns.POV_Version]) == (int)POVVersion.version1)
            {
                setParameter(_famiIns, CPovProperties.VRotationParamName, UnitUtils.mmTofeet(Convert.ToDouble(_dRow[(int)PovTableColumns.VRotation])));

            }
            else if (Convert.ToInt32(_dRow[(int)PovTableColumns.POV_Version]) == (int)POVVersion.version2)
            {
                XYZ normal = CommonUtil.getNormal(_dRow);
                setParameter(_famiIns, CPovProperties.NormalXParamName, normal.X);
                setParameter(_famiIns, CPovProperties.NormalYParamName, normal.Y);
                setParameter(_famiIns, CPovProperties.NormalZParamName, normal.Z);
                setParameter(_famiIns, CPovProperties.DirectionParamName, Convert.ToDouble(_dRow[(int)PovTableColumns.POV_Front_Dir]));
            }

            // Same shape handling as the other overloads: 1 gives width and height, 0 gives
            // radius, and anything else gives neither.
            if (Convert.ToInt32(_dRow[(int)PovTableColumns.IsRectangular]) == 1)
            {
                setParameter(_famiIns, CPovProperties.WidthParamName, UnitUtils.mmTofeet(Convert.ToDouble(_dRow[(int)PovTableColumns.Width])));
                setParameter(_famiIns, CPovProperties.HeightParamName, UnitUtils.mmTofeet(Convert.ToDouble(_dRow[(int)PovTableColumns.Height])));
            }
            else if (Convert.ToInt32(_dRow[(int)PovTableColumns.IsRectangular]) == 0)
            {
                setParameter(_famiIns, CPovProperties.RadiusParamName, UnitUtils.mmTofeet(Convert.ToDouble(_dRow[(int)PovTableColumns.Radius])));
            }
            return _famiIns;
        }

        /// <summary>
        /// Sets the size parameters to 1 mm, which mmTofeet turns into about 0.00328 ft (1 /
        /// 304.8). Length, elevations and orientation are left unchanged.
        /// </summary>
        public static FamilyInstance setMinParamterValuesToSize(FamilyInstance _famiIns, System.Data.DataRow _dRow)
        {
            
            // The row is read only for its IsRectangular flag, and a value other than 0 or 1
            // changes nothing.
            if (Convert.ToInt32(_dRow[(int)PovTableColumns.IsRectangular]) == 1)
            {
                setParameter(_famiIns, CPovProperties.WidthParamName, UnitUtils.mmTofeet(1));
                setParameter(_famiIns, CPovProperties.HeightParamName, UnitUtils.mmTofeet(1));
            }
            else if (Convert.ToInt32(_dRow[(int)PovTableColumns.IsRectangular]) == 0)
            {
                setParameter(_famiIns, CPovProperties.RadiusParamName, UnitUtils.mmTofeet(1));
            }
            return _famiIns;
        }
        #endregion
        #region Get values
        /// <summary>
        /// Returns the value as text and sets isExist to show whether the parameter was found. This
        /// lets callers tell a missing parameter from one whose text is N/A.
        /// </summary>
        public static string getParameterAsString(FamilyInstance _elem, string _name, out bool isExist)
        {
            Parameter param = _elem.LookupParameter(_name);
            if (param != null)
            {
                isExist = true;
                // String storage is returned as stored. Other storage types are first tried as an
                // element id.
                if (param.StorageType == StorageType.String)
                {
                    return param.AsString();
                }
                else
                {
                    // An id that resolves gives the referenced element's Name. An invalid or
                    // unresolved id falls back to AsValueString, the value formatted for display.
                    ElementId eId = param.AsElementId();
                    if (eId != ElementId.InvalidElementId)
                    {
                        Element pElem = _elem.Document.GetElement(eId);
                        if (pElem != null)
                            return pElem.Name;
                        else
                            return param.AsValueString();
                    }
                    else
                        return param.AsValueString();
                }

            }
            else
            {
                isExist = false;
                // N/A is the text every string overload returns for a missing parameter.
                return "N/A";
            }

        }
        /// <summary>
        /// Same conversion rules as the name-based overload, but the parameter is found by
        /// shared-parameter GUID.
        /// </summary>
        public static string getParameterAsString(this FamilyInstance _elem, Guid guid, out bool isExist)
        {
            Parameter param = _elem.get_Parameter(guid);
            if (param != null)
            {
                isExist = true;
                if (param.StorageType == StorageType.String)
                {
                    return param.AsString();
                }
                else
                {
                    ElementId eId = param.AsElementId();
                    if (eId != ElementId.InvalidElementId)
                    {
                        Element pElem = _elem.Document.GetElement(eId);
                        if (pElem != null)
                            return pElem.Name;
                        else
                            return param.AsValueString();
                    }
                    else
                        return param.AsValueString();
                }

            }
            else
            {
                isExist = false;
                return "N/A";
            }

        }


        /// <summary>
        /// Right-aligns the number in a field of the given width by adding leading spaces. Example:
        /// 42 with length 5 gives three spaces then 42, and -7 with length 4 gives two spaces then
        /// -7. 123456 with length 3 comes back unchanged, because the loop runs zero times and
        /// nothing is cut.
        /// </summary>
        public static string ConverToString(int _num,int length)
        {
            string temp = _num.ToString();
            string result = "";
            for (int i = 0; i < length - temp.Length; i++)
            {
                result += " ";
            }
            result += temp;
            return result;
        }


        #region getParameterAsString
        /// <summary>
        /// Built-in parameter version. Apart from the lookup, it follows the same string,
        /// element-id and formatted-value rules.
        /// </summary>
        public static string getParameterAsString(this FamilyInstance _familyIns, BuiltInParameter _buildPram, out bool isExist)
        {


            Parameter param = _familyIns.get_Parameter(_buildPram);
            if (param != null)
            {
                isExist = true;
                if (param.StorageType == StorageType.String)
                {
                    return param.AsString();
                }
                else
                {
                    ElementId eId = param.AsElementId();
                    if (eId != ElementId.InvalidElementId)
                    {
                        Element pElem = _familyIns.Document.GetElement(eId);
                        if(pElem!=null)
                        return pElem.Name;
                        else
                        return param.AsValueString();
                    }
                    else
                        return param.AsValueString();
                }

            }
            else
            {
                isExist = false;
                return "N/A";
            }

        }
        public static string getParameterAsString(this FamilyInstance _familyIns, ParameterDef _pram, out bool isExist)
        {
            Parameter param;
            // Id chooses the lookup: bySharedGuid reads UId as a GUID, byBuiltIn reads UId as a
            // BuiltInParameter name, and any other Id looks the parameter up by Name.
            if (_pram.Id == (long)EnumParamterType.bySharedGuid)//3 shared
            {
                // new Guid throws FormatException when UId is not GUID text.
                Guid guid = new Guid(_pram.UId);
                param=_familyIns.get_Parameter(guid);
            }
            else if (_pram.Id == (long)EnumParamterType.byBuiltIn)//1 builtIn
            {
                // Enum.Parse ignores case here and throws ArgumentException when UId names no
                // BuiltInParameter.
                BuiltInParameter bp = (BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), _pram.UId, true);
                param = _familyIns.get_Parameter(bp);
            }
            else //0 project
            {
                param = _familyIns.LookupParameter(_pram.Name);
            }
            if (param != null)
            {
                isExist = true;
                if (param.StorageType == StorageType.String)
                {
                    return param.AsString();
                }else if(param.StorageType == StorageType.Double)
                {
                    // Doubles come back as display-formatted text. Appending string.Empty turns a
                    // null from AsValueString into an empty string.
                    return param.AsValueString()+string.Empty;
                }
                else
                {
                    ElementId eId = param.AsElementId();
                    if (eId != ElementId.InvalidElementId)
                    {
                        Element pElem = _familyIns.Document.GetElement(eId);
                        if (pElem != null)
                            return pElem.Name;
                        else
                            return param.AsValueString();
                    }
                    else
                        return param.AsValueString();
                }

            }
            else
            {
                isExist = false;
                return "N/A";
            }

        }
        #endregion
        /// <summary>
        /// Returns a number only for Double storage. A missing parameter or any other storage type
        /// gives 0, which cannot be told apart from a stored zero.
        /// </summary>
        public static double getParameterAsDouble(this FamilyInstance _familyIns, ParameterDef _pram)
        {
            Parameter param;
            if (_pram.Id == (long)EnumParamterType.bySharedGuid)
            {
                Guid guid = new Guid(_pram.UId);
                param = _familyIns.get_Parameter(guid);
            }
            else if (_pram.Id == (long)EnumParamterType.byBuiltIn)
            {
                BuiltInParameter bp = (BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), _pram.UId, true);
                param = _familyIns.get_Parameter(bp);
            }
            else
            {
                param = _familyIns.LookupParameter(_pram.Name);
            }
            if (param != null)
            {
                if (param.StorageType == StorageType.Double)
                {
                    // Length values become whole millimetres. Example: an internal 1.0 ft converts
                    // to 304.8 mm, and RoundValue makes it 305.
                    if (ParameterHelpers.GetSpecTypeId(param.Definition) == SpecTypeId.Length)
                    {
                        return UnitUtils.RoundValue(UnitUtils.feetTomm(param.AsDouble()));
                    }
                    // Other doubles are converted with the unit from
                    // ParameterHelpers.GetUnitTypeId and are not rounded.
                    ForgeTypeId unitTypeId = ParameterHelpers.GetUnitTypeId(param);
                    return Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(param.AsDouble(), unitTypeId);
                }

            }
            return 0;
        }
        /// <summary>
        /// Returns the raw internal value with no conversion, so a length comes back in feet. A
        /// missing parameter gives 0.
        /// </summary>
        public static double getParameterAsDouble(this FamilyInstance _familyIns, string _name)
        {
            Parameter param = _familyIns.LookupParameter(_name);
            if (param != null)
            {
                return param.AsDouble();
            }
            return 0;
        }
        /// <summary>
        /// GUID version of the raw read, with the same 0 fallback.
        /// </summary>
        public static double getParameterAsDouble(FamilyInstance _familyIns, Guid _guid)
        {
            Parameter param = _familyIns.get_Parameter(_guid);
            if (param != null)
            {
                return param.AsDouble();
            }
            return 0;
        }
        /// <summary>
        /// Returns -1 when the parameter is missing, which cannot be told apart from a stored -1.
        /// </summary>
        public static int getParameterAsInteger(this FamilyInstance _familyIns, string _name)
        {
            Parameter param = _familyIns.LookupParameter(_name);
            if (param != null)
            {
                return param.AsInteger();
            }
            return -1;
        }


        /// <summary>
        /// Writes only when a parameter of that name exists. The result is Parameter.Set's own
        /// success flag, or false when the parameter is absent.
        /// </summary>
        public static bool setParameter(Element _elem, string _name, string _value)
        {
            Parameter ownParam = _elem.LookupParameter(_name);
            if (ownParam != null)
            {
                return ownParam.Set(_value);
            }

            return false;
        }
        public static bool setParameter(Element _elem, string _name, int _value)
        {
            Parameter ownParam = _elem.LookupParameter(_name);
            if (ownParam != null)
            {
                return ownParam.Set(_value);
            }

            return false;
        }
        /// <summary>
        /// The value must already be in internal units, which is why callers pass millimetre values
        /// through mmTofeet.
        /// </summary>
        public static bool setParameter(Element _elem, string _name, double _value)
        {
            Parameter ownParam = _elem.LookupParameter(_name);
            if (ownParam != null)
            {
                return ownParam.Set(_value);
            }

            return false;
        }
        /// <summary>
        /// GUID version used for the shared _Ins_GUID targets.
        /// </summary>
        public static bool setParameter(Element _elem, Guid _guid, double _value)
        {
            Parameter ownParam = _elem.get_Parameter(_guid);
            if (ownParam != null)
            {
                return ownParam.Set(_value);
            }

            return false;
        }

        /// <summary>
        /// Used by the version tests and the instance copy; a parameter counts as present whatever
        /// value it holds.
        /// </summary>
        public static bool isParameterExist(this FamilyInstance _familyIns, string _name)
        {
            Parameter pram = _familyIns.LookupParameter(_name);
            if (pram != null)
            {
                return true;
            }
            return false;
        }
        public static bool isParameterExist(FamilyInstance _familyIns, Guid _guid)
        {
            Parameter pram = _familyIns.get_Parameter(_guid);
            if (pram != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Same three-way lookup as the ParameterDef getters, returning the Parameter itself or
        /// null. The same parse exceptions apply.
        /// </summary>
        public static Parameter getParameter(this FamilyInstance _familyIns, ParameterDef _pram)
        {
            Parameter param;
            if (_pram.Id == (long)EnumParamterType.bySharedGuid)
            {
                Guid guid = new Guid(_pram.UId);
                param = _familyIns.get_Parameter(guid);
            }
            else if (_pram.Id == (long)EnumParamterType.byBuiltIn)
            {
                BuiltInParameter bp = (BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), _pram.UId, true);
                param = _familyIns.get_Parameter(bp);
            }
            else
            {
                param = _familyIns.LookupParameter(_pram.Name);
            }
         
            return param;
        }
        #endregion
    }
}
