/*
 * Shows a test's instruction screen. It loads the guide image named by the view model and binds
 * cancel and OK to the commands that cancel or begin the test. An optional custom title is shown
 * only when the view model asks for it. When the view model has a Url, a "see how it works" button
 * plays that video in a full-screen system player. The screen is locked to portrait, with the
 * navigation bar and status bar hidden.
 */
using AVFoundation;
using AVKit;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.Data.Models;
using Ixvabex.Mobile.Core.DataEntities;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS.Extensions;
using System;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
	[MvxFromStoryboard("Instructions")]
	[MvxChildPresentation]
	[Register("InstructionsViewController")]
	public class InstructionsViewController : BaseViewController<InstructionsViewModel>
	{
		public InstructionsViewController(IntPtr handle) : base(handle) { }

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			// GuideName is a bundle image name, loaded once when the view loads.
			InstructionsImageView.Image = UIImage.FromBundle(ViewModel.GuideName);
			var bindingSet = this.CreateBindingSet<InstructionsViewController, InstructionsViewModel>();
			bindingSet.Bind<UIButton>(CancelButton).To(vm => vm.CancelTestCommand);
			bindingSet.Bind<UIButton>(OkButton).To(vm => vm.BeginTestCommand);
			// The title label shows only while ShowCustomInstructionsTitle is true, and its text
			// comes from InstructionsTitle.
			bindingSet.Bind<UILabel>(InstructionsTitle).For(p => p.Hidden).To(vm => vm.ShowCustomInstructionsTitle).WithConversion("BoolNegation");
			bindingSet.Bind<UILabel>(InstructionsTitle).To(vm => vm.InstructionsTitle);

			// Without a Url the video button is hidden and never gets a tap handler.
			if (ViewModel.Url == null)
			{
				SeeHowItWorks.Hidden = true;
			}
			else
			{
				// The handler is attached once in ViewDidLoad. Each tap builds a new player for
				// Url with ?os=ios appended, presents it without animation over the whole view
				// frame, and starts playback.
				SeeHowItWorks.TouchUpInside += async (sender, ea) =>
				{
					var player = new AVPlayer(NSUrl.FromString(ViewModel.Url + "?os=ios"));
					// Create a new AVPlayerViewController and pass it a refernce to the player
					var controller = new AVPlayerViewController { Player = player };
					// Modally present the player and start playback
					controller.View.Frame = View.Frame;
					PresentViewController(controller, false, null);

					// The Playback audio category lets the video's sound play even when the
					// ring/silent switch is set to silent.
					AVAudioSession.SharedInstance().SetCategory(AVAudioSessionCategory.Playback);
					controller.Player.Play();
				};
			}

			if (OkButton != null)
			{
				if (AppEnvironment.IsSports)
				{
					OkButton.BackgroundColor = Utils.SportsButtonBackground;
				}
				else if (AppEnvironment.IsImpairment)
				{
					OkButton.BackgroundColor = Utils.WorkforceButtonBackground;
					OkButton.TintColor = Utils.WorkforceButtonTint;
				}
			}

			bindingSet.Apply();
		}

		public override void ViewWillAppear(bool animated)
		{
            // The navigation bar is hidden and the orientation forced on every appearance, before
            // base.ViewWillAppear runs.
            NavigationController.SetNavigationBarHidden(true, animated);
            this.ForceOrientation();
			base.ViewWillAppear(animated);
		}

		public override UIInterfaceOrientationMask GetSupportedInterfaceOrientations()
		{
			// Only portrait is allowed for this screen.
			return UIInterfaceOrientationMask.Portrait;
		}

        public override UIStatusBarStyle PreferredStatusBarStyle()
        {
            return UIStatusBarStyle.DarkContent;           
        }

        public override bool PrefersStatusBarHidden()
        {
            return true;           
        }

		[Outlet]
		UIButton CancelButton { get; set; }

		[Outlet]
		UIActivityIndicatorView LoadingIndicator { get; set; }

		[Outlet]
		UIWebView WebView { get; set; }

		[Outlet]
		UIImageView InstructionsImageView { get; set; }

		[Outlet]
		UIButton SeeHowItWorks { get; set; }

		[Outlet]
		UIButton OkButton { get; set; }

		[Outlet]
		UILabel InstructionsTitle { get; set; }

		protected override void ReleaseDesignerOutlets()
		{
            if (CancelButton != null)
            {
                CancelButton.Dispose();
                CancelButton = null;
            }
            if (LoadingIndicator != null)
            {
                LoadingIndicator.Dispose();
                LoadingIndicator = null;
            }

            if (WebView != null)
            {
                WebView.Dispose();
                WebView = null;
            }

            if (InstructionsImageView != null)
            {
                // Each outlet is disposed and then nulled, and the image view's image is disposed
                // before the view itself.
                InstructionsImageView.Image?.Dispose();
                InstructionsImageView.Image = null;
                InstructionsImageView.Dispose();
                InstructionsImageView = null;
            }

            if (SeeHowItWorks != null)
            {
                SeeHowItWorks.Dispose();
                SeeHowItWorks = null;
            }

            if (OkButton != null)
            {
                OkButton.Dispose();
                OkButton = null;
            }

            if (InstructionsTitle != null)
            {
                InstructionsTitle.Dispose();
                InstructionsTitle = null;
            }
		}
	}
}
