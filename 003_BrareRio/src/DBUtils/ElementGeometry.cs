/*
 * Wraps a Revit element's geometry so that two elements can be compared by shape and measured
 * against a plane, and provides static helpers for family-instance transforms, local coordinate
 * systems, volumes, neighbouring elements by bounding box and cross-section faces. createGeometry
 * picks one variant from what the element offers, in this order: beam system profile, analytical
 * curves, location, then raw geometry. isGeometricallyEqual first requires identical runtime types
 * and then calls the variant's subEquals. Each subEquals reduces its curves, edges, faces or
 * points to GeometryPrimitiv objects and compares them pairwise by index. The coordinate-system
 * helpers build a Transform from facing orientation, location-curve derivatives or an analytical
 * local system, and normalize its bases before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrareRio.Utils;

namespace BrareRio.DBUtils
{
	/// <summary>
	/// Callers get instances only through createGeometry, because every variant class nested below
	/// has no access modifier and is therefore private.
	/// </summary>
	public abstract class ElementGeometry
	{
		#region Equality

		/// <summary>
		/// Only LocationCurve and LocationPoint are recognised, so at most one of m_curve and
		/// m_point is set; for any other Location subtype both stay null.
		/// </summary>
		class LocationBasedGeometry : ElementGeometry
		{
			/// <summary>
			/// Kept even when neither cache is filled, so subEquals can tell a null location from
			/// an unsupported one.
			/// </summary>
			Autodesk.Revit.DB.Location	m_location;
			Autodesk.Revit.DB.Curve		m_curve;		// cached for faster access
			Autodesk.Revit.DB.XYZ		m_point;		// cached for faster access

			public LocationBasedGeometry(Autodesk.Revit.DB.Location	location)
			{
				m_location = location;
				Autodesk.Revit.DB.LocationCurve locationCurve = m_location as Autodesk.Revit.DB.LocationCurve;
				Autodesk.Revit.DB.LocationPoint locationPoint = m_location as Autodesk.Revit.DB.LocationPoint;
				if (locationCurve != null)
				{
					m_curve = locationCurve.Curve;
				}
				else if (locationPoint != null)
				{
					m_point = locationPoint.Point;
				}
			}

			/// <summary>
			/// A curve location matches only another curve location and a point location only
			/// another point location. A mixed pair, or a location with neither cache set, reaches
			/// the final false.
			/// </summary>
			protected override bool subEquals(ElementGeometry other)
			{
				LocationBasedGeometry otherLocation = other as LocationBasedGeometry;
				if (m_location == null || otherLocation == null)
					return false;
				if (m_curve != null)
				{
					Autodesk.Revit.DB.LocationCurve otherLocationCurve = otherLocation.m_location as Autodesk.Revit.DB.LocationCurve;
					if (otherLocationCurve != null)
					{
						// A Curve becomes a CurvePrimitiv, so boundness, length and, for bound
						// curves, three sample points decide the match.
						GeometryPrimitiv prim = GeometryPrimitiv.createPrimitiv(m_curve);
						GeometryPrimitiv otherPrim = GeometryPrimitiv.createPrimitiv(otherLocationCurve.Curve);
						return prim.isGeometricallyEqual(otherPrim);
					}
				}
				if (m_point != null)
				{
					Autodesk.Revit.DB.LocationPoint otherLocationPoint = otherLocation.m_location as Autodesk.Revit.DB.LocationPoint;
					if (otherLocationPoint != null)
					{
						// The XYZ overload yields an XYZPrimitiv, which compares X, Y and Z
						// separately with isEqual.
						GeometryPrimitiv prim = GeometryPrimitiv.createPrimitiv(m_point);
						GeometryPrimitiv otherPrim = GeometryPrimitiv.createPrimitiv(otherLocationPoint.Point);
						return prim.isGeometricallyEqual(otherPrim);
					}
				}
				return false;
			}

			/// <summary>
			/// The point location takes priority, then the curve midpoint. With neither cache set,
			/// the base result 0 is returned.
			/// </summary>
			public override double distanceToPlane(Autodesk.Revit.DB.Plane plane)
			{
				if (m_point != null)
				{
					return GeometryHelper.distanceToPlane(plane, m_point);
				}
				if (m_curve != null)
				{
					// With normalized set to true, parameter 0.5 is the parametric middle of the
					// curve; for a line from (0,0,0) to (10,0,0) that is (5,0,0).
					return GeometryHelper.distanceToPlane(plane, m_curve.Evaluate(0.5, normalized:true));
				}
				return base.distanceToPlane(plane);
			}
		}

		/// <summary>
		/// createGeometry chooses this variant only when the analytical model has at least one
		/// active curve, and the constructor rejects null.
		/// </summary>
		class AnalyticalModelBasedGeometry : ElementGeometry
		{
			public Autodesk.Revit.DB.Structure.AnalyticalModel m_model;

			public AnalyticalModelBasedGeometry(Autodesk.Revit.DB.Structure.AnalyticalModel model)
			{
				if (model == null)
					throw new ArgumentNullException();
				m_model = model;
			}

			/// <summary>
			/// Equal only when both models report the same number of active curves and each pair at
			/// the same index matches, so the same curves listed in another order compare unequal.
			/// </summary>
			protected override bool subEquals(ElementGeometry other)
			{
				AnalyticalModelBasedGeometry otherModel = other as AnalyticalModelBasedGeometry;
				if (m_model == null || otherModel == null)
					return false;
				Autodesk.Revit.DB.Structure.AnalyticalModel model = otherModel.m_model;
				IList<Autodesk.Revit.DB.Curve> curves = m_model.GetCurves(Autodesk.Revit.DB.Structure.AnalyticalCurveType.ActiveCurves);
				IList<Autodesk.Revit.DB.Curve> otherCurves = model.GetCurves(Autodesk.Revit.DB.Structure.AnalyticalCurveType.ActiveCurves);
				if (curves.Count != otherCurves.Count)
					return false;
				for (int i = 0; i < curves.Count; i++)
				{
					Autodesk.Revit.DB.Curve curve = curves[i];
					Autodesk.Revit.DB.Curve otherCurve = otherCurves[i];
					GeometryPrimitiv prim = GeometryPrimitiv.createPrimitiv(curve);
					GeometryPrimitiv otherPrim = GeometryPrimitiv.createPrimitiv(otherCurve);
					if (!prim.isGeometricallyEqual(otherPrim))
					{
						return false;
					}
				}
				return true;
			}

			/// <summary>
			/// A single point is measured directly and a single curve at its parametric midpoint.
			/// Otherwise the first collected face of the model geometry is used, evaluated at the
			/// low corner of its parameter range.
			/// </summary>
			public override double distanceToPlane(Autodesk.Revit.DB.Plane plane)
			{
				if (m_model.IsSinglePoint())
				{
					return GeometryHelper.distanceToPlane(plane, m_model.GetPoint());
				}
				if (m_model.IsSingleCurve())
				{
					return GeometryHelper.distanceToPlane(plane, m_model.GetCurve().Evaluate(0.5, normalized: true));
				}
				// References are not needed for a distance, and Fine detail is requested before
				// the faces are collected.
				Autodesk.Revit.DB.Options geometryOptions = new Autodesk.Revit.DB.Options();
				geometryOptions.ComputeReferences = false;
				geometryOptions.DetailLevel = Autodesk.Revit.DB.ViewDetailLevel.Fine;
				Autodesk.Revit.DB.GeometryElement geoElement = m_model.get_Geometry(geometryOptions);
				if (geoElement == null)
				{
					throw new InvalidOperationException();
				}
				FaceCollector faceColl = new FaceCollector();
				IList<Autodesk.Revit.DB.GeometryObject> faceList = faceColl.collectGeometryObjects(geoElement);
				// Exactly one face is expected. None throws below, and with several faces only the
				// first is used.
				Debug.rvt_assert(faceList.Count == 1);
				if (faceList.Count <= 0)
				{
					throw new InvalidOperationException();
				}
				Autodesk.Revit.DB.Face face = (Autodesk.Revit.DB.Face)faceList[0];
				// Face.GetBoundingBox returns a UV box, and Evaluate maps its Min corner back to a
				// 3D point on the face's surface.
				Autodesk.Revit.DB.XYZ pt = face.Evaluate(face.GetBoundingBox().Min);
				return GeometryHelper.distanceToPlane(plane, pt);
			}
		}

		/// <summary>
		/// Last resort in createGeometry, holding the element's raw GeometryElement; the
		/// constructor rejects null.
		/// </summary>
		class GeometryElementBasedGeometry : ElementGeometry
		{
			public Autodesk.Revit.DB.GeometryElement	m_geometryElement;

			public GeometryElementBasedGeometry(Autodesk.Revit.DB.GeometryElement geometry)
			{
				if (geometry == null)
					throw new ArgumentNullException();
				m_geometryElement = geometry;
			}

			protected override bool subEquals(ElementGeometry other)
			{
				Debug.rvt_assert(false);
				return false;
			}

			public override double distanceToPlane(Autodesk.Revit.DB.Plane plane)
			{
				FaceCollector faceColl = new FaceCollector();
				IList<Autodesk.Revit.DB.GeometryObject> faceList = faceColl.collectGeometryObjects(m_geometryElement);
				// Elements whose geometry yields no collected faces throw here, so callers of
				// distanceToPlane must handle InvalidOperationException.
				if (faceList.Count <= 0)
				{
					throw new InvalidOperationException();
				}
				Autodesk.Revit.DB.Face face = (Autodesk.Revit.DB.Face)faceList[0];
				Autodesk.Revit.DB.XYZ pt = face.Evaluate(face.GetBoundingBox().Min);
				return GeometryHelper.distanceToPlane(plane, pt);
			}
		}

		/// <summary>
		/// Holds a beam system's profile; the constructor rejects null.
		/// </summary>
		class ProfileBasedGeometry : ElementGeometry
		{
			public Autodesk.Revit.DB.CurveArray	m_profile;

			public ProfileBasedGeometry(Autodesk.Revit.DB.CurveArray profile)
			{
				if (profile == null)
					throw new ArgumentNullException();
				m_profile = profile;
			}

			/// <summary>
			/// Profiles must have the same number of curves, and curves are matched pairwise by
			/// index.
			/// </summary>
			protected override bool subEquals(ElementGeometry other)
			{
				ProfileBasedGeometry otherProfile = other as ProfileBasedGeometry;
				if (otherProfile == null)
					return false;
				if (m_profile.Size != otherProfile.m_profile.Size)
					return false;
				for (int i = 0; i < m_profile.Size; i++)
				{
					Autodesk.Revit.DB.Curve curve		 = m_profile[i];
					Autodesk.Revit.DB.Curve otherCurve	 = otherProfile.m_profile[i];
					GeometryPrimitiv prim		 = GeometryPrimitiv.createPrimitiv(curve);
					GeometryPrimitiv otherPrim	 = GeometryPrimitiv.createPrimitiv(otherCurve);
					if (!prim.isGeometricallyEqual(otherPrim))
					{
						return false;
					}
				}
				return true;
			}
			/// <summary>
			/// An empty profile throws. Otherwise the start point of the first profile curve is
			/// measured.
			/// </summary>
			public override double distanceToPlane(Autodesk.Revit.DB.Plane plane)
			{
				if (m_profile.IsEmpty)
				{
					throw new InvalidOperationException();
				}
				return GeometryHelper.distanceToPlane(plane, m_profile[0].GetEndPoint(0));
			}
		}

		/// <summary>
		/// Wraps one Revit geometry object for comparison. The constructor is protected and the
		/// subclasses are private, so the createPrimitiv overloads are the only way to build one.
		/// </summary>
		public abstract class GeometryPrimitiv
		{
			/// <summary>
			/// Compares curves; used directly for curves and indirectly for edges via AsCurve.
			/// </summary>
			class CurvePrimitiv : GeometryPrimitiv
			{
				Autodesk.Revit.DB.Curve	m_curve;
				public CurvePrimitiv(Autodesk.Revit.DB.Curve curve)
				{
					m_curve = curve;
				}
				protected override bool subEquals(GeometryPrimitiv other)
				{
					CurvePrimitiv otherCurve = other as CurvePrimitiv;
					if (m_curve == null || otherCurve == null || otherCurve.m_curve == null)
						return false;
					// Lengths and, for bound curves, the start, middle and end points are compared
					// within the isEqual tolerance, so position and direction both count.
					if (m_curve.IsBound != otherCurve.m_curve.IsBound || !m_curve.Length.isEqual(otherCurve.m_curve.Length))
						return false;
					// Unbound curves skip this block, so for them only boundness and length are
					// compared.
					if (m_curve.IsBound)
					{
						// t takes the values 0.0, 0.5 and 1.0, all exact in binary, so start,
						// middle and end are each compared once.
						for (double t = 0.0d; t <= 1.0d; t += 0.5d)
						{
							GeometryPrimitiv pt = GeometryPrimitiv.createPrimitiv(m_curve.Evaluate(t, true));
							GeometryPrimitiv otherPt = GeometryPrimitiv.createPrimitiv(otherCurve.m_curve.Evaluate(t, true));
							if (!pt.isGeometricallyEqual(otherPt))
								return false;
						}
					}
					return true;
				}
				/// <summary>
				/// Only Line curves are supported. AngleTo gives the angle between the line
				/// direction and the vector in radians, from 0 to pi; any other curve throws
				/// NotImplementedException.
				/// </summary>
				public override double angleTo(Autodesk.Revit.DB.XYZ vector)
				{
					Autodesk.Revit.DB.Line line = m_curve as Autodesk.Revit.DB.Line;
					if (line != null)
					{
						return line.Direction.AngleTo(vector);
					}
					throw new NotImplementedException();
				}
			}

			/// <summary>
			/// Both comparison and angle work on the edge's AsCurve result, so edge logic is the
			/// curve logic.
			/// </summary>
			class EdgePrimitiv : GeometryPrimitiv
			{
				Autodesk.Revit.DB.Edge	m_edge;
				public EdgePrimitiv(Autodesk.Revit.DB.Edge edge)
				{
					m_edge = edge;
				}
				protected override bool subEquals(GeometryPrimitiv other)
				{
					EdgePrimitiv otherEdge = other as EdgePrimitiv;
					if (m_edge == null || otherEdge == null || otherEdge.m_edge == null)
						return false;
					GeometryPrimitiv prim		= GeometryPrimitiv.createPrimitiv(m_edge.AsCurve());
					GeometryPrimitiv otherPrim	= GeometryPrimitiv.createPrimitiv(otherEdge.m_edge.AsCurve());
					return prim.isGeometricallyEqual(otherPrim);
				}
				public override double angleTo(Autodesk.Revit.DB.XYZ vector)
				{
					GeometryPrimitiv prim = GeometryPrimitiv.createPrimitiv(m_edge.AsCurve());
					return prim.angleTo(vector) ;
				}
			}

			/// <summary>
			/// Faces match when they have the same number of edge loops, the same number of edges
			/// in each loop, and pairwise matching edge curves in loop order.
			/// </summary>
			class FacePrimitiv : GeometryPrimitiv
			{
				Autodesk.Revit.DB.Face	m_face;
				public FacePrimitiv(Autodesk.Revit.DB.Face face)
				{
					m_face = face;
				}
				protected override bool subEquals(GeometryPrimitiv other)
				{
					FacePrimitiv otherFace = other as FacePrimitiv;
					if (m_face == null || otherFace == null || otherFace.m_face == null)
						return false;
					Autodesk.Revit.DB.EdgeArrayArray edgeLoops = m_face.EdgeLoops;
					Autodesk.Revit.DB.EdgeArrayArray otherEdgeLoops = otherFace.m_face.EdgeLoops;
					if (edgeLoops.Size != otherEdgeLoops.Size)
						return false;
					for (int i = 0; i < edgeLoops.Size; i++)
					{
						Autodesk.Revit.DB.EdgeArray edges = edgeLoops[i];
						Autodesk.Revit.DB.EdgeArray otherEdges = otherEdgeLoops[i];
						if (edges.Size != otherEdges.Size)
							return false;
						for (int j = 0; j < edges.Size; j++)
						{
							Autodesk.Revit.DB.Edge edge = edges[j];
							Autodesk.Revit.DB.Edge otherEdge = otherEdges[j];
							GeometryPrimitiv prim = GeometryPrimitiv.createPrimitiv(edge.AsCurve());
							GeometryPrimitiv otherPrim = GeometryPrimitiv.createPrimitiv(otherEdge.AsCurve());
							if (!prim.isGeometricallyEqual(otherPrim))
								return false;
						}
					}
					return true;
				}
			}

			/// <summary>
			/// Edge and face counts are checked before any pairwise work, so a count mismatch
			/// returns early. Edges are then wrapped as EdgePrimitiv and faces as FacePrimitiv,
			/// both compared by index.
			/// </summary>
			class SolidPrimitiv : GeometryPrimitiv
			{
				Autodesk.Revit.DB.Solid	m_solid;
				public SolidPrimitiv(Autodesk.Revit.DB.Solid solid)
				{
					m_solid = solid;
				}
				protected override bool subEquals(GeometryPrimitiv other)
				{
					SolidPrimitiv otherSolid = other as SolidPrimitiv;
					if (m_solid == null || otherSolid == null || otherSolid.m_solid == null)
						return false;
					Autodesk.Revit.DB.EdgeArray edges = m_solid.Edges;
					Autodesk.Revit.DB.EdgeArray otherEdges = otherSolid.m_solid.Edges;
					if (edges.Size != otherEdges.Size)
						return false;
					Autodesk.Revit.DB.FaceArray faces = m_solid.Faces;
					Autodesk.Revit.DB.FaceArray otherFaces = otherSolid.m_solid.Faces;
					if (faces.Size != otherFaces.Size)
						return false;
					for (int i = 0; i < edges.Size; i++)
					{
						GeometryPrimitiv prim = GeometryPrimitiv.createPrimitiv(edges[i]);
						GeometryPrimitiv otherPrim = GeometryPrimitiv.createPrimitiv(otherEdges[i]);
						if (!prim.isGeometricallyEqual(otherPrim))
							return false;
					}
					for (int i = 0; i < faces.Size; i++)
					{
						GeometryPrimitiv prim = GeometryPrimitiv.createPrimitiv(faces[i]);
						GeometryPrimitiv otherPrim = GeometryPrimitiv.createPrimitiv(otherFaces[i]);
						if (!prim.isGeometricallyEqual(otherPrim))
							return false;
					}
					return true;
				}
			}

			class PointPrimitiv : GeometryPrimitiv
			{
				Autodesk.Revit.DB.Point	m_point;
				public PointPrimitiv(Autodesk.Revit.DB.Point point)
				{
					m_point = point;
				}
				protected override bool subEquals(GeometryPrimitiv other)
				{
					return false;
				}
			}

			/// <summary>
			/// Each coordinate is checked separately with isEqual, so the tolerance applies per
			/// axis and not to the distance between the points.
			/// </summary>
			class XYZPrimitiv : GeometryPrimitiv
			{
				Autodesk.Revit.DB.XYZ m_point;
				public XYZPrimitiv(Autodesk.Revit.DB.XYZ point)
				{
					m_point = point;
				}
				protected override bool subEquals(GeometryPrimitiv other)
				{
					XYZPrimitiv otherPoint = other as XYZPrimitiv;
					if (m_point == null || otherPoint == null || otherPoint.m_point == null)
						return false;
					return	m_point.X.isEqual(otherPoint.m_point.X) && 
							m_point.Y.isEqual(otherPoint.m_point.Y) && 
							m_point.Z.isEqual(otherPoint.m_point.Z);
				}
			}

			//////////////////

			protected	GeometryPrimitiv() {}
			/// <summary>
			/// The type checks run in the order Curve, Edge, Face, Point, Solid. Null throws
			/// ArgumentNullException, and any other GeometryObject, such as a GeometryInstance,
			/// throws ArgumentException.
			/// </summary>
			public static GeometryPrimitiv createPrimitiv(Autodesk.Revit.DB.GeometryObject obj)
			{
				if (obj == null)
					throw new ArgumentNullException();
				Autodesk.Revit.DB.Curve curve = obj as Autodesk.Revit.DB.Curve;
				if (curve != null)
				{
					return new GeometryPrimitiv.CurvePrimitiv(curve);
				}
				Autodesk.Revit.DB.Edge edge = obj as Autodesk.Revit.DB.Edge;
				if (edge != null)
				{
					return new GeometryPrimitiv.EdgePrimitiv(edge);
				}
				Autodesk.Revit.DB.Face face = obj as Autodesk.Revit.DB.Face;
				if (face != null)
				{
					return new GeometryPrimitiv.FacePrimitiv(face);
				}
				Autodesk.Revit.DB.Point point = obj as Autodesk.Revit.DB.Point;
				if (point != null)
				{
					return new GeometryPrimitiv.PointPrimitiv(point);
				}
				Autodesk.Revit.DB.Solid solid = obj as Autodesk.Revit.DB.Solid;
				if (solid != null)
				{
					return new GeometryPrimitiv.SolidPrimitiv(solid);
				}
				throw new ArgumentException("Unhandled GeometryObject");
			}

			/// <summary>
			/// No null check here; a null point gives a primitive whose subEquals returns false.
			/// </summary>
			public static GeometryPrimitiv createPrimitiv(Autodesk.Revit.DB.XYZ point)
			{
				return new GeometryPrimitiv.XYZPrimitiv(point);
			}

			/// <summary>
			/// Runtime types must match exactly, so an edge never equals a curve even when its
			/// AsCurve would. other must not be null, because GetType is called on it.
			/// </summary>
			public    bool isGeometricallyEqual(GeometryPrimitiv other)
			{
				if (this.GetType() != other.GetType())
					return false;
				return subEquals(other);
			}

			protected abstract bool subEquals(GeometryPrimitiv other);

			/// <summary>
			/// Only CurvePrimitiv and EdgePrimitiv override this; every other primitive throws.
			/// </summary>
			public virtual double angleTo(Autodesk.Revit.DB.XYZ vector)
			{
				throw new NotImplementedException();
			}
		}
		#endregion Equality

		/// <summary>
		/// Returns null when the element yields no geometry, and also when any step throws, because
		/// every exception is caught. Callers must therefore test for null.
		/// </summary>
		public static ElementGeometry createGeometry(Autodesk.Revit.DB.Element elem)
		{
			try
			{
				if (elem is Autodesk.Revit.DB.BeamSystem)
				{
					Autodesk.Revit.DB.BeamSystem beamSystem = elem as Autodesk.Revit.DB.BeamSystem;
					return new ProfileBasedGeometry(beamSystem.Profile);
				}
				// The analytical variant needs at least one active curve; a model without curves
				// falls through to the location check.
				if (elem.GetAnalyticalModel() != null && elem.GetAnalyticalModel().GetCurves(Autodesk.Revit.DB.Structure.AnalyticalCurveType.ActiveCurves).Count > 0)
				{
					return new AnalyticalModelBasedGeometry(elem.GetAnalyticalModel());
				}
				// An element whose Location is exactly the base Location type is skipped, while
				// any subtype, including ones other than curve and point, is wrapped.
				if (elem.Location != null && elem.Location.GetType() != typeof(Autodesk.Revit.DB.Location))
				{
					return new LocationBasedGeometry(elem.Location);
				}
				Autodesk.Revit.DB.Options options = new Autodesk.Revit.DB.Options();
				// Unlike the other Options built in this class, this one computes references.
				options.ComputeReferences = true;
				Autodesk.Revit.DB.GeometryElement geometryElement = elem.get_Geometry(options);
				if (geometryElement != null)
				{
					return new GeometryElementBasedGeometry(geometryElement);
				}
				return null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Only the top level of the geometry is scanned, and the transform of the first
		/// GeometryInstance found is returned. Geometry without an instance yields Identity.
		/// </summary>
		public static Autodesk.Revit.DB.Transform getSymbolToInstanceTransformation(Autodesk.Revit.DB.GeometryElement geometryElement)
		{
			if (geometryElement == null)
				throw new ArgumentNullException();
			foreach (Autodesk.Revit.DB.GeometryObject obj in geometryElement)
			{
				Autodesk.Revit.DB.GeometryInstance instance = obj as Autodesk.Revit.DB.GeometryInstance;
				if (instance != null)
				{
					return instance.Transform;
				}
			}
			return Autodesk.Revit.DB.Transform.Identity;
		}

		/// <summary>
		/// Each flip adds a reflection across a plane through the transform origin, facing first
		/// and then hand. Each reflection is left-multiplied, so it applies after the existing
		/// transform. For example, a facing-flipped instance with FacingOrientation (0,1,0) is
		/// mirrored across the plane y = origin.Y.
		/// </summary>
		public static Autodesk.Revit.DB.Transform getFamilyInstanceAbsoluteTransformation(Autodesk.Revit.DB.FamilyInstance instance)
		{
			Autodesk.Revit.DB.Options options = new Autodesk.Revit.DB.Options();
			Autodesk.Revit.DB.GeometryElement geoElement = instance.get_Geometry(options);
			Autodesk.Revit.DB.Transform transform = getSymbolToInstanceTransformation(geoElement);
			if (instance.FacingFlipped)
			{
				Autodesk.Revit.DB.XYZ FacingNormal = instance.FacingOrientation.Normalize();
				Autodesk.Revit.DB.Plane planeWithNormal = Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(FacingNormal, transform.Origin);
				Autodesk.Revit.DB.Transform reflection = Autodesk.Revit.DB.Transform.CreateReflection(planeWithNormal);
				transform = reflection.Multiply(transform);
			}
			if (instance.HandFlipped)
			{
				Autodesk.Revit.DB.XYZ HandNormal = instance.HandOrientation.Normalize();
				Autodesk.Revit.DB.Plane planeWithNormal = Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(HandNormal, transform.Origin);
				Autodesk.Revit.DB.Transform reflection = Autodesk.Revit.DB.Transform.CreateReflection(planeWithNormal);
				transform = reflection.Multiply(transform);
			}
			return transform;
		}

		/// <summary>
		/// Parameter 0 makes the curve branch skip moving the system along the curve.
		/// </summary>
		public static bool getFamilyInstanceCoordinateSystem(Autodesk.Revit.DB.FamilyInstance element, 
			out Autodesk.Revit.DB.Transform coordinateSystem, out double sectionRotation)
		{
			return getFamilyInstanceCoordinateSystemAtPoint(element, 0.0d/*param*/, out coordinateSystem, out sectionRotation);
		}

		/// <summary>
		/// Outputs start as Identity and 0. It returns false for a null location, a missing or
		/// zero-length curve, or a tangent parallel to the facing direction; after that last case
		/// Origin and BasisX have already been overwritten. A location that is neither a point nor
		/// a curve returns true with the identity system.
		/// </summary>
		public static bool getFamilyInstanceCoordinateSystemAtPoint(Autodesk.Revit.DB.FamilyInstance element, 
			double param, out Autodesk.Revit.DB.Transform coordinateSystem, out double sectionRotation)
		{
			if (element == null)
			{
				throw new ArgumentNullException();
			}
			coordinateSystem	= Autodesk.Revit.DB.Transform.Identity;
			sectionRotation		= 0.0d;
			// Never changed after this line, so both negation blocks below always run.
			bool shiftCoordSys = true;	// the data transfer coordinate system uses negative directions for y and z
			if (element.Location == null)
			{
				Debug.rvt_assert(false);
				return false;
			}
			// A flipped instance uses the reversed facing, so later axes follow the visible
			// orientation.
			Autodesk.Revit.DB.XYZ facingOrientation = element.FacingOrientation.Normalize();
			if (element.FacingFlipped)
			{
				facingOrientation = facingOrientation.Negate();
			}

			if (element.Location is Autodesk.Revit.DB.LocationPoint)
			{
				Autodesk.Revit.DB.LocationPoint locationPoint = (Autodesk.Revit.DB.LocationPoint)element.Location;
				// The point rotation in radians becomes the section rotation, unless an analytical
				// local system replaces it with 0 below.
				sectionRotation = locationPoint.Rotation;
				Debug.rvt_assert(element.hasParameter(Autodesk.Revit.DB.BuiltInParameter.FAMILY_BASE_LEVEL_PARAM) &&
				                 element.hasParameter(Autodesk.Revit.DB.BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM));
				if (element.hasParameter(Autodesk.Revit.DB.BuiltInParameter.FAMILY_BASE_LEVEL_PARAM) &&
				    element.hasParameter(Autodesk.Revit.DB.BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM) )
				{
					// compute coordinate system origine the hard way because the element origine seems to be inv-alid...
					Autodesk.Revit.DB.XYZ origin = locationPoint.Point;
					// The Z coordinate is rebuilt from level elevation plus base offset. For
					// example, point (3,4,12) with level elevation 10 and offset 0.5 gives
					// (3,4,10.5). Without a level the original Z plus the offset is kept, and
					// without both parameters the origin stays at (0,0,0).
					Autodesk.Revit.DB.ElementId levelId = Autodesk.Revit.DB.ElementId.InvalidElementId;
					element.readParameter(Autodesk.Revit.DB.BuiltInParameter.FAMILY_BASE_LEVEL_PARAM, out levelId);
					Autodesk.Revit.DB.Level level = element.Document.getElement<Autodesk.Revit.DB.Level>(levelId);
					Debug.rvt_assert(level != null);	// is always a hosted element
					if (level != null)
					{
						origin = new Autodesk.Revit.DB.XYZ(origin.X, origin.Y, level.ProjectElevation);
					}
					double baseoffset = 0.0d;
					element.readParameter(Autodesk.Revit.DB.BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM, out baseoffset);
					origin = new Autodesk.Revit.DB.XYZ(origin.X, origin.Y, origin.Z + baseoffset);
					coordinateSystem.Origin = origin;
				}

				// The as-cast gives null for analytical models that are not column models, which
				// then take the fixed permutation below.
				Autodesk.Revit.DB.Structure.AnalyticalModelColumn anaModel = element.GetAnalyticalModel() as Autodesk.Revit.DB.Structure.AnalyticalModelColumn;
				if (anaModel == null || anaModel.GetLocalCoordinateSystem() == null)
				{
					// use standard coordinate system as used in other melvoza translators: 
					// x = facing orientation, z = column orientation, y = x.cross(z)
					// FamilyInstance X -> Transform Z, Y -> X, Z -> Y
					// reduce rotation (this is a reverse transformation to the rotation generation part)
					coordinateSystem.BasisX = Autodesk.Revit.DB.XYZ.BasisZ;
					coordinateSystem.BasisY = Autodesk.Revit.DB.XYZ.BasisX;
					coordinateSystem.BasisZ = Autodesk.Revit.DB.XYZ.BasisY;
				}
				else
				{
					// for some column type there a local coordinate systems, project in to section coordinates
					sectionRotation = 0.0d;

					// Only the bases are copied; the origin stays as computed from the level
					// above.
					Autodesk.Revit.DB.Transform local = anaModel.GetLocalCoordinateSystem();
					coordinateSystem.BasisX = local.BasisX;
					coordinateSystem.BasisY = local.BasisY;
					coordinateSystem.BasisZ = local.BasisZ;
				}
				if (shiftCoordSys)
				{
					// Negating two axes is a half turn about X, so handedness is kept. The fixed
					// permutation X=(0,0,1), Y=(1,0,0), Z=(0,1,0) becomes Y=(-1,0,0) and
					// Z=(0,-1,0), and X cross Y still equals Z.
					coordinateSystem.BasisY = coordinateSystem.BasisY.Negate();
					coordinateSystem.BasisZ = coordinateSystem.BasisZ.Negate();
				}
			}
			else if (element.Location is Autodesk.Revit.DB.LocationCurve)
			{
				// Revit computes x-coordinate directions and section rotation for columns based on 
				// orientaion of column ("hand" side orientations are computed from x-coordinates)
				// the x vector of the local coordinate system of the curve is used unless
				// this vector is parallel to orientation, than an arbitrary orthogonal vector is calculated
				// thus the local coordinate system can be different between 2 instances of the same column type!!
				Autodesk.Revit.DB.Curve curve = ((Autodesk.Revit.DB.LocationCurve)element.Location).Curve;
				if (curve == null || curve.Length.isZero())
					return false;
				// The bend direction angle is stored negated, so the rotation step further down
				// turns by the original angle.
				element.readParameter(Autodesk.Revit.DB.BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE, out sectionRotation);
				sectionRotation = -sectionRotation;
				// With normalized set to true, ComputeDerivatives at 0 gives the start point as
				// Origin and the first derivative, the tangent, as BasisX.
				Autodesk.Revit.DB.Transform tf = curve.ComputeDerivatives(0, true);
				coordinateSystem.Origin = tf.Origin;
				// A tangent that is not orthogonal to facing is projected into the plane
				// orthogonal to it. For facing (0,0,1) and tangent (1,0,1)/sqrt2, facing cross
				// tangent gives (0,1,0), and (0,1,0) cross facing gives the new X (1,0,0).
				coordinateSystem.BasisX = tf.BasisX.Normalize();

				// Check that the x axis is coplanar with the facing direction.
				if (!GeometryHelper.isOrthogonal(coordinateSystem.BasisX, facingOrientation))
				{
					// There is a possibility that the x axis is parallel to 
					// the facing orientation.  In such a case, the facing orientation
					// is not coplanar with the x axis.
					// So we try to find a new coordinate system coplanar with the facing direction.

					if (GeometryHelper.isParallel(coordinateSystem.BasisX,facingOrientation))	// this should produce an error in the coordinate system
					{                                                    // don't use any transformation then
						// With a tangent parallel to facing no projection plane exists. The error
						// is logged and false returned, and callers should not use the partly
						// filled system.
						Debug.rvt_assert(false);
						Application.Instance.logError("BeamExportManager.getFamilyInstanceCoordinateSystem(): Local x is parallel to facing direction.");
						return false;
					}

					// Compute the orthogonal section plane.
					Autodesk.Revit.DB.XYZ xAxis = facingOrientation.CrossProduct(coordinateSystem.BasisX).Normalize();

					// Compute the new x axis.
					coordinateSystem.BasisX = xAxis.CrossProduct(facingOrientation).Normalize();
				}

				// y-coordinate of export coordinate system is z-Axis of beam family; 
				// z-coordinate is invers direction of the y transformation (workaround in datatransfer.dll)
				if (element.Category.Id.IntegerValue == (int)Autodesk.Revit.DB.BuiltInCategory.OST_StructuralColumns)
				{
					// Columns use Z = -facing and Y = Z cross X, with no negation. For tangent
					// (0,0,1) and facing (1,0,0), Z=(-1,0,0) and Y=(0,1,0), and X cross Y gives Z
					// back.
					coordinateSystem.BasisZ = -facingOrientation;
					coordinateSystem.BasisY = coordinateSystem.BasisZ.CrossProduct(coordinateSystem.BasisX).Normalize();
				}
				else
				{
					// Beams use Y = facing and Z = X cross Y before negation.
					coordinateSystem.BasisY = facingOrientation;
					coordinateSystem.BasisZ = coordinateSystem.BasisX.CrossProduct(coordinateSystem.BasisY).Normalize();
					// For X=(1,0,0) and facing (0,0,1), Z is first (0,-1,0); after negation
					// Y=(0,0,-1) and Z=(0,1,0).
					if (shiftCoordSys)
					{
						coordinateSystem.BasisY = coordinateSystem.BasisY.Negate();
						coordinateSystem.BasisZ = coordinateSystem.BasisZ.Negate();
					}
				}

				if (!(curve is Autodesk.Revit.DB.Line))
				{
					// True when the computed Z axis has no world-Z component, that is when it lies
					// horizontal; only curved locations reach this check.
					bool vertical = Autodesk.Revit.DB.XYZ.BasisZ.DotProduct(coordinateSystem.BasisZ).isZero();
					if (vertical)
					{
						// Z is forced to world down, and X is re-projected into the horizontal
						// plane. If X itself is vertical, world X is used first, since a cross
						// product of parallel vectors is zero.
						coordinateSystem.BasisZ = -Autodesk.Revit.DB.XYZ.BasisZ;
						if (GeometryHelper.isParallel(coordinateSystem.BasisZ, coordinateSystem.BasisX))
						{
							Debug.rvt_assert(false);
							coordinateSystem.BasisX = Autodesk.Revit.DB.XYZ.BasisX;
						}
						Autodesk.Revit.DB.XYZ xAxis = coordinateSystem.BasisZ.CrossProduct(coordinateSystem.BasisX).Normalize();
						coordinateSystem.BasisX = xAxis.CrossProduct(coordinateSystem.BasisZ).Normalize();
						coordinateSystem.BasisY = coordinateSystem.BasisZ.CrossProduct(coordinateSystem.BasisX).Normalize();
					}
				}

				// facingOrientationIncludesSectionRotation returns true only for Line locations,
				// so curved members never take this rotation. Z is turned about X by the negated
				// stored value, that is by the original bend angle, and Y is rebuilt to keep the
				// system orthogonal.
				if (!sectionRotation.isZero() && facingOrientationIncludesSectionRotation(element))
				{
					coordinateSystem.BasisZ = GeometryHelper.rotateVector(coordinateSystem.BasisZ, -sectionRotation, coordinateSystem.BasisX);
					coordinateSystem.BasisY = coordinateSystem.BasisZ.CrossProduct(coordinateSystem.BasisX).Normalize();
				}

				// A nonzero param moves the system to that normalized position on the curve. The
				// bases are first copied into a fresh identity transform, whose origin is replaced
				// by the curve point.
				if (!param.isZero())
				{
					Autodesk.Revit.DB.Transform tf2 = Autodesk.Revit.DB.Transform.Identity;
					tf2.BasisX = coordinateSystem.BasisX.Normalize();
					tf2.BasisY = coordinateSystem.BasisY.Normalize();
					tf2.BasisZ = coordinateSystem.BasisZ.Normalize();
					Debug.rvt_assert(tf2.IsConformal);
					if (tf2.IsConformal)
					{
						coordinateSystem = moveLocalCoordinateSystemToParameter(tf2, curve, 0.0d, param);
					}
				}
			}
		    // Runs for every path that reaches here, including the point-location branch, so
		    // callers always receive unit-length bases.
		    coordinateSystem.BasisX = coordinateSystem.BasisX.Normalize();
			coordinateSystem.BasisY = coordinateSystem.BasisY.Normalize();
			coordinateSystem.BasisZ = coordinateSystem.BasisZ.Normalize();
			Debug.rvt_assert(coordinateSystem.IsConformal);
			return true;
		}

		/// <summary>
		/// Returns a system at toParam whose X is the curve tangent there and whose origin is the
		/// curve point. fromParam is used only to return cs unchanged when both parameters are
		/// equal. The transform must be conformal, and nulls throw.
		/// </summary>
		private static Autodesk.Revit.DB.Transform moveLocalCoordinateSystemToParameter(
			Autodesk.Revit.DB.Transform cs, Autodesk.Revit.DB.Curve crv, double fromParam, double toParam)
		{
			if (cs == null || crv == null)
			{
				throw new ArgumentNullException();
			}
			if (!cs.IsConformal)
			{
				throw new ArgumentException("transform must be conformal.");
			}
			if (fromParam.isEqual(toParam))
			{
				return cs;
			}
			Autodesk.Revit.DB.Transform tf = crv.ComputeDerivatives(toParam, true);
			Autodesk.Revit.DB.XYZ bY = tf.BasisX.Normalize();
			Autodesk.Revit.DB.XYZ bZ = null;
			Autodesk.Revit.DB.XYZ bX = null;
			// When the old Y is not parallel to the new tangent, the result keeps Y as the old Y
			// projected orthogonal to the tangent, and Z = tangent cross old Y. The side of the
			// section therefore stays on the same face along the curve.
			if (!GeometryHelper.isParallel(cs.BasisY, bY))
			{
				// try to avoid turning during beam movement
				// e.p. to get from (Y,Z) side to (Y, -Z) side, which is not intended
				// may be might cause troubles in case of translations between
				// start and end paint, but not yet discovered
				bZ = cs.BasisY.Normalize();
				// Two cross products remove the component of the old Y along the tangent; the
				// result is stored in bZ and later assigned to BasisY.
				bX = bY.CrossProduct(bZ).Normalize();
				bZ = bX.CrossProduct(bY).Normalize();
			}
			else
			{
				// Compute the orthogonal plane.
				bX = cs.BasisZ.Normalize();

				// Compute the new coordinate axis.
				bZ = bX.CrossProduct(bY).Normalize();
				// Fallback for an old Y parallel to the tangent: the old Z is projected instead,
				// ending up as BasisZ, with BasisY = old Z cross tangent.
				bX = bY.CrossProduct(bZ).Normalize();
			}
			// The locals are assigned so that X is the tangent, Y is bZ and Z is bX; both branches
			// give X cross Y = Z.
			tf.BasisX = bY;
			tf.BasisY = bZ;
			tf.BasisZ = bX;
			Debug.rvt_assert(tf.IsConformal);
			return tf;
		}

		/// <summary>
		/// True only for a LocationCurve whose curve is a Line. If reading the location throws, the
		/// error is logged and true is returned.
		/// </summary>
		private static bool facingOrientationIncludesSectionRotation(Autodesk.Revit.DB.FamilyInstance element)
		{
			try
			{
				if (element.Location is Autodesk.Revit.DB.LocationCurve)
				{
					Autodesk.Revit.DB.LocationCurve location = (Autodesk.Revit.DB.LocationCurve)element.Location;
					if (location.Curve != null && location.Curve is Autodesk.Revit.DB.Line)
					{
						return true;
					}
				}
				return false;
			}
			catch (Exception ex)
			{
				Debug.rvt_assert(false);
				Application.Instance.logError("ElementGeometry.facingOrientationIncludesSectionRotation(): Unexpected exception.", ex);
				return true;
			}
		}

		/// <summary>
		/// Sums the volumes of the solids collected from Fine-detail geometry; no solids gives 0.
		/// The foreach casts each collected object to Solid.
		/// </summary>
		public static double calculateElementVolume(Autodesk.Revit.DB.Element elem)
		{
			if (elem == null)
			{
				throw new ArgumentNullException();
			}
			double volum = 0.0d;
			Autodesk.Revit.DB.Options options = new Autodesk.Revit.DB.Options();
			options.ComputeReferences = false;
			options.DetailLevel = Autodesk.Revit.DB.ViewDetailLevel.Fine;
			SolidCollector collector = new SolidCollector();
			IList<Autodesk.Revit.DB.GeometryObject> geo = collector.collectGeometryObjects(elem.get_Geometry(options));
			foreach (Autodesk.Revit.DB.Solid solid in geo)
			{
				volum += solid.Volume;
			}
			return volum;
		}

		/// <summary>
		/// Same summation, but over GetOriginalGeometry, the family geometry before cuts and joins,
		/// so the result can differ from calculateElementVolume.
		/// </summary>
		public static double calculateOriginalElementVolume(Autodesk.Revit.DB.FamilyInstance elem)
		{
			if (elem == null)
			{
				throw new ArgumentNullException();
			}
			double volum = 0.0d;
			Autodesk.Revit.DB.Options options = new Autodesk.Revit.DB.Options();
			options.ComputeReferences = false;
			options.DetailLevel = Autodesk.Revit.DB.ViewDetailLevel.Fine;
			SolidCollector collector = new SolidCollector();
			IList<Autodesk.Revit.DB.GeometryObject> geo = collector.collectGeometryObjects(elem.GetOriginalGeometry(options));
			foreach (Autodesk.Revit.DB.Solid solid in geo)
			{
				volum += solid.Volume;
			}
			return volum;
		}

		/// <summary>
		/// Finds elements by bounding-box overlap only, not by exact geometry. The element's box,
		/// taken in searchView when one is given, is scaled by scale when Outline accepts that
		/// factor. The element itself is excluded, and a searchView limits the search to elements
		/// visible in that view.
		/// </summary>
		public static IList<Autodesk.Revit.DB.Element> findIntersecElements(Autodesk.Revit.DB.Document revitDocument, Autodesk.Revit.DB.Element tElement, Autodesk.Revit.DB.View searchView = null, double scale = 1.01)
		{
			Autodesk.Revit.DB.BoundingBoxXYZ bb = tElement.get_BoundingBox(searchView);
			Autodesk.Revit.DB.Outline outline   = new Autodesk.Revit.DB.Outline(bb.Min, bb.Max);
			if (outline.IsScaleValid(scale))
			{
				outline.Scale(scale);
			}
			Autodesk.Revit.DB.BoundingBoxIntersectsFilter bbf = new Autodesk.Revit.DB.BoundingBoxIntersectsFilter(outline);
			Autodesk.Revit.DB.FilteredElementCollector intersecCollector = searchView != null ? new Autodesk.Revit.DB.FilteredElementCollector(revitDocument, searchView.Id) : new Autodesk.Revit.DB.FilteredElementCollector(revitDocument);
			ICollection<Autodesk.Revit.DB.ElementId> excludeSelf = new List<Autodesk.Revit.DB.ElementId>();
			excludeSelf.Add(tElement.Id);
			intersecCollector.Excluding(excludeSelf).WherePasses(bbf);
			return intersecCollector.ToElements();
		}

		/// <summary>
		/// Returns the base face of an extrusion found along a direction through the element's
		/// largest solid. An explicit dir overrides the computed direction, and First throws when
		/// no solid is collected.
		/// </summary>
		public static Autodesk.Revit.DB.Face getElementSectionFromSolid(Autodesk.Revit.DB.FamilyInstance hElement, Autodesk.Revit.DB.XYZ dir = null)
		{
			if (hElement == null)
			{
				throw new ArgumentNullException();
			}
			Autodesk.Revit.DB.Options options = new Autodesk.Revit.DB.Options();
			options.DetailLevel					= Autodesk.Revit.DB.ViewDetailLevel.Fine;
			options.IncludeNonVisibleObjects	= true;
			options.ComputeReferences			= true;

			// create filter to get solids from instance geometry
			Autodesk.Revit.DB.GeometryElement geo = hElement.get_Geometry(options);
			SolidCollector collector = new SolidCollector();
			collector.setConvertFromSymbolToInstanceCoordinates(true);
			IList<Autodesk.Revit.DB.GeometryObject> list = collector.collectGeometryObjects(geo);

			// use biggest solid, may be the only one
			IOrderedEnumerable<Autodesk.Revit.DB.Solid> solids =
				list.Select(sd => sd as Autodesk.Revit.DB.Solid)
					.Where(sd => sd != null)
					.OrderByDescending(sd => sd.Volume);
			// Solids are ordered by descending volume, so with several solids the largest one is
			// analysed.
			Autodesk.Revit.DB.Solid solid = solids.First();
			Autodesk.Revit.DB.Structure.AnalyticalModel anaModel = hElement.GetAnalyticalModel();
			Autodesk.Revit.DB.XYZ pos;
			Autodesk.Revit.DB.XYZ vec;
			// Footings use the location branch even when they carry an analytical model.
			if (anaModel != null && hElement.StructuralType != Autodesk.Revit.DB.Structure.StructuralType.Footing)
			{
				// select structural section
				Autodesk.Revit.DB.Transform lcs = anaModel.GetLocalCoordinateSystem();
				vec = dir ?? lcs.BasisX.Normalize();
				// A single-point analytical model uses its point as the plane origin, and other
				// models use the local system origin.
				pos = anaModel.IsSinglePoint() ? anaModel.GetPoint() : lcs.Origin;
			}
			else
			{
				// and others architectural sections, use directions on plane or require a base direction
				Autodesk.Revit.DB.Location loc = hElement.Location;
				if (loc is Autodesk.Revit.DB.LocationCurve)
				{
					Autodesk.Revit.DB.Curve crv = (loc as Autodesk.Revit.DB.LocationCurve).Curve;
					Autodesk.Revit.DB.Transform lcs = crv.ComputeDerivatives(0, true);
					vec = dir ?? lcs.BasisX.Normalize();
					// Curve locations cut at the start point, normal to the start tangent.
					pos = crv.GetEndPoint(0);
				}
				else if (loc is Autodesk.Revit.DB.LocationPoint)
				{
					Autodesk.Revit.DB.XYZ pnt = (loc as Autodesk.Revit.DB.LocationPoint).Point;
					pos = pnt;
					Autodesk.Revit.DB.Transform tf = Autodesk.Revit.DB.Transform.Identity;
					double rotate = (loc as Autodesk.Revit.DB.LocationPoint).Rotation;
					if (!rotate.isEqual(0.0d))
					{
						// The rotation turns world X about world Z. For example, a rotation of
						// pi/2 gives the direction (0,1,0).
						tf = Autodesk.Revit.DB.Transform.CreateRotation(tf.BasisZ, rotate);
					}
					vec = dir ?? tf.BasisX.Normalize();
				}
				else
				{
					throw new NotImplementedException();
				}
			}
			// A position outside Revit's length limits is replaced by the world origin, so the
			// plane stays valid.
			Autodesk.Revit.DB.Plane plane = Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(vec, Autodesk.Revit.DB.XYZ.IsWithinLengthLimits(pos) ? pos : Autodesk.Revit.DB.XYZ.Zero);

			// expect single closed facette
			Autodesk.Revit.DB.ExtrusionAnalyzer analyser = Autodesk.Revit.DB.ExtrusionAnalyzer.Create(solid, plane, vec);
			// get planar base face of analyse
			Autodesk.Revit.DB.Face f = analyser.GetExtrusionBase();
			return f;
		}

		/// <summary>
		/// Runtime types must match exactly before subEquals runs, so different variants never
		/// compare equal. other must not be null.
		/// </summary>
		public bool isGeometricallyEqual(ElementGeometry other)
		{
			if (this.GetType() != other.GetType())
				return false;
			return subEquals(other);
		}

		protected abstract bool subEquals(ElementGeometry other);

		/// <summary>
		/// Variants override this; LocationBasedGeometry falls back to 0 when neither a point nor a
		/// curve is cached.
		/// </summary>
		public virtual double distanceToPlane(Autodesk.Revit.DB.Plane plane)
		{
			return 0.0d;
		}
	}
}
