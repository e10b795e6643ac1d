using System;
using System.Data;
using Welvidor.RevitAPI.Element;
using Autodesk.Revit.DB;

using RevitPOVPlugIn.Data;
using RevitPOVPlugIn.Utils;
using ParameterUtils = RevitPOVPlugIn.Utils.ParameterUtils;
using UnitUtils = RevitPOVPlugIn.Utils.UnitUtils;


namespace RevitPOVPlugIn
{
	/// <summary>
	/// Opening element that adds level, status, comments, version and a version-dependent
	/// orientation on top of the base data.
	/// </summary>
	public class POVElement:POVElementBase
	{
		public POVElement(FamilyInstance familyInsPOV, Transform transform)
			:base(familyInsPOV,transform)
		{
			Init(familyInsPOV, transform);
		}

		private void Init(FamilyInstance familyInsPOV, Transform transform)
		{
			bool bReadOk = false;
			level = ParameterUtils.getParameterAsString(familyInsPOV, BuiltInParameter.FAMILY_LEVEL_PARAM, out bReadOk);
			status = ParameterUtils.getParameterAsString(familyInsPOV, CPovProperties.StatusParamGUID, out bReadOk);
			// Status is only kept when the parameter was read; otherwise it is empty.
			if (!bReadOk)
				status = String.Empty; //BelviLix POV Family

			// Appending an empty string turns a null result into "".
			comments = (ParameterUtils.getParameterAsString(familyInsPOV, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, out bReadOk)) + string.Empty;

			// type
			shape = ParameterUtils.getParameterAsInteger(familyInsPOV, CPovProperties.IsRectangularParamName);
			// -1 means the rectangular flag is absent, so the shape is guessed: a radius parameter
			// gives circular (0), a width gives rectangular (1), else it stays -1.
			if (shape == -1)
			{
				if (ParameterUtils.isParameterExist(familyInsPOV, CPovProperties.RadiusParamName))
					shape = 0;
				else if(ParameterUtils.isParameterExist(familyInsPOV, CPovProperties.WidthParamName) || ParameterUtils.isParameterExist(familyInsPOV, CPovProperties.WidthParamName))
					shape = 1;

			}

			//additionalLength
			additionalLength_mm = UnitUtils.feetTomm(ParameterUtils.getParameterAsDouble(familyInsPOV, CPovProperties.AdditionalLengthParamName));

			//load the version of the POV element
			POVVersion version = ParameterUtils.getPOVVersion(familyInsPOV);
			this.version = (int)version;

			XYZ vector = XYZ.Zero;

			PFVFamilySettings familySettings = new PFVFamilySettings(familyInsPOV.Symbol.Family);
			// The normal comes from a different source per family version: stored parameters,
			// orientations by family type, or the hand orientation.
			if (version == POVVersion.BelviLix2)
			{
				//load the location of the normal vector
				double nx = ParameterUtils.getParameterAsDouble(familyInsPOV, CPovProperties.NormalXParamName);
				double ny = ParameterUtils.getParameterAsDouble(familyInsPOV, CPovProperties.NormalYParamName);
				double nz = ParameterUtils.getParameterAsDouble(familyInsPOV, CPovProperties.NormalZParamName);

				vector = new XYZ(nx, ny, nz);
			}
			else if (version == POVVersion.BelviLix3)
			{
				//now load the oientation vectors
				if (PFVFamilySettings.IsHorizontal(familySettings.FamilyType))
				{
					vector = handOrientation;
				}
				else if (PFVFamilySettings.IsVertical(familySettings.FamilyType))
				{
					// Vertical families take the normal from facing × hand; mirroring flips the
					// handedness, hence the negation.
					vector = facingOrientation.CrossProduct(handOrientation);

					if (familyInsPOV.Mirrored)
						vector = vector.Negate();
				}
			}
			else
			{
				vector = handOrientation;
			}
			frontAngle = ParameterUtils.getParameterAsDouble(familyInsPOV, CPovProperties.DirectionParamName);
			// The normal is taken into the host document's coordinates before normalising, so
			// direction and faceDirection below see the transformed value.
			if (transform != null)
				vector = transform.OfVector(vector);
			normal = vector.Normalize();
			vRotation = ParameterUtils.getParameterAsDouble(familyInsPOV, CPovProperties.VRotationParamName);

			// Must run after normal, frontAngle and vRotation are set, since it reads all three.
			direction = calculatePOVDirection();
			//if we have BelviLix3 POV's so we need get the true ibject-orientation with facing and not to create this ourself as with the others
			if (version == POVVersion.BelviLix3)
			{
				if (null != transform)
				{
					faceDirection = transform.OfVector(facingOrientation);
					faceDirection = faceDirection.Normalize();
				}
				else
					faceDirection = facingOrientation;

				//for vertical openings we must cross this vector with normal to get the correct face orientation
				if (PFVFamilySettings.IsVertical(familySettings.FamilyType))
				{
					// Vertical openings need normal × facing, as the raw facing lies along the
					// opening there.
					faceDirection = normal.CrossProduct(faceDirection);
				}
			}
			else
			{
				faceDirection = calculatePOVFaceDirection();
			}
		}

		public static FamilyInstance getPOVFamilyInstance(DataRow dRow, Document activeDoc)
		{

			// Columns POVUID and DocName of the report row hold the element unique id and the
			// document title.
			string povElementUID = Convert.ToString(dRow[(int)PovTableColumns.POVUID]);
			string docName = Convert.ToString(dRow[(int)PovTableColumns.DocName]);

			//find document
			Document povDoc = null;
			foreach (Document openedDoc in activeDoc.Application.Documents)
			{
				// Matches by title, so the first open document with that title wins when two share
				// it.
				if (docName == openedDoc.Title)
				{
					povDoc = openedDoc;
					break;
				}
			}
			if (null != povDoc)
			{
				Element povElement = povDoc.GetElement(povElementUID); //UID in revit 2017
				if (null != povElement)
					return povElement as FamilyInstance;
				else
					return null;
			}
			else
				return null;
		}

		private XYZ calculatePOVDirection()
		{
			XYZ direction = null;
			XYZ normal = null;
			normal = this.normal;
			if (this.version == (int)POVVersion.BelviLix3)
				return this.normal;
			if (this.version == (int)POVVersion.BelviLix2)
			{
				//Smart Architectural Automatic
				if (CommonUtil.isAutomaticPOV(normal, this.handOrientation, this.facingOrientation, this.frontAngle) ||
				 CommonUtil.isManulVerticalPOV(normal, this.handOrientation, this.facingOrientation, this.frontAngle))
				{
					direction = CommonUtil.getNormalForPOV(normal, this.frontAngle, this.handOrientation, this.facingOrientation);
					direction = direction.CrossProduct(normal);
					return normal;
				}
			}
			//Smart manual , General model free standing  || BelviLix all version
			if (this.version == (int)POVVersion.BelviLix2 && CommonUtil.isManulHorizontalPOV(normal, this.handOrientation, this.facingOrientation, this.frontAngle)
				|| (this.version == (int)POVVersion.GeneralModel || this.version == (int)POVVersion.BelviLix3))
			{
				//the same for all
				direction = this.facingOrientation;
				//If there is no rotation this is the same as the top view, so return a vector to represent this (its not enough to return the facingOrientation)
				if (this.vRotation == 0.0)
				{
					Transform transV = Transform.Identity;
					transV.BasisX = this.handOrientation;
					transV.BasisY = this.facingOrientation;
					transV.BasisZ = this.handOrientation.CrossProduct(this.facingOrientation);

					//calculate the new direction vector
					normal = transV.OfVector(normal).Normalize();
				}
				else if (System.Math.Abs(vRotation - (Math.PI / 2)) < 0.001 || System.Math.Abs(vRotation - (3 * Math.PI / 2)) < 0.001)
				{//else if vertical rotation is 90 / 270 degrees use the handOrientation as dir vector
					normal = handOrientation.CrossProduct(facingOrientation);
				}
				else
				{//Else it is used a different vector. This assumes that the handOrientation and the top view vrotate independently.
					XYZ zCom = handOrientation.CrossProduct(facingOrientation);
					// Example: vRotation = π/4 gives X scaled by about 0.707 and Z = up.Z × 0.707,
					// with Y unchanged.
					normal = new XYZ(handOrientation.X * Math.Cos(vRotation), handOrientation.Y, zCom.Z * Math.Sin(vRotation));

				}
			}
			return normal;
		}

		private XYZ calculatePOVFaceDirection()
		{
			XYZ povFaceDirection = null;
			XYZ normal = null;

			normal = this.normal;

			if (this.version == (int)POVVersion.BelviLix2)
			{
				//Smart Architectural Automatic
				if (CommonUtil.isAutomaticPOV(normal, this.handOrientation, this.facingOrientation, this.frontAngle) ||
				 CommonUtil.isManulVerticalPOV(normal, this.handOrientation, this.facingOrientation, this.frontAngle))
				{
					povFaceDirection = CommonUtil.getNormalForPOV(normal, this.frontAngle, this.handOrientation, this.facingOrientation);
					povFaceDirection = povFaceDirection.CrossProduct(normal);
					return povFaceDirection;
				}
			}
			//Smart manual , General model free standing  || BelviLix all version
			if ((this.version == (int)POVVersion.BelviLix2 && CommonUtil.isManulHorizontalPOV(normal, this.handOrientation, this.facingOrientation, this.frontAngle))
				|| (this.version == (int)POVVersion.GeneralModel || this.version == (int)POVVersion.BelviLix3))
			{
				//the same for all
				povFaceDirection = POVData.getTransform(this.docName).OfVector(this.facingOrientation);
			}
			else
			{
				povFaceDirection = CommonUtil.getNormalForPOV(normal, this.frontAngle, this.handOrientation, this.facingOrientation);
				povFaceDirection = povFaceDirection.CrossProduct(normal);
			}
			return povFaceDirection;
		}


		#region properties
		public double additionalLength_mm
		{
			get;
			private set;
		}

		public string level
		{
			get;
			private set;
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

		public int version
		{
			get;
			private set;
		}

		public double vRotation
		{
			get;
			private set;
		}
		#endregion


		public void Scale(double factor = 1.0)
		{
			// A near-zero factor would collapse the sizes, so it is ignored.
			if (Math.Abs(factor) <= 0.0000001)
				return;

			// Shifts the location back by half the added length so the opening grows evenly about
			// its centre; factor 1.2 on a 1 ft length moves it 0.1 ft.
			location_ft -= direction * length_ft * (factor - 1.0) / 2;

			length_mm *= factor;
			width_mm *= factor;
			height_mm *= factor;

			radius_mm *= factor;
		}
	}
}
