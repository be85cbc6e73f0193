/*
 * Gives a storyboard-loaded button rounded corners once it wakes from the nib; clipping to bounds
 * keeps its background and content inside the 5-point curve.
 */
using System;
using Foundation;
using UIKit;

namespace Ixvabex.Mobile.iOS.Views
{
    /// <summary>
    /// The app's rounded storyboard button.
    /// </summary>
    [Register(nameof(AppButton))]
    public class AppButton : UIButton
    {
        public AppButton(IntPtr handle) : base(handle)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            Layer.CornerRadius = 5;
            ClipsToBounds = true;
        }
    }
}
