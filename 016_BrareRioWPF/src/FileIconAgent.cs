using System.Collections.Generic;
using System.IO;
using System.Windows.Media;

namespace BrareRio.WPF
{
    /// <summary>
    /// The icon brush of a file by its type, one per extension. No icons ship with the part, so
    /// each is a blank brush.
    /// </summary>
    public class FileIconAgent
    {
        private static FileIconAgent _instance;
        public static FileIconAgent Instance => _instance ?? (_instance = new FileIconAgent());

        private readonly Dictionary<string, Brush> _brushes = new Dictionary<string, Brush>();

        private FileIconAgent()
        {
        }

        public Brush GetImageBrush(string file)
        {
            string extension = Path.GetExtension(file)?.ToLowerInvariant() ?? string.Empty;
            if (!_brushes.TryGetValue(extension, out Brush brush))
            {
                brush = new ImageBrush();
                _brushes.Add(extension, brush);
            }
            return brush;
        }
    }
}
