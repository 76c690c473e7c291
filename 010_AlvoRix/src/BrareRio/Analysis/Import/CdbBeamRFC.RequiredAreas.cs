namespace BrareRio.Analysis.Import
{
	/// <summary>
	/// Required longitudinal reinforcement per layer, taken over from the cross section, and the
	/// largest shear reinforcement.
	/// </summary>
	public partial class CdbBeamRFC
	{
		private double[] m_asReq;

		/// <summary>
		/// Sets the required area of layer i (0 to SystemCdb.nLay - 1).
		/// </summary>
		public void setAsReq(int i, double val)
		{
			if (m_asReq == null)
				m_asReq = new double[SystemCdb.nLay];
			m_asReq[i] = val;
		}

		/// <summary>
		/// True once the layer areas were set from a cross section.
		/// </summary>
		public bool isAsReqValid()
		{
			return m_asReq != null;
		}

		public double getAsl_req(int i)
		{
			if (m_asReq == null || i < 0 || i >= m_asReq.Length)
				return 0.0;
			return m_asReq[i];
		}

		/// <summary>
		/// Largest of the three shear reinforcement components.
		/// </summary>
		public double AsbMax
		{
			get
			{
				return System.Math.Max(Aswx, System.Math.Max(Aswy, Aswz));
			}
		}

		/// <summary>
		/// Negative values and NaN become 0.
		/// </summary>
		static public double checkShearRfcValue(double val)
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
