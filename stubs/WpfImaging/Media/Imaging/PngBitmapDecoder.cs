// Stand-in for WPF (System.Windows.Media.Imaging.PngBitmapDecoder) where WPF is missing (Mono): written from the add-ins' calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace System.Windows.Media.Imaging
{
    /// <summary>Decodes a PNG stream into its one frame.</summary>
    public sealed class PngBitmapDecoder : BitmapDecoder
    {
        public PngBitmapDecoder(Stream bitmapStream, BitmapCreateOptions createOptions, BitmapCacheOption cacheOption)
        {
            if (bitmapStream == null)
                throw new ArgumentNullException(nameof(bitmapStream));
            var frame = new BitmapFrame();
            frame.ReadPngHeader(bitmapStream);
            Frames = new ReadOnlyCollection<BitmapFrame>(new List<BitmapFrame> { frame });
        }
    }
}
