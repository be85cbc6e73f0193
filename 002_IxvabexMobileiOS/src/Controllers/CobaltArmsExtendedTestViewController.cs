/*
 * Runs the extended arms test screen, showing or hiding three focus images over a Cobalt overlay
 * as the view model changes. ViewDidLoad paints the overlay white and hides all three images;
 * after that, only the property handler changes them. The handler is subscribed in ViewWillAppear
 * and removed in ViewWillDisappear, so updates arrive only while the screen is on show. The screen
 * is held to portrait.
 */
using System;
using System.ComponentModel;
using Foundation;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.ViewModels;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxFromStoryboard("CobaltArmsExtendedTest")]
    [MvxChildPresentation]
    [Register("CobaltArmsExtendedTestViewController")]
    public class CobaltArmsExtendedTestViewController : Controllers.TestViewController<CobaltArmsExtendedTestViewModel>
    {
        public CobaltArmsExtendedTestViewController(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            CobaltOverlay.BackgroundColor = UIColor.White;
            CobaltFocusImage.Hidden = true;
            CobaltFocusImageText.Hidden = true;
            CobaltFocusImageGreen.Hidden = true;
        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        /// <summary>
        /// Maps three view-model property names to image visibility; any other name is ignored.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "GreenLevel":
                    // GreenLevel 2 swaps the plain focus image for the green one. Any other level
                    // shows the plain image and hides the green one, whatever IsFocusShowing
                    // currently is.
                    if (ViewModel.GreenLevel == 2)
                    {
                        CobaltFocusImage.Hidden = true;
                        CobaltFocusImageGreen.Hidden = false;
                    }
                    else
                    {
                        CobaltFocusImage.Hidden = false;
                        CobaltFocusImageGreen.Hidden = true;
                    }
                    break;
                case "IsFocusShowing":
                    // Showing focus reveals only the plain image and leaves the green one as it
                    // was; hiding focus hides both.
                    if (ViewModel.IsFocusShowing)
                    {
                        CobaltFocusImage.Hidden = false;
                    }
                    else
                    {
                        CobaltFocusImage.Hidden = true;
                        CobaltFocusImageGreen.Hidden = true;
                    }
                    break;
                case "IsFocusTextShowing":
                    // The text image follows IsFocusTextShowing on its own and is unaffected by
                    // GreenLevel.
                    if (ViewModel.IsFocusTextShowing)
                    {
                        CobaltFocusImageText.Hidden = false;
                    }
                    else
                    {
                        CobaltFocusImageText.Hidden = true;
                    }
                    break;
            }
        }

        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);
            // The null check guards the unsubscribe when no view model is set.
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// Both the allowed orientation mask and the presentation orientation are portrait only.
        /// </summary>
        public override UIInterfaceOrientationMask GetSupportedInterfaceOrientations()
        {
            return UIInterfaceOrientationMask.Portrait;
        }

        public override UIInterfaceOrientation PreferredInterfaceOrientationForPresentation()
        {
            return UIInterfaceOrientation.Portrait;
        }

        [Outlet]
        private UIImageView CobaltFocusImage { get; set; }

        [Outlet]
        private UIImageView CobaltFocusImageGreen { get; set; }

        [Outlet]
        private UIImageView CobaltFocusImageText { get; set; }

        [Outlet]
        private UIView CobaltOverlay { get; set; }

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
