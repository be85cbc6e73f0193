/*
 * Hosts the functional squat test screen from the "FunctionalSquatTest" storyboard. It builds on
 * the shared TestViewController base for its view model and locks the screen to portrait, both as
 * the only supported orientation and as the preferred one for presentation.
 */
using System;
using Foundation;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.ViewModels;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxFromStoryboard("FunctionalSquatTest")]
    [MvxChildPresentation]
    [Register("FunctionalSquatTestViewController")]
    public class FunctionalSquatTestViewController : TestViewController<FunctionalSquatTestViewModel>
    {
        #region Constructors
        public FunctionalSquatTestViewController(IntPtr handle) : base(handle)
        {
        }
        #endregion

        #region Overrides

        /// <summary>
        /// With only portrait allowed, rotating the device leaves the test layout unchanged.
        /// </summary>
        public override UIInterfaceOrientationMask GetSupportedInterfaceOrientations()
        {
            return UIInterfaceOrientationMask.Portrait;
        }

        public override UIInterfaceOrientation PreferredInterfaceOrientationForPresentation() =>
            UIInterfaceOrientation.Portrait;


        void ReleaseDesignerOutlets()
        {
        }
        #endregion


    }
}
