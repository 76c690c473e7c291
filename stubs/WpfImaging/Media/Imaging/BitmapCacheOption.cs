// Stand-in for WPF (System.Windows.Media.Imaging.BitmapCacheOption) where WPF is missing (Mono): written from the add-ins' calls.
namespace System.Windows.Media.Imaging
{
    public enum BitmapCacheOption
    {
        Default = 0,
        OnDemand = 0,
        OnLoad = 1,
        None = 2,
    }
}
