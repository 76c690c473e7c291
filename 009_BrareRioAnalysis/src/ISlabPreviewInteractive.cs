// The slab preview as the slab design dialog sees it (missing from the repo): written from its
// implementer SlabDesignPreviewControl and its user SlabDesignDlg.
namespace BrareRio.Analysis
{
    /// <summary>A preview of the slabs of a design that a dialog can host.</summary>
    public interface ISlabPreviewInteractive
    {
        /// <summary>The control to place in the dialog; null when the preview could not be built.</summary>
        System.Windows.Controls.UserControl UserControl { get; }
    }
}
