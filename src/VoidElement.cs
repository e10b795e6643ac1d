/*
 * Builds a void opening from a family instance on top of the shared base data. The shape is round
 * when the family has a radius parameter and rectangular when it has none. The host element is
 * kept. The direction is the cross product of hand and facing, and the face direction is the hand
 * orientation, both mapped through the transform.
 */
using Autodesk.Revit.DB;
using RevitPOVPlugIn.Data;
using RevitPOVPlugIn.Utils;
using System;
using ParameterUtils = RevitPOVPlugIn.Utils.ParameterUtils;

namespace RevitPOVPlugIn
{
	public class VoidElement:POVElementBase
	{
		public VoidElement(FamilyInstance familyInsVoid, Transform transform):
			base(familyInsVoid,transform)
		{
			// type
			if (ParameterUtils.isParameterExist(familyInsVoid, CPovProperties.RadiusParamName))
				shape = 0;
			else
				shape = 1;

			host = familyInsVoid.Host;

			// For example, hand (1,0,0) and facing (0,1,0) give (0,0,1) before the transform.
			// Transform is never null here, because the base constructor has already rejected
			// null.
			direction = transform.OfVector(handOrientation.CrossProduct(facingOrientation));
			faceDirection = transform.OfVector(handOrientation);

		}

		public string status
		{
			get;
			private set;
		}

		public string comments
		{
			get;
			private set;
		}

		

		public Autodesk.Revit.DB.Element host
		{get;private set;}

		
		/// <summary>
		/// Maps the normal through the transform and rescales the result to unit length, unlike the
		/// direct assignments in the constructor.
		/// </summary>
		private XYZ calculateDirection(Transform transform)
		{
			XYZ direction = null;
			direction = normal;
			direction = transform.OfVector(direction);
			direction = direction.Normalize();
			return direction;
		}

		private XYZ calculateFaceDirection(Transform transform)
		{
			XYZ direction = null;
			direction = handOrientation;
			direction = transform.OfVector(direction);
			direction = direction.Normalize();
			return direction;
		}

	}
}
