/*
 * Hosts the head rotation test screen loaded from its storyboard. Beyond the shared test
 * controller, it adds only a lock to portrait, in both the allowed orientations and the preferred
 * presentation orientation. It declares no outlets and no handlers of its own, so all test
 * behaviour comes from the base class and the view model.
 */
using System;
using Foundation;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.ViewModels;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxFromStoryboard("CobaltHeadRotationTest")]
    [MvxChildPresentation]
    [Register("CobaltHeadRotationTestViewController")]
    public class CobaltHeadRotationTestViewController : Controllers.TestViewController<CobaltHeadRotationTestViewModel>
    {
        public CobaltHeadRotationTestViewController(IntPtr handle) : base(handle)
        {
        }

        public override UIInterfaceOrientationMask GetSupportedInterfaceOrientations()
        {
            return UIInterfaceOrientationMask.Portrait;
        }

        public override UIInterfaceOrientation PreferredInterfaceOrientationForPresentation()
        {
            return UIInterfaceOrientation.Portrait;
        }

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
