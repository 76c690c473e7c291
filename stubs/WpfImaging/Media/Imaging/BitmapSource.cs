// Stand-in for WPF (System.Windows.Media.Imaging.BitmapSource) where WPF is missing (Mono): written from the add-ins' calls.
using System.IO;

namespace System.Windows.Media.Imaging
{
    /// <summary>A bitmap: its size in pixels, read from the PNG header.</summary>
    public abstract class BitmapSource : ImageSource
    {
        public int PixelWidth { get; private set; }

        public int PixelHeight { get; private set; }

        /// <summary>Reads width and height from the IHDR chunk of a PNG; anything else is an error.</summary>
        internal void ReadPngHeader(Stream stream)
        {
            var header = new byte[24];
            int read = 0;
            while (read < header.Length)
            {
                int n = stream.Read(header, read, header.Length - read);
                if (n <= 0)
                    break;
                read += n;
            }
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            for (int i = 0; i < signature.Length; i++)
            {
                if (read < header.Length || header[i] != signature[i])
                    throw new NotSupportedException("The stream is not a PNG image.");
            }
            PixelWidth = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
            PixelHeight = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];
        }
    }
}
