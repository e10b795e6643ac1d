using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RevitPOVPlugIn.Utils
{
	/// <summary>
	/// Where a provision's axis (the line through its location along its direction) crosses the
	/// planar faces of a host element. The void is placed on the face where the axis enters the
	/// host and runs through it to the next face where the axis leaves.
	/// </summary>
	public static class ElementFaceUtils
	{
		private const double ParallelTolerance = 1e-6;
		private const double FaceTolerance_mm = 1.0;

		private class AxisHit
		{
			public PlanarFace Face;
			public XYZ Point;
			public double Parameter;
			public bool IsEntry;
			public bool IsOnFace;
		}

		/// <summary>
		/// Length in mm of the provision's axis inside the host, from the entry face chosen by
		/// GetFaceForHost to the first face after it where the axis leaves; 0 when the axis does
		/// not cross the host.
		/// </summary>
		public static double CalculateVoidLength_mm(Element host, POVElement pov)
		{
			XYZ origin;
			XYZ axis;
			if (!getAxis(pov, out origin, out axis))
				return 0.0;

			List<AxisHit> hits = getAxisHits(host, origin, axis);
			AxisHit entry = getEntryHit(hits);
			if (entry == null)
				return 0.0;

			AxisHit exit = getExitHit(hits, entry, entry.IsOnFace);
			if (exit == null && entry.IsOnFace)
				exit = getExitHit(hits, entry, false);
			if (exit == null)
				return 0.0;

			return UnitUtils.feetTomm(exit.Parameter - entry.Parameter);
		}

		/// <summary>
		/// The planar host face where the provision's axis enters the host (face normal against
		/// the direction) nearest to the provision's location, with the crossing point. Faces the
		/// axis meets inside their outline win over those it meets only inside the host's bounding
		/// box (as happens where the host is already cut by a void). Null when there is none.
		/// </summary>
		public static Face GetFaceForHost(Element host, POVElement pov, out XYZ pointOnFace)
		{
			pointOnFace = null;

			XYZ origin;
			XYZ axis;
			if (!getAxis(pov, out origin, out axis))
				return null;

			AxisHit entry = getEntryHit(getAxisHits(host, origin, axis));
			if (entry == null)
				return null;

			pointOnFace = entry.Point;
			return entry.Face;
		}

		private static bool getAxis(POVElement pov, out XYZ origin, out XYZ axis)
		{
			origin = null;
			axis = null;
			if (pov == null || pov.location_ft == null)
				return false;

			origin = pov.location_ft;
			axis = CommonUtil.normalizeOrNull(pov.direction);
			return axis != null;
		}

		private static AxisHit getEntryHit(List<AxisHit> hits)
		{
			AxisHit best = null;
			foreach (AxisHit hit in hits)
			{
				if (!hit.IsEntry)
					continue;

				if (best == null
					|| (hit.IsOnFace && !best.IsOnFace)
					|| (hit.IsOnFace == best.IsOnFace && Math.Abs(hit.Parameter) < Math.Abs(best.Parameter)))
				{
					best = hit;
				}
			}
			return best;
		}

		private static AxisHit getExitHit(List<AxisHit> hits, AxisHit entry, bool onFaceOnly)
		{
			double minGap = UnitUtils.mmTofeet(FaceTolerance_mm);
			AxisHit best = null;
			foreach (AxisHit hit in hits)
			{
				if (hit.IsEntry || (onFaceOnly && !hit.IsOnFace))
					continue;

				if (hit.Parameter <= entry.Parameter + minGap)
					continue;

				if (best == null || hit.Parameter < best.Parameter)
					best = hit;
			}
			return best;
		}

		private static List<AxisHit> getAxisHits(Element host, XYZ origin, XYZ axis)
		{
			List<AxisHit> hits = new List<AxisHit>();
			if (host == null)
				return hits;

			Options options = new Options();
			options.ComputeReferences = true;
			options.DetailLevel = ViewDetailLevel.Fine;

			GeometryElement geometry = host.get_Geometry(options);
			if (geometry == null)
				return hits;

			double tolerance = UnitUtils.mmTofeet(FaceTolerance_mm);
			BoundingBoxXYZ box = host.get_BoundingBox(null);

			List<PlanarFace> faces = new List<PlanarFace>();
			collectPlanarFaces(geometry, faces);

			foreach (PlanarFace face in faces)
			{
				XYZ normal = CommonUtil.normalizeOrNull(face.FaceNormal);
				XYZ faceOrigin = face.Origin;
				if (normal == null || faceOrigin == null)
					continue;

				double cosine = normal.DotProduct(axis);
				if (Math.Abs(cosine) < ParallelTolerance)
					continue;

				double parameter = faceOrigin.Subtract(origin).DotProduct(normal) / cosine;
				XYZ point = origin.Add(axis.Multiply(parameter));

				bool isOnFace = isPointOnFace(face, point, tolerance);
				if (!isOnFace && !isInBox(box, point, tolerance))
					continue;

				AxisHit hit = new AxisHit();
				hit.Face = face;
				hit.Point = point;
				hit.Parameter = parameter;
				hit.IsEntry = cosine < 0.0;
				hit.IsOnFace = isOnFace;
				hits.Add(hit);
			}

			return hits;
		}

		private static void collectPlanarFaces(GeometryElement geometry, List<PlanarFace> faces)
		{
			foreach (GeometryObject geometryObject in geometry)
			{
				Solid solid = geometryObject as Solid;
				if (solid != null)
				{
					if (solid.Volume <= 0.0 || solid.Faces == null || solid.Faces.IsEmpty)
						continue;

					foreach (Face face in solid.Faces)
					{
						PlanarFace planarFace = face as PlanarFace;
						if (planarFace != null)
							faces.Add(planarFace);
					}
					continue;
				}

				GeometryInstance instance = geometryObject as GeometryInstance;
				if (instance != null)
				{
					GeometryElement instanceGeometry = instance.GetInstanceGeometry();
					if (instanceGeometry != null)
						collectPlanarFaces(instanceGeometry, faces);
					continue;
				}

				GeometryElement nested = geometryObject as GeometryElement;
				if (nested != null)
					collectPlanarFaces(nested, faces);
			}
		}

		private static bool isPointOnFace(PlanarFace face, XYZ point, double tolerance)
		{
			try
			{
				IntersectionResult result = face.Project(point);
				return result != null && result.Distance <= tolerance;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Without a bounding box every crossing counts.
		/// </summary>
		private static bool isInBox(BoundingBoxXYZ box, XYZ point, double tolerance)
		{
			if (box == null || box.Min == null || box.Max == null)
				return true;

			return point.X >= box.Min.X - tolerance && point.X <= box.Max.X + tolerance
				&& point.Y >= box.Min.Y - tolerance && point.Y <= box.Max.Y + tolerance
				&& point.Z >= box.Min.Z - tolerance && point.Z <= box.Max.Z + tolerance;
		}
	}
}
