// Stand-in for the maker's 3D-PDF writer (elbenor.pdf3d.wrapper.PDFpageSize): not the maker's code, written from the callers in 012.
namespace elbenor.pdf3d.wrapper
{
    /// <summary>
    /// Paper size of the PDF page that holds the 3D view.
    /// </summary>
    public enum PDFpageSize
    {
        A3,
        A4,
        A5,
        B4,
        B5,
        Letter,
        Legal,
    }
}
