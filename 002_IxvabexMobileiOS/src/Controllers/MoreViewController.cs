/*
 * Drives the More tab: it builds a list of sections, each a list of storyboard cells paired with
 * view-model async commands, and the nested table source reads that list for section counts, row
 * counts and cells. Selecting a row runs the command paired with that cell. The menu is rebuilt
 * each time the view appears and whenever the view model's shared device mode changes, so the rows
 * follow the account, organization and mode state. A badge view, bound to the view model, shows
 * the unsynced test count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Binding.Views;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Cells;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS.Extensions;
using Ixvabex.Mobile.iOS.Implementations;
using Ixvabex.Common.Libraries.Models.Realm.Entities;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxFromStoryboard("More")]
    [MvxTabPresentation(WrapInNavigationController = true, TabIconName = "MoreIcon", TabName = "More")]
    [Register("MoreViewController")]
    public class MoreViewController : BaseTableViewController<MoreViewModel>
    {
        /// <summary>
        /// Outer list is table sections and inner lists are rows. It stays null until first read
        /// through MenuOptions, and ViewWillAppear and shared-device changes replace it wholesale.
        /// </summary>
        private List<List<CellAndCommand>> _menuOptions;

        /// <summary>
        /// Pairs a prebuilt storyboard cell with the command its row runs; the table hands back
        /// this same cell instance instead of dequeuing a new one.
        /// </summary>
        public class CellAndCommand
        {
            public UITableViewCell Cell;
            public MvvmCross.Commands.IMvxAsyncCommand Command;

            public CellAndCommand(UITableViewCell cell, MvvmCross.Commands.IMvxAsyncCommand command)
            {
                this.Cell = cell;
                this.Command = command;
            }
        }

        public MoreViewController(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {

            base.ViewDidLoad();

            if (TabBarController?.TabBar != null)
            {
                TabBarController.TabBar.Hidden = false;
            }
            // The badge color comes from a hex setting, and corner radius 12 with MasksToBounds
            // rounds the badge corners.
            UnsyncedTestView.BackgroundColor = Extensions.Extensions.FromHexString(UIColor.Clear, ColorSettings.Instance.UnsyncedTestsBadgeColor, 1);
            UnsyncedTestView.Layer.MasksToBounds = true;
            UnsyncedTestView.Layer.CornerRadius = 12;

            var set = this.CreateBindingSet<MoreViewController, MoreViewModel>();

            // Gives the table a source from load onward; ViewWillAppear installs a fresh one
            // before each display.
            var moreTableViewSource = new TableViewSource(this, TableView, ViewModel);

            TableView.Source = moreTableViewSource;
            
            set.Bind(UnsyncedTestLabel).To(vm => vm.UnsyncedTestDisplay);
            // BoolNegation hides the badge whenever HasUnsyncedItems is false.
            set.Bind(UnsyncedTestView).For(p => p.Hidden).To(vm => vm.HasUnsyncedItems).WithConversion("BoolNegation", null);

            set.Apply();
        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);

            if (TabBarController?.TabBar != null)
            {
                TabBarController.TabBar.Hidden = false;
            }


            // Rebuilt before reloading because PIN and account state may have changed while away,
            // for example adding a PIN turns the Add PIN row into Change PIN and may add Remove
            // PIN.
            _menuOptions = GetFreshMenuOptions();
            var moreTableViewSource = new TableViewSource(this, TableView, ViewModel);

            TableView.Source = moreTableViewSource;
            TableView.ReloadData();

            // Paired with the unsubscribe in ViewWillDisappear so the handler is attached once per
            // appearance.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only this property rebuilds the menu, since shared device mode removes the password,
            // PIN and sign-out rows.
            if (e.PropertyName == nameof(ViewModel.IsInSharedDeviceMode))
            {
                _menuOptions = GetFreshMenuOptions();
                 TableView.ReloadData();

                if (ViewModel.IsInSharedDeviceMode)
                {
                    // Text and color are set on the outlet cell itself; because the table returns
                    // that instance, the visible row changes without another reload.
                    SharedDeviceCell.NameLabel.Text = "Exit Shared Device Mode";
                    SharedDeviceCell.BackgroundColor = Extensions.Extensions.FromHexString(UIColor.Clear, ColorSettings.Instance.MoreTabExitSharedColor, 1);
                }

                else
                {
                    SharedDeviceCell.NameLabel.Text = "Enable Shared Device Mode";
                    SharedDeviceCell.BackgroundColor = UIColor.White;
                }
            }
        }

        /// <summary>
        /// The table source forwards selection here; the index path is mapped through MenuOptions
        /// to the paired command, and the row is deselected afterwards so the highlight clears.
        /// </summary>
        public override void RowSelected(UITableView tableView, Foundation.NSIndexPath indexPath)
        {
            if (MenuOptions.Count >= indexPath.Section)
            {
                var optionSection = MenuOptions[indexPath.Section];

                if (optionSection.Count >= indexPath.Row)
                {
                    optionSection[indexPath.Row].Command.Execute();
                }
            }

            TableView.DeselectRow(indexPath, true);
        }

        /// <summary>
        /// Reads sections, rows and cells from the controller's MenuOptions rather than from an
        /// items source, so the item argument is not used.
        /// </summary>
        private class TableViewSource : MvxTableViewSource, IUITextFieldDelegate
        {
            protected MoreViewController ViewController { get; }

            protected MoreViewModel ViewModel { get; }

            public TableViewSource(MoreViewController viewController, UITableView tableView, MoreViewModel viewModel) : base(tableView)
            {
                this.ViewController = viewController;
                this.ViewModel = viewModel;
            }

            protected override UITableViewCell GetOrCreateCellFor(UITableView tableView, Foundation.NSIndexPath indexPath, object item)
            {
                UITableViewCell cell = null;

                // If the checks do not pass, the method returns the initial null instead of a
                // cell.
                if (ViewController.MenuOptions.Count >= indexPath.Section)
                {
                    var optionSection = ViewController.MenuOptions[indexPath.Section];

                    if (optionSection.Count >= indexPath.Row)
                    {
                        cell = optionSection[indexPath.Row].Cell;
                    }
                }

                return cell;
            }

            public override nint NumberOfSections(UITableView tableView)
            {
                return ViewController.MenuOptions.Count;
            }

            public override nint RowsInSection(UITableView tableview, nint section)
            {
                // A section index past the end of the menu reports zero rows.
                if (ViewController.MenuOptions.Count > (int)section)
                {
                    var sectionData = ViewController.MenuOptions[(int)section];
                    return sectionData.Count;
                }

                return 0;
            }

            public override void RowSelected(UITableView tableView, Foundation.NSIndexPath indexPath)
            {
                ViewController.RowSelected(tableView, indexPath);
                // The base selection handling runs after the menu command has been started.
                base.RowSelected(tableView, indexPath);
            }
        }

        /// <summary>
        /// Lazily builds the menu on first read, so the table source can query it before
        /// ViewWillAppear has run.
        /// </summary>
        public List<List<CellAndCommand>> MenuOptions
        {
            get {
                if (_menuOptions == null)
                {
                    _menuOptions = GetFreshMenuOptions();
                }
                return _menuOptions; 
            }
        }

        /// <summary>
        /// Sections are: sync options, hardware verification, help with about, then outside shared
        /// mode change password and PIN rows, then shared device, then sign out. Example: not
        /// shared, PIN set, organization passcode not enabled, impairment environment,
        /// multi-profile user gives 8 sections; in shared mode the same user gets 4.
        /// </summary>
        public List<List<CellAndCommand>> GetFreshMenuOptions()
        {
            var options = new List<List<CellAndCommand>>();

            options.Add(new List<CellAndCommand>() { new CellAndCommand(SyncOptionsCell, ViewModel.ShowSyncOptionsCommand) });

            options.Add(new List<CellAndCommand>() { new CellAndCommand(HardwareVerificationCell, ViewModel.ShowHardwareVerificationCommand) });

            options.Add(new List<CellAndCommand>() { new CellAndCommand(HelpCell, ViewModel.ShowHelpCommand), new CellAndCommand(AboutCell, ViewModel.ShowAboutCommand) });

            if (!ViewModel.IsInSharedDeviceMode)
            {
                options.Add(new List<CellAndCommand>() { new CellAndCommand(ChangePasswordCell, ViewModel.ShowChangePasswordCommand) });

                // A non-empty account passcode selects Change PIN; otherwise the same PasscodeCell
                // is relabeled Add PIN, and both use ChangePasscodeCommand.
                if (App.GetCurrentAccount() != null && !string.IsNullOrEmpty(App.GetCurrentAccount().Passcode))
                {
                    PasscodeCell.TextLabel.Text = "Change PIN";

                    options.Add(new List<CellAndCommand>() { new CellAndCommand(PasscodeCell, ViewModel.ChangePasscodeCommand) });

                    // Remove PIN appears only when an organization exists and its
                    // IsPasscodeEnabled flag is false.
                    if (App.GetCurrentOrganization() != null && !App.GetCurrentOrganization().IsPasscodeEnabled)
                    {
                        RemovePasscodeCell.TextLabel.Text = "Remove PIN";

                        options.Add(new List<CellAndCommand>() { new CellAndCommand(RemovePasscodeCell, ViewModel.RemovePasscodeCommand) });
                    }


                }
                else
                {
                    PasscodeCell.TextLabel.Text = "Add PIN";
                    options.Add(new List<CellAndCommand>() { new CellAndCommand(PasscodeCell, ViewModel.ChangePasscodeCommand) });

                }
            }

            // The shared device row is offered only in the impairment environment and only to
            // users who are not single-profile.
            if (AppEnvironment.IsImpairment && !ViewModel.IsSingleProfileUser)
                options.Add(new List<CellAndCommand>() { new CellAndCommand(SharedDeviceCell, ViewModel.SharedDeviceCommand) });

            if (!ViewModel.IsInSharedDeviceMode)
                options.Add(new List<CellAndCommand>() { new CellAndCommand(SignOutCell, ViewModel.LogOutCommand) });

            return options;
        }

        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);

            // Guards the unsubscribe in case the view model is already gone when the view
            // disappears.
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
        }

        #region Outlets

        [Foundation.Outlet]
        UITableViewCell AboutCell { get; set; }

        [Foundation.Outlet]
        UITableViewCell HardwareVerificationCell { get; set; }

        [Foundation.Outlet]
        UITableViewCell TestSettingsCell { get; set; }

        [Foundation.Outlet]
        UITableViewCell ChangePasswordCell { get; set; }

        [Foundation.Outlet]
        UITableViewCell HelpCell { get; set; }

        [Foundation.Outlet]
        GenericCell PasscodeCell { get; set; }

        [Foundation.Outlet]
        GenericCell RemovePasscodeCell { get; set; }

        [Foundation.Outlet]
        GenericCell SharedDeviceCell { get; set; }

        [Foundation.Outlet]
        UITableViewCell SignOutCell { get; set; }

        [Foundation.Outlet]
        UITableViewCell SyncOptionsCell { get; set; }

        [Foundation.Outlet]
        UILabel UnsyncedTestLabel { get; set; }

        [Foundation.Outlet]
        UIView UnsyncedTestView { get; set; }

        #endregion

        #region Dispose

        protected override void ReleaseDesignerOutlets()
        {
        }

        #endregion
    }
}
