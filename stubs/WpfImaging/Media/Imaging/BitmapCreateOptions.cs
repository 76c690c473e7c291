// Stand-in for WPF (System.Windows.Media.Imaging.BitmapCreateOptions) where WPF is missing (Mono): written from the add-ins' calls.
namespace System.Windows.Media.Imaging
{
    [Flags]
    public enum BitmapCreateOptions
    {
        None = 0,
        PreservePixelFormat = 1,
        DelayCreation = 2,
        IgnoreColorProfile = 4,
        IgnoreImageCache = 8,
    }
}
