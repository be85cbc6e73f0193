using System;
using System.Globalization;
using CoreGraphics;
using Foundation;
using UIKit;

namespace Ixvabex.Mobile.iOS.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// Parses "RRGGBB" or "AARRGGBB", with or without a leading '#'. A six-digit value takes
        /// the given alpha. A value that cannot be parsed gives back the receiver, so callers pass
        /// the colour to fall back on (usually UIColor.Clear).
        /// </summary>
        public static UIColor FromHexString(this UIColor color, string hexValue, float alpha = 1.0f)
        {
            var hex = (hexValue ?? "").Trim().TrimStart('#');
            if ((hex.Length != 6 && hex.Length != 8) ||
                !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                return color;
            }

            if (hex.Length == 8)
            {
                alpha = ((value >> 24) & 0xFF) / 255f;
            }

            return UIColor.FromRGBA(
                ((value >> 16) & 0xFF) / 255f,
                ((value >> 8) & 0xFF) / 255f,
                (value & 0xFF) / 255f,
                alpha);
        }

        /// <summary>
        /// A 1 x points image filled with the colour, as used for bar shadow lines.
        /// </summary>
        public static UIImage AsPtImage(this UIColor color, int points)
        {
            var rect = new CGRect(0, 0, 1, points);
            UIGraphics.BeginImageContextWithOptions(rect.Size, false, 0);
            color.SetFill();
            UIGraphics.RectFill(rect);
            var image = UIGraphics.GetImageFromCurrentImageContext();
            UIGraphics.EndImageContext();
            return image;
        }

        /// <summary>
        /// Rotates the device to the controller's preferred presentation orientation.
        /// </summary>
        public static void ForceOrientation(this UIViewController controller)
        {
            controller.ForceOrientation(controller.PreferredInterfaceOrientationForPresentation());
        }

        /// <summary>
        /// Sets the device orientation and asks UIKit to rotate the windows to match.
        /// </summary>
        public static void ForceOrientation(this UIViewController controller, UIInterfaceOrientation orientation)
        {
            UIDevice.CurrentDevice.SetValueForKey(new NSNumber((int)orientation), new NSString("orientation"));
            UIViewController.AttemptRotationToDeviceOrientation();
        }
    }
}
