/*
 * Stores one imported node record together with at most one displacement record per load case.
 * CdbNode keeps the node data and a dictionary of CdbNodalDisplacements keyed by each record's Lc.
 * That dictionary is filled through setDisplacements and read one case at a time or as a whole.
 * CdbNodalDisplacements wraps a single raw displacement record, exposes its components as doubles
 * and takes its node number from the record in setData.
 */
using System.Collections.Generic;
using BrareRio.Integration;

namespace BrareRio.Analysis.Import
{
	public class CdbNode
	{
		private int m_id;
		private AlvoRix.cs_node m_data;
		/// <summary>
		/// Keyed by load case; one record per case.
		/// </summary>
		private Dictionary<int, CdbNodalDisplacements> m_displacements;

		public CdbNode(int id = 0)
		{
			this.m_id = id;
			this.m_data = new AlvoRix.cs_node();
			m_displacements = new Dictionary<int, CdbNodalDisplacements>();
		}

		public int Id 
		{ 
			get { return this.m_id; } 
		}

		public AlvoRix.cs_node Data
		{
			get { return this.m_data; }
		}
		
		public bool hasDisplacements()
		{
			return m_displacements.Count > 0;
		}

		public void setData(AlvoRix.cs_node data)
		{
			this.m_data = data;
			m_id = data.m_nr;
		}

		public void setDisplacements(CdbNodalDisplacements n_disp)
		{
			// A second record for the same load case replaces the first.
			m_displacements[n_disp.Lc] = n_disp;
		}

		public CdbNodalDisplacements getDisplacements(int lc)
		{
			if (m_displacements.ContainsKey(lc))
			{
				return m_displacements[lc];
			}
			return null;
		}

		/// <summary>
		/// Returns the live dictionary, not a copy, so edits by the caller change this node.
		/// </summary>
		public Dictionary<int, CdbNodalDisplacements> getDisplacements()
		{
			return m_displacements;
		}
	}


	public class CdbNodalDisplacements
	{
		private int m_nr;
		private int m_lc;
		private AlvoRix.cs_n_disp m_data;

		/// <summary>
		/// lc stays fixed; setData updates the node number only.
		/// </summary>
		public CdbNodalDisplacements(int lc, int id=0)
		{
			this.m_nr = id;
			this.m_lc = lc;
			this.m_data = new AlvoRix.cs_n_disp();
		}

		public int Node
		{
			get { return this.m_nr; }
		}

		public int Lc
		{
			get { return this.m_lc; }
		}

		public AlvoRix.cs_n_disp Data
		{
			get { return this.m_data;}
		}

		public double UX { get { return m_data.m_ux; } }
		public double UY { get { return m_data.m_uy; } }
		public double UZ { get { return m_data.m_uz; } }
		public double URX { get { return m_data.m_urx; } }
		public double URY { get { return m_data.m_ury; } }
		public double URZ { get { return m_data.m_urz; } }
		public double URB { get { return m_data.m_urb; } }
		public double PX { get { return m_data.m_px; } }
		public double PY { get { return m_data.m_py; } }
		public double PZ { get { return m_data.m_pz; } }
		public double MX { get { return m_data.m_mx; } }
		public double MY { get { return m_data.m_my; } }
		public double MZ { get { return m_data.m_mz; } }
		public double MB { get { return m_data.m_mb; } }

		public void setData(AlvoRix.cs_n_disp data)
		{
			m_data = data;
			m_nr = data.m_nr;
		}
	}
}
