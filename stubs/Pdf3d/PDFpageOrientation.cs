// Stand-in for the maker's 3D-PDF writer (elbenor.pdf3d.wrapper.PDFpageOrientation): not the maker's code, written from the callers in 012.
namespace elbenor.pdf3d.wrapper
{
    /// <summary>
    /// Orientation of the PDF page; PortraitEPUB is a portrait page as the older settings stored it.
    /// </summary>
    public enum PDFpageOrientation
    {
        Portrait,
        Landscape,
        PortraitEPUB,
    }
}
