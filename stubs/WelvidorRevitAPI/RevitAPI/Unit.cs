// Replacement for the maker's helper library (Welvidor.RevitAPI.Unit, .Unit.ForgeSupport), written from the add-in's calls.
using Autodesk.Revit.DB;

namespace Welvidor.RevitAPI.Unit
{
    public static class ParameterHelpers
    {
        /// <summary>The spec (data type) of the definition, e.g. SpecTypeId.Length; null for no definition.</summary>
        public static ForgeTypeId GetSpecTypeId(Definition definition)
        {
            return definition == null ? null : definition.GetDataType();
        }

        /// <summary>The unit the parameter's value is shown in; null for no parameter.</summary>
        public static ForgeTypeId GetUnitTypeId(Parameter parameter)
        {
            return parameter == null ? null : parameter.GetUnitTypeId();
        }
    }
}

namespace Welvidor.RevitAPI.Unit.ForgeSupport
{
    /// <summary>Forge-id forms of definition and label calls.</summary>
    public static class ForgeCalls
    {
        /// <summary>The id of the group the definition's parameter is shown in.</summary>
        public static ForgeTypeId Definition_ParameterGroup(Definition definition)
        {
            return definition == null ? null : definition.GetGroupTypeId();
        }

        /// <summary>The label of a parameter group; empty for no group id.</summary>
        public static string LabelUtils_GetLabelForGroup(ForgeTypeId groupId)
        {
            if (groupId is null) return string.Empty;
            return LabelUtils.GetLabelForGroup(groupId) ?? string.Empty;
        }

        /// <summary>The spec (data type) of the definition.</summary>
        public static ForgeTypeId Definition_ParameterType(Definition definition)
        {
            return ParameterHelpers.GetSpecTypeId(definition);
        }
    }

    /// <summary>Spec ids under the names of the old parameter-type enumeration.</summary>
    public static class FParameterType
    {
        /// <summary>
        /// The spec id for a legacy parameter-type name ("YesNo", "Image"); null for a name it
        /// does not know.
        /// </summary>
        public static ForgeTypeId GetId(string legacyName)
        {
            switch (legacyName)
            {
                case "YesNo": return SpecTypeId.Boolean.YesNo;
                case "Image": return SpecTypeId.Reference.Image;
                default: return null;
            }
        }
    }
}
