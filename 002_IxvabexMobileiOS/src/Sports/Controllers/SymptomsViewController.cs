/*
 * Shows a table of symptoms from SymptomsViewModel, with each row showing a symptom's name and
 * score display. Tapping a row opens a popover value picker; the chosen value is written back to
 * the symptom's score, then SymptomsChangedCommand runs. The table header is the storyboard
 * GuideView, and the guide image is picked by the app's language code. When the screen disappears
 * during a baseline session, the appear callbacks of a visible BaselineProcedureViewController are
 * invoked again by hand.
 */
using System;
using CoreGraphics;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Ios.Binding.Views;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.iOS.Cells;
using Ixvabex.Mobile.iOS.Controllers;
using Ixvabex.Mobile.iOS.Controllers.Base;
using UIKit;

namespace Ixvabex.Mobile.iOS.Sports.Controllers
{
    /// <summary>
    /// Loaded from the Symptoms storyboard and shown as a child presentation, so it is pushed onto
    /// the current navigation stack.
    /// </summary>
    [MvxFromStoryboard("Symptoms")]
    [MvxChildPresentation]
    [Register(nameof(SymptomsViewController))]
    public class SymptomsViewController : BaseTableViewController<SymptomsViewModel>
    {
        public SymptomsViewController(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // The source is created before the binding set so the Symptoms binding below has a
            // target; passing this lets the source read GuideView and present the picker from this
            // controller.
            var source = new TableViewSource(TableView, ViewModel, this);
            TableView.Source = source;

            NavigationController.SetNavigationBarHidden(false, false);

            // Any code other than "ES" or "FR", or a null App (the ?. gives null, which matches
            // neither), falls back to the default "SymptomScaleGuide" image.
            SymptomScaleImage.Image = UIImage.FromBundle(
                App?.CurrentLanguageCode == "ES" ? "SymptomScaleGuide_ES" :
                App?.CurrentLanguageCode == "FR" ? "SymptomScaleGuide_FR" :
                "SymptomScaleGuide")!;

            var set = this.CreateBindingSet<SymptomsViewController, SymptomsViewModel>();

            set.Bind(NavigationItem)
                .For(p => p.Title)
                .To(vm => vm.Title);

            // With no For, this binding fills the source's ItemsSource, which RowsInSection and
            // GetCell read.
            set.Bind(source)
                .To(vm => vm.Symptoms);

            set.Bind(CancelButton)
                .For(p => p.Title)
                .To(vm => vm.CancelButtonLabel);

            // Without For, this binds the button's tap to DismissCommand; the binding above it
            // handles only the title.
            set.Bind(CancelButton)
                .To(vm => vm.DismissCommand);

            set.Bind(NextButton)
                .For(p => p.Title)
                .To(vm => vm.NextButtonLabel);

            set.Bind(NextButton)
                .To(vm => vm.NextCommand);

            // Apply must follow every Bind call; nothing is bound before it runs.
            set.Apply();
        }


        /// <summary>
        /// If a baseline session exists, re-invokes the appear callbacks of a visible
        /// BaselineProcedureViewController, whether the root is the tab bar or a navigation
        /// controller.
        /// </summary>
        public override void ViewDidDisappear(bool animated)
        {
            try
            {

                if (UIApplication.SharedApplication.KeyWindow.RootViewController is MainTabBarController tabBar)
                {
                    if (App.CurrentBaselineSession != null)
                    {
                        if (tabBar?.VisibleUIViewController is BaselineProcedureViewController baselineController)
                        {
                            baselineController.ViewWillAppear(true);
                            baselineController.ViewDidAppear(true);
                        }
                    }
                }
                else if (UIApplication.SharedApplication.KeyWindow.RootViewController is BaseNavController baseNav)
                {
                    if (App.CurrentBaselineSession != null)
                    {
                        if (baseNav?.VisibleViewController is BaselineProcedureViewController baselineController)
                        {
                            baselineController.ViewWillAppear(true);
                            baselineController.ViewDidAppear(true);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, so base.ViewDidDisappear below still
                // runs.
                DebugHelper.DebugException(ex);
            }

            base.ViewDidDisappear(animated);
        }

        [Outlet]
        private UIBarButtonItem CancelButton { get; set; }

        [Outlet]
        public UIView GuideView { get; set; }

        [Outlet]
        private UIBarButtonItem NextButton { get; set; }

        [Outlet] private UIImageView SymptomScaleImage { get; set; }

        protected override void ReleaseDesignerOutlets()
        {}

        /// <summary>
        /// Supplies one section of SymptomCell rows from the bound Symptoms list and opens the
        /// score picker for a tapped row.
        /// </summary>
        class TableViewSource : MvxTableViewSource
        {
            private SymptomsViewModel ViewModel { get; }
            private SymptomsViewController ViewController { get; }

            public TableViewSource(UITableView tableView, SymptomsViewModel viewModel, SymptomsViewController viewController) : base(tableView)
            {
                ViewModel = viewModel;
                ViewController = viewController;
            }

            public override UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath)
            {
                // Rows map to items by position; an item that is not a Symptom becomes null and
                // gives a null cell below.
                var item = ItemsSource.ElementAt(indexPath.Row) as Symptom;
                return GetOrCreateCellFor(tableView, indexPath, item);
            }

            protected override UITableViewCell GetOrCreateCellFor(UITableView tableView, NSIndexPath indexPath, object item)
            {
                var symptom = item as Symptom;

                if (symptom == null)
                    return null;

                // Cells come from the "Cell" prototype; if that prototype is not a SymptomCell,
                // null is returned.
                if (!(tableView.DequeueReusableCell("Cell") is SymptomCell cell))
                {
                    return null;
                }

                cell.NameLabel.Text = symptom.Name;
                cell.ValueLabel.Text = symptom.ScoreDisplay;
                // Setting DataContext triggers the cell's DelayBind, so later Name or ScoreDisplay
                // changes also reach the labels.
                cell.DataContext = item;

                return cell;
            }

            public override nint NumberOfSections(UITableView tableView)
            {
                return 1;
            }

            public override nint RowsInSection(UITableView tableview, nint section)
            {
                // The row count always equals the number of items in the bound list.
                return ItemsSource.Count();
            }

            public override UIView GetViewForHeader(UITableView tableView, nint section)
            {
                // The section header is the controller's GuideView, with its height fixed at 62 by
                // GetHeightForHeader.
                return ViewController.GuideView;
            }

            public override nfloat GetHeightForHeader(UITableView tableView, nint section)
            {
                return 62;
            }

            public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
            {
                TableView.DeselectRow(indexPath, true);

                // CellAt gives null for a row that is not on screen; then no picker opens.
                var cell = tableView.CellAt(indexPath) as SymptomCell;

                if (cell == null)
                    return;

                var symptomObj = ItemsSource.ElementAt(indexPath.Row);

                if (!(symptomObj is Symptom symptom))
                    return;

                // The picker lists PickerSymptoms and starts at the symptom's current score.
                var picker = ValuePickerViewController.Create(ViewModel.PickerSymptoms, symptom.Score);
                picker.PreferredContentSize = new CGSize(200, 306);

                // Anchors the popover arrow to the tapped row's value label.
                picker.PopoverPresentationController.SourceRect = cell.ValueLabel.Bounds;
                picker.PopoverPresentationController.SourceView = cell.ValueLabel;

                picker.ValueChanged += (sender, e) =>
                {
                    // A boxed int is stored as it is, for example 3 gives 3; null or any non-int
                    // value gives 0.
                    symptom.Score = (e as int?) ?? 0;

                    picker.DismissViewController(true, null);

                    // Runs only after the score is written and the picker is dismissed.
                    ViewModel.SymptomsChangedCommand.Execute();
                };

                ViewController.PresentViewController(picker, true, null);
            }
        }
        
        [Register(nameof(SymptomCell))]
        class SymptomCell : GenericCell
        {
            public SymptomCell (IntPtr handle) : base (handle)
            {
                // The bindings are created once DataContext is set, and only when it is a Symptom.
                this.DelayBind(() =>
                {
                    if (DataContext is Symptom)
                    {
                        var set = this.CreateBindingSet<SymptomCell, Symptom>();

                        set.Bind(NameLabel).To(vm => vm.Name);
                        
                        set.Bind(ValueLabel).To(vm => vm.ScoreDisplay);

                        set.Apply();
                    }
                });
            }
        }
    }
}
