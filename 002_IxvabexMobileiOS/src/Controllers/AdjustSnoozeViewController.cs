using CoreGraphics;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using System;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
	/// <summary>
	/// An adjust snooze view controller which Allows for selecting a Ixvabex snooze period.
	/// </summary>
	[MvxFromStoryboard("AdjustSnooze")]
	[MvxModalPresentation(WrapInNavigationController = true)]
	[Register("AdjustSnoozeViewController")]
	public class AdjustSnoozeViewController : BaseTableViewController<AdjustSnoozeViewModel>
	{
		/// <summary>
		/// Setup the adjust snooze view controller
		/// </summary>
		/// <param name="handle">Handle.</param>
		public AdjustSnoozeViewController(IntPtr handle) : base(handle)
		{}

		/// <summary>
		/// Initialize view
		/// </summary>
		public override void ViewDidLoad()
		{
			base.ViewDidLoad();
			var set = this.CreateBindingSet<AdjustSnoozeViewController, AdjustSnoozeViewModel>();
			set.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);

			// Both pickers write the same view model value, so one sets the date part and the
			// other the time part of the snooze end.
			set.Bind(EndDatePicker).To(vm => vm.SelectedEndDateTime);
			set.Bind(EndTimePicker).To(vm => vm.SelectedEndDateTime);

			set.Bind(CancelButton).To(vm => vm.DismissCommand);
			set.Bind(SaveButton).To(vm => vm.SaveCommand);

			set.Apply();
		}

		/// <summary>
		/// Get height for row
		/// </summary>
		/// <returns>The height for row.</returns>
		/// <param name="indexPath">Index path.</param>
		/// <param name="tableView">Table view.</param>
		public override nfloat GetHeightForRow(UITableView tableView, NSIndexPath indexPath)
		{
			// Both branches give 296, so every row is tall enough for a date picker.
			switch (indexPath.Row)
			{
				case 0:
                    return 296;
				default:
					return 296;
			}
		}

		/// <summary>
		/// Row selected
		/// </summary>
		public override void RowSelected (UITableView tableView, NSIndexPath indexPath)
		{
			tableView.DeselectRow (indexPath, true);
			var cell = tableView.CellAt (indexPath);
			// The empty update block only makes the table recompute its row heights; no state
			// changes here.
			tableView.BeginUpdates ();
			tableView.EndUpdates ();
		}

		[Outlet]
		UIBarButtonItem CancelButton { get; set; }

		[Outlet]
		UIBarButtonItem SaveButton { get; set; }

		[Outlet]
		UIDatePicker StartDatePicker { get; set; }

		[Outlet]
		UIDatePicker StartTimePicker { get; set; }

		[Outlet]
		UIDatePicker EndDatePicker { get; set; }

		[Outlet]
		UIDatePicker EndTimePicker { get; set; }

		protected override void ReleaseDesignerOutlets()
		{
		}
	}
}
