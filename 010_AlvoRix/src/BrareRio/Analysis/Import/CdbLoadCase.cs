using System;
using System.Runtime.InteropServices;

namespace BrareRio.Analysis.Import
{
    /// <summary>
    /// One load case of the CDB (key 12/load case number).
    /// </summary>
    public class CdbLoadCase
    {
        public enum LoadCaseType
        {
            Invalid = -1,
            None = 0,
            Standard = 1,
            Superposition = 2
        }

        public enum ActionType
        {
            ACTION_DEAD = 0,
            ACTION_LIVE,
            ACTION_MAXLIVE,
            ACTION_MINLIVE,
            ACTION_TEMPERATURE,
            ACTION_WIND,
            ACTION_MAXWIND,
            ACTION_MINWIND,
            ACTION_SNOW,
            ACTION_MAXSNOW,
            ACTION_MINSNOW
        }

        private int m_kwl;
        private AlvoRix.cs_lc m_data;
        private string m_name;
        private string m_action;

        private CdbLoadCase(int kwl)
        {
            m_kwl = kwl;
            // Empty until newFromCdb fills them from the record.
            m_name = string.Empty;
            m_action = string.Empty;
        }

        public int Id { get { return m_kwl; } }

        public string Name { get { return m_name; } }

        /// <summary>
        /// A raw cast: an m_typ outside the listed values passes through as an unnamed enum value.
        /// </summary>
        public LoadCaseType Type { get { return (LoadCaseType)m_data.m_typ; } }

        public string actionName()
        {
            return m_action;
        }

        public ActionType actionType()
        {
            // Same raw cast for the action kind.
            return (ActionType)m_data.m_act;
        }

        /// <summary>
        /// Reads the load case record; null when the key holds no record with id 0.
        /// </summary>
        public static unsafe CdbLoadCase newFromCdb(DB.ICdb icdb, int kwh, int kwl)
        {
            var dat = DB.CdbHelper.readData<AlvoRix.cs_lc>(icdb, kwh, kwl);
            if (!dat.HasValue || dat.Value.m_id != 0)
                return null;

            var lc = new CdbLoadCase(kwl);
            lc.m_data = dat.Value;
            // A local copy is needed because the fixed buffers of dat.Value, a property result,
            // cannot be addressed directly.
            var tdat = dat.Value;
            // PtrToStringUni reads up to the first zero character.
            lc.m_name = Marshal.PtrToStringUni(new IntPtr(tdat.m_rtex));
            lc.m_action = Marshal.PtrToStringUni(new IntPtr(tdat.m_atxt));
            return lc;
        }
    }
}
