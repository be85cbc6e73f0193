/*
 * Popover table that lets the user pick one value or several from a list of key/label pairs.
 * Create loads the controller from the "ValuePicker" storyboard, stores the rows and the caller's
 * selection list, and sets it up as a 220×200 popover that stays a popover on every size class.
 * Each cell shows a label, with a checkmark when its key is in the selection. A tap either
 * replaces the selection, raising ValueChanged, or toggles the key in it, raising ValuesChanged.
 */
using CoreGraphics;
using Foundation;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvabex.Mobile.iOS.Cells;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvvmCross.Platforms.Ios.Views.MvxFromStoryboardAttribute(StoryboardName = "ValuePicker")]
    [Register("ValuePickerViewController")]
    public class ValuePickerViewController : UITableViewController, IUIPopoverPresentationControllerDelegate
    {
        #region Properties
        /// <summary>
        /// Key is the value handed back to listeners; Value is the text shown in the row.
        /// </summary>
        private List<KeyValuePair<object, String>> Rows { get; set; } = new List<KeyValuePair<object, string>>();
        /// <summary>
        /// Holds the list object passed to Create, not a copy, so taps change the caller's list as
        /// well. Membership uses Contains, so keys are matched with Equals.
        /// </summary>
        private List<object> SelectedValues { get; set; } = new List<object>();
        /// <summary>
        /// True means single selection: a tap replaces the whole selection instead of toggling one
        /// key.
        /// </summary>
        private bool IsMutex { get; set; }
        #endregion
        #region Events
        public event EventHandler<object> ValueChanged;
        public event EventHandler<IEnumerable<Object>> ValuesChanged;
        #endregion

        #region Public Static Functions
        public static ValuePickerViewController Create(List<KeyValuePair<object, string>> rows, object selectedValue)
        {
            // Single-value form: wraps the value in a one-item list and turns on mutual exclusion.
            // Passing null gives a selection of [null].
            return Create(rows, new List<object>() { selectedValue }, true);
        }
        public static ValuePickerViewController Create(List<KeyValuePair<object, string>> rows, List<object> selectedValues, bool isMutex = false)
        {
            // Returns null if the storyboard entry is not a ValuePickerViewController, so callers
            // must check the result before presenting.
            if (!(UIStoryboard.FromName("ValuePicker", null).InstantiateViewController("ValuePickerViewController") is ValuePickerViewController viewController))
            {
                return null;
            }

            viewController.Rows = rows;
            viewController.SelectedValues = selectedValues;
            viewController.IsMutex = isMutex;
            viewController.PreferredContentSize = new CGSize(220, 200);
            viewController.ModalPresentationStyle = UIModalPresentationStyle.Popover;
            viewController.PopoverPresentationController.BackgroundColor = UIColor.White;
            // Making the controller its own popover delegate is what routes the adaptive-style
            // query to GetAdaptivePresentationStyle below.
            viewController.PopoverPresentationController.WeakDelegate = viewController;
            
            return viewController;
        }
        #endregion

        #region Constructors
        public ValuePickerViewController(IntPtr handle) : base(handle)
        {

        }
        #endregion
        #region Lifecycle
        public override void ViewWillAppear(bool animated)
        {
            // Reloading before it appears makes the checkmarks match SelectedValues, even if the
            // list changed since the last showing.
            TableView.ReloadData();
            base.ViewWillAppear(animated);
        }
        public override UIStatusBarStyle PreferredStatusBarStyle()
        {
            return UIStatusBarStyle.LightContent;
        }
        #endregion

        [Export("adaptivePresentationStyleForPresentationController:")]
        public UIModalPresentationStyle GetAdaptivePresentationStyle(UIPresentationController forPresentationController)
        {
            // Returning None stops UIKit from turning the popover into a full-screen sheet in
            // compact width, such as on iPhone.
            return UIModalPresentationStyle.None;
        }

        #region Required UITableViewDataSource
        public override nint NumberOfSections(UITableView tableView)
        {
            return 1;
        }
        public override nint RowsInSection(UITableView tableView, nint section)
        {
            return Rows.Count;
        }
        public override UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath)
        {
            var row = Rows[indexPath.Row];

            // Needs a prototype cell with identifier "Cell" of type GenericCell in the storyboard.
            // If the dequeued cell is not that type, null is returned.
            if (!(tableView.DequeueReusableCell("Cell") is GenericCell cell))
            {
                return null;
            }

            cell.NameLabel.Text = row.Value;
            cell.Accessory = SelectedValues.Contains(row.Key) ? UITableViewCellAccessory.Checkmark : UITableViewCellAccessory.None;

            return cell;
        }

        #endregion
        
        #region UITableViewDelegate
        public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
        {
            TableView.DeselectRow(indexPath, true);
            var cell = tableView.CellAt(indexPath);
            var row = Rows[indexPath.Row];
            // Despite its name, this is true when the key is not yet selected, so this tap will
            // select it. For example, with [B] selected, a tap on A gives true and a tap on B
            // gives false.
            var checkedBefore = !SelectedValues.Contains(row.Key);

            if(IsMutex)
            {
                // In single mode a tap always ends with exactly this key selected; tapping the
                // already-selected row keeps it selected. For example, rows A, B, C with [B]
                // selected: a tap on C leaves [C] and raises ValueChanged with C.
                SelectedValues.Clear();
                SelectedValues.Add(row.Key);

                // Only visible cells are updated here; off-screen rows get the right accessory
                // from GetCell when they scroll into view.
                foreach(UITableViewCell visibleCell in tableView.VisibleCells)
                {
                    visibleCell.Accessory = Equals(cell, visibleCell) ? UITableViewCellAccessory.Checkmark : UITableViewCellAccessory.None;
                }

                ValueChanged?.Invoke(this, SelectedValues.FirstOrDefault());
            }
            else
            {
                if (checkedBefore)
                {
                    SelectedValues.Add(row.Key);
                }
                else
                {
                    SelectedValues.Remove(row.Key);
                }

                // Toggle example: with [B] selected, a tap on B removes it, clears the checkmark
                // and raises ValuesChanged with an empty list.
                cell.Accessory = checkedBefore ? UITableViewCellAccessory.Checkmark : UITableViewCellAccessory.None;
                // Listeners receive the live SelectedValues list, which later taps go on changing.
                ValuesChanged?.Invoke(this, SelectedValues);
            }
        }

        #endregion

        #region Helpers
        private void ReleaseDesignerOutlets()
        {

        }
        #endregion
    }
}
