/*
 * Lists three output format choices as an enum with default values, counting U3D as 0, PRC as 1
 * and MODEL_WITH_TOOLTIP as 2.
 */
namespace BrareRio.Rvt2pdf
{
    public enum PdfFormat
    {
        U3D,
        PRC,
        MODEL_WITH_TOOLTIP,
    }
}
