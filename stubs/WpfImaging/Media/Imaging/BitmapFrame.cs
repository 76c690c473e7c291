// Stand-in for WPF (System.Windows.Media.Imaging.BitmapFrame) where WPF is missing (Mono): written from the add-ins' calls.
namespace System.Windows.Media.Imaging
{
    /// <summary>One image of a decoded file.</summary>
    public class BitmapFrame : BitmapSource
    {
        internal BitmapFrame()
        {
        }
    }
}
