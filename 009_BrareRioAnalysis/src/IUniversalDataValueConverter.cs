/*
 * A WPF value converter that also supplies the label for a ForgeTypeId unit.
 */
using Autodesk.Revit.DB;
using System.Windows.Data;


namespace BrareRio.Analysis
{
    public interface IUniversalDataValueConverter : IValueConverter
    {
        string GetUnitLabel(ForgeTypeId unit_type);

    }
}
