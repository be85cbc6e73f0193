/*
 * Formats a nullable date as text and parses text back into a nullable date; a string binding
 * parameter is used as the format in both directions.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace Ixvabex.Mobile.Core.ValueConverters
{
	public class DateDisplayValueConverter : MvxValueConverter<DateTime?, string>
	{
		protected override string Convert(DateTime? value, Type targetType, object parameter, CultureInfo culture)
		{
			// A null date gives null text. Without a format, the date's default ToString for the
			// current culture is used.
			if (parameter is string) return value.HasValue ? value.Value.ToString((string) parameter) : null;
			return value.HasValue ? value.Value.ToString() : null;
		}

		protected override DateTime? ConvertBack(string value, Type targetType, object parameter, CultureInfo culture)
		{
			if (parameter is string)
			{
				// The text must match the format exactly under the current culture; a mismatch
				// returns null rather than throwing.
				if (DateTime.TryParseExact(value, (string)parameter, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime resultExact))
				{
					return resultExact;
				}
				return null;
			}
			else if (DateTime.TryParse(value, out DateTime result))
			{
				return result;
			}
			return null;
		}
	}
}
