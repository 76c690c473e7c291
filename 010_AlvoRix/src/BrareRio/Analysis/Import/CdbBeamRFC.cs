using System.Runtime.CompilerServices;
using BrareRio.Integration;

namespace BrareRio.Analysis.Import
{
	/// <summary>
	/// Required beam reinforcement at position X for one design case.
	/// </summary>
	public partial class CdbBeamRFC
	{
		private int m_nr;
		private int m_dc;
		private AlvoRix.cs_beam_rfc m_data;
		public CdbBeamRFC(int dc, int id = 0)
		{
			this.m_nr = id;
			this.m_dc = dc;
			this.m_data = new AlvoRix.cs_beam_rfc();
		}

		public int Beam
		{
			get { return this.m_nr; }
		}

		public int Dc
		{
			get { return this.m_dc; }
		}

		public AlvoRix.cs_beam_rfc Data
		{
			get { return this.m_data; }
		}

		/// <summary>
		/// CdbBeam.reinforcement(dc, dist, tol) matches this position within a tolerance, not
		/// exactly.
		/// </summary>
		public double X
		{
			get
			{
				return m_data.m_x;
			}
		}

		/// <summary>
		/// Rebar @NWID,top
		/// </summary>
		public double Aso
		{
			get
			{
				return checkRfcValue(m_data.m_aso);
			}
		}

		/// <summary>
		/// Rebar @NWID,bot
		/// </summary>
		public double Asu
		{
			get
			{
				return checkRfcValue(m_data.m_asu);
			}
		}

		/// <summary>
		/// Rebar @NWID,LR
		/// </summary>
		public double Asr
		{
			get
			{
				return checkRfcValue(m_data.m_asr);
			}
		}

		/// <summary>
		/// Concrete cover for Rebar @NWID,top
		/// </summary>
		public double Rio
		{
			// Covers are returned as stored, without clamping.
			get
			{
				return m_data.m_rio;
			}
		}

		/// <summary>
		/// Concrete cover for Rebar @NWID,bot
		/// </summary>
		public double Riu
		{
			get
			{
				return m_data.m_riu;
			}
		}

		/// <summary>
		/// Concrete cover for Rebar @NWID,LR
		/// </summary>
		public double Rira
		{
			get
			{
				return m_data.m_rira;
			}
		}

		/// <summary>
		/// Shear rebar component 1
		/// 
		/// Asw = @NWID*cos(rto)cos(swa) 
		/// </summary>
		public double Aswx
		{
			get
			{
				return checkRfcValue(m_data.m_aswx);
			}
		}

		/// <summary>
		/// Shear rebar component 2 (vertical)
		/// 
		/// Asw = @NWID*sin(rto)cos(swa)
		/// </summary>
		public double Aswy
		{
			get
			{
				return checkRfcValue(m_data.m_aswy);
			}
		}

		/// <summary>
		/// Shear rebar component 3 (y - parallel to cross - section)
		/// 
		/// Asw = @NWID*sin(swa)
		/// </summary>
		public double Aswz
		{
			get
			{
				return checkRfcValue(m_data.m_aswz);
			}
		}

		/// <summary>
		/// Shear transverse rebar 
		/// </summary>
		public double Ast
		{
			get
			{
				return checkRfcValue(m_data.m_ast);
			}
		}

		/// <summary>
		/// Torsional rebar component 1
		/// 
		/// Asw = @NWID * cos(rto) cos(swa) 
		/// </summary>
		public double Atswx
		{
			get
			{
				return checkRfcValue(m_data.m_atswx);
			}
		}

		/// <summary>
		/// Torsional rebar component 2 (vertical)
		/// 
		/// Asw = @NWID * sin(rto) cos(swa)
		/// </summary>
		public double Atswy
		{
			get
			{
				return checkRfcValue(m_data.m_aswy);
			}
		}

		/// <summary>
		/// Torsional rebar component 3 (y - parallel to cross - section)
		/// 
		/// Asw = @NWID * sin(swa)
		/// </summary>
		public double Atswz
		{
			get
			{
				return checkRfcValue(m_data.m_atswz);
			}
		}

		/// <summary>
		/// The beam number comes from the record's m_nr. The design case stays as given to the
		/// constructor.
		/// </summary>
		public void setData(AlvoRix.cs_beam_rfc data)
		{
			m_data = data;
			m_nr = data.m_nr;
		}

		/// <summary>
		/// Takes a float, so the value is widened to double on return. Negative values and NaN
		/// become 0.
		/// </summary>
		static public double checkRfcValue(float val)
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
