/*
 * Shows a list of baseline sessions in a table, with a loading, an empty and a populated state
 * switched by view-model flags. ViewDidLoad creates the nested table source and assigns it to the
 * table. It then builds one binding set covering the title, the Sessions collection, the add
 * button command and both labels, and the set takes effect at Apply. Each of the three state views
 * is hidden when its flag is false, through the BoolNegation converter. The nested source turns
 * each BaselineSession into a TwoLineCell within a single section.
 */
using System;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Ios.Binding.Views;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.ViewModels;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxFromStoryboard("BaselineSessions")]
    [MvxChildPresentation]
    [Register("BaselineSessionsViewController")]
    public class BaselineSessionsViewController : Base.BaseViewController<BaselineSessionsViewModel>
    {
        public BaselineSessionsViewController(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // The source is attached to the table here; binding Sessions to it below, with no For,
            // sets its ItemsSource.
            var source = new TableViewSource(TableView);
            TableView.Source = source;

            var set = this.CreateBindingSet<BaselineSessionsViewController, BaselineSessionsViewModel>();

            set.Bind(NavigationItem)
                .For(p => p.Title)
                .To(vm => vm.Title);

            set.Bind(source)
                .To(vm => vm.Sessions);

            // ShowAddButton is read only once, at load, so a later change to it neither adds nor
            // removes the button. When it is false, the right bar button item is removed with
            // animation.
            if (ViewModel.ShowAddButton)
            {
                set.Bind(AddButton)
                    .To(vm => vm.CreateSessionCommand);
            }
            else
            {
                NavigationItem.SetRightBarButtonItem(null, true);
            }

            set.Bind(NewBaselineSessionLabel)
                .To(vm => vm.NewBaselineSessionText);

            set.Bind(NoBaselineSessionsLabel)
                .To(vm => vm.NoBaselineSessionsText);

            // Hidden is the negation of each flag: IsLoading true gives Hidden false, so the
            // loading view is shown.
            set.Bind(LoadingView)
                .For(p => p.Hidden)
                .To(vm => vm.IsLoading)
                .WithConversion("BoolNegation");
            set.Bind(EmptyView)
                .For(p => p.Hidden)
                .To(vm => vm.IsEmpty)
                .WithConversion("BoolNegation");
            set.Bind(TableView)
                .For(p => p.Hidden)
                .To(vm => vm.HasData)
                .WithConversion("BoolNegation");

            // None of the bindings above take effect until Apply.
            set.Apply();
        }

        [Outlet]
        private UIBarButtonItem AddButton { get; set; }

        [Outlet]
        private UIView EmptyView { get; set; }

        [Outlet]
        private UIView LoadingView { get; set; }

        [Outlet]
        private UITableView TableView { get; set; }

        [Outlet]
        private UILabel NewBaselineSessionLabel { get; set; }

        [Outlet]
        private UILabel NoBaselineSessionsLabel { get; set; }

        protected override void ReleaseDesignerOutlets()
        {
        }

        /// <summary>
        /// Feeds the table from the bound Sessions collection, with one section and one row per
        /// item.
        /// </summary>
        private class TableViewSource : MvxTableViewSource
        {
            public TableViewSource(UITableView tableView) : base(tableView)
            {
            }

            public override UITableViewCell GetCell(UITableView tableView, Foundation.NSIndexPath indexPath)
            {
                // ItemsSource is a non-generic IEnumerable, so ElementAt here is the MvvmCross
                // extension; row 2 maps to the third item.
                var item = ItemsSource.ElementAt(indexPath.Row);
                return GetOrCreateCellFor(tableView, indexPath, item);
            }

            protected override UITableViewCell GetOrCreateCellFor(UITableView tableView, Foundation.NSIndexPath indexPath, object item)
            {
                // An item that is not a BaselineSession, or a dequeued "Cell" that is not a
                // TwoLineCell, yields null instead of a cell.
                var session = item as Core.Entities.BaselineSession;
                if (session == null)
                {
                    return null;
                }

                if (!(tableView.DequeueReusableCell("Cell") is Cells.TwoLineCell cell))
                {
                    return null;
                }

                // Name goes on the first line, ExpiresDisplay on the second and CodeDisplay in the
                // value label.
                cell.Line1Label.Text = session.Name;
                cell.Line2Label.Text = session.ExpiresDisplay;
                cell.ValueLabel.Text = session.CodeDisplay;

                return cell;
            }

            public override nint NumberOfSections(UITableView tableView)
            {
                return 1;
            }

            public override nint RowsInSection(UITableView tableview, nint section)
            {
                // Counts the non-generic ItemsSource by walking it; the count has to match the
                // items GetCell reads by row.
                return ItemsSource.Count();
            }
        }
    }
}
