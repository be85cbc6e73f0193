/*
 * Negates a bound boolean in both directions, so a view can show the opposite of a view-model flag
 * and write the negated value back.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace Ixvabex.Mobile.Core.ValueConverters
{
	public class BoolNegationValueConverter : MvxValueConverter<bool, bool>
	{
		protected override bool Convert(bool value, Type targetType, object parameter, CultureInfo culture)
		{
			return !value;
		}

		protected override bool ConvertBack(bool value, Type targetType, object parameter, CultureInfo culture)
		{
			return !value;
		}
	}
}
