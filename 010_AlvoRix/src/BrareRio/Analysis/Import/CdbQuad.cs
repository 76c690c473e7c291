/*
 * Models one four-node shell element from the import, with per-node forces by load case and
 * per-node reinforcement by design case. From these it derives geometric and result quantities.
 * Nodes set by setNode supply coordinates for a bilinear mapping over local coordinates r, s in
 * [-1, 1]. The Jacobian of that mapping is evaluated at the 2x2 Gauss points, both to give the
 * element area and to integrate interpolated reinforcement over the element. stressAtNode turns
 * membrane forces and moments at a node into signed equivalent stresses through the thickness.
 * CdbQuadForces wraps one force record, and CdbQuadProperties collects numbers of related quads.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reflection.Emit;
using static BrareRio.Analysis.Import.CdbQuadProperties;
using BrareRio.Integration;

namespace BrareRio.Analysis.Import
{
	public class CdbQuad
	{
		private int m_id;
		private AlvoRix.cs_quad m_data;
		private CdbNode[] m_nodes;
		/// <summary>
		/// Outer key is the node number (CdbQuadForces.Node) and inner key the load case; lists
		/// keep insertion order, so entry indices in forces and stressAtNode refer to that order.
		/// </summary>
		private Dictionary<int,Dictionary<int,List<CdbQuadForces>>> m_forces;
		private Dictionary<int, Dictionary<int, List<CdbQuadRFC>>> m_reinforcement;

		public CdbQuad(int id = 0)
		{
			this.m_id = id;
			this.m_data = new AlvoRix.cs_quad();
			// One slot per corner, in the order the shape functions use: slot 0 at (r,s) =
			// (-1,-1), 1 at (1,-1), 2 at (1,1), 3 at (-1,1).
			this.m_nodes = new CdbNode[4];
			m_forces = new Dictionary<int, Dictionary<int, List<CdbQuadForces>>>();
			m_reinforcement = new Dictionary<int, Dictionary<int, List<CdbQuadRFC>>>();
		}

		public int Id
		{
			get { return this.m_id; }
		}

		public AlvoRix.cs_quad Data
		{
			get { return this.m_data; }
		}

		public void setData(AlvoRix.cs_quad data)
		{
			this.m_data = data;
			m_id = data.m_nr;
		}

		/// <summary>
		/// Also resets the force dictionary for that node's Id, which discards any forces already
		/// inserted for it, so each node must be set before insertForces is called for it.
		/// </summary>
		public void setNode(int idx,CdbNode node)
		{			
			m_nodes[idx] = node;
			m_forces[node.Id] = new Dictionary<int, List<CdbQuadForces>>();
		}

		/// <summary>
		/// Reads one float from the fixed m_thick buffer by pointer; idx below 0 or above 4 returns
		/// -1.0.
		/// </summary>
		public unsafe double thickness(int idx)
		{
			if (idx > 4 || idx < 0)
			{
				return -1.0;
			}
			double value = 0.0;
			fixed(float* thicc = &this.m_data.m_thick.FixedElementField)
			{
				value = thicc[idx];
			}

			return value;
		}

		public CdbNode node(int idx)
		{
			return m_nodes[idx];
		}		

		/// <summary>
		/// Skips empty slots, so it can be called before all four nodes are set.
		/// </summary>
		public CdbNode nodeById(int id)
        {
            foreach (CdbNode node in m_nodes)
			{
				if (node != null && node.Id==id)
                {
					return node;
                }
			}
			return null;
        }

		/// <summary>
		/// Unlike nodeById, this reads Id from every slot, so all four nodes must be set before the
		/// result is enumerated.
		/// </summary>
		public IEnumerable<int> nodeIds()
		{
			return m_nodes.Select((node) => { return node.Id; });
		}

		/// <summary>
		/// Copies the nine floats of m_t row by row as xform[i][j] = m_t[i*3 + j]; e.g. xform[1][2]
		/// comes from m_t[5].
		/// </summary>
		public unsafe double[][] Xform()
		{
			double[][] xform = new double[3][];
			xform[0] = new double[3];
			xform[1] = new double[3];
			xform[2] = new double[3];
			fixed(float* xformcc = &this.m_data.m_t.FixedElementField)
			{				
				for (int i=0; i< 3; ++i)
				{
                    for (int j = 0; j < 3; ++j)
                    {
						xform[i][j] = xformcc[i * 3 + j];
					}
				}
			}
			return xform;
		}

		/// <summary>
		/// Returns -1 while the quad's id is 0, otherwise m_nra divided by 8192 with integer
		/// division; e.g. m_nra = 16390 gives 2.
		/// </summary>
		public int relatedRegion()
        {
			if (m_id==0)
            {
				return -1;
            }
			int nAbs = m_data.m_nra / 8192;
			return nAbs;
		}

		/// <summary>
		/// Creates the node and load-case levels on demand and then appends, so records for one
		/// node and case keep their arrival order.
		/// </summary>
		public void insertForces(CdbQuadForces forces)
		{
			if (!m_forces.ContainsKey(forces.Node))
			{
				m_forces[forces.Node] = new Dictionary<int, List<CdbQuadForces>>();
			}
			if (!m_forces[forces.Node].ContainsKey(forces.Lc))
			{
				m_forces[forces.Node][forces.Lc] = new List<CdbQuadForces>();
			}
			m_forces[forces.Node][forces.Lc].Add(forces);
		}

		/// <summary>
		/// Returns the forces per unit length at a node of the quad
		/// </summary>
		/// <param name="lc">Loadcase</param>
		/// <param name="node">Node within quad</param>
		/// <param name="entry">Index of the entry within the loadcase</param>
		public CdbQuadForces forces(int lc,int node,int entry)
        {
			// A missing node, a missing load case or an entry outside 0..Count-1 gives null rather
			// than an exception.
			if (!m_forces.ContainsKey(node) || !m_forces[node].ContainsKey(lc) || entry>=m_forces[node][lc].Count() || entry < 0)
            {
				return null;
            }
			return m_forces[node][lc][entry];
        }

		public List<CdbQuadForces> forces(int lc, int node)
		{
			if (!m_forces.ContainsKey(node) || !m_forces[node].ContainsKey(lc))
			{
				return null;
			}
			return m_forces[node][lc];
		}

		public void insertReinforcement(CdbQuadRFC rfc)
		{
			// Same two-level on-demand layout as insertForces, keyed by node and then by design
			// case.
			if (!m_reinforcement.ContainsKey(rfc.Node))
			{
				m_reinforcement[rfc.Node] = new Dictionary<int, List<CdbQuadRFC>>();
			}
			if (!m_reinforcement[rfc.Node].ContainsKey(rfc.Dc))
			{
				m_reinforcement[rfc.Node][rfc.Dc] = new List<CdbQuadRFC>();
			}
			m_reinforcement[rfc.Node][rfc.Dc].Add(rfc);
		}

		/// <summary>
		/// Returns the reinforcement at a node of the quad
		/// </summary>
		/// <param name="dc">Design case</param>
		/// <param name="node">Node within quad</param>
		/// <param name="entry">Index of the entry within the design case</param>
		public CdbQuadRFC reinforcement(int dc, int node, int entry)
		{
			if (!m_reinforcement.ContainsKey(node) || !m_reinforcement[node].ContainsKey(dc) || entry >= m_reinforcement[node][dc].Count() || entry < 0)
			{
				return null;
			}
			return m_reinforcement[node][dc][entry];
		}

		public List<CdbQuadRFC> reinforcement(int dc,int node)
		{
			if (!m_reinforcement.ContainsKey(node) || !m_reinforcement[node].ContainsKey(dc))
			{
				return null;
			}
			return m_reinforcement[node][dc];
		}

		/// <summary>
		/// Integrates the interpolated reinforcement over the element with 2x2 Gauss quadrature.
		/// Each Gauss weight is 1, so summing value times det J at the four points gives the
		/// integral. Only Aso, Asoq, Asu and Asuq are accumulated. For example, on a unit square
		/// with Aso = 5 at every node, each point adds 5 * 0.25, which gives 5.
		/// </summary>
		public QuadRFC reinforcementVolumne(int dc)
		{
			QuadRFC volumeRft = new QuadRFC();
			double[][] xquad = quadPoints();

			
			//2x2 Integrationpoints in 2d
			double coord = 1.0 / System.Math.Sqrt(3.0);
			// Gauss points at ±1/sqrt(3), ordered like the corner nodes.
			double[][] icp = new double[4][];
			for (int i = 0; i < icp.Length; ++i) { icp[i] = new double[2]; }
			icp[0][0] = -coord;icp[0][1] = -coord;
			icp[1][0] = coord; icp[1][1] = -coord;
			icp[2][0] = coord; icp[2][1] = coord;
			icp[3][0] = -coord; icp[3][1] = coord;


			QuadRFC[] nodeRfc = new QuadRFC[4];
			for (int i = 0;i< 4;++i)
            {
				nodeRfc[i] = getReinforcementAtPoint(dc, icp[i]);
            }

			double[] jsp = new double[4];
			for (int i = 0; i < 4; ++i)
            {
				double[,] jac = calculateJacobian(icp[i]);
				jsp[i] = calculateDeterminat(jac);
				volumeRft.Aso  += nodeRfc[i].Aso  * jsp[i];
				volumeRft.Asoq += nodeRfc[i].Asoq * jsp[i];
				volumeRft.Asu  += nodeRfc[i].Asu  * jsp[i];
				volumeRft.Asuq += nodeRfc[i].Asuq * jsp[i];
			}
			return volumeRft;
		}

		/// <summary>
		/// Interpolates the first stored record of each corner for dc with the bilinear shape
		/// functions, whose four weights sum to 1; e.g. at (0,0) each weight is 0.25. Negative
		/// reinforcement areas are clipped to 0 before weighting; covers are not clipped.
		/// </summary>
		private QuadRFC getReinforcementAtPoint(int dc, double[] cl)
        {
			QuadRFC result = new QuadRFC();

			double[] w = new double[4];
			w[0] = 0.25 * (1.0 - cl[0]) * (1.0 - cl[1]);
			w[1] = 0.25 * (1.0 + cl[0]) * (1.0 - cl[1]);
			w[2] = 0.25 * (1.0 + cl[0]) * (1.0 + cl[1]);
			w[3] = 0.25 * (1.0 - cl[0]) * (1.0 + cl[1]);

			CdbQuadRFC[] nodeRFC = new CdbQuadRFC[4];
			for(int i =0; i< 4;++i)
            {
				List<CdbQuadRFC> reinf = reinforcement(dc, m_nodes[i].Id);
				if (reinf != null)
				{
					nodeRFC[i] = reinf.First();
				}
				else
                {
					// The corner then stays null and is skipped in the loop below, so it
					// contributes nothing to the result.
					Debug.rvt_assert(false);
                }
            }

			for (int i = 0; i < 4; ++i)
			{
				if (nodeRFC[i] == null) { continue; }
				result.Aso += CdbQuadRFC.checkRfcValue(nodeRFC[i].Aso) * w[i];
				result.Asoq += CdbQuadRFC.checkRfcValue(nodeRFC[i].Asoq) * w[i];
				result.Asu += CdbQuadRFC.checkRfcValue(nodeRFC[i].Asu) * w[i];
				result.Asuq += CdbQuadRFC.checkRfcValue(nodeRFC[i].Asuq) * w[i];

				result.Asoi += CdbQuadRFC.checkRfcValue(nodeRFC[i].Asoi) * w[i];
				result.Asui += CdbQuadRFC.checkRfcValue(nodeRFC[i].Asui) * w[i];
				result.Ass += CdbQuadRFC.checkRfcValue(nodeRFC[i].Ass) * w[i];

				result.Rio += nodeRFC[i].Rio * w[i];
				result.Rioq += nodeRFC[i].Rioq * w[i];
				result.Riu += nodeRFC[i].Riu * w[i];
				result.Riuq += nodeRFC[i].Riuq * w[i];

				result.Rioi += nodeRFC[i].Rioi  * w[i];
				result.Riui += nodeRFC[i].Riui  * w[i];
			}
			return result;
		}


		/// <summary>
		/// Maps local (r,s) to a global point as the shape-function-weighted sum of the corner
		/// coordinates; at (0,0) it returns the average of the four corners.
		/// </summary>
		private double[] evalQuad(double[] cl,double[][] xquad)
		{
			double[] result = new double[3];

			double[] w = new double[4];
			w[0] = 0.25 * (1.0 - cl[0]) * (1.0 - cl[1]);
			w[1] = 0.25 * (1.0 + cl[0]) * (1.0 - cl[1]);
			w[2] = 0.25 * (1.0 + cl[0]) * (1.0 + cl[1]);
			w[3] = 0.25 * (1.0 - cl[0]) * (1.0 + cl[1]);

			for (int i = 0; i < 4; ++i)
			{
				result[0] += w[i] * xquad[i][0];
				result[1] += w[i] * xquad[i][1];
				result[2] += w[i] * xquad[i][2];

			}

			return result;
		}

		private double[] evalQuad(double[] cl)
		{
			double[][] xquad = quadPoints();
			return evalQuad(cl,xquad);
		}

		/// <summary>
		/// Sums det J at the four Gauss points, which equals the area since each Gauss weight is 1.
		/// For example, unit-square corners (0,0,0), (1,0,0), (1,1,0), (0,1,0) give dx/dr =
		/// (0.5,0,0) and dx/ds = (0,0.5,0), so det J is 0.25 at each point and the area is 1.
		/// </summary>
		public double quadArea()
		{
			double coord = 1.0 / System.Math.Sqrt(3.0);
			double[][] icp = new double[4][];
			for (int i = 0; i < icp.Length; ++i) { icp[i] = new double[2]; }
			icp[0][0] = -coord; icp[0][1] = -coord;
			icp[1][0] = coord; icp[1][1] = -coord;
			icp[2][0] = coord; icp[2][1] = coord;
			icp[3][0] = -coord; icp[3][1] = coord;

			double[] jsp = new double[4];
			double area = 0.0;
			for (int i = 0; i < 4; ++i)
			{
				double[,] jac = calculateJacobian(icp[i]);
				jsp[i] = calculateDeterminat(jac);
				area += jsp[i];
			}
			return area;
		}

		/// <summary>
		/// Needs all four nodes set; the coordinates come from each node's xyz().
		/// </summary>
		private double[][] quadPoints()
		{
			double[][] xquad = new double[4][];
			for (int i = 0; i < xquad.Length; ++i) { xquad[i] = new double[3]; }

			for(int i = 0; i < 4; ++i)
			{
				xquad[i] = m_nodes[i].xyz();
			}
			return xquad;
		}

		/// <summary>
		/// Rows are dx/dr, dx/ds and their unit normal, so the determinant equals |dx/dr × dx/ds|.
		/// That is the local area scale of the surface, even when the quad does not lie in a
		/// coordinate plane.
		/// </summary>
		private double[,] calculateJacobian(double[] cl)
		{
			double[][] xquad = quadPoints();			
			double[,] Jac = new double[3, 3];
			double[,] Nx = new double[2, 4];
			double[] dxdr = new double[3];
			double[] dxds = new double[3];

			// Derivatives of the four bilinear shape functions with respect to r (row 0) and s
			// (row 1).
			Nx[0, 0] = -0.25 * (1.0 - cl[1]);
			Nx[0, 1] = 0.25 * (1.0 - cl[1]);
			Nx[0, 2] = 0.25 * (1.0 + cl[1]);
			Nx[0, 3] = -0.25 * (1.0 + cl[1]);

			Nx[1, 0] = -0.25 * (1.0 - cl[0]);
			Nx[1, 1] = -0.25 * (1.0 + cl[0]);
			Nx[1, 2] =  0.25 * (1.0 + cl[0]);
			Nx[1, 3] =  0.25 * (1.0 - cl[0]);

			for(int i= 0; i < 4; ++i)
			{
				for(int j= 0; j < 3; ++j)
				{
					dxdr[j] += Nx[0, i] * xquad[i][j];
					dxds[j] += Nx[1, i] * xquad[i][j];
				}
			}

			// Normalizing makes the third row a unit normal, so it does not scale the determinant.
			double[] cp = crossProduct3(dxdr,dxds);
			double nv = Math.Sqrt(cp[0] * cp[0] + cp[1] * cp[1] + cp[2] * cp[2]);
			cp[0] /= nv;
			cp[1] /= nv;
			cp[2] /= nv;

			Jac[0, 0] = dxdr[0]; Jac[0, 1] = dxdr[1]; Jac[0, 2] = dxdr[2];
			Jac[1, 0] = dxds[0]; Jac[1, 1] = dxds[1]; Jac[1, 2] = dxds[2];
			Jac[2, 0] = cp[0]; Jac[2, 1] = cp[1]; Jac[2, 2] = cp[2];
			return Jac;
		}

		private double[] crossProduct3(double[] v1, double[] v2)
		{
			double[] ret = new double[3];
			ret[0] = v1[1] * v2[2] - v1[2] * v2[1];
			ret[1] = v1[2] * v2[0] - v1[0] * v2[2];
			ret[2] = v1[0] * v2[1] - v1[1] * v2[0];
			return ret;
		}

		private double calculateDeterminat(double[,] jac)
		{
			// Rule of Sarrus for a 3x3 determinant; a negative result is clamped to 0 below.
			double det = jac[0, 0] * jac[1, 1]* jac[2, 2] + 
						jac[1, 0] * jac[2, 1]* jac[0, 2] + 
						jac[2, 0] * jac[0, 1]* jac[1, 2] - 
						(jac[0, 2] * jac[1, 1]* jac[2, 0] +
						jac[1, 2] * jac[2, 1]* jac[0, 0] + 
						jac[2, 2] * jac[0, 1] * jac[1, 0]);
            if (det < 0)
            {
				det = 0;
            }
			return det;
		}

		/// <summary>
		/// Returns nlay signed stresses at evenly spaced heights from the bottom face to the top
		/// face at corner idx, using forces per unit length from record entry of load case lc.
		/// Returns null when idx is outside 0..3 or when the node has no forces for lc.
		/// </summary>
		public double[] stressAtNode(int idx,int entry, int lc, int nlay=3)
        {
			//Forces as N per LENGTH!
			if (idx<0 || idx > 3)
            {
				return null;
            }

			CdbNode node = m_nodes[idx];
			if (!m_forces.ContainsKey(node.Id) || !m_forces[node.Id].ContainsKey(lc))
            {
				return null;
            }
			CdbQuadForces observedForce = m_forces[node.Id][lc][entry];
			

			int layerCnt = nlay;
			// Uses thickness slot idx + 1 for corner idx.
			double thickness = this.thickness(idx + 1);
			double I = thickness * thickness * thickness / 12.0;
			double dxi = 2.0 / (layerCnt-1);
			double xi = -1.0;

			double nmx = observedForce.Nx / thickness;
			double nmy = observedForce.Ny / thickness;
			double nmxy = observedForce.Nxy / thickness;

			double[] result = new double[layerCnt];
			for (int i = 0; i < layerCnt; ++i)
            {
				double z = xi * thickness * 0.5;
				double ez = z / I;

				// Membrane stress N/t plus bending stress M·z/I; e.g. t = 0.2, Nx = 100 and Mxx =
				// 2 at z = 0.1 give 500 + 2·0.1/0.000667 = 500 + 300 = 800.
				double sx  = nmx  + observedForce.Mxx * ez;
				double sy  = nmy  + observedForce.Myy * ez;				
				double sxy = nmxy + observedForce.Mxy * ez;

                // Square of the plane-stress von Mises equivalent stress.
                double sigvsigv = sx * sx + sy * sy - sx*sy + 3 * sxy*sxy;

				result[i] = DruckZug(sx, sy,sxy, sigvsigv);

				xi += dxi;
			}

			return result;
		}

		/// <summary>
		/// Returns the von Mises magnitude with a sign. b and c are twice the larger and the
		/// smaller principal stress, and the result is negative when the smaller one has the larger
		/// magnitude. For example, sx = -10, sy = 2 and sxy = 0 give b = 4 and c = -20, so the
		/// result is negative.
		/// </summary>
		private double DruckZug(double sx, double sy, double sxy, double sigvsigv)
        {
			//Return sign for stress
			double c,b;
			double part1 = System.Math.Sqrt(System.Math.Pow(sx - sy, 2.0) + 4.0 * System.Math.Pow(sxy, 2.0));
			double part2 = sx + sy;
			b = part2 + part1;
			c = part2 - part1;
			double result = System.Math.Sqrt(sigvsigv);
			if (System.Math.Abs(c) > System.Math.Abs(b))
			{
				result = -result;
			}
			return result;
		}
	}

	public class CdbQuadForces
	{
		private int m_nr;
		private int m_lc;
		/// <summary>
		/// Taken from the record's m_ng in setData; stays 0 until then.
		/// </summary>
		private int m_ng;
		private AlvoRix.cs_quad_nfo m_data;

		public CdbQuadForces(int lc, int id = 0)
		{
			this.m_nr = id;
			this.m_lc = lc;
			this.m_ng = 0;
			this.m_data = new AlvoRix.cs_quad_nfo();
		}

		public int Node
		{
			get { return this.m_nr; }
		}

		public int Group
		{
			get { return this.m_ng; }
		}

		public int Lc
		{
			get { return this.m_lc; }
		}

		public AlvoRix.cs_quad_nfo Data
		{
			get { return this.m_data; }
		}

		public double Mxx { get { return m_data.m_mxx; } }
		public double Myy { get { return m_data.m_myy; } }
		public double Mxy { get { return m_data.m_mxy; } }
		public double Vx { get { return m_data.m_vx; } }
		public double Vy { get { return m_data.m_vy; } }
		public double Nx { get { return m_data.m_nx; } }
		public double Ny { get { return m_data.m_ny; } }
		public double Nxy { get { return m_data.m_nxy; } }

		public void setData(AlvoRix.cs_quad_nfo data)
		{
			m_data = data;
			m_nr = data.m_nr;
			m_ng = data.m_ng;
		}

	}

	/// <summary>
	/// Holds the ng and nr values passed in, plus a growing list of quad numbers added through
	/// addRelated.
	/// </summary>
	public class CdbQuadProperties
	{
		unsafe public struct UndefinedProp
		{
			public int ng;
			public int nr;
			/// <summary>
			/// Fixed buffer of 500 ints, the same count MaxConnected reports.
			/// </summary>
			public fixed int elemSet[500];
		};
		private int m_ngt;
		private int m_nr;
		private List<int> m_iel;

		static private int st_maxElem = 500;

		public CdbQuadProperties(int ng = 0, int nr = 0)
		{
			m_ngt = ng;
			m_nr = nr;
			m_iel = new List<int>();
		}

		private int nr()
		{
			return m_nr;
		}

		private int ngt()
		{
			return m_ngt;
		}

		public List<int> relatedQuads()
        {
			return m_iel;
        }

		/// <summary>
		/// Appends without checking for duplicates or against MaxConnected.
		/// </summary>
		public void addRelated(int nr)
        {
			m_iel.Add(nr);
		}

		public int MaxConnected
        {
			get { return st_maxElem; }
        }
	}
}
