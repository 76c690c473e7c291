using System.Runtime.CompilerServices;

using System.Runtime.InteropServices.ComTypes;
using System.Windows.Controls;
using System.Windows;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB;
using System.Windows.Media.Effects;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using System.Windows.Media.Media3D;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB.Analysis;
using BrareRio.Integration;

namespace BrareRio.Analysis.Import
{
	/// <summary>
	/// Required shell reinforcement at one quad node for one design case. Areas are clamped to zero
	/// or more; covers are not.
	/// </summary>
	public class CdbQuadRFC
	{
		private int m_nr;
		private int m_dc;
		private AlvoRix.cs_quad_rfc m_data;
		public CdbQuadRFC(int dc,int id=0)
		{
			this.m_nr = id;
			this.m_dc = dc;
			this.m_data = new AlvoRix.cs_quad_rfc();
		}

		/// <summary>
		/// Quad-Node
		/// </summary>
		public int Node 
		{ 
			get { return this.m_nr; } 
		}

		/// <summary>
		/// Design-Case
		/// </summary>
		public int Dc
		{
			get { return this.m_dc; }
		}

		public AlvoRix.cs_quad_rfc Data
		{
			get { return this.m_data; }
		}

		/// <summary>
		/// Rebar @NWID,top x
		/// </summary>
		public double Aso
		{
			get
			{
				return checkRfcValue(m_data.m_aso);
			}
		}

		/// <summary>
		/// Rebar @NWID,top xq
		/// </summary>
		public double Asoq
		{
			get
			{
				return checkRfcValue(m_data.m_asoq);
			}
		}

		/// <summary>
		/// Rebar @NWID,bot x
		/// </summary>
		public double Asu
		{
			get
			{
				return checkRfcValue(m_data.m_asu);
			}
		}

		/// <summary>
		/// Rebar @NWID,bot q
		/// </summary>
		public double Asuq
		{
			get
			{
				return checkRfcValue (m_data.m_asuq);
			}
		}

		/// <summary>
		/// Concrete cover for Rebar @NWID,top x
		/// </summary>
		public double Rio
		{
			// Covers are returned as stored, so negative values pass through, unlike the areas.
			get
			{
				return m_data.m_rio;
			}
		}

		/// <summary>
		/// Concrete cover for Rebar @NWID,top xq
		/// </summary>
		public double Rioq
		{
			get
			{
				return m_data.m_rioq;
			}
		}

		/// <summary>
		/// Concrete cover for Rebar @NWID,bot x
		/// </summary>
		public double Riu
		{
			get
			{
				return m_data.m_riu;
			}
		}

		/// <summary>
		/// Concrete cover for Rebar @NWID,bot q
		/// </summary>
		public double Riuq
		{
			get
			{
				return m_data.m_riuq;
			}
		}

		/// <summary>
		/// Punching top z
		/// </summary>
		public double Ass
		{
			get
			{
				return checkRfcValue(m_data.m_ass);
			}
		}

		/// <summary>
		/// Punching Rebar @NWID,top z
		/// </summary>
		public double Asoi
		{
			get
			{
				return checkRfcValue(m_data.m_asoi);
			}
		}

		/// <summary>
		/// Punching Rebar @NWID,bot z
		/// </summary>
		public double Asui
		{
			get
			{
				return checkRfcValue(m_data.m_asui);
			}
		}

		/// <summary>
		/// Concrete cover for Punching @NWID,top z
		/// </summary>
		public double Rioi
		{
			get
			{
				return m_data.m_rioi;
			}
		}

		/// <summary>
		/// Concrete cover for Punching @NWID,bot z
		/// </summary>
		public double Riui
		{
			get
			{
				return m_data.m_riui;
			}
		}

		/// <summary>
		/// The node number comes from the record's m_nr. The design case stays as given to the
		/// constructor.
		/// </summary>
		public void setData(AlvoRix.cs_quad_rfc data)
		{
			m_data = data;
			m_nr = data.m_nr;
		}

		/// <summary>
		/// Negative values and NaN both fail val &gt;= 0 and return 0. This keeps them out of the
		/// sums and interpolations in CdbQuad.
		/// </summary>
		static public double checkRfcValue(double val)
		{
			if (val >= 0)
			{
				return val;
			}
			else
			{
				return 0.0;
			}
		}
	}
}
