/*
 * Icon choices backed by int, with None as zero and each other member holding a distinct value
 * from 0xfff7 to 0xffff.
 */
namespace BrareRio.Rvt2pdf
{
    public enum RevitTaskDialogIcon : int
    {
        None = 0,
        Warning = 0xffff,
        Error = 0xfffe,
        Information = 0xfffd,
        Shield = 0xfffc,
        ShieldBlue = 0xfffb,
        /// <summary>
        /// Value order does not follow declaration order: ShieldGray is the lowest, below
        /// SecurityError.
        /// </summary>
        ShieldGray = 0xfff7,
        SecurityWarning = 0xfffa,
        SecurityError = 0xfff9,
        ShieldGreen = 0xfff8,
    }
}
