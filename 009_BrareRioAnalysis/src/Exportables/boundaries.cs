using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.Revit.DB;
using BrareRio.Utils;
using System.IO;
using System.Text;

namespace BrareRio.Analysis.Exportables
{
	/// <summary>
	/// Represents a boundary condition (support) defined in Revit.
	/// </summary>
	internal class PointBoundaryElement : ExportableBase
	{
		private readonly Element m_element;
		private XYZ m_position;
		private int m_group_id = 0;
		private Transform m_coordinateSystem = null;
		private bool[] m_translationalSupports = new bool[3] { false, false, false };
		private bool[] m_rotationalSupports = new bool[3] { false, false, false };
		private double?[] m_translationalStiffnesses = new double?[3] { null, null, null };
		private double?[] m_rotationalStiffnesses = new double?[3] { null, null, null };
		private int m_structuralElementId = 0;
		private bool m_printGUID = true;
		private string m_title = string.Empty;
		private bool m_createSupportMacro = false;
		private double[] m_columnDimensions = new double[2] { 0, 0 };

		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="pos">Position of the point boundary condition.</param>
		/// <param name="elem">Revit element for identification.</param>
		public PointBoundaryElement(XYZ pos, Element elem)
		{
			if (pos == null)
				throw new System.ArgumentNullException("pos");
			Debug.rvt_assert(elem != null);

			m_position = pos.pt2m();
			m_element = elem;
		}

		/// <summary>
		/// Sets a local coordinate system diverging from the global axis directions (optional).
		/// </summary>
		/// <param name="cs">The transformation object of the local coordiante system.</param>
		public void setCoordinateSystem(Transform cs)
		{
			m_coordinateSystem = cs;
		}

		/// <summary>
		/// Sets the group id (optional).
		/// </summary>
		/// <param name="id">Integer number of the group.</param>
		public void SetGroupId(int id)
		{
			m_group_id = id;
		}

		/// <summary>
		/// Sets a translational support.
		/// </summary>
		/// <param name="direction">Direction to block.</param>
		/// <param name="fix">true to fix the degree of freedom, false to release.</param>
		public void setTranslationalSupport(BoundaryDirection direction, bool fix = true)
		{
			m_translationalSupports[(int)direction] = fix;
		}

		/// <summary>
		/// Sets a rotational support.
		/// </summary>
		/// <param name="direction">Axis to block.</param>
		/// <param name="fix">true to fix the degree of freedom, false to release.</param>
		public void setRotationalSupport(BoundaryDirection direction, bool fix = true)
		{
			m_rotationalSupports[(int)direction] = fix;
		}

		/// <summary>
		/// Defines a translational spring.
		/// </summary>
		/// <param name="direction">Direction of the spring constant.</param>
		/// <param name="value">Spring constant [N/m].</param>
		public void setTranslationalStiffness(BoundaryDirection direction, double? value)
		{
			m_translationalStiffnesses[(int)direction] = value;
		}

		/// <summary>
		/// Defines a rotational spring.
		/// </summary>
		/// <param name="direction">Axis of the spring constant.</param>
		/// <param name="value">Spring constant [Nm/rad].</param>
		public void setRotationalStiffness(BoundaryDirection direction, double? value)
		{
			m_rotationalStiffnesses[(int)direction] = value;
		}

		/// <summary>
		/// Associates a structural element with an ID derived from Revit's structural element ID.
		/// </summary>
		/// <param name="id">Structural element number.</param>
		public void setStructuralElementId(int id)
		{
			m_structuralElementId = id;
		}

		/// <summary>
		/// Disables or enables printing support GUIDs.
		/// </summary>
		/// <param name="val">True if the GUIDs should be creaded, false otherwise.</param>
		public void setPrintingOfGUID(bool val)
		{
			m_printGUID = val;
		}

		/// <summary>
		/// Sets a title for the support.
		/// </summary>
		/// <param name="title">Title string.</param>
		public void setTitle(string title)
		{
			m_title = title;
		}

		/// <summary>
		/// Allows printing the SPTP record.
		/// </summary>
		/// <param name="value">If true the records will be written.</param>
		/// <remarks>
		/// NOTE: This is only a hot fix for a certain software release of cdb2rvt (Bundle 2021-6.3).
		///       The whole point support (macro) concept is to be revised in favor of instance data.
		/// </remarks>
		public void setCreateSupportMacro(bool value)
		{
			m_createSupportMacro = value;
		}

		/// <summary>
		/// Sets the depth and the width of a supporting column with a value > 0.
		/// </summary>
		/// <param name="dx">Dimension in global X direction [m]</param>
		/// <param name="dy">Dimension in global Y direction [m]</param>
		/// <remarks>
		/// NOTE: This is only a hot fix for a certain software release of cdb2rvt (Bundle 2021-6.3).
		///       The whole point support (macro) concept is to be revised in favor of instance data.
		/// </remarks>
		public void setSupportingColumnDimensions(double dx, double dy)
		{
			m_columnDimensions[0] = dx;
			m_columnDimensions[1] = dy;
		}

		public override Element Element { get { return m_element; } }

		/// <summary>
		/// Writes a point support in RSTAB syntax to the stream.
		/// </summary>
		/// <param name="sr">The <see cref="StreamWriter"/> to write the components to.</param>
		/// <param name="nfi">The <see cref="NumberFormatInfo"/> specifying the format of numbers for the content.</param>
		protected override void subPrint(StreamWriter sr, NumberFormatInfo nfi)
		{
			bool hasCS = m_coordinateSystem != null;
			XYZ pos = getConverter().toCdbPos(m_position);
			// Without a local system the X axis defaults to global X and the normal to global -Z
			// before conversion, so lX and lZ are never null.
			XYZ lX = getConverter().toCdbVec(m_coordinateSystem?.BasisX ?? new XYZ(1d, 0d, 0d)); ;
			XYZ lZ = getConverter().toCdbVec(m_coordinateSystem?.BasisZ ?? new XYZ(0d, 0d, -1d)); ;

			if (ExportToSlabSystem)
			{
				// Slab mode drops the point onto the Z = 0 plane and keeps only the in-plane part
				// of the local X axis and the vertical part of the normal.
				pos = new XYZ(pos.X, pos.Y, 0.0);
				lX = new XYZ(lX.X, lX.Y, 0.0);
				lZ = new XYZ(0.0, 0.0, lZ.Z);

				// A slab model carries no in-plane translation, so X and Y fixings and springs are
				// cleared here. The fields are changed in place, so a second print of the same
				// object also writes them without X and Y.
				m_translationalSupports[0] = false;
				m_translationalSupports[1] = false;
				m_translationalStiffnesses[0] = null;
				m_translationalStiffnesses[1] = null;

				// A point with neither a Z fixing nor a non-zero Z spring has nothing left to hold
				// in a slab model, so no record is written for it at all.
				if (m_translationalSupports[2] == false && (m_translationalStiffnesses[2] == null || m_translationalStiffnesses[2] == 0.0))
					return;
			}

			string strGUID = string.Empty;
			if (m_printGUID)
				strGUID = m_element.UniqueId;

			sr.Write("SPT ");
			if (m_structuralElementId > 0)
				sr.Write(" {0}", m_structuralElementId);
			sr.Write(" X {0} Y {1} Z {2}", pos.X.ToString("F", nfi), pos.Y.ToString("F", nfi), pos.Z.ToString("F", nfi));
			// The column size follows BX only when the X dimension is non-zero, and the Y
			// dimension is written only in addition to it. An X of zero suppresses both values.
			if (m_columnDimensions[0] != 0.0)
			{
				sr.Write(" BX {0}", m_columnDimensions[0].ToString("F", nfi));
				if(m_columnDimensions[1] != 0.0)
					sr.Write(" {0}", m_columnDimensions[1].ToString("F", nfi));
			}

			if (hasCS)
			{
				// The axis records are written only when a local system was set. A vector that
				// slab mode has flattened to near zero length (under 1e-6) is left out rather than
				// written as a zero direction.
				if (lX.GetLength() > 1e-6)
					sr.Write(" SX {0} SY {1} SZ {2}", lX.X.ToString("F", nfi), lX.Y.ToString("F", nfi), lX.Z.ToString("F", nfi));
				if (lZ.GetLength() > 1e-6)
					sr.Write(" NX {0} NY {1} NZ {2}", lZ.X.ToString("F", nfi), lZ.Y.ToString("F", nfi), lZ.Z.ToString("F", nfi));
			}
			if (m_title.Length > 0)
				sr.Write(" TITL \"{0}\"", m_title);
			sr.WriteLine();

			// "-" stands for no group. Group ids of zero or below are never written.
			string strGRP = m_group_id > 0 ? m_group_id.ToString() : "-";

			// The support and spring records repeat the group and GUID of the point. With GUID
			// printing off, the quoted GUID is empty.
			string strSupports = createSupportsString();
			if (strSupports.Length > 0)
				sr.WriteLine("SPTS GRP {0} TYPE {1} GUID \"{2}\"",
					strGRP, strSupports, strGUID);

			string strStiffness = createStiffnessString(BoundaryDirection.X, nfi);
			if (strStiffness.Length > 0)
				sr.WriteLine("SPTS GRP {0} TYPE {1} {2} GUID \"{3}\"",
					strGRP, hasCS ? "CX" : "CXX", strStiffness, strGUID);

			strStiffness = createStiffnessString(BoundaryDirection.Y, nfi);
			if (strStiffness.Length > 0)
				sr.WriteLine("SPTS GRP {0} TYPE {1} {2} GUID \"{3}\"",
					strGRP, hasCS ? "CY" : "CYY", strStiffness, strGUID);

			strStiffness = createStiffnessString(BoundaryDirection.Z, nfi);
			if (strStiffness.Length > 0)
				sr.WriteLine("SPTS GRP {0} TYPE {1} {2} GUID \"{3}\"",
					strGRP, hasCS ? "CZ" : "CZZ", strStiffness, strGUID);

			// The SPTP record needs both the macro flag and a non-zero X dimension. The Y
			// dimension is written even when it is zero.
			if (m_createSupportMacro && m_columnDimensions[0] != 0.0)
				sr.WriteLine("SPTP TYPE {0} X {1} {2}", "SUPP", 
					m_columnDimensions[0].ToString("F", nfi), 
					m_columnDimensions[1].ToString("F", nfi));

			sr.WriteLine();
		}

		/// <summary>
		/// Converts the boundary conditions into a string that is compatible with RSTAB.
		/// </summary>
		/// <returns>String in RSTAB format.</returns>
		private string createSupportsString()
		{
			bool hasCS = m_coordinateSystem != null;
			var sb = new StringBuilder();
			if (hasCS)
				sb.Append("L");
			if (m_translationalSupports[0])
				sb.Append("PX");
			if (m_translationalSupports[1])
				sb.Append("PY");
			if (m_translationalSupports[2])
				sb.Append("PZ");
			if (m_rotationalSupports[0])
				sb.Append("MX");
			if (m_rotationalSupports[1])
				sb.Append("MY");
			if (m_rotationalSupports[2])
				sb.Append("MZ");

			// When only the "L" prefix was added, the length is 1 and the result is empty. Without
			// a local system, a single code such as "PX" is 2 characters long, so it passes.
			return sb.Length > 1 ? sb.ToString() : string.Empty;
		}

		/// <summary>
		/// Converts the boundary stiffness conditions into a string that is compatible with RSTAB.
		/// </summary>
		/// <param name="direction"></param>
		/// <param name="nfi"></param>
		/// <returns>String in RSTAB format.</returns>
		private string createStiffnessString(BoundaryDirection direction, NumberFormatInfo nfi)
		{
			bool hasCS = m_coordinateSystem != null;

			var sb = new StringBuilder();
			// A null spring is left out, but 0.0 is written as a real spring of zero.
			if (m_translationalStiffnesses[(int)direction] != null)
			{
				double value = m_translationalStiffnesses[(int)direction].Value;
				sb.Append("CP ");
				sb.Append(value.ToString("F", nfi));
			}
			if (m_rotationalStiffnesses[(int)direction] != null)
			{
				if (sb.Length > 0)
					sb.Append(" ");
				sb.Append("CM ");
				sb.Append(m_rotationalStiffnesses[(int)direction].Value.ToString("F", nfi));
			}
			return sb.ToString();
		}
	}

	/// <summary>
	/// Represents a boundary condition (support) defined in Revit.
	/// </summary>
	internal class LineBoundaryElement : ExportableBase
	{
		private readonly Element m_element;
		private IExportable m_curveExportable;
		private int m_group_id = 0;
		private XYZ m_normal = null;
		private double m_rotation = 0.0;
		private bool[] m_translationalSupports = new bool[3] { false, false, false };
		private bool m_rotationalSupport = false;
		private double?[] m_translationalStiffnesses = new double?[3] { null, null, null };
		private double? m_rotationalStiffness = null;
		private double m_supportWidth = 0.0;
		private int m_structuralElementId = 0;
		private string m_title = string.Empty;
		private bool m_printGUID = true;

		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="analyticalCurve">The analytical line of the support.</param>
		/// <param name="element">Revit element for identification.</param>
		public LineBoundaryElement(Curve analyticalCurve, Element element)
		{
			if (analyticalCurve == null)
				throw new System.ArgumentNullException("curve");
			if (element == null)
				throw new System.ArgumentNullException("element");

			m_element = element;
			m_curveExportable = CurveExportableCreator.createCurveExportable(analyticalCurve);

			// check if geometry was created
			if (m_curveExportable == null)
				throw new ExportableException("Geometry not supported.", m_element.Id);
		}

		/// <summary>
		/// Sets the group id (optional).
		/// </summary>
		/// <param name="id">Integer number of the group.</param>
		public void SetGroupId(int id)
		{
			m_group_id = id;
		}

		/// <summary>
		/// Sets a normal vector if the local coordinate system diverges from the global axis directions (optional).
		/// </summary>
		/// <param name="normal">The support normal vector.</param>
		public void setNormal(XYZ normal)
		{
			// check if given normal is not a zero vector
			if (normal != null)
				Debug.rvt_assert(!normal.IsZeroLength());

			m_normal = normal?.Normalize();
		}

		/// <summary>
		/// Sets a rotation angle of the local axis system if it diverges from the global axis direction (optional).
		/// </summary>
		/// <param name="rot">The rotation angle.</param>
		public void setRotation(double rot)
		{
			m_rotation = rot;
		}

		/// <summary>
		/// Sets a translational support.
		/// </summary>
		/// <param name="direction">Direction to block.</param>
		/// <param name="fix">true to fix the degree of freedom, false to release.</param>
		public void setTranslationalSupport(BoundaryDirection direction, bool fix = true)
		{
			m_translationalSupports[(int)direction] = fix;
		}

		/// <summary>
		/// Sets a rotational support.
		/// </summary>
		/// <param name="fix">true to fix the degree of freedom, false to release.</param>
		/// <remarks>The axis is determined from the normal vector.</remarks>
		public void setRotationalSupport(bool fix = true)
		{
			m_rotationalSupport = fix;
		}

		/// <summary>
		/// Defines a translational spring.
		/// </summary>
		/// <param name="direction">Direction of the spring constant.</param>
		/// <param name="value">Spring constant [N/m2].</param>
		public void setTranslationalStiffness(BoundaryDirection direction, double? value)
		{
			m_translationalStiffnesses[(int)direction] = value;
		}

		/// <summary>
		/// Defines a rotational spring.
		/// </summary>
		/// <param name="value">Spring constant [Nm/(rad m)].</param>
		/// <remarks>The axis is determined from the normal vector.</remarks>
		public void setRotationalStiffness(double? value)
		{
			m_rotationalStiffness = value;
		}

		/// <summary>
		/// Associates a structural element with an ID derived from Revit's structural element ID.
		/// </summary>
		/// <param name="id">Structural element number.</param>
		public void setStructuralElementId(int id)
		{
			m_structuralElementId = id;
		}

		/// <summary>
		/// Sets a title for the support.
		/// </summary>
		/// <param name="title">Title string.</param>
		public void setTitle(string title)
		{
			m_title = title;
		}

		/// <summary>
		/// Sets a spring width.
		/// </summary>
		/// <param name="value">Width [m].</param>
		public void setSupportWitdh(double value)
		{
			m_supportWidth = value;
		}

		public override Element Element { get { return m_element; } }

		/// <summary>
		/// Disables or enables printing support GUIDs.
		/// </summary>
		/// <param name="val">True if the GUIDs should be creaded, false otherwise.</param>
		public void setPrintingOfGUID(bool val)
		{
			m_printGUID = val;
		}

		/// <summary>
		/// Writes a line support in RSTAB syntax to the stream.
		/// </summary>
		/// <param name="sr">The <see cref="StreamWriter"/> to write the components to.</param>
		/// <param name="nfi">The <see cref="NumberFormatInfo"/> specifying the format of numbers for the content.</param>
		protected override void subPrint(StreamWriter sr, NumberFormatInfo nfi)
		{
			bool hasNormal = m_normal != null;

			// line support
			sr.Write("SLN");
			if (m_structuralElementId > 0)
				sr.Write(" {0}", m_structuralElementId);

			// The default normal is global +Z. It is normalised after conversion because toCdbVec
			// may change the length.
			XYZ normalVector = getConverter().toCdbVec(m_normal ?? new XYZ(0.0, 0.0, 1.0));
			normalVector = normalVector.Normalize();

			if (ExportToSlabSystem)
			{
				var vecZGlob = XYZ.BasisZ;
				var crossprod = normalVector.CrossProduct(vecZGlob);
				// A normal counts as vertical when |n × Z| < 0.17, that is within about 10° of the
				// Z axis. For example, a normal tilted 9.8° gives sin ≈ 0.17.
				const double TOLERANCE = 0.17;
				bool isSlabSupport = crossprod.GetLength() < TOLERANCE;
				if (isSlabSupport)
				{
					// Setting the normal to zero makes the length check below skip DRX. Clearing X
					// and Y changes the object permanently, as for point supports.
					normalVector = XYZ.Zero;
					m_translationalSupports[0] = false;
					m_translationalSupports[1] = false;
					m_translationalStiffnesses[0] = null;
					m_translationalStiffnesses[1] = null;
				}
			}

			if (hasNormal)
			{
				if (normalVector.GetLength() > 1e-6)
					sr.Write(" DRX {0} {1} {2}", normalVector.X.ToString("F", nfi), normalVector.Y.ToString("F", nfi), normalVector.Z.ToString("F", nfi));
				// DROT is written only together with a normal. A rotation set without one is
				// ignored.
				if (System.Math.Abs(m_rotation) > 1e-6)
					sr.Write(" DROT {0}", m_rotation.ToString("F", nfi));
			}
			if (m_title.Length > 0)
				sr.Write(" TITL \"{0}\"", m_title);
			sr.WriteLine();

			string strGRP = "-";
			if (m_group_id > 0)
				strGRP = m_group_id.ToString();

			IExportable child = m_curveExportable;
			// The curve geometry must follow the SLN header line and come before the SLNS records
			// that refer to it.
			printChild(child, sr, nfi);

			// line supports
			string strFIX = string.Empty;
			if (m_supportWidth > 1e-6)
				strFIX = " BFIX " + m_supportWidth.ToString("F", nfi);

			// Unlike point supports, a missing, blank or disabled GUID becomes "-" rather than an
			// empty string.
			string strGUID = "-";
			if (m_printGUID && !string.IsNullOrWhiteSpace(m_element.UniqueId))
				strGUID = m_element.UniqueId;

			string strSupports = createSupportsString();
			if (strSupports.Length > 0)
				sr.WriteLine("SLNS GRP {0} FIX {1}{2} GUID \"{3}\"",
					strGRP, strSupports, strFIX, strGUID);

			string strStiffness = createStiffnessString(BoundaryDirection.X, 0.0, nfi);
			if (strStiffness.Length > 0)
				sr.WriteLine("SLNS GRP {0} KR {1} {2} GUID \"{3}\"",
					strGRP, hasNormal ? "LOCX" : "POSX", strStiffness, strGUID);

			strStiffness = createStiffnessString(BoundaryDirection.Y, 0.0, nfi);
			if (strStiffness.Length > 0)
				sr.WriteLine("SLNS GRP {0} KR {1} {2} GUID \"{3}\"",
					strGRP, hasNormal ? "LOCY" : "POSY", strStiffness, strGUID);

			// Only the Z spring is divided by the width and given BFIX. The X and Y springs are
			// passed a width of 0, so they stay as given.
			strStiffness = createStiffnessString(BoundaryDirection.Z, m_supportWidth, nfi);
			if (strStiffness.Length > 0)
				sr.WriteLine("SLNS GRP {0} KR {1} {2}{3} GUID \"{4}\"",
					strGRP, hasNormal ? "LOCZ" : "POSZ", strStiffness, strFIX, strGUID);

			sr.WriteLine();
		}

		/// <summary>
		/// Converts the boundary conditions into a string that is compatible with RSTAB.
		/// </summary>
		/// <returns>String in RSTAB format.</returns>
		private string createSupportsString()
		{
			bool hasNormal = m_normal != null;
			var sb = new StringBuilder();
			if (hasNormal)
				sb.Append("L");
			if (m_translationalSupports[0])
				sb.Append("PX");
			if (m_translationalSupports[1])
				sb.Append("PY");
			if (m_translationalSupports[2])
				sb.Append("PZ");
			if (m_rotationalSupport)
				if (hasNormal)
					sb.Append("MX");
				else
					sb.Append("MM");

			// As with points, a lone "L" with no fixings gives an empty string, so no SLNS FIX
			// record is written.
			return sb.Length > 1 ? sb.ToString() : string.Empty;
		}

		/// <summary>
		/// Converts the boundary stiffness conditions into a string that is compatible with RSTAB.
		/// </summary>
		/// <param name="direction"></param>
		/// <param name="support_width"></param>
		/// <param name="nfi"></param>
		/// <returns>String in RSTAB format.</returns>
		private string createStiffnessString(BoundaryDirection direction, double support_width, NumberFormatInfo nfi)
		{
			bool hasNormal = m_normal != null;

			var sb = new StringBuilder();
			if (m_translationalStiffnesses[(int)direction] != null)
			{
				double value = m_translationalStiffnesses[(int)direction].Value;
				// This turns a line spring into a spring per area. For example, 2000 N/m² over a
				// 0.5 m width gives 4000.
				if (support_width > 1e-6)
					value /= support_width;
				sb.Append("CA ");
				sb.Append(value.ToString("F", nfi));
			}
			// The single rotational spring is written only once, on the X record, as rotation
			// about the line axis.
			if (direction == BoundaryDirection.X && m_rotationalStiffness != null)
			{
				if (sb.Length > 0)
					sb.Append(" ");
				sb.Append("CD ");
				sb.Append(m_rotationalStiffness.Value.ToString("F", nfi));
			}
			return sb.ToString();
		}
	}

	/// <summary>
	/// Represents a boundary condition (support) defined in Revit.
	/// </summary>
	internal class AreaBoundaryElement : ExportableBase
	{
		private readonly Element m_element;
		private int m_group_id = 0;
		private bool[] m_translationalSupports = new bool[3] { false, false, false };
		private ICollection<StructuralAreaBoundary> m_edges;
		private XYZ m_normal = null;
		private double? m_normalStiffness = null;
		private double? m_transverseStiffness = null;
		private string m_title = string.Empty;

		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="edges">The analytical edges of the support boundary.</param>
		/// <param name="element">Revit element for identification.</param>
		public AreaBoundaryElement(ICollection<StructuralAreaBoundary> edges, Element element)
		{
			if (edges == null)
				throw new System.ArgumentNullException("edges");
			if (edges.Count == 0)
				throw new System.ArgumentException("edges count");
			if (element == null)
				throw new System.ArgumentNullException("element");

			m_edges = edges;
			m_element = element;
		}

		/// <summary>
		/// Sets the group id (optional).
		/// </summary>
		/// <param name="id">Integer number of the group.</param>
		public void SetGroupId(int id)
		{
			m_group_id = id;
		}

		/// <summary>
		/// Sets a title for the support.
		/// </summary>
		/// <param name="title">Title string.</param>
		public void setTitle(string title)
		{
			m_title = title;
		}

		/// <summary>
		/// Sets a normal vector if the local coordinate system diverges from the global axis directions (optional).
		/// </summary>
		/// <param name="normal">The support normal.</param>
		public void setNormal(XYZ normal)
		{
			// check if given normal is not a zero vector
			if (normal != null)
				Debug.rvt_assert(!normal.IsZeroLength());

			// The normal is stored reversed and unit length, so the exported normal points against
			// the one that was given.
			m_normal = normal?.Negate().Normalize();
		}

		/// <summary>
		/// Sets a translational support.
		/// </summary>
		/// <param name="direction">Direction the area port shall be translationally supported.</param>
		/// <param name="fix">True to fix the degree of freedom, false to release it.</param>
		public void setTranslationalSupport(BoundaryDirection direction, bool fix = true)
		{
			m_translationalSupports[(int)direction] = fix;
		}

		/// <summary>
		/// Defines a translational spring acting against pressure normal to the boundary area.
		/// </summary>
		/// <param name="value">Spring constant [N/m2].</param>
		public void setNormalStiffness(double? value)
		{
			m_normalStiffness = value;
		}

		/// <summary>
		/// Defines a translational spring acting against pressure transverse to the boundary area.
		/// </summary>
		/// <param name="value">Spring constant [N/m2].</param>
		public void setTransverseStiffness(double? value)
		{
			m_transverseStiffness = value;
		}

		public override Element Element { get { return m_element; } }

		/// <summary>
		/// Writes an area support in RSTAB syntax to the stream.
		/// </summary>
		/// <param name="sr">The <see cref="StreamWriter"/> to write the components to.</param>
		/// <param name="nfi">The <see cref="NumberFormatInfo"/> specifying the format of numbers for the content.</param>
		protected override void subPrint(StreamWriter sr, NumberFormatInfo nfi)
		{
			// area support
			bool hasNormal = m_normal != null;
			// The area record is a single line. Its optional parts are each skipped when unset,
			// and the edge geometry follows it.
			sr.Write("SAR PROP");

			if (hasNormal)
			{
				XYZ normalVector = getConverter().toCdbVec(m_normal);
				sr.Write(" NX {0} NY {1} NZ {2}",
					normalVector.X.ToString("F", nfi), normalVector.Y.ToString("F", nfi), normalVector.Z.ToString("F", nfi));
			}

			string strSupports = createSupportsString();
			if (strSupports.Length > 0)
				sr.Write(" FIX {0}", strSupports);

			if (m_group_id > 0)
				sr.Write(" GRP {0}", m_group_id);

			if (m_normalStiffness != null)
				sr.Write(" CB {0}", m_normalStiffness.Value.ToString("F", nfi));
			if (m_transverseStiffness != null)
				sr.Write(" CT {0}", m_transverseStiffness.Value.ToString("F", nfi));

			if (m_title.Length > 0)
				sr.Write(" TITL \"{0}\"", m_title);

			sr.WriteLine();

			// Every edge is printed as an IExportable, so each StructuralAreaBoundary must
			// implement it, or the cast throws here.
			foreach (IExportable child in m_edges)
				printChild(child, sr, nfi);
		}

		/// <summary>
		/// Converts the boundary conditions into a string that is compatible with RSTAB.
		/// </summary>
		/// <returns>String in RSTAB format.</returns>
		private string createSupportsString()
		{
			bool hasNormal = m_normal != null;
			var sb = new StringBuilder();
			if (m_translationalSupports[0])
				sb.Append(hasNormal ? "LPX" : "PX");
			if (m_translationalSupports[1])
				sb.Append(hasNormal ? "LPY" : "PY");
			if (m_translationalSupports[2])
				sb.Append(hasNormal ? "LPZ" : "PZ");

			return sb.ToString();
		}
	}
}
