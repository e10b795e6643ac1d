/*
 * Reads and writes family settings on a Revit element through ElementSettings, using a schema from
 * SchemaFactory: a version string and a family type. The type is a flags value held in storage as
 * words joined by "|". FamilyTypeToStr builds that text and FamilyTypeFromStr parses it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.ExtStorage;

namespace RevitPOVPlugIn.Data
{
    public class PFVFamilySettings : ElementSettings
    {
        /// <summary>
        /// Bits 0-1 hold the shape, bits 2-3 the orientation, bit 4 the recess and bit 5 the
        /// sleeve. Each Mask_ value selects one group, which is tested by masking and comparing
        /// against a single flag. Example: RectVerticalRecess is 2 + 8 + 16 = 26.
        /// </summary>
        [Flags]
        public enum FamilyTypes : int
        {
            Unknown = 0,

            /// <summary>
            /// A shape value of 3, with both bits set, matches neither IsRound nor IsRectangular.
            /// </summary>
            Mask_Shape = 3,
            Flag_Round = (1 << 0),
            Flag_Rect = (1 << 1),

            Mask_Orientation = (3 << 2),
            Flag_Horizontal = (1 << 2),
            Flag_Vertical = (1 << 3),

            Mask_Recess = (1 << 4),
            Flag_Recess = (1 << 4),

            RoundHorizontal = (Flag_Round | Flag_Horizontal),
            RoundVertical = (Flag_Round | Flag_Vertical),

            RoundHorizontalRecess = (Flag_Round | Flag_Horizontal | Flag_Recess),
            RoundVerticalRecess = (Flag_Round | Flag_Vertical | Flag_Recess),

            RectHorizontal = (Flag_Rect | Flag_Horizontal),
            RectVertical = (Flag_Rect | Flag_Vertical),

            RectHorizontalRecess = (Flag_Rect | Flag_Horizontal | Flag_Recess),
            RectVerticalRecess = (Flag_Rect | Flag_Vertical | Flag_Recess),

            /// <summary>
            /// Sleeve has no mask and is tested directly against its own bit.
            /// </summary>
            Sleeve = (1 << 5),
        }

        public PFVFamilySettings(Element family)
            : base(family, SchemaFactory.GetSchema(
                SchemaFactory.SchemaId_PFVElementSettings,
                SchemaFactory.schemaNamePFV))
        { }


        public string FamilyVersion
        {
            get { return GetValue("PFVFamilyVersion"); }
            set { SetValue("PFVFamilyVersion", value); }
        }

        public FamilyTypes FamilyType
        {
            // A missing or empty stored value reads back as Unknown.
            get { return (FamilyTypeFromStr(GetValue("PFVFamilyType"))); }
            set { SetValue("PFVFamilyType", FamilyTypeToStr(value)); }
        }

        /// <summary>
        /// Each Is method masks out one group, so other bits do not matter; RoundVerticalRecess
        /// still counts as round.
        /// </summary>
        public static bool IsRound(FamilyTypes familyType)
        {
            return ((familyType & FamilyTypes.Mask_Shape) == FamilyTypes.Flag_Round);
        }

        public static bool IsRectangular(FamilyTypes familyType)
        {
            return ((familyType & FamilyTypes.Mask_Shape) == FamilyTypes.Flag_Rect);
        }

        public static bool IsHorizontal(FamilyTypes familyType)
        {
            return ((familyType & FamilyTypes.Mask_Orientation) == FamilyTypes.Flag_Horizontal);
        }

        public static bool IsVertical(FamilyTypes familyType)
        {
            return ((familyType & FamilyTypes.Mask_Orientation) == FamilyTypes.Flag_Vertical);
        }

        public static bool IsRecess(FamilyTypes familyType)
        {
            return ((familyType & FamilyTypes.Mask_Recess) == FamilyTypes.Flag_Recess);
        }


        /// <summary>
        /// Words come out in the fixed order shape, orientation, recess, sleeve. For example, 26
        /// becomes "rect|vertical|recess", and Unknown becomes an empty string.
        /// </summary>
        protected string FamilyTypeToStr(FamilyTypes familyType)
        {
            List<string> typeList = new List<string>();

            if (IsRound(familyType))
            {
                typeList.Add("round");
            }
            else if (IsRectangular(familyType))
            {
                typeList.Add("rect");
            }

            if (IsHorizontal(familyType))
            {
                typeList.Add("horizontal");
            }
            else if (IsVertical(familyType))
            {
                typeList.Add("vertical");
            }

            if (IsRecess(familyType))
            {
                typeList.Add("recess");
            }

            if ((familyType & FamilyTypes.Sleeve) == FamilyTypes.Sleeve)
            {
                typeList.Add("sleeve");
            }

            return (string.Join("|", typeList));
        }

        /// <summary>
        /// Word order does not matter, and unknown or repeated words are ignored. Matching is case
        /// sensitive, so "Round" is not read as round. If both shape words or both orientation
        /// words appear, round and horizontal win. Example: "vertical|rect" gives Flag_Rect |
        /// Flag_Vertical, which is 10.
        /// </summary>
        protected FamilyTypes FamilyTypeFromStr(string familyTypeStr)
        {
            if (string.IsNullOrEmpty(familyTypeStr))
            {
                return FamilyTypes.Unknown;
            }

            string[] typeArray = familyTypeStr.Split(
                new string[] { "|" },
                StringSplitOptions.RemoveEmptyEntries);

            HashSet<string> typeList = new HashSet<string>();

            foreach (string word in typeArray)
            {
                if (!string.IsNullOrEmpty(word))
                {
                    typeList.Add(word);
                }
            }

            FamilyTypes familyType = FamilyTypes.Unknown;

            if (typeList.Contains("round"))
            {
                familyType |= FamilyTypes.Flag_Round;
            }
            else if (typeList.Contains("rect"))
            {
                familyType |= FamilyTypes.Flag_Rect;
            }

            if (typeList.Contains("horizontal"))
            {
                familyType |= FamilyTypes.Flag_Horizontal;
            }
            else if (typeList.Contains("vertical"))
            {
                familyType |= FamilyTypes.Flag_Vertical;
            }

            if (typeList.Contains("recess"))
            {
                familyType |= FamilyTypes.Flag_Recess;
            }

            if (typeList.Contains("sleeve"))
            {
                familyType |= FamilyTypes.Sleeve;
            }

            return familyType;
        }


    }
}
