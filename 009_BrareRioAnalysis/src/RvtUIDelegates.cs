/*
 * Declares bool-returning callbacks that take warning text, two of them also taking a title.
 */
namespace BrareRio.Analysis
{
    public delegate bool RvtUIBulletin(string warning_txt);

    public delegate bool RvtUIMessage(string title, string warning_txt);

    public delegate bool RvtUIQuestion(string title, string warning_txt);
}
