/*
 * Static helpers convert lengths and weights between metric and imperial units, passing null
 * through, and build arrays of number strings.
 */
using System.Collections.Generic;

namespace Ixvabex.Mobile.Core.Extensions
{
	public static class UnitConversion
	{
		public static double? InchesToMeters(double? inches)
		{
			if (inches == null)
				return null;

			// Uses the exact inch definition: 10 inches become 0.254 meters.
			var result = inches.Value * 0.0254;

			return result;
		}
		public static double? MetersToInches(double? meters)
		{
			if (meters == null)
				return null;

			var result = meters.Value / 0.0254;

			return result;
		}

		public static double? PoundsToKg(double? pounds)
		{
			if (pounds == null)
				return null;

			var result = pounds.Value * 0.453592;

			return result;
		}

		public static double? KgToPounds(double? kg)
		{
			if (kg == null)
				return null;

			var result = kg.Value / 0.453592;

			return result;
		}

		public static string[] NumberRangeArray(int firstIndex, int lastIndex)
		{
			var result = new List<string>();

			// Both bounds are included, so (3, 5) gives "3", "4", "5"; a first index above the
			// last yields an empty array.
			for (int x = firstIndex; x <= lastIndex; x++)
			{
				var value = x.ToString();

				result.Add(value);
			}

			return result.ToArray();
		}
	}
}
