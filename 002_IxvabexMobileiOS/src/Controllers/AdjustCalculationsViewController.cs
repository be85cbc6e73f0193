/*
 * Lets the user choose whether calculations cover all tests or only tests from a start date, in a
 * static table presented modally inside a navigation controller. ViewDidLoad binds the two
 * checkmarks, the date and time pickers, and the cancel and save buttons to the view model.
 * Selecting a row sets HasStartDate, which swaps the visible checkmark and resizes the second row
 * to show or hide the pickers. The pick-test button is wired only while the view is visible. It
 * opens a popover of the view model's profile tests and copies the chosen test's completion time
 * into SelectedDateTime.
 */
using CoreGraphics;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using System;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
	/// <summary>
	/// An adjust calculations view controller
	/// </summary>
	[MvxFromStoryboard("AdjustCalculations")]
	[MvxModalPresentation(WrapInNavigationController = true)]
	[Register("AdjustCalculationsViewController")]
	public class AdjustCalculationsViewController : BaseTableViewController<AdjustCalculationsViewModel>
	{
		/// <summary>
		/// Setup the adjust calculations view controller
		/// </summary>
		/// <param name="handle"></param>
		public AdjustCalculationsViewController(IntPtr handle) : base(handle)
		{}

		/// <summary>
		/// Initialize view
		/// </summary>
		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			var set = this.CreateBindingSet<AdjustCalculationsViewController, AdjustCalculationsViewModel>();

			set.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);

			// Both checkmarks follow HasStartDate, one of them negated, so exactly one of them is
			// visible at any time.
			set.Bind(AllTestsCheckImageView).For(p => p.Hidden).To(vm => vm.HasStartDate);
			set.Bind(TestsFromDateCheckImageView).For(p => p.Hidden).To(vm => vm.HasStartDate).WithConversion("BoolNegation", null);

			// The date picker and the time picker are bound to the same SelectedDateTime, so each
			// one edits its own part of a single value.
			set.Bind(StartDatePicker).To(vm => vm.SelectedDateTime);
			set.Bind(StartTimePicker).To(vm => vm.SelectedDateTime);

			set.Bind(CancelButton).To(vm => vm.DismissCommand);
			set.Bind(SaveButton).To(vm => vm.SaveCommand);

			set.Apply();
		}

		/// <summary>
		/// View appearing
		/// </summary>
		/// <param name="animated">Animated</param>
		public override void ViewWillAppear(bool animated)
		{
            // This is paired with the removal in ViewWillDisappear, so repeated appearances do not
            // stack handlers and open the popover more than once per tap.
            PickTestButton.TouchUpInside += PickTestButton_TouchUpInside;

            base.ViewWillAppear(animated);
		}

		/// <summary>
		/// View disappearing
		/// </summary>
		/// <param name="animated">Animated</param>
		public override void ViewWillDisappear(bool animated)
		{
            PickTestButton.TouchUpInside -= PickTestButton_TouchUpInside;

            base.ViewWillDisappear(animated);
		}

		void PickTestButton_TouchUpInside (object sender, EventArgs e)
        {
			var picker = ValuePickerViewController.Create (ViewModel.PickerProfileTests, sender);

			// The popover is 280 by 200 points and is anchored to the button's own bounds.
			picker.PreferredContentSize = new CGSize (280f, 200f);

			picker.PopoverPresentationController.SourceRect = PickTestButton.Bounds;
			picker.PopoverPresentationController.SourceView = PickTestButton;

			picker.ValueChanged += ( valueSender,  value ) => {

				var profileTest = value as ProfileTest;
				// Values that are not a ProfileTest are ignored, and the picker stays open.
				if ( profileTest == null ) {
					return;
				}

                // The completion time is converted to local time, so the pickers show it in the
                // device's time zone.
                ViewModel.SelectedDateTime = profileTest.CompletedOn.GetValueOrDefault().LocalDateTime;

                picker.DismissViewController (true, null);
			};

			PresentViewController (picker, true, null);
        }

		/// <summary>
		/// Get height for row
		/// </summary>
		/// <returns>The height for row.</returns>
		/// <param name="indexPath">Index path.</param>
		/// <param name="tableView">Table view.</param>
		public override nfloat GetHeightForRow(UITableView tableView, NSIndexPath indexPath)
		{
			// Row 1 is 296 points tall only while HasStartDate is true, which leaves room for the
			// pickers. All other cases get 44. For example, row 1 with HasStartDate false returns
			// 44.
			return indexPath.Row == 1 && ViewModel.HasStartDate ? 296 : 44;
		}

		/// <summary>
		/// Row selected
		/// </summary>
		public override void RowSelected (UITableView tableView, NSIndexPath indexPath)
		{
			tableView.DeselectRow (indexPath, true);

			var cell = tableView.CellAt (indexPath);

			// Changing HasStartDate between BeginUpdates and EndUpdates makes the table ask
			// GetHeightForRow again and animate row 1 growing or shrinking.
			tableView.BeginUpdates ();

			// Selecting any cell other than TestsFromDateCell sets HasStartDate to false.
			ViewModel.HasStartDate = Equals (cell, TestsFromDateCell);

			tableView.EndUpdates ();

		}

		[Outlet]
		UITableViewCell AllTestsCell { get; set; }

		[Outlet]
		UIImageView AllTestsCheckImageView { get; set; }

		[Outlet]
		UIBarButtonItem CancelButton { get; set; }

		[Outlet]
		UIButton PickTestButton { get; set; }

		[Outlet]
		UIBarButtonItem SaveButton { get; set; }

		[Outlet]
		UIDatePicker StartDatePicker { get; set; }

		[Outlet]
		UIDatePicker StartTimePicker { get; set; }

		[Outlet]
		UITableViewCell TestsFromDateCell { get; set; }

		[Outlet]
		UIImageView TestsFromDateCheckImageView { get; set; }

		protected override void ReleaseDesignerOutlets()
		{
		}
	}
}
