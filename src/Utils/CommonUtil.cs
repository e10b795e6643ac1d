using System;
using System.Data;
using Autodesk.Revit.DB;

namespace RevitPOVPlugIn.Utils
{
	/// <summary>
	/// Shared helpers: images, worksharing permission, picked references and the orientation and
	/// search box of a provision. Lengths and points are in feet (internal units).
	/// </summary>
	public static class CommonUtil
	{
		/// <summary>
		/// 0.002 rad (about 0.11 degrees), the angle the rotate code treats as parallel.
		/// </summary>
		private const double AngleTolerance = 0.002;
		private const double ZeroLength = 1e-9;

		#region Images
		/// <summary>
		/// The ribbon's conversion, for a type's preview image; a type without a preview gives null.
		/// </summary>
		public static System.Windows.Media.Imaging.BitmapSource ConvertToBitmapSource(System.Drawing.Bitmap bitmap)
		{
			return bitmap == null ? null : RevitPOVPlugInUI.Ribbon.ConvertToBitmapSource(bitmap);
		}
		#endregion

		#region Document
		/// <summary>
		/// An element of doc may be edited when it is not owned by another user and its workset is
		/// open and not owned by another user. Elements not found in doc (for example elements of
		/// linked models) are never editable; in a model that is not workshared every element is.
		/// </summary>
		public static bool permissionToEdit(Document doc, string uniqueId)
		{
			if (doc == null || string.IsNullOrEmpty(uniqueId))
				return false;

			Element elem = doc.GetElement(uniqueId);
			if (elem == null)
				return false;

			if (!doc.IsWorkshared)
				return true;

			CheckoutStatus status = WorksharingUtils.GetCheckoutStatus(doc, elem.Id);
			if ((status != CheckoutStatus.OwnedByCurrentUser) && (status != CheckoutStatus.NotOwned))
				return false;

			WorksetId worksetId = doc.GetWorksetId(elem.Id);
			if (worksetId != null && worksetId != WorksetId.InvalidWorksetId)
			{
				WorksetTable worksetTable = doc.GetWorksetTable();
				Workset workset = (worksetTable != null) ? worksetTable.GetWorkset(worksetId) : null;
				if (workset != null)
				{
					if (!workset.IsOpen)
						return false;

					// A workset held by someone else blocks the edit even if the element is free.
					if (!workset.IsEditable && !string.IsNullOrEmpty(workset.Owner)
						&& !string.Equals(workset.Owner, doc.Application.Username, StringComparison.OrdinalIgnoreCase))
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// A reference picked in a linked model names the link instance (ElementId) and the element
		/// inside the link (LinkedElementId); the element is then taken from the link's document.
		/// Any other reference is resolved in doc.
		/// </summary>
		public static Element getReferenceElement(Document doc, Reference reference)
		{
			if (doc == null || reference == null || reference.ElementId == null)
				return null;

			Element elem = doc.GetElement(reference.ElementId);

			RevitLinkInstance linkInstance = elem as RevitLinkInstance;
			if (linkInstance != null && reference.LinkedElementId != null && reference.LinkedElementId != ElementId.InvalidElementId)
			{
				Document linkDoc = linkInstance.GetLinkDocument();
				if (linkDoc == null)
					return null;

				return linkDoc.GetElement(reference.LinkedElementId);
			}

			return elem;
		}
		#endregion

		#region DataRow
		/// <summary>
		/// The LocX/LocY/LocZ columns: the provision's insertion point in feet, as read from its
		/// own model (no link transform). Null when the row has no location.
		/// </summary>
		public static XYZ getLocation(DataRow dRow)
		{
			if (dRow == null)
				return null;

			if (isEmpty(dRow[(int)PovTableColumns.LocX]) || isEmpty(dRow[(int)PovTableColumns.LocY]) || isEmpty(dRow[(int)PovTableColumns.LocZ]))
				return null;

			return new XYZ(toDouble(dRow[(int)PovTableColumns.LocX]),
				toDouble(dRow[(int)PovTableColumns.LocY]),
				toDouble(dRow[(int)PovTableColumns.LocZ]));
		}

		/// <summary>
		/// The POV_Normal_X/Y/Z columns as stored (the provision's normal in host coordinates);
		/// missing values read as 0.
		/// </summary>
		public static XYZ getNormal(DataRow dRow)
		{
			if (dRow == null)
				return XYZ.Zero;

			return new XYZ(toDouble(dRow[(int)PovTableColumns.POV_Normal_X]),
				toDouble(dRow[(int)PovTableColumns.POV_Normal_Y]),
				toDouble(dRow[(int)PovTableColumns.POV_Normal_Z]));
		}

		/// <summary>
		/// The axis direction of the row's provision, from the provision itself; null when it is
		/// not found in the open documents.
		/// </summary>
		public static XYZ calculatePOVDirection(DataRow dRow, Document doc)
		{
			return getPOVElement(dRow, doc)?.direction;
		}

		/// <summary>
		/// The face (width) direction of the row's provision, found as for calculatePOVDirection.
		/// </summary>
		public static XYZ calculatePOVFaceDirection(DataRow dRow, Document doc)
		{
			return getPOVElement(dRow, doc)?.faceDirection;
		}

		private static POVElement getPOVElement(DataRow dRow, Document doc)
		{
			FamilyInstance instance = (dRow == null || doc == null) ? null : POVElement.getPOVFamilyInstance(dRow, doc);
			return instance == null ? null : new POVElement(instance, POVData.getTransform(instance.Document.Title));
		}
		#endregion

		#region Provision box
		/// <summary>
		/// The axis-aligned box around the provision's prism: it starts at location and runs
		/// length along direction, with width along faceDirection and height across both (the same
		/// layout as the dummy solid). Without a usable face direction the section is taken as a
		/// square of the larger side. False, with a null box, when location or direction is missing
		/// or every size is zero.
		/// </summary>
		public static bool getPovBox(XYZ location, double length, double width, double height, XYZ direction, XYZ faceDirection, out Outline box)
		{
			box = null;

			if (location == null)
				return false;

			XYZ axis = normalizeOrNull(direction);
			if (axis == null)
				return false;

			double l = (length > 0.0) ? length : 0.0;
			double w = (width > 0.0) ? width : 0.0;
			double h = (height > 0.0) ? height : 0.0;
			if (l <= ZeroLength && w <= ZeroLength && h <= ZeroLength)
				return false;

			XYZ across = perpendicularPart(faceDirection, axis);
			if (across == null)
			{
				across = anyPerpendicular(axis);
				w = h = Math.Max(w, h);
			}
			XYZ up = axis.CrossProduct(across).Normalize();

			double minX = double.MaxValue, minY = double.MaxValue, minZ = double.MaxValue;
			double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;
			foreach (double s in new double[] { 0.0, l })
			{
				foreach (double a in new double[] { -w / 2, w / 2 })
				{
					foreach (double b in new double[] { -h / 2, h / 2 })
					{
						XYZ p = location.Add(axis.Multiply(s)).Add(across.Multiply(a)).Add(up.Multiply(b));
						minX = Math.Min(minX, p.X);
						minY = Math.Min(minY, p.Y);
						minZ = Math.Min(minZ, p.Z);
						maxX = Math.Max(maxX, p.X);
						maxY = Math.Max(maxY, p.Y);
						maxZ = Math.Max(maxZ, p.Z);
					}
				}
			}

			box = new Outline(new XYZ(minX, minY, minZ), new XYZ(maxX, maxY, maxZ));
			return true;
		}
		#endregion

		#region Provision orientation
		/// <summary>
		/// Version 2 provisions come in three kinds. An automatic provision is placed unrotated
		/// (hand along X, facing along Y) and carries its whole orientation in the normal
		/// parameters. A manual one is rotated by the user: it is vertical when the normal runs
		/// along the instance's up axis (hand x facing) and horizontal when the normal lies in the
		/// instance's plan; any other normal on a rotated instance is none of the three.
		/// The front angle does not take part in the classification.
		/// </summary>
		public static bool isAutomaticPOV(XYZ normal, XYZ hand, XYZ facing, double frontAngle)
		{
			if (normalizeOrNull(normal) == null || normalizeOrNull(hand) == null || normalizeOrNull(facing) == null)
				return false;

			return isParallel(hand, XYZ.BasisX) && isParallel(facing, XYZ.BasisY);
		}

		public static bool isManulVerticalPOV(XYZ normal, XYZ hand, XYZ facing, double frontAngle)
		{
			if (normalizeOrNull(normal) == null || normalizeOrNull(hand) == null || normalizeOrNull(facing) == null)
				return false;

			if (isAutomaticPOV(normal, hand, facing, frontAngle))
				return false;

			return isParallel(normal, getUpVector(hand, facing));
		}

		public static bool isManulHorizontalPOV(XYZ normal, XYZ hand, XYZ facing, double frontAngle)
		{
			if (normalizeOrNull(normal) == null || normalizeOrNull(hand) == null || normalizeOrNull(facing) == null)
				return false;

			if (isAutomaticPOV(normal, hand, facing, frontAngle))
				return false;

			return isPerpendicular(normal, getUpVector(hand, facing));
		}

		/// <summary>
		/// A unit vector across the normal that, crossed with the normal, gives the face
		/// direction. At front angle 0 it is the instance's up axis (hand x facing) made
		/// perpendicular to the normal, or the facing when the normal itself is vertical; the
		/// front angle (radians) turns it about the normal. For a normal along the hand and angle
		/// 0 the face direction is the facing, as for manually placed horizontal provisions.
		/// </summary>
		public static XYZ getNormalForPOV(XYZ normal, double frontAngle, XYZ hand, XYZ facing)
		{
			XYZ axis = normalizeOrNull(normal);
			if (axis == null)
				return XYZ.Zero;

			XYZ reference = perpendicularPart(getUpVector(hand, facing), axis);
			if (reference == null)
				reference = perpendicularPart(facing, axis);
			if (reference == null)
				reference = perpendicularPart(hand, axis);
			if (reference == null)
				reference = anyPerpendicular(axis);

			if (frontAngle != 0.0 && !double.IsNaN(frontAngle) && !double.IsInfinity(frontAngle))
			{
				reference = reference.Multiply(Math.Cos(frontAngle)).Add(axis.CrossProduct(reference).Multiply(Math.Sin(frontAngle)));
			}

			return reference.Normalize();
		}

		private static XYZ getUpVector(XYZ hand, XYZ facing)
		{
			XYZ up = null;
			if (hand != null && facing != null)
				up = normalizeOrNull(hand.CrossProduct(facing));

			return up ?? XYZ.BasisZ;
		}
		#endregion

		#region Vector helpers
		internal static XYZ normalizeOrNull(XYZ vector)
		{
			if (vector == null)
				return null;

			double length = vector.GetLength();
			if (length < ZeroLength || double.IsNaN(length) || double.IsInfinity(length))
				return null;

			return vector.Multiply(1.0 / length);
		}

		/// <summary>
		/// Parallel or antiparallel within the angle tolerance; false when either is missing.
		/// </summary>
		internal static bool isParallel(XYZ a, XYZ b)
		{
			XYZ na = normalizeOrNull(a);
			XYZ nb = normalizeOrNull(b);
			if (na == null || nb == null)
				return false;

			return na.CrossProduct(nb).GetLength() <= Math.Sin(AngleTolerance);
		}

		internal static bool isPerpendicular(XYZ a, XYZ b)
		{
			XYZ na = normalizeOrNull(a);
			XYZ nb = normalizeOrNull(b);
			if (na == null || nb == null)
				return false;

			return Math.Abs(na.DotProduct(nb)) <= Math.Sin(AngleTolerance);
		}

		/// <summary>
		/// The part of vector across the unit axis, normalised; null when vector is missing or
		/// (nearly) parallel to the axis.
		/// </summary>
		private static XYZ perpendicularPart(XYZ vector, XYZ axis)
		{
			XYZ unit = normalizeOrNull(vector);
			if (unit == null)
				return null;

			XYZ across = unit.Subtract(axis.Multiply(unit.DotProduct(axis)));
			if (across.GetLength() <= Math.Sin(AngleTolerance))
				return null;

			return across.Normalize();
		}

		private static XYZ anyPerpendicular(XYZ axis)
		{
			XYZ helper = (Math.Abs(axis.Z) < 0.9) ? XYZ.BasisZ : XYZ.BasisX;
			return helper.CrossProduct(axis).Normalize();
		}
		#endregion

		#region Value helpers
		private static bool isEmpty(object value)
		{
			return value == null || value == DBNull.Value || (value is string && string.IsNullOrEmpty((string)value));
		}

		private static double toDouble(object value)
		{
			if (isEmpty(value))
				return 0.0;

			try
			{
				return Convert.ToDouble(value);
			}
			catch (Exception)
			{
				return 0.0;
			}
		}
		#endregion
	}
}
