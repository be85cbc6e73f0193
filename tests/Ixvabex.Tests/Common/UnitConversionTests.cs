/*
 * Checks that the nullable helpers, called as extension methods on double?, turn inches into
 * meters and pounds into kilograms to nine decimal places, and that they return null for a null
 * input.
 */
using Ixvabex.Common.Libraries.Helpers;
using Xunit;

namespace Ixvabex.Tests.Common
{
    public class UnitConversionTests
    {
        [Fact]
        public void InchesAndPounds_ConvertAsExtensions()
        {
            double? height = 70;
            double? weight = 150;
            // 70 in * 2.54 cm = 177.8 cm; 150 lb * 0.453592 kg = 68.0388 kg.
            Assert.Equal(1.778, height.InchesToMeters().Value, 9);
            Assert.Equal(68.0388, weight.PoundsToKg().Value, 9);
        }

        [Fact]
        public void Null_PassesThrough()
        {
            double? missing = null;
            Assert.Null(missing.InchesToMeters());
            // KgToPounds is also called in plain static form, so a null argument is checked for
            // both call styles.
            Assert.Null(UnitConversion.KgToPounds(null));
        }
    }
}
