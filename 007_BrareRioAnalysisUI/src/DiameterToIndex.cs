using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// Between a bar diameter and its index in a list of the policies' bars from the minimal
    /// diameter up, as the diameter combo boxes list them; -1 for a diameter not in the list.
    /// </summary>
    public class DiameterToIndex : IValueConverter
    {
        private readonly IReinforcementPolicies _policies;
        private readonly BarDiameterEqualityComparer _comparer = new BarDiameterEqualityComparer();

        public DiameterToIndex(IReinforcementPolicies policies)
        {
            _policies = policies ?? ReinforcementDefaultPolicy.Instance;
        }

        private double[] diameters()
        {
            double minD = _policies.MinimalBarDiameter - 1e-5;
            return _policies.GetRebarSpecifications().Where(r => r.Diameter > minD).Select(r => r.Diameter).ToArray();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is double d))
                return -1;
            return Array.FindIndex(diameters(), x => _comparer.Equals(x, d));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double[] list = diameters();
            if (value is int i && i >= 0 && i < list.Length)
                return list[i];
            return Binding.DoNothing;
        }
    }
}
