/*
 * Lets the user move a profile's test-demand snooze end date. Initialize records the load time,
 * takes the profile's stored end date or falls back to that time, and rounds it up to a quarter
 * hour. SaveAsync sends the load time and the chosen end date under a sync blocker, shows the
 * error message on failure and closes on success.
 */
using System;
using System.Threading.Tasks;
using System.Linq;

using Realms;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Ixvabex.Mobile.Core.Utils.Result;
using Ixvabex.Mobile.Core.ViewModels.Base;
using System.Collections.Generic;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class AdjustSnoozeViewModel : BaseViewModel<int>
    {
        private int ProfileId { get; set; }        
        private IRealmCollection<Entities.Profile> Profiles { get; set; }

        DateTime pageLoadDate;
        private DateTime _selectedEndDateTime;
        public DateTime SelectedEndDateTime
        {
            get { return _selectedEndDateTime; }
            set { SetProperty(ref _selectedEndDateTime, value); }
        }

        public IMvxAsyncCommand SaveCommand { get; }
        public IMvxAsyncCommand DismissCommand { get; }
		public IMvxCommand SetSelectedEndDateTimeCommand { get; }

        public String Title { get; } = "Adjust Snooze Date";

        public AdjustSnoozeViewModel()
        {
            SaveCommand = new MvxAsyncCommand(SaveAsync);
            DismissCommand = new MvxAsyncCommand(() => Navigation.Close(this));
			SetSelectedEndDateTimeCommand = new MvxCommand<DateTime>(SetSelectedEndDateTime);
        }

        public override void Prepare(int parameter) => ProfileId = parameter;

        public override Task Initialize()
        {
            // Captured once; both the future-date check and the saved start of the snooze use this
            // moment, not the time of saving.
            pageLoadDate = DateTime.Now;

            var realm = App.GetRealmInstance();
            Profiles = realm.All<Entities.Profile>().Where(i => i.Id == ProfileId).AsRealmCollection();
            var profile = Profiles.FirstOrDefault();

            var selectedEndDate = profile.TestDemandSnoozeEndDate.HasValue ? profile.TestDemandSnoozeEndDate.GetValueOrDefault().LocalDateTime : pageLoadDate;
            // Always advances to the next quarter hour, even from a boundary: 10:07 gives 10:15,
            // 10:15 gives 10:30 and 10:52 gives 11:00.
            selectedEndDate = selectedEndDate.AddMinutes(15 - selectedEndDate.Minute % 15);
            // Rebuilding the value drops seconds and smaller parts and marks it as local time.
            selectedEndDate = new DateTime(selectedEndDate.Year, selectedEndDate.Month, selectedEndDate.Day, selectedEndDate.Hour, selectedEndDate.Minute, 0, DateTimeKind.Local);
            SelectedEndDateTime = selectedEndDate;

            return base.Initialize();
        }

		private void SetSelectedEndDateTime(DateTime dateTime)
		{
			SelectedEndDateTime = dateTime;
		}

        private async Task SaveAsync() {
            // An end equal to the load time is rejected too.
            if (SelectedEndDateTime <= pageLoadDate) {
                ShowErrorAlert("End Date must be in the future.", "Error");
                return;
            }
            ShowLoading("Saving...");
            Result result;
            using (App.CreateSyncBlocker()) {
                result = await App.UpdateSnoozeDateAsync(ProfileId, pageLoadDate, SelectedEndDateTime);
                HideLoading();
            }

            if(result.IsFailure) {
                ShowErrorAlert(result.ErrorMessage, "Error");
                return;
            }

            await Navigation.Close(this);
        }
    }
}
