// Stand-in for WPF (System.Windows.Media.ImageSource) where WPF is missing (Mono): written from the add-ins' calls.
namespace System.Windows.Media
{
    /// <summary>An image a ribbon item or window shows.</summary>
    public abstract class ImageSource
    {
    }
}
