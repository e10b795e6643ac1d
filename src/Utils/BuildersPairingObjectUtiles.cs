using System;
using System.Collections.Generic;
using System.Data;
using Autodesk.Revit.DB;

namespace RevitPOVPlugIn.Utils
{
	/// <summary>
	/// Compares a provision (POV/PFV) with its void. A pair is matched when the void has the
	/// provision's section size, sits on the provision's axis and shares its orientation.
	/// Elements are taken into host coordinates with the link transform of their model.
	/// </summary>
	public static class BuildersPairingObjectUtiles
	{
		private const double SizeTolerance_mm = 1.0;
		private const double LocationTolerance_mm = 1.0;

		private const string MessageProvisionMissing = "Provision is missing from the project";
		private const string MessageVoidMissing = "Void is missing";
		private const string MessageNotMatched = "Void does not match the provision: ";
		private const string MessageSize = "size";
		private const string MessageLocation = "location";
		private const string MessageOrientation = "orientation";

		#region Matching
		/// <summary>
		/// Whether opening is the matching void of provision; used to pair voids that lost their
		/// stored link.
		/// </summary>
		public static bool checkPairedIsMatched(FamilyInstance provision, FamilyInstance opening)
		{
			if (provision == null || opening == null)
				return false;

			POVElement pov;
			try
			{
				pov = new POVElement(provision, POVData.getTransform(provision.Document.Title));
			}
			catch (Exception)
			{
				return false;
			}

			return checkPairedIsMatched(provision, opening, pov);
		}

		/// <summary>
		/// As checkPairedIsMatched(provision, opening), reusing an already built provision.
		/// </summary>
		public static bool checkPairedIsMatched(FamilyInstance provision, FamilyInstance opening, POVElement pov)
		{
			string message = string.Empty;
			return checkPairedIsMatched(provision, opening, pov, ref message);
		}

		/// <summary>
		/// True when size, location and orientation all match; message is then empty. Otherwise
		/// message names what differs, for example "Void does not match the provision: size,
		/// location".
		/// </summary>
		public static bool checkPairedIsMatched(FamilyInstance povInstance, FamilyInstance voidInstance, POVElement pov, ref string message)
		{
			message = string.Empty;

			if (povInstance == null || pov == null)
			{
				message = MessageProvisionMissing;
				return false;
			}
			if (voidInstance == null)
			{
				message = MessageVoidMissing;
				return false;
			}
			// An element is never its own void.
			if (povInstance.UniqueId == voidInstance.UniqueId)
			{
				message = MessageNotMatched + MessageLocation;
				return false;
			}

			VoidElement aVoid;
			try
			{
				aVoid = new VoidElement(voidInstance, POVData.getTransform(voidInstance.Document.Title));
			}
			catch (Exception e)
			{
				message = e.Message;
				return false;
			}

			List<string> differences = new List<string>();
			if (!checkPairedIsSameSize(voidInstance, pov, aVoid))
				differences.Add(MessageSize);
			if (!checkPairedIsInSameLocation(voidInstance, povInstance, aVoid, pov))
				differences.Add(MessageLocation);
			if (!checkPairedIsInSameOrientation(voidInstance, povInstance, aVoid, pov))
				differences.Add(MessageOrientation);

			if (differences.Count == 0)
				return true;

			message = MessageNotMatched + string.Join(", ", differences);
			return false;
		}

		/// <summary>
		/// Whether the void carries the data the provision writes to it (owner and the MC
		/// provision parameters, and the lock flag of a locked status). Parameters the void does
		/// not have are ignored.
		/// </summary>
		public static bool checkPairedParameterEqual(POVElement pov, FamilyInstance voidInstance)
		{
			if (pov == null || voidInstance == null)
				return true;

			if (!isParameterEqual(voidInstance, CPovProperties.OwnerParamGUID, pov.owner))
				return false;
			if (!isParameterEqual(voidInstance, CPovProperties.MC_Provision_Host, pov.ProvisionHost))
				return false;
			if (!isParameterEqual(voidInstance, CPovProperties.MC_Provision_Type, pov.ProvisionType))
				return false;
			if (!isParameterEqual(voidInstance, CPovProperties.MC_Fire_Rating, pov.FireRating))
				return false;

			if (!string.IsNullOrEmpty(pov.status) && POVPlugInSettings.Default.isStatusLocked(pov.status))
			{
				// -1 means the void family has no lock parameter.
				if (ParameterUtils.getParameterAsInteger(voidInstance, CPovProperties.MC_Lock_Void) == 0)
					return false;
			}

			return true;
		}

		private static bool isParameterEqual(FamilyInstance instance, Guid guid, string value)
		{
			bool isExist;
			string current = ParameterUtils.getParameterAsString(instance, guid, out isExist);
			if (!isExist)
				return true;

			return string.Equals(current ?? string.Empty, value ?? string.Empty, StringComparison.Ordinal);
		}
		#endregion

		#region Size
		/// <summary>
		/// Compares the void's section with the row's size columns (mm): the radius for a round
		/// row (IsRectangular 0), width and height for a rectangular one (1). A void of the other
		/// shape never matches; a row of unknown shape is taken as matching. The length is not
		/// compared, because the void's length is the through-host length.
		/// </summary>
		public static bool checkPairedIsSameSize(FamilyInstance voidInstance, DataRow dRow)
		{
			if (voidInstance == null || dRow == null)
				return false;

			object shapeValue = dRow[(int)PovTableColumns.IsRectangular];
			if (shapeValue == null || shapeValue == DBNull.Value)
				return true;

			int shape = Convert.ToInt32(shapeValue);
			bool voidIsRound = ParameterUtils.isParameterExist(voidInstance, CPovProperties.RadiusParamName);

			if (shape == 0)
			{
				if (!voidIsRound)
					return false;

				double radius_mm = UnitUtils.feetTomm(ParameterUtils.getParameterAsDouble(voidInstance, CPovProperties.RadiusParamName));
				return isSameSize(radius_mm, rowValue(dRow, PovTableColumns.Radius));
			}
			else if (shape == 1)
			{
				if (voidIsRound)
					return false;

				double width_mm = UnitUtils.feetTomm(ParameterUtils.getParameterAsDouble(voidInstance, CPovProperties.WidthParamName));
				double height_mm = UnitUtils.feetTomm(ParameterUtils.getParameterAsDouble(voidInstance, CPovProperties.HeightParamName));
				return isSameSize(width_mm, rowValue(dRow, PovTableColumns.Width))
					&& isSameSize(height_mm, rowValue(dRow, PovTableColumns.Height));
			}

			return true;
		}

		/// <summary>
		/// Compares the section of provision and void within 1 mm: the radius when the void is
		/// round, width and height otherwise; a provision of known, different shape never matches.
		/// The length is compared only for a void without host (a free-standing counterpart),
		/// since a hosted void runs through its host whatever the provision's length, and only
		/// when both lengths are known. instance is the void's family instance.
		/// </summary>
		public static bool checkPairedIsSameSize(FamilyInstance instance, POVElement pov, VoidElement aVoid)
		{
			if (pov == null || aVoid == null)
				return false;

			if (pov.shape != -1 && pov.shape != aVoid.shape)
				return false;

			if (aVoid.isCirculer())
			{
				if (!isSameSize(pov.radius_mm, aVoid.radius_mm))
					return false;
			}
			else
			{
				if (!isSameSize(pov.width_mm, aVoid.width_mm) || !isSameSize(pov.height_mm, aVoid.height_mm))
					return false;
			}

			if (aVoid.host == null && pov.length_mm > 0.0 && aVoid.length_mm > 0.0)
			{
				if (!isSameSize(pov.length_mm, aVoid.length_mm))
					return false;
			}

			return true;
		}

		private static bool isSameSize(double a_mm, double b_mm)
		{
			return Math.Abs(a_mm - b_mm) <= SizeTolerance_mm;
		}

		private static double rowValue(DataRow dRow, PovTableColumns column)
		{
			object value = dRow[(int)column];
			if (value == null || value == DBNull.Value)
				return 0.0;

			return Convert.ToDouble(value);
		}
		#endregion

		#region Location and orientation
		/// <summary>
		/// Same location when the two insertion points coincide within 1 mm, or, for a hosted
		/// void, when the void's point lies on the provision's axis (within 1 mm) and the void's
		/// stretch along the axis (its point plus/minus its length) meets the provision's
		/// (location to location + length along direction). A void without host must coincide.
		/// The instances are the void's and the provision's (not used beyond the elements).
		/// </summary>
		public static bool checkPairedIsInSameLocation(FamilyInstance voidInstance, FamilyInstance povInstance, VoidElement aVoid, POVElement pov)
		{
			if (aVoid == null || pov == null || aVoid.location_ft == null || pov.location_ft == null)
				return false;

			double tolerance = UnitUtils.mmTofeet(LocationTolerance_mm);
			XYZ offset = aVoid.location_ft.Subtract(pov.location_ft);
			if (offset.GetLength() <= tolerance)
				return true;

			if (aVoid.host == null)
				return false;

			XYZ axis = CommonUtil.normalizeOrNull(pov.direction);
			if (axis == null)
				return false;

			double along = offset.DotProduct(axis);
			double across = offset.Subtract(axis.Multiply(along)).GetLength();
			if (across > tolerance)
				return false;

			double povLength = Math.Max(pov.length_ft, 0.0);
			double voidLength = Math.Max(aVoid.length_ft, 0.0);
			return (along + voidLength >= -tolerance) && (along - voidLength <= povLength + tolerance);
		}

		/// <summary>
		/// Same orientation when the void's direction is parallel to the provision's (either
		/// sense, within 0.002 rad) and, unless both are round, the face directions are parallel
		/// too. A void without host may instead share the provision's frame: hand and facing
		/// of both instances parallel in host coordinates.
		/// </summary>
		public static bool checkPairedIsInSameOrientation(FamilyInstance voidInstance, FamilyInstance povInstance, VoidElement aVoid, POVElement pov)
		{
			if (aVoid == null || pov == null)
				return false;

			if (CommonUtil.isParallel(aVoid.direction, pov.direction))
			{
				bool isRound = aVoid.isCirculer() && pov.shape != 1;
				if (isRound || CommonUtil.isParallel(aVoid.faceDirection, pov.faceDirection))
					return true;
			}

			if (aVoid.host == null && voidInstance != null && povInstance != null)
			{
				Transform voidTransform = POVData.getTransform(voidInstance.Document.Title);
				Transform povTransform = POVData.getTransform(povInstance.Document.Title);
				if (voidInstance.HandOrientation == null || voidInstance.FacingOrientation == null
					|| povInstance.HandOrientation == null || povInstance.FacingOrientation == null)
					return false;

				return CommonUtil.isParallel(voidTransform.OfVector(voidInstance.HandOrientation), povTransform.OfVector(povInstance.HandOrientation))
					&& CommonUtil.isParallel(voidTransform.OfVector(voidInstance.FacingOrientation), povTransform.OfVector(povInstance.FacingOrientation));
			}

			return false;
		}
		#endregion
	}
}
