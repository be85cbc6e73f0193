/*
 * Detrends a MatlabArray: each method fits a polynomial to the values against their positions and
 * returns the residuals, value minus fitted value, as a new array of the same length. The linear
 * fit uses positions 0 to n − 1, while the quadratic and cubic fits use 1 to n.
 */
namespace Ixvabex.Common.Libraries.TestCalculation
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Ixvabex.Common.Libraries.Extensions;

	public static class MatlabExtensions
	{
		public static MatlabArray LinearDetrend(this MatlabArray yVals)
		{
			var xVals = yVals.Select((v, i) => (double)i).ToArray();
			// Only the intercept and slope outputs are used to build the fitted line.
			MathExtensions.LinearRegression(xVals, yVals.ToArray(), 0, xVals.Count(), out double unknown, out var yintercept, out var slope);
			List<double> detrended = new List<double>();
			var predicted = xVals.Select((x) => yintercept + (slope * x)).ToList();
			for (int i = 0; i < xVals.Length; i++)
			{
				detrended.Add(yVals[i] - predicted[i]);
			}

			return new MatlabArray(detrended);
		}

		public static MatlabArray QuadraticDetrend(this MatlabArray yVals)
		{
			var xVals = yVals.Select((v, i) => (double)i+1).ToArray();
			var param = MathExtensions.QuadraticRegression(xVals, yVals.ToArray());
			List<double> detrended = new List<double>();
			// param holds the constant, linear and squared coefficients in that order, as the
			// prediction reads them.
			var predicted = xVals.Select((x) => param[0] + (param[1] * x) + (param[2] * Math.Pow(x, 2))).ToList();
			for (int i = 0; i < xVals.Length; i++)
			{
				detrended.Add(yVals[i] - predicted[i]);
			}

			return new MatlabArray(detrended);
		}

		public static MatlabArray CubicDetrend(this MatlabArray yVals)
		{
			var xVals = yVals.Select((v, i) => (double)i+1).ToArray();
			var param = MathExtensions.CubicRegression(xVals, yVals.ToArray());
			List<double> detrended = new List<double>();
			// As in the quadratic case, with a fourth, cubed coefficient in param[3].
			var predicted = xVals.Select((x) => param[0] + (param[1] * x) + (param[2] * Math.Pow(x, 2)) + (param[3] * Math.Pow(x, 3))).ToList();
			for (int i = 0; i < xVals.Length; i++)
			{
				detrended.Add(yVals[i] - predicted[i]);
			}

			return new MatlabArray(detrended);
		}
	}
}
