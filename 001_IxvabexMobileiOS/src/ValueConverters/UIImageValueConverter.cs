/*
 * Binding converter that loads a UIImage from the app bundle by the bound name.
 */
using Foundation;
using MvvmCross.Converters;
using System;
using System.Globalization;
using UIKit;

namespace Ixvabex.Mobile.iOS.ValueConverters
{
    public class UIImageValueConverter : MvxValueConverter<string, UIImage>
    {
        protected override UIImage Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value fails this test and returns null.
            if (value is string)
            {
                return UIImage.FromBundle(value);
            }

            return null;
        }
    }
}
