namespace BrareRio.WPF
{
    /// <summary>
    /// Small general helpers.
    /// </summary>
    public static class Benefits
    {
        public static void SwapValues<T>(ref T a, ref T b)
        {
            T t = a;
            a = b;
            b = t;
        }
    }
}
