// Stand-in for the control values of the maker's native library (elbenor_put_ctrl / elbenor_get_ctrl): not the maker's code, written from the callers: a table of integer settings, 0 until set.
using System.Collections.Generic;

namespace NativeCdb
{
    public static class ControlTable
    {
        private static readonly Dictionary<int, int> s_values = new Dictionary<int, int>();

        public static void elbenor_put_ctrl(int id, int value)
        {
            lock (s_values)
                s_values[id] = value;
        }

        public static int elbenor_get_ctrl(int id)
        {
            int value;
            lock (s_values)
                return s_values.TryGetValue(id, out value) ? value : 0;
        }
    }
}
