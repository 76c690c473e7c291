/*
 * Declares two page orientations as a plain enum, so Portrait is 0 and Landscape is 1.
 */
namespace BrareRio.Rvt2pdf.Dialog
{
    public enum PageOrientation
    {
        Portrait,
        Landscape
    }
}
