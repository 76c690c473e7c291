using System.Collections.Generic;

namespace BrareRio.Analysis.Import
{
    /// <summary>
    /// One group of the system with its record per element type.
    /// </summary>
    public class CdbGroup
    {
        private int m_ng;
        private Dictionary<SystemCdb.ElementCode, AlvoRix.cs_grp> m_data;

        public CdbGroup(int ng)
        {
            m_ng = ng;
            m_data = new Dictionary<SystemCdb.ElementCode, AlvoRix.cs_grp>();
        }

        public void setData(SystemCdb.ElementCode code, AlvoRix.cs_grp data)
        {
            m_data[code] = data;
        }
    }
}
