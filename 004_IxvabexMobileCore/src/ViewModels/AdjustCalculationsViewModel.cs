/*
 * Lets the user set or clear the baseline start date of one profile. Prepare stores the profile
 * id, Initialize loads that profile and its tests from Realm and seeds the date fields, and the
 * commands switch between a chosen date and no date. SaveAsync checks the date, sends either the
 * chosen value or null under a sync blocker, and closes the screen only when the update succeeds.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;

using Realms;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Ixvabex.Mobile.Core.Utils.Result;
using Ixvabex.Mobile.Core.Managers;
using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class AdjustCalculationsViewModel : BaseViewModel<int>
    {
        private DateTime _selectedDateTime;
        public DateTime SelectedDateTime
        {
            get { return _selectedDateTime; }
            set { SetProperty(ref _selectedDateTime, value); }
        }
        private bool _hasStartDate;
        public bool HasStartDate
        {
            get { return _hasStartDate; }
            set { SetProperty(ref _hasStartDate, value); }
        }

        private int ProfileId { get; set; }
        /// <summary>
        /// Takes the first match of the filtered live collection on every access, so it reflects
        /// the current Realm data.
        /// </summary>
        Entities.Profile Profile => Profiles.FirstOrDefault();
        private IRealmCollection<Entities.Profile> Profiles { get; set; }
        private IRealmCollection<Entities.ProfileTest> ProfileTests { get; set; }

        public List<KeyValuePair<object, string>> PickerProfileTests
        {
            get {
                // Each picker entry is keyed by the test object itself and labelled "Baseline -
                // <date>" or "Event - <date>", newest first because ProfileTests is ordered by
                // CompletedOn descending.
                return ProfileTests.Select(i => new KeyValuePair<object, string>(
                    i, (i.IsEvent ? "Event" : "Baseline") + " - " + i.DateDisplay
                    )).ToList();
            }
        }

        public IMvxAsyncCommand SaveCommand { get; }
        public IMvxAsyncCommand DismissCommand { get; }
        public IMvxCommand SelectAllCommand { get; }
		public IMvxCommand SetSelectedDateTimeCommand { get; }

		public String Title { get; } = "Adjust Calculations";

        public AdjustCalculationsViewModel()
        {
            SaveCommand = new MvxAsyncCommand(SaveAsync);
            DismissCommand = new MvxAsyncCommand(() => Navigation.Close(this));
			SelectAllCommand = new MvxCommand(SelectAll);
			SetSelectedDateTimeCommand = new MvxCommand<DateTime>(SetSelectedDateTime);
        }

        public override void Prepare(int parameter) => ProfileId = parameter;

        public override Task Initialize()
        {
            var realm = App.GetRealmInstance();
            Profiles = realm.All<Entities.Profile>().Where(i => i.Id == ProfileId).AsRealmCollection();
            ProfileTests = realm.All<Entities.ProfileTest>().Where(i => i.ProfileId == ProfileId).OrderByDescending(i => i.CompletedOn).AsRealmCollection();

            var profile = Profile;
            HasStartDate = profile.BaselineStartDate.HasValue;
            // The stored offset date is shown in local time; with no stored date the picker starts
            // at the current time while HasStartDate stays false.
            SelectedDateTime = profile.BaselineStartDate.HasValue ? profile.BaselineStartDate.GetValueOrDefault().LocalDateTime : DateTime.Now;

            return base.Initialize();
        }

        private void SelectAll(){
            // Clearing HasStartDate makes Save send null instead of a date.
            HasStartDate = false;
        }

        private void SetSelectedDateTime(DateTime dateTime) {
            HasStartDate = true;
            SelectedDateTime = dateTime;
        }

        private async Task SaveAsync() {
            // The future-date check applies only when a date is chosen; saving with no date skips
            // it.
            if(HasStartDate) {
                if (SelectedDateTime > DateTime.Now) {
                    ShowErrorAlert("Selected date must be in the past.", "Error");
                    return;
                }
            }

            ShowLoading("Saving...");
            Result result;
            using (App.CreateSyncBlocker()) {
                result = await App.UpdateBaselineStartDateAsync(ProfileId, HasStartDate ? SelectedDateTime : (DateTime?)null);
                // Called inside the using block, so it runs before the sync blocker is disposed.
                HideLoading();
            }

            // On failure the screen stays open and no alert is raised here.
            if (result.IsFailure) {
                return;
            }

            await Navigation.Close(this);
        }
    }
}
