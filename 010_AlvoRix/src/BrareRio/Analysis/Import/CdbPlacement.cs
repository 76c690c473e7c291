namespace BrareRio.Analysis.Import
{
    /// <summary>
    /// One placement record of an axis (key 3/packed axis name).
    /// </summary>
    public class CdbPlacement
    {
        private string m_axis;
        private AlvoRix.cs_axis_plc m_data;

        public CdbPlacement(string axis, AlvoRix.cs_axis_plc data)
        {
            m_axis = axis;
            m_data = data;
        }
    }
}
