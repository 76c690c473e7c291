/*
 * Holds one imported beam element and the results attached to it. It keeps the raw record, the end
 * nodes and the cross-sections, plus force and reinforcement records grouped in insertion order
 * under load-case and design-case numbers. A loader fills a beam through setData, setNode and
 * setSections, then calls insertForces or insertReinforcement repeatedly. Readers then look
 * records up by beam end, by distance along the beam within a tolerance, or as a whole list. Node,
 * force and reinforcement lookups for an unknown key return null. CdbBeamForces wraps one force
 * record and exposes its components as doubles.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Math = BrareRio.Utils.Math;

using BrareRio.Integration;

namespace BrareRio.Analysis.Import
{
	public class CdbBeam
	{
		/// <summary>
		/// Numbered 1 and 2; the forces and reinforcement lookups map these to the first and last
		/// record stored for a case.
		/// </summary>
		public enum Location
		{
			Begining = 1,
			End = 2
		}

		private int m_id;
		private AlvoRix.cs_beam m_data;
		private Dictionary<Location, CdbNode> m_nodes;
		private AlvoRix.cs_beam_sct[] m_csections;
		/// <summary>
		/// Keyed by CdbBeamForces.Lc; each list keeps insertion order, which the Location and
		/// distance lookups depend on.
		/// </summary>
		private Dictionary<int, List<CdbBeamForces>> m_forces;
		/// <summary>
		/// Keyed by CdbBeamRFC.Dc, with lists in insertion order like m_forces.
		/// </summary>
		private Dictionary<int, List<CdbBeamRFC>> m_reinforcement;


		public CdbBeam(int id=0)
		{
			this.m_id = id;			
			this.m_data = new AlvoRix.cs_beam();
			this.m_nodes = new Dictionary<Location, CdbNode>();
			m_forces = new Dictionary<int, List<CdbBeamForces>>();
			m_reinforcement = new Dictionary<int, List<CdbBeamRFC>>();
		}

		public int Id
		{
			get { return this.m_id; }
		}

		public AlvoRix.cs_beam Data
		{
			get { return this.m_data; }
		}

		/// <summary>
		/// Returns a default-valued section when no sections have been set or when i lies outside
		/// 0..Length-1.
		/// </summary>
		public AlvoRix.cs_beam_sct section(int i)
		{
			if (m_csections != null && i >= 0 && i < m_csections.Length)
			{
				return m_csections[i];
			}

			return new AlvoRix.cs_beam_sct();
		}

		/// <summary>
		/// Scans sections in stored order and returns the first whose m_x matches dist within tol;
		/// a miss returns a section with m_id = -1 as a marker.
		/// </summary>
		public AlvoRix.cs_beam_sct section(double dist,double tol)
		{			
			foreach (AlvoRix.cs_beam_sct csection in m_csections)
			{
				if (Math.isAlmostEqualTo(csection.m_x, dist, tol))
				{
					return csection;
				}
			}
			return new AlvoRix.cs_beam_sct() { m_id = -1 };			
		}

		private int nSections()
		{
			return m_csections.Length;
		}

		/// <summary>
		/// Keeps only entries that have a value and m_id == 0, in input order; e.g. [A(id 0), null,
		/// B(id 3), C(id 0)] stores [A, C]. If none qualify, the method returns before touching
		/// m_csections, so earlier sections stay.
		/// </summary>
		public void setSections(AlvoRix.cs_beam_sct?[] csections)
        {
			int nsct = 0;
			for (int i = 0; i < csections.Length; ++i)
            {
				if (csections[i].HasValue && csections[i].Value.m_id == 0)
                {
					nsct++;
                }
            }

			if (nsct<1)
			{
				return;
			}

			m_csections = new AlvoRix.cs_beam_sct[nsct];
			int isct = 0;
			for (int i =0; i< csections.Length; ++i)
            {
				if (csections[i].HasValue && csections[i].Value.m_id == 0)
				{
					m_csections[isct++] = csections[i].Value;
				}
			}
		}

		public bool hasNodes()
		{
			return m_nodes.Count > 0;
		}

		public bool hasForces()
		{
			return m_forces.Count > 0;
		}

		public bool hasReinforcement()
		{
			return m_reinforcement.Count > 0;
		}

		public bool hasReinforcement(int dc)
		{
			return m_reinforcement.ContainsKey(dc);
		}

		/// <summary>
		/// Also replaces the id given to the constructor with the record's m_nr.
		/// </summary>
		public void setData(AlvoRix.cs_beam data)
		{
			this.m_data = data;
			m_id = data.m_nr;
		}

		public void setNode(Location loc, CdbNode node)
		{
			// Setting the same end again replaces the earlier node.
			this.m_nodes[loc] = node;
		}

		public void insertForces(CdbBeamForces forces)
		{
			// A list is created only when its first record arrives, so every stored list has at
			// least one entry when forces(lc, loc) calls First or Last.
			if (!m_forces.ContainsKey(forces.Lc))
			{
				m_forces[forces.Lc] = new List<CdbBeamForces>();
			}
			m_forces[forces.Lc].Add(forces);
		}

		public void insertReinforcement(CdbBeamRFC rfc)
		{
			if (!m_reinforcement.ContainsKey(rfc.Dc))
			{
				m_reinforcement[rfc.Dc] = new List<CdbBeamRFC>();
			}
			m_reinforcement[rfc.Dc].Add(rfc);
		}

		public CdbNode node(Location loc)
		{
			if (m_nodes.ContainsKey(loc))
			{
				return m_nodes[loc];
			}

			return null;
		}


		public CdbBeamForces forces(int lc,Location loc)
		{
			if (!m_forces.ContainsKey(lc))
			{				
				return null;
			}

			// Beginning and End mean the first and last record inserted for the case, not
			// positions checked against X.
			switch (loc)
			{
				case Location.Begining:
					{
						return m_forces[lc].First();
					}
				case Location.End:
					{
						return m_forces[lc].Last();
					}
				default:
					return null;
			}
		}

		/// <summary>
		/// Returns the first record in insertion order whose X lies within tol of dist, or null
		/// when the case is unknown or nothing matches.
		/// </summary>
		public CdbBeamForces forces(int lc, double dist,double tol=0.0001)
		{
			if (!m_forces.ContainsKey(lc))
			{
				return null;
			}
			foreach (CdbBeamForces forces in m_forces[lc])
			{
				if (Math.isAlmostEqualTo(forces.X, dist, tol))
				{
					return forces;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the stored list itself, so changes made by the caller alter this beam's data.
		/// </summary>
		public List<CdbBeamForces> forces(int lc)
		{
			if (!m_forces.ContainsKey(lc))
			{
				return null;
			}

			return m_forces[lc];
		}

		

		/// <summary>
		/// Same first/last rule as forces(lc, loc), applied to the design-case lists.
		/// </summary>
		public CdbBeamRFC reinforcement(int dc, Location loc)
		{
			if (!m_reinforcement.ContainsKey(dc))
			{
				return null;
			}

			switch (loc)
			{
				case Location.Begining:
					{
						return m_reinforcement[dc].First();
					}
				case Location.End:
					{
						return m_reinforcement[dc].Last();
					}
				default:
					return null;
			}
		}

		public CdbBeamRFC reinforcement(int dc,double dist,double tol =0.0001)
		{
			if (!m_reinforcement.ContainsKey(dc))
			{
				return null;
			}

			foreach (CdbBeamRFC rfc in m_reinforcement[dc])
			{
				if (Math.isAlmostEqualTo(rfc.X, dist, tol))
				{
					return rfc;
				}

			}
			return null;
		}

		/// <summary>
		/// Returns the live list, not a copy, or null for an unknown design case.
		/// </summary>
		public List<CdbBeamRFC> reinforcement(int dc)
		{
			if (!m_reinforcement.ContainsKey(dc))
			{
				return null;
			}

			return m_reinforcement[dc];
		}
	}


	public class CdbBeamForces
	{
		private int m_nr;
		private int m_lc;
		private AlvoRix.cs_beam_for m_data;

		/// <summary>
		/// lc is fixed here; setData later replaces the data and beam number but never the load
		/// case.
		/// </summary>
		public CdbBeamForces(int lc, int id = 0)
		{
			this.m_nr = id;
			this.m_lc = lc;
			this.m_data = new AlvoRix.cs_beam_for();
		}

		public int Beam
		{
			get { return this.m_nr; }
		}

		public int Lc
		{
			get { return this.m_lc; }
		}

		public AlvoRix.cs_beam_for Data
		{
			get { return this.m_data; }
		}

		public double X { get { return m_data.m_x; } }
		public double N { get { return m_data.m_n; } }
		public double VY { get { return m_data.m_vy; } }
		public double VZ { get { return m_data.m_vz; } }
		public double MT { get { return m_data.m_mt; } }
		public double MY { get { return m_data.m_my; } }
		public double MZ { get { return m_data.m_mz; } }
		public double MB { get { return m_data.m_mb; } }
		public double MT2 { get { return m_data.m_mt2; } }

		public void setData(AlvoRix.cs_beam_for data)
		{
			m_data = data;
			m_nr = data.m_nr;
		}

	}
}
