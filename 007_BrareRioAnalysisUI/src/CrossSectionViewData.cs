/*
 * Holds a cross-section's trimmed family name, designation, id and data processor for display.
 * Instances are built through Create, which returns null when any reference argument is null, or
 * through a lazily built shared placeholder.
 */
namespace BrareRio.Analysis.UI {
public class CrossSectionViewData {
    public string FamilyName { get { return _familyName; } }

    public string Designation { get { return _Designation; } }

    public int Id { get { return _elbenorId; } }

    public CrossSectionDataProcessor CrossSectionDataProcessor { get { return _crossSectionDataProcessor; } }

    private string _familyName = string.Empty;
    private string _Designation = string.Empty;
    private int _elbenorId = -1;
    private CrossSectionDataProcessor _crossSectionDataProcessor;

    /// <summary>
    /// Trims both strings. Create has already rejected null arguments, so Trim cannot throw here.
    /// </summary>
    private CrossSectionViewData(string familyName, int id, string designation, CrossSectionDataProcessor csdp) {
        _familyName = familyName.Trim();
        _elbenorId = id;
        _Designation = designation.Trim();
        _crossSectionDataProcessor = csdp;
    }

    public static CrossSectionViewData Create(string familyName, int id, string designation, CrossSectionDataProcessor csdp) {
        // id is not checked, so any int passes, including -1.
        if (csdp == null || familyName == null || designation == null) {
            return null;
        }

        return new CrossSectionViewData(familyName, id, designation, csdp);
    }

    private static CrossSectionViewData _dummy;
    public static CrossSectionViewData Dummy {
        get {
            // Built on first read and then returned again on every later read. Its " - " names are
            // trimmed to "-".
            if (_dummy == null) {
                _dummy = new CrossSectionViewData(" - ", 1, " - ", new RectangularCrossSectionDataProcessor(1, new Data.CrossSectionRectangularBeam {
                    Width = 0.2,
                    Height = 0.6
                }, null));
            }
            return _dummy;
        }
    }
}
}
