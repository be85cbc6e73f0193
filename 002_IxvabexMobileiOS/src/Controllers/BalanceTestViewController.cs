/*
 * Hosts the balance test screen from the BalanceTest storyboard as a child presentation. All test
 * behavior comes from TestViewController. This class only limits the screen to landscape and
 * prefers LandscapeLeft when it is presented.
 */
using System;
using Foundation;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using MvvmCross.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using static Ixvabex.Mobile.Core.Constants;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.iOS.Extensions;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
	/// <summary>
	/// View controller for <see cref="BalanceTestViewModel"/>
	/// </summary>
	[MvxFromStoryboard("BalanceTest")]
	[MvxChildPresentation]
	[Register("BalanceTestViewController")]
	public class BalanceTestViewController : TestViewController<BalanceTestViewModel>
	{
		/// <summary>
		/// Setup the balance test view controller.
		/// </summary>
		/// <param name="handle">Handle.</param>
		public BalanceTestViewController(IntPtr handle) : base(handle)
		{
		
		}

		/// <summary>
		/// Initialize view
		/// </summary>
		public override void ViewDidLoad()
		{
			base.ViewDidLoad();
		}

		public override void ViewDidDisappear(bool animated)
		{
			base.ViewDidDisappear(animated);
		}

		/// <summary>
		/// The Landscape mask allows both landscape-left and landscape-right, and portrait is
		/// refused.
		/// </summary>
		public override UIInterfaceOrientationMask GetSupportedInterfaceOrientations()
		{
			return UIInterfaceOrientationMask.Landscape;
		}

		public override UIInterfaceOrientation PreferredInterfaceOrientationForPresentation()
		{
			return UIInterfaceOrientation.LandscapeLeft;
		}

		protected override void ReleaseDesignerOutlets()
		{
			// Calling base lets TestViewController release its own outlets, since this class
			// declares none.
			base.ReleaseDesignerOutlets();
		}
	}
}
