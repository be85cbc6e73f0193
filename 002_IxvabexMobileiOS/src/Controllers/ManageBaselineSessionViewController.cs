/*
 * Drives the modal screen for creating a baseline session as a one-section static table whose rows
 * are fixed storyboard cells. The view model's Show* flags decide which cells appear, and
 * GetCellsOrdered puts them in a fixed order. ViewDidLoad binds titles, buttons, cell labels and
 * hidden state. While the screen is visible, a PropertyChanged handler reloads the table when a
 * flag changes, so the row count and cells are recomputed. Taps either open a value picker that
 * writes the chosen id back to the view model, or await a view-model click method.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Foundation;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using MvvmCross.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Cells;
using Ixvabex.Mobile.iOS.Controllers.Base;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxFromStoryboard("ManageBaselineSession")]
    [MvxModalPresentation(WrapInNavigationController = true)]
    [Register("ManageBaselineSessionViewController")]
    public class ManageBaselineSessionViewController : BaseTableViewController<ManageBaselineSessionViewModel>
    {
        public ManageBaselineSessionViewController(IntPtr handle) : base(handle)
        {
        }

        #region UI
        //general
        [Outlet]
        UIBarButtonItem CancelButton { get; set; }
        [Outlet]
        UIBarButtonItem CreateButton { get; set; }
        //cells
        [Outlet]
        GenericCell GroupCell { get; set; }
        [Outlet]
        GenericCell ProtocolCell { get; set; }
        [Outlet]
        GenericCell ProfileCell { get; set; }
        [Outlet]
        GenericCell EndDateCell { get; set; }
        [Outlet]
        UILabel CreateBaselineLabel { get; set; }
        [Outlet]
        GenericCell SessionTypeCell { get; set; }
        [Outlet]
        GenericCell EventOptionCell { get; set; }
        #endregion
        #region Setup

        /// <summary>
        /// Disposes and nulls only the SessionTypeCell and EventOptionCell outlets. It runs from
        /// DidMoveToParentViewController once the controller is removed from its parent.
        /// </summary>
        protected override void ReleaseDesignerOutlets()
        {
            if (SessionTypeCell != null)
            {
                SessionTypeCell.Dispose();
                SessionTypeCell = null;
            }

            if (EventOptionCell != null)
            {
                EventOptionCell.Dispose();
                EventOptionCell = null;
            }
        }
        #endregion

        #region Cell Creation

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Nothing declared on this set takes effect until set.Apply at the end of this method.
            var set = this.CreateBindingSet<ManageBaselineSessionViewController, ManageBaselineSessionViewModel>();

            set.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);
            set.Bind(CancelButton).To(vm => vm.DismissCommand);
            set.Bind(CreateButton).To(vm => vm.SaveCommand);

            //gen cells
            set.Bind(GroupCell).For(i => i.Hidden).To(vm => vm.ShowGroups).WithConversion("BoolNegation");
            set.Bind(GroupCell.ValueLabel).To(vm => vm.GroupDisplay);

            // Each Hidden binding goes through BoolNegation, so ShowProtocols = true gives Hidden
            // = false and the cell is visible.
            set.Bind(ProtocolCell).For(i => i.Hidden).To(vm => vm.ShowProtocols).WithConversion("BoolNegation");
            set.Bind(ProtocolCell.ValueLabel).To(vm => vm.ProtocolDisplay);

            set.Bind(ProfileCell).For(i => i.Hidden).To(vm => vm.ShowProfiles).WithConversion("BoolNegation");
            set.Bind(ProfileCell.ValueLabel).To(vm => vm.ProfileDisplay);

            set.Bind(EndDateCell).For(i => i.Hidden).To(vm => vm.ShowEndDate).WithConversion("BoolNegation");
            // The end date is formatted by the DateDisplay converter with the "MM/dd/yyyy" pattern
            // as its parameter.
            set.Bind(EndDateCell.ValueLabel).To(vm => vm.EndDate).WithConversion("DateDisplay", "MM/dd/yyyy");

            set.Bind(EventOptionCell).For(i => i.Hidden).To(vm => vm.ShowEventOption).WithConversion("BoolNegation");
            set.Bind(EventOptionCell.ValueLabel).To(vm => vm.EventOptionDisplay);

            set.Bind(SessionTypeCell).For(i => i.Hidden).To(vm => vm.ShowSessionType).WithConversion("BoolNegation");
            set.Bind(SessionTypeCell.ValueLabel).To(vm => vm.SessionTypeDisplay);

            set.Bind(CreateBaselineLabel).To(vm => vm.CreateBaselineText);

            set.Apply();
        }

        #endregion

        /// <summary>
        /// Reloading makes RowsInSection and GetCell call GetCellsOrdered again, so a flipped Show*
        /// flag adds or removes its row. For ShowGroups the cell's Hidden is also set directly,
        /// before the reload.
        /// </summary>
        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.ShowGroups):
                    GroupCell.Hidden = !ViewModel.ShowGroups;
                    this.TableView.ReloadData();
                    break;
                case nameof(ViewModel.ShowProfiles):
                case nameof(ViewModel.ShowEndDate):
                case nameof(ViewModel.ShowEventOption):
                case nameof(ViewModel.ShowProtocols):
                case nameof(ViewModel.ShowSessionType):
                    this.TableView.ReloadData();
                    break;
            }
        }

        /// <summary>
        /// Reloads on every appearance so the rows match whatever flag values the view model holds
        /// at that point.
        /// </summary>
        public override void ViewDidAppear(bool animated)
        {
            base.ViewDidAppear(animated);
            this.TableView.ReloadData();
        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);
            // Subscribes here and unsubscribes in ViewWillDisappear, so the handler runs only
            // while the screen is visible and is not attached twice when the screen reappears.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
        }

        public override void DidMoveToParentViewController(UIViewController parent)
        {
            base.DidMoveToParentViewController(parent);
            // A null parent means the controller was removed from its container, so the designer
            // outlets are released at that point.
            if (parent == null)
            {
                ReleaseDesignerOutlets();
            }
        }

        #region Row Selection
        /// <summary>
        /// The method is async void because it overrides the table callback while awaiting
        /// view-model methods. The row is deselected before any picker or command runs.
        /// </summary>
        public override async void RowSelected(UITableView tableView, NSIndexPath indexPath)
        {
            TableView.DeselectRow(indexPath, true);

            var cell = TableView.CellAt(indexPath) as GenericCell;
            if (cell == null) { return; }//can be null if tapping spacing

            if (cell.Equals(GroupCell))
            {
                // Wraps the optional id as the picker's preselection, so GroupId 7 gives [7] and
                // null gives an empty list.
                var selected = ViewModel.GroupId.HasValue ? new List<int> { ViewModel.GroupId.Value } : new List<int>();
                var picker = ValuePickerViewController.Create(ViewModel.PickerGroups, selected);
                // Anchors the picker's popover to the tapped cell.
                picker.PopoverPresentationController.SourceRect = cell.Bounds;
                picker.PopoverPresentationController.SourceView = cell;
                picker.ValueChanged += (sender, e) =>
                {
                    // If the value sent by the picker is not an int, the as-cast yields null and
                    // the group selection is cleared. The picker is dismissed in either case.
                    int? grp = e as int?;
                    ViewModel.GroupId = grp;
                    picker.DismissViewController(true, null);
                };

                PresentViewController(picker, true, null);
            }
            else if (cell.Equals(ProtocolCell))
            {
                // Same pattern as the group row: the current ProtocolId, if any, preselects the
                // picker and the chosen value is written back.
                var selected = ViewModel.ProtocolId.HasValue ? new List<int> { ViewModel.ProtocolId.Value } : new List<int>();
                var picker = ValuePickerViewController.Create(ViewModel.PickerProtocols, selected);
                picker.PopoverPresentationController.SourceRect = cell.Bounds;
                picker.PopoverPresentationController.SourceView = cell;
                picker.ValueChanged += (sender, e) =>
                {
                    int? prot = e as int?;
                    ViewModel.ProtocolId = prot;
                    picker.DismissViewController(true, null);
                };

                PresentViewController(picker, true, null);
            }
            else if (cell.Equals(ProfileCell))
            {
                // The remaining rows hand the tap to the view model and await its handler.
                await ViewModel.OnClickProfiles();
            }
            else if (cell.Equals(EndDateCell))
            {
                await ViewModel.OnClickEndDate();
            }
            else if (cell.Equals(EventOptionCell))
            {
                await ViewModel.OnClickEventOption();
            }
            else if (cell.Equals(SessionTypeCell))
            {
                await ViewModel.OnClickSessionType();
            }
            
        }
        #endregion

        #region Number of rows and sections

        public override nint NumberOfSections(UITableView tableView)
        {
            // Every visible cell lives in this single section.
            return 1;
        }

        public override nint RowsInSection(UITableView tableView, nint section)
        {
            // The row count always equals the number of cells GetCellsOrdered returns for the
            // current flags.
            return GetCellsOrdered().Count;
        }
        #endregion

        #region Cells
        public override UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath)
        {
            var cells = GetCellsOrdered();
            // Rows past the visible list fall through to the base implementation.
            if (indexPath.Row < cells.Count)
            {
                return cells[indexPath.Row];
            }

            return base.GetCell(tableView, indexPath);
        }

        /// <summary>
        /// Builds the visible rows in the order Profile, Group, EndDate, EventOption, Protocol,
        /// SessionType, which differs from the binding order. Example: with only ShowEndDate and
        /// ShowProtocols true the list is [EndDateCell, ProtocolCell], so row 1 is ProtocolCell.
        /// </summary>
        private List<GenericCell> GetCellsOrdered()
        {
            List<GenericCell> cells = new List<GenericCell>();
            if (ViewModel.ShowProfiles)
            {
                cells.Add(ProfileCell);
            }

            if (ViewModel.ShowGroups)
            {
                cells.Add(GroupCell);
            }

            if (ViewModel.ShowEndDate)
            {
                cells.Add(EndDateCell);
            }

            if (ViewModel.ShowEventOption)
            {
                cells.Add(EventOptionCell);
            }

            if (ViewModel.ShowProtocols)
            {
                cells.Add(ProtocolCell);
            }

            if (ViewModel.ShowSessionType)
            {
                cells.Add(SessionTypeCell);
            }

            return cells;
        }
        #endregion


        public override void ViewDidDisappear(bool animated) {
            try {

                // Casts the key window's root to MainTabBarController and, when it has a visible
                // controller, runs that controller's appear methods by hand. The screen underneath
                // thus reruns its appear logic after this modal goes away. A null root skips the
                // block through ?., and a failed cast is caught below.
                if (((MainTabBarController)UIApplication.SharedApplication.KeyWindow.RootViewController)?.VisibleUIViewController is UIViewController controller) {
                    controller.ViewWillAppear(true);
                    controller.ViewDidAppear(true);
                }
            }catch (Exception) {

            }

            base.ViewDidDisappear(animated);
        }
    }
}
