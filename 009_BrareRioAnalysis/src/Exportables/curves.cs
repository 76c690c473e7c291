using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Autodesk.Revit.DB;
using BrareRio.Utils;

namespace BrareRio.Analysis.Exportables
{
	/// <summary>
	/// Represents a base class for curves.
	/// </summary>
	internal class CurveExportableBase : ExportableBase2
	{
		/// <summary>
		/// Curves are only geometry printed under a support, so they have no Revit element of their
		/// own.
		/// </summary>
		public override Element Element { get { return null; } }
	}

	/// <summary>
	/// Represents a straight line in three-dimensional space.
	/// </summary>
	internal class Straight : CurveExportableBase
	{
		private readonly XYZ m_pt1;
		private readonly XYZ m_pt2;

		/// <summary>
		/// Gets starting point of the line in 3D (in meters).
		/// </summary>
		public XYZ StartPoint { get { return m_pt1; } }

		/// <summary>
		/// Gets ending point of the line in 3D (in meters).
		/// </summary>
		public XYZ EndPoint { get { return m_pt2; } }

		/// <summary>
		/// Initializes the straight line object.
		/// </summary>
		/// <param name="pt1">The starting point of the line.</param>
		/// <param name="pt2">The ending point of the line.</param>
		public Straight(XYZ pt1, XYZ pt2)
		{
			if (pt1 == null
				|| pt2 == null)
				throw new ArgumentNullException();

			// check that the points are not the same;
			// defective geometry shall have been pre-filtered
			Debug.rvt_assert(!pt1.IsAlmostEqualTo(pt2));

			// The points are converted to metres on construction, so the getters always return
			// metres.
			this.m_pt1 = pt1.pt2m();
			this.m_pt2 = pt2.pt2m();
		}
	}

	/// <summary>
	/// Represents a circle in three-dimensional space.
	/// </summary>
	internal class Circle : CurveExportableBase
	{
		XYZ m_center;
		XYZ m_normal;
		double m_radius;

		/// <summary>
		/// Gets center of the circle in 3D (in meters).
		/// </summary>
		public XYZ Center { get { return m_center; } }

		/// <summary>
		/// Gets normal vector to the plane of the circle in 3D.
		/// </summary>
		public XYZ Normal { get { return m_normal; } }

		/// <summary>
		/// Gets radius of the circle (in meters).
		/// </summary>
		public double Radius { get { return m_radius; } }

		/// <summary>
		/// Initializes the circle object.
		/// </summary>
		/// <param name="center">Center point of the circle.</param>
		/// <param name="radius">Radius of the circle.</param>
		/// <param name="normal">Vector perpendicular to the plane of the circle.</param>
		public Circle(XYZ center, double radius, XYZ normal)
		{
			if (center == null
				|| normal == null)
				throw new ArgumentNullException();

			// Only the centre is converted with pt2m. The radius is stored as passed, so the
			// caller must supply it in metres.
			Debug.rvt_assert(BrareRio.Utils.Math.isGreater(radius, 0));

			this.m_center = center.pt2m();
			// The normal is a direction, so it is only normalised and not scaled to metres.
			this.m_normal = normal.Normalize();
			this.m_radius = radius;
		}
	}

	/// <summary>
	/// Represents a circular arc in three-dimensional space.
	/// </summary>
	internal class Arc : CurveExportableBase
	{
		XYZ m_pt1;
		XYZ m_pt2;
		XYZ m_pt3;

		/// <summary>
		/// Gets starting point of the arc in 3D (in meters).
		/// </summary>
		public XYZ FirstPoint { get { return m_pt1; } }

		/// <summary>
		/// Gets "middle" point of the arc in 3D (in meters).
		/// </summary>
		public XYZ SecondPoint { get { return m_pt2; } }

		/// <summary>
		/// Gets ending point of the arc in 3D (in meters).
		/// </summary>
		public XYZ ThirdPoint { get { return m_pt3; } }

		/// <summary>
		/// Initializes the arc object.
		/// </summary>
		/// <param name="pt1">First point on the arc.</param>
		/// <param name="pt2">Second point on the arc, not laying on the first and the third point.</param>
		/// <param name="pt3">Third point on the arc.</param>
		public Arc(XYZ pt1, XYZ pt2, XYZ pt3)
		{
			if (pt1 == null
				|| pt2 == null
				|| pt3 == null)
				throw new ArgumentNullException();

			// check that the points are not the same;
			// defective geometry shall have been pre-filtered
			Debug.rvt_assert(!pt1.IsAlmostEqualTo(pt2));
			Debug.rvt_assert(!pt1.IsAlmostEqualTo(pt3));
			Debug.rvt_assert(!pt2.IsAlmostEqualTo(pt3));

			this.m_pt1 = pt1.pt2m();
			this.m_pt2 = pt2.pt2m();
			this.m_pt3 = pt3.pt2m();
		}
	}

	/// <summary>
	/// Represents a polyline in three-dimensional space.
	/// </summary>
	internal class Polyline : CurveExportableBase
	{
		private List<XYZ> m_points;

		/// <summary>
		/// Gets list of all points in the polyline (in meters).
		/// </summary>
		public ReadOnlyCollection<XYZ> Points { get { return m_points.AsReadOnly(); } }

		/// <summary>
		/// Initializes the polyline object.
		/// </summary>
		/// <param name="points">List of points.</param>
		public Polyline(IList<XYZ> points)
		{
			if (points == null)
				throw new ArgumentNullException();
			// At least two points are needed for a polyline. Duplicate points are not filtered.
			if (points.Count <= 1)
				throw new ArgumentOutOfRangeException();

			m_points = new List<XYZ>();
			foreach (XYZ point in points)
				m_points.Add(point.pt2m());
		}
	}

	/// <summary>
	/// Represents a hermite cubic spline.
	/// </summary>
	/// <remarks>Parameters can be null, indicating to use default values.
	/// See ITkSplineFactory.CreateHermiteSpline for more information on Hermite Spline.</remarks>
	internal class HermiteSpline : CurveExportableBase
	{
		private readonly List<XYZ> m_controlPoints;
		private readonly List<XYZ> m_tangents;
		private readonly List<double?> m_parameters;

		/// <summary>
		/// Gets Control points of curve: ControlPoints.Count = n.
		/// </summary>
		public ReadOnlyCollection<XYZ> ControlPoints { get { return m_controlPoints.AsReadOnly(); } }

		/// <summary>
		/// Gets tangent vectors at each control point: Tangents.Count = n.
		/// </summary>
		public ReadOnlyCollection<XYZ> Tangents { get { return m_tangents.AsReadOnly(); } }

		/// <summary>
		/// Gets parameters of the control points: Parameters.Count = n.
		/// Values are expected to be non-null and strictly increasing.
		/// An optional null value may be placed at the beginning to represent zero.
		/// </summary>
		public ReadOnlyCollection<double?> Parameters { get { return m_parameters.AsReadOnly(); } }

		/// <summary>
		/// Initializes the Hermite curve object.
		/// </summary>
		/// <param name="controlPoints">Control points of curve: ControlPoints.Count = n.</param>
		/// <param name="tangents">Tangent vectors at each control point: Tangents.Count = n.</param>
		/// <param name="parameters">Parameters of the control points: Parameters.Count = n.<br/>
		/// Values are expected to be non-null and strictly increasing.<br/>
		/// An optional null value may be placed at the beginning to represent zero.</param>
		public HermiteSpline(IList<XYZ> controlPoints, IList<XYZ> tangents, IList<double?> parameters)
		{
			if (controlPoints == null
				|| tangents == null
				|| parameters == null)
				throw new ArgumentNullException();
			if (controlPoints.Count <= 1)
				throw new ArgumentException("At least two control points required.");
			if (controlPoints.Count != tangents.Count
				|| controlPoints.Count != parameters.Count)
				throw new ArgumentException();

			this.m_controlPoints = new List<XYZ>();
			foreach (XYZ point in controlPoints)
				m_controlPoints.Add(point.pt2m());

			// The tangents are copied without unit conversion, and the parameters unchanged,
			// including any leading null. The nulls and ordering are not checked here.
			this.m_tangents = new List<XYZ>(tangents);
			this.m_parameters = new List<double?>(parameters);
		}
	}

	/// <summary>
	/// Represents a rational spline.
	/// </summary>
	/// <remarks>See ITkSplineFactory.CreateNurbsSpline for more information on NURB Spline.</remarks>
	internal class NurbSpline : CurveExportableBase
	{
		private readonly List<XYZ> m_controlPoints;
		private readonly int m_degree;
		private readonly List<double> m_knots;
		private readonly List<double> m_weights;

		/// <summary>
		/// Gets Control points of curve: ControlPoints.Count = n
		/// </summary>
		public ReadOnlyCollection<XYZ> ControlPoints { get { return m_controlPoints.AsReadOnly(); } }

		/// <summary>
		/// Gets the degree of NURB spline.<br/>
		/// For linear interpolation degree = 1, etc.<br/>
		/// NurbSpline object can only support degree 1..32.<br/>
		/// Values outside this range may be passed to ITkSplineFactory; in this case NURB curve cannot be converted to NurbSpline object.
		/// </summary>
		public int Degree { get { return m_degree; } }

		/// <summary>
		/// Gets the knots: Knots.Count = n + Degree - 1<br/>
		/// Values are expected to be non-null and non-decreasing.<br/>
		/// Can be null, in which case knots are assumed to be
		///   Knots[0] = Knots[1] = ... = Knots[Degree - 1] = 0,<br/>
		///   Knots[n] = Knots[n - 1] = ... = Knots[n + Degree - 1] = 1.
		/// </summary>
		public ReadOnlyCollection<double> Knots { get { return m_knots == null ? null : m_knots.AsReadOnly(); } }

		/// <summary>
		/// Gets the weights of control points: Weights.Count = n
		/// or null, which it's assumed to be all 1.
		/// </summary>
		public ReadOnlyCollection<double> Weights { get { return m_weights == null ? null : m_weights.AsReadOnly(); } }

		/// <summary>
		/// Initializes the NURB spline object.
		/// </summary>
		/// <param name="controlPoints">Control points of curve: ControlPoints.Count = n</param>
		/// <param name="degree">The degree of NURB spline.<br/>
		/// For linear interpolation degree = 1, etc.</param>
		/// <param name="knots">The knots: Knots.Count = n + Degree - 1<br/>
		/// Values are expected to be non-null and non-decreasing.<br/>
		/// Can be null, in which case knots are assumed to be<br/>
		///   Knots[0] = Knots[1] = ... = Knots[Degree - 1] = 0,<br/>
		///   Knots[n] = Knots[n - 1] = ... = Knots[n + Degree - 1] = 1.</param>
		/// <param name="weights">The weights of control points: Weights.Count = n<br/>
		/// or null, which it's assumed to be all 1.</param>
		/// <exception cref="ArgumentNullException">controlPoints is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException">degree is less than 1.</exception>
		/// <exception cref="ArgumentException">The number of control points is less than 2.<br/>
		/// The number of weights should be the same as control points.<br/>
		/// The number of knots is not as expected (control points + degree - 1).</exception>
		public NurbSpline(IList<XYZ> controlPoints, int degree, IList<double> knots, IList<double> weights)
		{
			if (controlPoints == null)
				throw new ArgumentNullException();
			// The degree must be between 1 and 32 inclusive, matching the range the Degree
			// documentation states.
			if (degree <= 0 || degree >= 33)
				throw new ArgumentOutOfRangeException();
			if (controlPoints.Count <= 1)
				throw new ArgumentException("At least two control points required.");
			if (weights != null && controlPoints.Count != weights.Count)
				throw new ArgumentException("Number of weights");
			// Expected knot count = control points + degree - 1. For example, 4 points at degree 3
			// need 6 knots.
			if (knots != null && knots.Count != controlPoints.Count + degree - 1)
				throw new ArgumentException("Number of knots");

			this.m_controlPoints = new List<XYZ>();
			foreach (XYZ point in controlPoints)
				m_controlPoints.Add(point.pt2m());

			this.m_degree = degree;

			// Null knots or weights stay null, and their getters then return null to signal the
			// defaults.
			if (knots != null)
				m_knots = new List<double>(knots);
			if (weights != null)
				m_weights = new List<double>(weights);
		}
	}
}
