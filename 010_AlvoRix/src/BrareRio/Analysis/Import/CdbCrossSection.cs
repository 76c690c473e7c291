using System.Collections.Generic;

namespace BrareRio.Analysis.Import
{
    /// <summary>
    /// A cross section (key 9/section number) with its required reinforcement per layer.
    /// </summary>
    public class CdbCrossSection
    {
        private int m_kwl;
        private Dictionary<int, double> m_asl;

        private CdbCrossSection(int kwl)
        {
            m_kwl = kwl;
            m_asl = new Dictionary<int, double>();
        }

        /// <summary>
        /// Sum of the reinforcement areas of layer lay; 0 for a layer without reinforcement.
        /// </summary>
        public double aslSum(int lay)
        {
            return m_asl.ContainsKey(lay) ? m_asl[lay] : 0.0;
        }

        /// <summary>
        /// Number of layers with reinforcement.
        /// </summary>
        public int nRfcLayers
        {
            get { return m_asl.Count; }
        }

        /// <summary>
        /// Reads all records of the section; null when the key holds none.
        /// </summary>
        public static CdbCrossSection newFromCdb(DB.ICdb icdb, int kwh, int kwl)
        {
            var dat = DB.CdbHelper.readData<AlvoRix.cs_sect_rein>(icdb, kwh, kwl);
            if (!dat.HasValue)
                return null;

            var cs = new CdbCrossSection(kwl);
            for (; dat.HasValue; dat = DB.CdbHelper.readData<AlvoRix.cs_sect_rein>(icdb, kwh, kwl, DB.CdbReadWriteMode.NextRecord))
            {
                if (dat.Value.m_id != 20)
                    continue;
                cs.m_asl[dat.Value.m_lay] = cs.aslSum(dat.Value.m_lay) + dat.Value.m_as;
            }
            return cs;
        }
    }
}
