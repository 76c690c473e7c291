// Stand-in for WPF (System.Windows.Media.Imaging.BitmapDecoder) where WPF is missing (Mono): written from the add-ins' calls.
using System.Collections.ObjectModel;

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapDecoder
    {
        public ReadOnlyCollection<BitmapFrame> Frames { get; protected set; }
    }
}
