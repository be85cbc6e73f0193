/*
 * Converts between inches and metres and between pounds and kilograms, passing null through
 * unchanged. Only InchesToMeters and PoundsToKg are extension methods; the reverse ones are called
 * statically. Each pair multiplies and divides by one shared factor, so a round trip returns the
 * original value up to floating-point rounding.
 */
namespace Ixvabex.Common.Libraries.Helpers
{
    public static class UnitConversion
    {
        /// <summary>
        /// 0.0254 is the exact metres per inch: 10 inches gives 0.254 m.
        /// </summary>
        public static double? InchesToMeters(this double? inches)
        {
            if (!inches.HasValue)
                return null;

            var meters = inches.Value * 0.0254;
            return meters;
        }

        public static double? MetersToInches(double? meters)
        {
            if (!meters.HasValue)
                return null;

            var inches = meters.Value / 0.0254;
            return inches;
        }

        /// <summary>
        /// 0.453592 is kilograms per pound rounded to six places: 10 lb gives 4.53592 kg.
        /// </summary>
        public static double? PoundsToKg(this double? pounds)
        {
            if (!pounds.HasValue)
                return null;

            var kg = pounds.Value * 0.453592;
            return kg;
        }

        public static double? KgToPounds(double? kg)
        {
            if (!kg.HasValue)
                return null;

            var lbs = kg.Value / 0.453592;
            return lbs;
        }
    }
}
