/*
 * Presents the balance-with-quat test screen from its storyboard as a child view. It reuses
 * TestViewController for all test behavior and limits the screen to landscape, with LandscapeLeft
 * preferred on presentation.
 */
using Foundation;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.ViewModels;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
	/// <summary>
	/// View controller for <see cref="BalanceWithQuatTestViewModel"/>
	/// </summary>
	[MvxFromStoryboard("BalanceWithQuatTest")]
	[MvxChildPresentation]
	[Register("BalanceWithQuatTestViewController")]
	public class BalanceWithQuatTestViewController : TestViewController<BalanceWithQuatTestViewModel>
	{
		/// <summary>
		/// Default constructor required for being registered in Storyboards.
		/// </summary>
		/// <param name="handle">Handle.</param>
		public BalanceWithQuatTestViewController (System.IntPtr handle) : base (handle)
		{
		}

		/// <summary>
		/// Portrait is not allowed; the Landscape mask covers both landscape sides.
		/// </summary>
		public override UIInterfaceOrientationMask GetSupportedInterfaceOrientations ()
		{
			return UIInterfaceOrientationMask.Landscape;
		}

		public override UIInterfaceOrientation PreferredInterfaceOrientationForPresentation ()
		{
			return UIInterfaceOrientation.LandscapeLeft;
		}

		protected override void ReleaseDesignerOutlets ()
		{
			// Passes release to TestViewController, which owns the outlets.
			base.ReleaseDesignerOutlets ();
		}
	}
}
