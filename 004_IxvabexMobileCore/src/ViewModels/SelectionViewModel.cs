/*
 * Backs a full-page list picker: the constructor copies the given rows, marks the preselected ids
 * and shows every row. Each change to FilterText rebuilds DisplayedItems from AvailableItems. Both
 * lists share the same row objects, so a selection flag set through one is visible in the other.
 * In single-select mode a tap completes the selection at once; in multi-select mode taps toggle
 * rows until DoneCommand runs, and Done passes a copy of the chosen ids to SelectionComplete and
 * closes the page.
 */
using MvvmCross.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixvabex.Mobile.Core.ViewModels.Base;
using MvvmCross.ViewModels;
using System.Collections.Specialized;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class FullPageSelectViewModel : BaseViewModel
    {
        public string Title { get; set; }
        public bool IsMultiSelect { get; }
        public bool IsSearchable { get; }
        public string FilterText
        {
            get => _filterText;
            set
            {
                // Setting the filter replaces DisplayedItems; no notification is raised for
                // FilterText itself.
                _filterText = value;
                UpdateInfo();
            }
        }

        public List<SelectionRow> DisplayedItems
        {
            get
            {
                return _displayedItems;
            }
            set
            {
                _displayedItems = value;
                RaisePropertyChanged(nameof(DisplayedItems));
            }
        }

        public IMvxCommand<SelectionRow> OnSelectItemCommand { get; }
        public IMvxAsyncCommand CancelCommand { get; }
        public IMvxAsyncCommand DoneCommand { get; }

        public event EventHandler<List<int>> SelectionComplete;


        private string _filterText = string.Empty;

        private List<SelectionRow> AvailableItems { get; } = new List<SelectionRow>();

        public List<int> SelectedItems { get; set; } = new List<int>();
        private List<SelectionRow> _displayedItems = new List<SelectionRow>();

        public FullPageSelectViewModel(IEnumerable<SelectionRow> availableItems, IEnumerable<int> selectedItems, bool isMultiSelect, bool isSearchable)
        {
            IsMultiSelect = isMultiSelect;
            IsSearchable = isSearchable;

            OnSelectItemCommand = new MvxCommand<SelectionRow>(OnSelectItem);
            CancelCommand = new MvxAsyncCommand(() => Navigation.Close(this));
            DoneCommand = new MvxAsyncCommand(Done);

            // Load data
            foreach (var item in availableItems)
            {
                // Only Name and Id are copied, so the incoming rows' IsSelected is ignored and
                // selection comes from selectedItems alone.
                var newItem = new SelectionRow { Name = item.Name, Id = item.Id };
                AvailableItems.Add(newItem);
                // Added directly to the backing list, so no change notification is raised during
                // construction.
                DisplayedItems.Add(newItem);
            }

            // Load previously selected items
            foreach (var item in selectedItems)
            {
                // Every row with a matching Id is marked. The id is stored even when no row
                // matches, and a repeated id is stored twice.
                foreach (var x in AvailableItems.Where(x => x.Id == item))
                    x.IsSelected = true;
                SelectedItems.Add(item);
            }
        }

        void OnSelectItem(SelectionRow row)
        {
            if (!IsMultiSelect)
            {
                // Single-select replaces the selection with the tapped id and finishes without
                // awaiting Done.
                SelectedItems = new List<int> { row.Id };
                Done();
                return;
            }

            // The new state is the opposite of the tapped row's flag. SelectedItems changes only
            // when it disagrees with that state, which keeps an id from being added twice.
            var isSelected = !row.IsSelected;

            // Update your current storage of SelectedItems to add/remove selected item
            var isSaved = SelectedItems.Contains(row.Id);
            if (isSelected && !isSaved)
            {
                SelectedItems.Add(row.Id);
            }
            else if (!isSelected && isSaved)
            {
                SelectedItems.Remove(row.Id);
            }

            // Propagate change to the available item
            var previouslySelected = AvailableItems.FirstOrDefault(i => i.Equals(row));
            // The new flag is applied to the matching row in AvailableItems rather than set on row
            // directly.
            if (previouslySelected != null) previouslySelected.IsSelected = isSelected;


        }

        private void UpdateInfo(object sender = null, NotifyCollectionChangedEventArgs e = null)
        {
            if (!string.IsNullOrEmpty(FilterText)) // add filter
            {
                var lowercaseParam = FilterText ?? "";
                // Matches a case-insensitive substring under the current culture, so the filter
                // "an" keeps both "Banana" and "ANT".
                DisplayedItems = AvailableItems
                    .Where(i => i.Name.IndexOf(lowercaseParam, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    .ToList(); // new view

            }
            else
            {
                // An empty filter shows a new list holding all rows.
                DisplayedItems = AvailableItems.Select(x => x).ToList(); // new view
            }

        }

        private async Task Done()
        {
            // A copy, so later edits to SelectedItems do not change what subscribers received.
            var selectedItemValues = SelectedItems.ToList();
            SelectionComplete?.Invoke(this, selectedItemValues);

            await Navigation.Close(this);
        }
    }


    public class SelectionRow : MvxNotifyPropertyChanged
    {
        public string Name { get; set; }
        public int Id { get; set; }
        private bool _isSelected;

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                // SetProperty notifies listeners only when the value actually changes.
                SetProperty(ref _isSelected, value);
            }
        }
    }
}
