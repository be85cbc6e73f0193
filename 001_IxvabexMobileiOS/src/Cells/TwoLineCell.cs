using System;
using Foundation;
using MvvmCross.Platforms.Ios.Binding.Views;
using UIKit;

namespace Ixvabex.Mobile.iOS.Cells
{
    /// <summary>
    /// Storyboard cell with two lines of text on the left and a value on the right.
    /// </summary>
    [Register(nameof(TwoLineCell))]
    public class TwoLineCell : MvxTableViewCell
    {
        public TwoLineCell(IntPtr handle) : base(handle)
        {
        }

        [Outlet]
        public UILabel Line1Label { get; set; }

        [Outlet]
        public UILabel Line2Label { get; set; }

        [Outlet]
        public UILabel ValueLabel { get; set; }
    }
}
