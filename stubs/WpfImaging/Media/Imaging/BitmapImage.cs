// Stand-in for WPF (System.Windows.Media.Imaging.BitmapImage) where WPF is missing (Mono): written from the add-ins' calls.
using System.IO;

namespace System.Windows.Media.Imaging
{
    /// <summary>An image loaded from a URI; a file URI is read, other sources stay empty.</summary>
    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource ?? throw new ArgumentNullException(nameof(uriSource));
            if (uriSource.IsAbsoluteUri && uriSource.IsFile)
            {
                using (FileStream stream = File.OpenRead(uriSource.LocalPath))
                    ReadPngHeader(stream);
            }
        }

        public Uri UriSource { get; }
    }
}
