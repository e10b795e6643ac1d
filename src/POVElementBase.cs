/*
 * Reads the data that POV openings and voids share from a Revit family instance. It reads text
 * parameters, the ids, the sizes in millimetres and the insertion point, and it normalizes the
 * hand and facing orientations. The insertion point is mapped through the given transform.
 * Subclasses then set shape, direction and faceDirection. The foot-valued size properties are
 * recomputed from the millimetre values on every read, so a change to a millimetre value also
 * changes them.
 */
using System;
using Autodesk.Revit.DB;

using Welvidor.RevitAPI.Element;

using RevitPOVPlugIn.Utils;
using ParameterUtils = RevitPOVPlugIn.Utils.ParameterUtils;
using UnitUtils = RevitPOVPlugIn.Utils.UnitUtils;

namespace RevitPOVPlugIn
{
	public class POVElementBase
	{
		public POVElementBase (FamilyInstance familyIns, Transform transform)
		{
			// Both arguments are required, so subclasses can use transform without checking it for
			// null.
			if (null == familyIns) throw new ArgumentNullException("familyIns");
			if (null == transform) throw new ArgumentNullException("transform");

			bool bReadOk;
			owner = ParameterUtils.getParameterAsString(familyIns, CPovProperties.OwnerParamGUID, out bReadOk);
			ProvisionHost = ParameterUtils.getParameterAsString(familyIns, CPovProperties.MC_Provision_Host, out bReadOk);
			ProvisionType = ParameterUtils.getParameterAsString(familyIns, CPovProperties.MC_Provision_Type, out bReadOk);
			FireRating = ParameterUtils.getParameterAsString(familyIns, CPovProperties.MC_Fire_Rating, out bReadOk);

			// id
			id = ElemId.GetValue(familyIns.Id);
			uId = familyIns.UniqueId;
			// The document title is kept so that a row can later be matched back to an open
			// document by title, as POVElement.getPOVFamilyInstance does.
			docName = familyIns.Document.Title;
			
			// size
			radius_mm = UnitUtils.feetTomm(ParameterUtils.getParameterAsDouble(familyIns, CPovProperties.RadiusParamName));
			width_mm = UnitUtils.feetTomm(ParameterUtils.getParameterAsDouble(familyIns, CPovProperties.WidthParamName));
			height_mm = UnitUtils.feetTomm(ParameterUtils.getParameterAsDouble(familyIns, CPovProperties.HeightParamName));
			// A round opening has no width or height of its own, so both fall back to the
			// diameter. For example, a radius of 50 mm with a width that reads 0 gives a width of
			// 100 mm.
			if (width_mm == 0.0) width_mm = 2 * radius_mm;
			if (height_mm == 0.0) height_mm = 2 * radius_mm;

			// location
			LocationPoint pt = familyIns.Location as LocationPoint;
			// The instance must be point-based: for any other location the as-cast gives null and
			// this line throws.
			XYZ origin = pt.Point;
			// The point is mapped through the transform, so location_ft is expressed in the
			// transform's coordinate system and not in the instance's own document.
			origin = transform.OfPoint(origin);
			location_ft = origin;
			
			length_mm = UnitUtils.feetTomm(ParameterUtils.getParameterAsDouble(familyIns, CPovProperties.LengthParamName));


			// the orientations are always OK, even for manually vertical, standing POVs
			XYZ facingOrientation_l = familyIns.FacingOrientation;
			XYZ handOrientation_l = familyIns.HandOrientation;

			// Both orientations are stored as unit vectors, so later cross products of them depend
			// only on their directions.
			facingOrientation = facingOrientation_l.Normalize();
			handOrientation = handOrientation_l.Normalize();
		}

		public double length_mm
		{
			get;
			protected set;
		}

		public double width_mm
		{
			get;
			protected set;
		}

		public double height_mm
		{
			get;
			protected set;
		}

		public double radius_mm
		{
			get;
			protected set;
		}

		/// <summary>
		/// Derived on every read from length_mm, so a change made by POVElement.Scale shows up here
		/// at once.
		/// </summary>
		public double length_ft
		{
			get
			{
				return UnitUtils.mmTofeet(length_mm); 
			}
		}

		public double width_ft
		{
			get
			{
				return UnitUtils.mmTofeet(width_mm);
			}
		}

		public double height_ft
		{
			get
			{
				return UnitUtils.mmTofeet(height_mm);
			}
		}

		public double radius_ft
		{
			get
			{
				return UnitUtils.mmTofeet(radius_mm); 
			}
		}

		public int shape
		{
			get;
			protected set;
		}	

		public double frontAngle
		{
			get;
			protected set;
		}

		public XYZ normal
		{
			get;
			protected set;
		}

		public XYZ location_ft
		{
			get;
			protected set;
		}

		public long id
		{
			get;
			protected set;	
		}

		public string uId
		{
			get;
			protected set;
		}

		public XYZ handOrientation
		{
			get;
			protected set;
		}


		public XYZ facingOrientation
		{
			get;
			protected set;
		}


		public XYZ direction
		{
			get;
			protected set;
		}


		public XYZ faceDirection
		{
			get;
			protected set;
		}

		public string docName
		{
			get;
			protected set;
		}


		/// <summary>
		/// Shape code 0 means round; subclasses set shape from the family's parameters.
		/// </summary>
		public bool isCirculer()
		{
			return (0 == shape);
			
		}
		
		public string ProvisionType
		{
			get;
			private set;
		}
		
		public string ProvisionHost
		{
			get;
			private set;
		}
		
		public string FireRating
		{
			get;
			private set;
		}

		public string owner
		{
			get;
			private set;
		}




	}
}
