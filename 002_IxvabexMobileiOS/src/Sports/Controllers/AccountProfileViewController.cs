using System;
using System.CodeDom.Compiler;
using CoreGraphics;
using Foundation;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS.Extensions;
using Ixvabex.Mobile.iOS.Implementations;
using Ixvabex.Mobile.iOS.Views;
using UIKit;

namespace Ixvabex.Mobile.iOS.Sports.Controllers
{
    [MvxFromStoryboard("AccountProfileView")]
    [MvxChildPresentation]
    [Register("AccountProfileViewController")]
    public class AccountProfileViewController : BaseViewController<AccountProfileViewModel>
    {
        protected IAppEnvironment AppEnvironment { get; set; }

	    protected CGColor DefaultBackgroundColor { get; set; }

	    public AccountProfileViewController(IntPtr handle) : base(handle)
	    {
		    AppEnvironment = Mvx.IoCProvider.Resolve<IAppEnvironment>();
		    DefaultBackgroundColor = UIColor.Clear.FromHexString(ColorSettings.Instance.PrimaryColorHex).CGColor;
	    }

	    public override void ViewDidLoad()
	    {
		    base.ViewDidLoad();

		    var set = this.CreateBindingSet<AccountProfileViewController, AccountProfileViewModel>();

		    set
			    .Bind(NextTestDateImage)
			    .For(p => p.Hidden)
			    .To(vm => vm.IsInTestWindow);

		    set
			    .Bind(NextTestDateLayout)
			    .For(p => p.Hidden)
			    .To(vm => vm.IsNextTestSectionHidden);

		    set
			    .Bind(NextTestDateText)
				.For(p => p.Hidden).To(vm => vm.IsInTestWindow);

		    set
			    .Bind(CountdownText)
			    .For(p => p.Hidden)
			    .To(vm => vm.IsInTestWindow)
			    .WithConversion("BoolNegation");

		    set
			    .Bind(NextTestLabel)
				.For(p => p.Hidden).To(vm => vm.IsNextTestSectionHidden);

		    set
			    .Bind(CountdownText)
				.For(p => p.Text).To(vm => vm.TestCountdownText);

			set
			    .Bind(NextTestDateText)
				.For(p => p.Text).To(vm => vm.TestCountdownText);

		    set
			    .Bind(NextTestLabel).For(p => p.Text).To(vm => vm.NextTestLabelText);

		    set
			    .Bind(this.NavigationItem)
				.For(p => p.Title)
				.To(vm => vm.Title);

		    set
			    .Bind(BeginTestBtn)
				.To(vm => vm.BeginTestingProcessCommand);

		    set
			    .Bind(BaselineSessionButton)
			    .To(vm => vm.TakeBaselineSessionCommand);

		    set.Apply();
	    }

	    public override void ViewWillAppear(bool animated)
	    {
		    base.ViewWillAppear(animated);

		    if (ViewModel.HasFailedTest)
		    {
				EmployeeStatusImage.Image = UIImage.FromBundle("BigRedX");
			    EmployeeStatusHeader.Text = ViewModel.TestFailedHeader;
			    EmployeeStatusBody.Text = ViewModel.TestFailedBody;
				DisableButton();
		    }
		    else if (ViewModel.HasFailedFirstTest)
		    {
			    EmployeeStatusImage.Image = UIImage.FromBundle("BigGrayClock");
			    EmployeeStatusHeader.Text = ViewModel.FirstTestFailedHeader;
			    EmployeeStatusBody.Text = ViewModel.FirstTestFailedBody;
			    EnableButton();
		    }
			else if (ViewModel.HasMissedTest)
		    {
				EmployeeStatusImage.Image = UIImage.FromBundle("BigOrangeExclamation");
			    EmployeeStatusHeader.Text = ViewModel.TestMissedHeader;
			    EmployeeStatusBody.Text = ViewModel.TestMissedBody;
			    DisableButton();
		    }
		    else if (ViewModel.HasScheduledTest)
		    {
			    EmployeeStatusImage.Image = UIImage.FromBundle("BigGrayClock");
			    EmployeeStatusHeader.Text = ViewModel.TestNowHeader;
				EmployeeStatusBody.Text = ViewModel.TestNowBody;
				EnableButton();
		    }
		    else if (ViewModel.HasPassedTest)
		    {
			    EmployeeStatusImage.Image = UIImage.FromBundle("BigGreenCheck");
			    EmployeeStatusHeader.Text = ViewModel.TestCompletedHeader;
				EmployeeStatusBody.Text = ViewModel.TestCompletedBody;
				DisableButton();
		    }
			else if (ViewModel.HasUpcomingScheduledTest)
		    {
			    EmployeeStatusImage.Image = UIImage.FromBundle("BigGrayClock");
			    EmployeeStatusHeader.Text = ViewModel.UpcomingTestHeader;
				EmployeeStatusBody.Text = ViewModel.UpcomingTestBody;
				DisableButton();
		    }
			else
		    {
			    EmployeeStatusImage.Image = UIImage.FromBundle("BigGrayClock");
			    EmployeeStatusHeader.Text = ViewModel.TestNowHeader;
			    EmployeeStatusBody.Text = ViewModel.TestNowBody;
				EnableButton();
		    }
	    }

		#region View Functions

		public void EnableButton()
		{
			var defColor = UIColor.Clear.FromHexString(ColorSettings.Instance.ControlTrimColorHex);
			BeginTestBtn.TitleLabel.Font = UIFont.SystemFontOfSize(17, UIFontWeight.Semibold);
			BeginTestBtn.TitleLabel.ShadowOffset = new CGSize(0, 1);
			BeginTestBtn.SetTitleColor(UIColor.White, UIControlState.Normal);
			BeginTestBtn.SetTitleShadowColor(defColor, UIControlState.Normal);
			BeginTestBtn.Layer.BackgroundColor = DefaultBackgroundColor;
			BeginTestBtn.Layer.BorderColor = defColor.CGColor;
			BeginTestBtn.Layer.BorderWidth = 1;
			BeginTestBtn.Layer.CornerRadius = 5;
		}

		public void DisableButton()
		{
			BeginTestBtn.TitleLabel.Font = UIFont.SystemFontOfSize(17, UIFontWeight.Semibold);
			BeginTestBtn.TitleLabel.ShadowOffset = new CGSize(0, 1);
			BeginTestBtn.SetTitleColor(UIColor.White, UIControlState.Normal);
			BeginTestBtn.SetTitleShadowColor(UIColor.FromRGB(202, 202, 202), UIControlState.Normal);
			BeginTestBtn.Layer.BackgroundColor = UIColor.FromRGB(219, 219, 219).CGColor;
			BeginTestBtn.Layer.BorderColor = UIColor.FromRGB(202, 202, 202).CGColor;
			BeginTestBtn.Layer.BorderWidth = 1;
			BeginTestBtn.Layer.CornerRadius = 5;
		}

		public override UIInterfaceOrientationMask GetSupportedInterfaceOrientations() {
            return UIInterfaceOrientationMask.Portrait;
		}

		public override UIInterfaceOrientation PreferredInterfaceOrientationForPresentation() {
            return UIInterfaceOrientation.Portrait;
	    }

		#endregion

		[Outlet]
        public UIImageView EmployeeStatusImage { get; set; }

        [Outlet]
        public UIView NextTestDateLayout { get; set; }

        [Outlet]
        public UIImageView NextTestDateImage { get; set; }

        [Outlet]
        public UILabel NextTestDateText { get; set; }

        [Outlet]
        public UILabel CountdownText { get; set; }

        [Outlet]
        public UIBarButtonItem ActionsButton { get; set; }

        [Outlet] public UIButton BaselineSessionButton { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        AppButton BeginTestBtn { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UILabel EmployeeStatusBody { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UILabel EmployeeStatusHeader { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UILabel NextTestLabel { get; set; }

        protected override void ReleaseDesignerOutlets()
        {
        }
    }
}
