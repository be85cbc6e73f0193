/*
 * Shows the sit-to-stand test screen, loaded from its storyboard as a child of the test flow and
 * locked to portrait orientation.
 */
using System;
using Foundation;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.ViewModels;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxFromStoryboard("SitToStandTest")]
    [MvxChildPresentation]
    [Register(nameof(SitToStandTestViewController))]
    public class SitToStandTestViewController : TestViewController<SitToStandTestViewModel>
    {
        public SitToStandTestViewController(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Portrait is both the only orientation allowed and the one preferred on presentation, so
        /// the screen never rotates.
        /// </summary>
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
