using System;
using Foundation;
using MvvmCross.Platforms.Ios.Binding.Views;
using UIKit;

namespace Ixvabex.Mobile.iOS.Cells
{
    /// <summary>
    /// Storyboard cell with a name on the left and a value on the right.
    /// </summary>
    [Register(nameof(GenericCell))]
    public class GenericCell : MvxTableViewCell
    {
        public GenericCell(IntPtr handle) : base(handle)
        {
        }

        [Outlet]
        public UILabel NameLabel { get; set; }

        [Outlet]
        public UILabel ValueLabel { get; set; }
    }
}
