/*
 * An exportable with section geometry and Brarerio section ids at start and end, plus a unique
 * section key.
 */
namespace BrareRio.Analysis
{
    public interface IExportableWithSection
    {
        int BrarerioSectionIdAtStart { get; set; }
        int BrarerioSectionIdAtEnd { get; set; }

        SectionGeometry SectionGeometryAtStart { get; }
        SectionGeometry SectionGeometryAtEnd { get; }

        string GetUniqueSectionKey();
    }
}
