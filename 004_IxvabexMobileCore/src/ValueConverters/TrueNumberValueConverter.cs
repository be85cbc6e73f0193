/*
 * Maps true to the float passed as the binding parameter and false to 1, and maps back by testing
 * equality with that parameter.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace Ixvabex.Mobile.Core.ValueConverters
{
	public class TrueNumberValueConverter : MvxValueConverter<bool, float>
	{
		protected override float Convert(bool value, Type targetType, object parameter, CultureInfo culture)
		{
			return value ? (float)parameter : 1;
		}

		protected override bool ConvertBack(float value, Type targetType, object parameter, CultureInfo culture)
		{
			return (float)parameter == value;
		}
	}
}
