/*
 * Shows a full-screen list of selectable rows from a FullPageSelectViewModel, binding the table's
 * items to DisplayedItems and sending row taps to OnSelectItemCommand. ViewDidLoad reads the view
 * model's IsMultiSelect and IsSearchable flags to decide whether the Done button stays and whether
 * the search bar becomes the table header. Search text flows straight into the view model's
 * FilterText. The nested table source draws each SelectionRow into a reused GenericCell with a
 * checkmark when selected, and after a tap re-reads IsSelected to update the tapped cell in place.
 */
using System;

using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Ios.Binding.Views;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Cells;
using Ixvabex.Mobile.iOS.Controllers.Base;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxFromStoryboard("FullPageSelect")]
    [MvxChildPresentation]
    [Register("FullPageSelectViewController")]
    public class FullPageSelectViewController : BaseViewController<FullPageSelectViewModel>
    {
        #region Constructors
        public FullPageSelectViewController(IntPtr handle) : base(handle)
        {
        }
        #endregion

        #region Overridden
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // The source has to be attached to the table and bound before Apply, so that
            // DisplayedItems has a target to fill.
            var source = new TableViewSource(TableView);
            TableView.Source = source;

            var bindingSet = this.CreateBindingSet<FullPageSelectViewController, FullPageSelectViewModel>();
            bindingSet.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);
            bindingSet.Bind(source).To(vm => vm.DisplayedItems);
            bindingSet.Bind(source).For(p => p.SelectionChangedCommand).To(vm => vm.OnSelectItemCommand);

            // Both flags are read only once, at load, so changing them later does not switch the
            // layout.
            if (ViewModel.IsMultiSelect)
            {
                bindingSet.Bind(DoneButton).To(vm => vm.DoneCommand);

            }
            else
            {
                // In single-select mode the right bar button is removed, so no Done action is
                // shown.
                NavigationItem.SetRightBarButtonItem(null, true);
            }

            if (ViewModel.IsSearchable)
            {
                TableView.TableHeaderView = SearchBar;
                // The delegate keeps the view model it was given here, and each keystroke replaces
                // FilterText with the whole current search text.
                SearchBar.Delegate = new MySearchBarDelegate(ViewModel);
            }
            else
            {
                TableView.TableHeaderView = null;
            }

            // Apply comes after every Bind call, including the conditional Done binding, so that
            // all of them take effect.
            bindingSet.Apply();
        }
        #endregion

        #region Properties
        [Outlet]
        UIBarButtonItem DoneButton { get; set; }

        [Outlet]
        UISearchBar SearchBar { get; set; }

        [Outlet]
        UITableView TableView { get; set; }
        #endregion

        #region Base Overrides

        protected override void ReleaseDesignerOutlets()
        {

        }

        #endregion
        #region Nested Classes

        class MySearchBarDelegate : UISearchBarDelegate
        {
            #region Properties
            FullPageSelectViewModel ViewModel { get; set; }
            #endregion
            #region Constructors
            public MySearchBarDelegate(FullPageSelectViewModel vm)
            {
                ViewModel = vm;
            }
            #endregion

            public override void TextChanged(UISearchBar searchBar, string searchText)
            {
                ViewModel.FilterText = searchText;
            }
        }

        class TableViewSource : MvxTableViewSource
        {
            #region Constructors
            public TableViewSource(UITableView tableView) : base(tableView)
            {
            }
            #endregion

            #region Overridden
            public override UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath)
            {
                // ElementAt walks the enumerable from the start, so its cost grows with the row
                // index; an item that isn't a SelectionRow arrives as null.
                var selectionRow = ItemsSource.ElementAt(indexPath.Row) as SelectionRow;
                return GetOrCreateCellFor(tableView, indexPath, selectionRow);
            }

            /// <summary>
            /// Returns null when the item isn't a SelectionRow or when the "Cell" reuse identifier
            /// doesn't produce a GenericCell.
            /// </summary>
            protected override UITableViewCell GetOrCreateCellFor(UITableView tableView, NSIndexPath indexPath, object item)
            {
                if (item is not SelectionRow selection)
                    return null;

                // Make a reusable style cell
                if (tableView.DequeueReusableCell("Cell") is not GenericCell cell)
                    return null;


                // The accessory is set on both branches because a reused cell still carries the
                // previous row's checkmark.
                if (selection.IsSelected)
                {
                    cell.Accessory = UITableViewCellAccessory.Checkmark;
                }
                else
                {
                    cell.Accessory = UITableViewCellAccessory.None;
                }
                cell.NameLabel.Text = selection.Name;

                return cell;
            }
            /// <summary>
            /// All rows live in one section, so only indexPath.Row is used to index ItemsSource.
            /// </summary>
            public override nint NumberOfSections(UITableView tableView)
            {
                return 1;
            }
            public override nint RowsInSection(UITableView tableview, nint section)
            {
                // The row count is the full ItemsSource count, which matches the Row-based lookups
                // in GetCell and RowSelected.
                return ItemsSource.Count();
            }
            public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
            {
                // The base call runs the bound SelectionChangedCommand first, so the IsSelected
                // value read below already reflects the view model's handling of the tap.
                base.RowSelected(tableView, indexPath);
                // The gray highlight is cleared at once; the checkmark is the only lasting mark of
                // selection.
                TableView.DeselectRow(indexPath, true);

                if (ItemsSource.ElementAt(indexPath.Row) is not SelectionRow selection)
                    return;

                // The visible cell's accessory is updated directly instead of reloading the row.
                var cell = tableView.CellAt(indexPath);

                if (selection.IsSelected)
                {
                    cell.Accessory = UITableViewCellAccessory.Checkmark;
                }
                else
                {
                    cell.Accessory = UITableViewCellAccessory.None;
                }
            }
            #endregion
        }
        #endregion
    }
}
