/*
 * Converts a CheckBox IsChecked value into whether the box must run in three-state mode: a null
 * value gives true and a boolean gives false. Any other type throws, and converting back is not
 * supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace BrareRio.Analysis.Properties
{
	[Localizability(LocalizationCategory.NeverLocalize)]
	public sealed class CheckBoxValueForcesThreeState : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
				return true;

			else if (value is Nullable<bool>)
				return !(value as Nullable<bool>).HasValue;

			else
				throw new ArgumentException();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
