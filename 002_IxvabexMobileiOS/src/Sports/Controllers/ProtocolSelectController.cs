/*
 * Lets the user pick a predefined testing protocol or customize individual measures in a
 * two-section table. The nested TableViewSource is bound to the view model's flat AllTableItems
 * list and maps index paths onto it: section 0 has one protocol row and section 1 has one switch
 * row per RegulationMeasure. Tapping the protocol row opens a ValuePickerViewController popover
 * anchored to that cell, and the chosen id goes to OnProtocolSelected. Flipping a switch sends the
 * measure id and its new state to OnMeasureToggled. The Cancel and Next buttons are bound to the
 * view model's back and continue commands.
 */
using System;
using System.Linq;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Ios.Binding.Views;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.iOS.Cells;
using Ixvabex.Mobile.iOS.Controllers;
using Ixvabex.Mobile.iOS.Controllers.Base;
using UIKit;
using static Ixvabex.Mobile.Core.ViewModels.Abstract.AbstractProtocolSelectViewModel;

namespace Ixvabex.Mobile.iOS.Sports.Controllers
{
	[MvxFromStoryboard("Main")]
	[MvxChildPresentation]
    [Register("ProtocolSelectController")]
    public class ProtocolSelectController : BaseTableViewController<ProtocolSelectViewModel>
    {
        [Outlet]
        UIBarButtonItem CancelButton { get; set; }

		[Outlet]
        UIBarButtonItem NextButton { get; set; }

        public ProtocolSelectController (IntPtr handle) : base (handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            NavigationController.SetNavigationBarHidden(false, false);

            // The source keeps this controller so its cells can call back into
            // OnProtocolRowSelected and OnRowToggledEvent.
            var source = new TableViewSource(TableView, this, ViewModel);
            TableView.Source = source;

            var set = this.CreateBindingSet<ProtocolSelectController, ProtocolSelectViewModel>();

            // Binding fills the source's ItemsSource; until then RowsInSection reports zero rows.
            set
                .Bind(source)
                .To(vm => vm.AllTableItems);        

            set
                .Bind(CancelButton)
                .To(vm => vm.BackToProfileCommand);

            set
                .Bind(NextButton)
                .To(vm => vm.ContinueToTestsCommand);

            set.Apply();
        }

        public override void ViewWillAppear(bool animated)
        {
	        // Clears the row highlight left by the last tap when the user returns to this screen.
	        TableView.DeselectRow(TableView.IndexPathForSelectedRow, animated);
	        base.ViewWillAppear(animated);
        }

        public void OnProtocolRowSelected(GenericCell cell)
        {
	        // This is null when no protocol is selected, and the picker receives it unchanged as
	        // the current value.
	        int? selectedProtocolId = ViewModel.ProtocolSelect.SelectedProtocol?.OrganizationProtocolId;
			var picker = ValuePickerViewController.Create(ViewModel.ProtocolSelect.ProtocolIdsList, selectedProtocolId);

			// have to actually hook this manually...

			picker.PopoverPresentationController.SourceRect = cell.Bounds;
			picker.PopoverPresentationController.SourceView = cell;
			// The picked value is treated as a protocol id; the picker closes after the view model
			// has been told.
			picker.ValueChanged += (sender, e) =>
			{
				ViewModel.OnProtocolSelected((e as int?).Value);
				picker.DismissViewController(true, () => { });
			};
			PresentViewController(picker, true, () => { });
        }

		public void OnRowToggledEvent(object sender, EventArgs e)
		{
			var switchField = sender as UISwitch;
			// The switch's Tag holds the RegulationMeasureId set in GetOrCreateCellFor. For
			// example, a switch tagged 7 that is turned on calls OnMeasureToggled(7, true).
			ViewModel.OnMeasureToggled((int) switchField.Tag, switchField.On);
		}

        protected override void ReleaseDesignerOutlets()
        {
        }

		private class TableViewSource : MvxTableViewSource
	    {
			private ProtocolSelectController ViewController { get; }
			private ProtocolSelectViewModel ViewModel { get; }


			public TableViewSource(UITableView tableView, ProtocolSelectController viewController, ProtocolSelectViewModel viewModel)
			    : base(tableView)
            {
				ViewController = viewController;
				ViewModel = viewModel;
	        }

	        /// <summary>
	        /// Section 0 row 0 maps to item 0, and section 1 row r maps to item r + 1, so the list
	        /// must start with the dropdown and be followed by the measures. For example, section 1
	        /// row 2 reads ElementAt(3).
	        /// </summary>
	        public override UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath)
	        {
		        if (indexPath.Section == 0)
		        {
			        var row = indexPath.Row;
			        var item = ItemsSource.ElementAt(row);
			        return GetOrCreateCellFor(tableView, indexPath, item);
		        }
		        if (indexPath.Section == 1)
		        {
			        var row = 1 + indexPath.Row;
			        var item = ItemsSource.ElementAt(row);
			        return GetOrCreateCellFor(tableView, indexPath, item);
		        }
		        return null;
	        }

	        protected override UITableViewCell GetOrCreateCellFor(UITableView tableView, NSIndexPath indexPath, object item)
	        {
		        if (item is ProtocolDropdown protocolDropdown)
		        {
			        // Uses the storyboard prototype identifier; if the dequeued cell is not a
			        // GenericCell, no cell is returned.
			        var cell = tableView.DequeueReusableCell("Generic Cell") as GenericCell;
			        if (cell == null)
				        return null;

			        if (protocolDropdown.SelectedProtocol == null)
			        {
				        cell.NameLabel.Text = "Custom";
			        }
			        else
			        {
				        // For example, a protocol named "Standard" shows as "Standard Protocol".
				        cell.NameLabel.Text = protocolDropdown.SelectedProtocol.Name + " Protocol";
			        }

			        return cell;
                }

		        if (item is RegulationMeasure measure)
		        {
			        var cell = tableView.DequeueReusableCell("Toggle Cell") as ToggleCell;
			        if (cell == null)
				        return null;

					cell.NameLabel.Text = measure.Name;
					cell.SwitchField.On = measure.IsSelected;
			        // Storing the id in Tag lets OnRowToggledEvent know which measure changed
			        // without keeping any other mapping.
			        cell.SwitchField.Tag = measure.RegulationMeasureId;
					cell.AttachToggleEvent(ViewController.OnRowToggledEvent);

					return cell;
		        }

		        return null;
	        }

	        public override nint NumberOfSections(UITableView tableView)
	        {
		        return 2;
	        }

	        public override nint RowsInSection(UITableView tableview, nint section)
	        {
		        if (ItemsSource == null)
			        return 0;

		        switch (section)
		        {
			        case 0:
				        return 1;
			        case 1:
				        // Only measures are counted; the dropdown always takes the single row of
				        // section 0.
				        return ItemsSource.OfType<RegulationMeasure>().Count();
			        default:
				        return 0;
		        }
	        }

	        public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
	        {
		        // Only the protocol row, a GenericCell, reacts to taps; toggle rows are ignored
		        // here.
		        if (!(TableView.CellAt(indexPath) is GenericCell cell))
			        return;

				ViewController.OnProtocolRowSelected(cell);
	        }

	        public override string TitleForHeader(UITableView tableView, nint section)
	        {
		        // Headers match the two sections from NumberOfSections; any other section gets an
		        // empty title.
		        switch (section)
                {
                    case 0:
				        return "Select Pre-Defined Protocol:";
			        case 1:
				        return "Customize Individual Testing Measures:";
			        default:
				        return "";
		        }
	        }
        }
    }
}
