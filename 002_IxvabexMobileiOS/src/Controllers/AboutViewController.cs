/*
 * Shows an about page in a web view. ViewDidLoad takes the title from the view model and loads the
 * view model's URL with an OS parameter appended. The web view delegate callbacks hide the loading
 * spinner once a load finishes or fails, and send tapped links to the system URL handler instead
 * of opening them in place.
 */
using CoreGraphics;
using Foundation;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using System;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
	[MvxFromStoryboard("About")]
	[MvxChildPresentation]
	[Register("AboutViewController")]
	public class AboutViewController : BaseViewController<AboutViewModel>, IUIWebViewDelegate
	{
		/// <summary>
		/// Setup the about view controller
		/// </summary>
		public AboutViewController(IntPtr handle) : base(handle)
		{}

		/// <summary>
		/// Callback of loading is finished.
		/// </summary>
		[Export("webViewDidFinishLoad:")]
		public void LoadingFinished(UIWebView webView)
		{
			LoadingIndicator.Hidden = true;
		}

		/// <summary>
		/// Callback of loading has failed.
		/// </summary>
		[Export("webView:didFailLoadWithError:")]
		public void LoadFailed(UIWebView webView, NSError error)
		{
			LoadingIndicator.Hidden = true;
		}

		/// <summary>
		/// Callback of loading to start.
		/// </summary>
		[Export("webView:shouldStartLoadWithRequest:navigationType:")]
		public bool ShouldStartLoad(UIWebView webView, NSUrlRequest request, UIWebViewNavigationType navigationType)
		{
			// Only user link taps leave the app. The initial request and every other navigation
			// type return true, so they load inside the web view.
			if (navigationType == UIWebViewNavigationType.LinkClicked)
			{
				UIApplication.SharedApplication.OpenUrl(request.Url);
				// Returning false stops the web view from also loading the link it just handed to
				// OpenUrl.
				return false;
			}
			return true;
		}

		/// <summary>
		/// Initialize view
		/// </summary>
		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			Title = ViewModel.Title;

			WebView.BackgroundColor = UIColor.Clear;
			WebView.MediaPlaybackRequiresUserAction = false;
			WebView.ScrollView.DecelerationRate = UIScrollView.DecelerationRateNormal;

			// The suffix is appended as-is with an ampersand. For example, "about?lang=en" becomes
			// "about?lang=en&os=ios".
			var url = ViewModel.Url + "&os=ios";

			WebView.LoadRequest(new NSUrlRequest(new NSUrl(url)));
		}

		[Outlet]
		UIActivityIndicatorView LoadingIndicator { get; set; }

		[Outlet]
		UIWebView WebView { get; set; }

		protected override void ReleaseDesignerOutlets()
		{
		}
	}
}
