/*
 * Builds the "All Profiles" list from Realm and marks each profile with test status flags and its
 * latest test date. It also publishes a flattened copy of the list and a JSON string of it.
 * UpdateInfo runs only after the first sync. For patient accounts it also fetches each profile's
 * sessions through ApiService, and for other account types it calls AddDemandInfo to add reminder,
 * open-event and latest-test data. Selecting a profile leads to ShowProfileNew. In shared-device
 * mode that method makes the user confirm the profile's birth date before it logs the activity and
 * navigates to the profile.
 */
using Acr.UserDialogs;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Realms;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Utils.Result;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace Ixvabex.Mobile.Core.Sports.ViewModels
{
    public class IndividualProfilesListViewModel : AbstractIndividualProfilesListViewModel
    {
        public override async void ViewAppearing()
        {
            base.ViewAppearing();
            if (App.IsFirstSyncComplete)
            {
                UpdateInfo(null, null);
            }
            else
            {
                // Before the first sync the JSON is emptied, so no earlier list stays on screen.
                Json = "";
                RaisePropertyChanged(Json);
            }
        }

        public override void ViewCreated()
        {
            base.ViewCreated();
            if (App.IsFirstSyncComplete)
            {
                UpdateInfo(null, null);
            }
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);
        }

        protected override async Task UpdateInfo(object sender = null, NotifyCollectionChangedEventArgs e = null)
        {
            var realm = App.GetRealmInstance();
            // Starts from every Profile in the Realm, with no organization filter.
            IEnumerable<Profile> profiles = realm.All<Profile>();
            Title = "All Profiles";

            var sessions = new List<BaselineSession>();

            var account = App.GetCurrentAccount();
            bool isPatient = account.IsPatient();
            // Sessions are fetched only for patient accounts, one request per profile. An
            // exception stops the remaining fetches but keeps the sessions already collected.
            if (isPatient)
            {
                try
                {
                    var service = new ApiService();
                    foreach (var profile in profiles)
                    {
                        Result<List<BaselineSession>> session = await service.RetrieveAllSessionsForProfileAsync(profile.Id.ToString());
                        sessions.AddRange(session.Value);
                    }
                }
                catch (Exception ex) { }
            }

            if (!string.IsNullOrEmpty(FilterText))
            {
                // For example, FilterText "12" becomes "*12*", which matches a profile whose first
                // name, last name or Id text contains "12", such as Id 3124.
                var filterText = "*" + FilterText + "*";
                profiles = profiles.Where(i => i.FirstName.Like(filterText, false) || i.LastName.Like(filterText, false) || i.Id.ToString().Like(filterText, false));
            }

            var profileTests = realm.All<ProfileTest>();

            // Select is lazy, so the cell models are created only when the list is enumerated
            // further down.
            var list = profiles.Select(x =>
            {
                DateTime? latestTestDate = null;

                var testsForUser = profileTests.Where(y => y.ProfileId == x.Id);

                if (testsForUser.Any())
                {
                    // The newest test by CompletedOn supplies the date; LastTestDate stays null
                    // when the profile has no tests or the newest test has no CompletedOn.
                    var latestTest = testsForUser.OrderByDescending(y => y.CompletedOn).FirstOrDefault();

                    latestTestDate = latestTest?.CompletedOn?.DateTime;
                }

                return new ProfileCellModel
                {
                    Profile = x,
                    LastTestDate = latestTestDate
                };

            });


            // Only non-patient account types get demand flags, open events and dictionary-based
            // test dates. AddDemandInfo also turns the sequence into a list, while patient lists
            // keep the default flags.
            if (App.AccountTypeId != (int)Ixvabex.Common.Libraries.Enums.AccountType.Patient)
            {
                list = AddDemandInfo(list, true, true);
            }

            // Ordering by the negated flag puts true first. A profile with a failed test comes
            // before one with only a passed test, and profiles with equal flags are ordered by
            // last name, then first name.
            list = list.OrderBy(i => !i.HasFailedTest)
                                .ThenBy(i => !i.HasMissedTest)
                                .ThenBy(i => !i.HasScheduledTest)
                                .ThenBy(i => !i.HasPassedTest)
                                .ThenBy(i => i.Profile.LastName)
                                .ThenBy(i => i.Profile.FirstName);

            Profiles = list.ToList();

            
            // HasOpenAssignedCode is true when any fetched session for the profile ends after the
            // current UTC time. Because sessions is empty for non-patient accounts, it is false
            // for all of them.
            VueProfiles = Profiles.Select(x => new ProfileListWithStatusModel
            {
                Id = x.Profile.Id,
                Name = x.Profile.Name,
                BirthDate = x.Profile.BirthDate,

                HasScheduledTest = x.HasScheduledTest,
                HasMissedTest = x.HasMissedTest,
                HasFailedTest = x.HasFailedTest,
                HasPassedTest = x.HasPassedTest,
                FlagImageName = x.FlagImageName,
                LastTestDate = x.LastTestDate,
                LastScreeningText = x.LastScreeningText,
                HasOpenEvent = x.HasOpenEvent,
                HasOpenAssignedCode = sessions.Any(y => y.ProfileId == x.Profile.Id && y.EndsOn > DateTime.UtcNow)
            }).ToList();


            // The JSON combines the flattened profiles with two App flags, one of them renamed
            // InSharedDeviceMode.
            Json = JsonConvert.SerializeObject(new
            {
                Profiles = VueProfiles,
                App.IsSingleProfileUser,
                InSharedDeviceMode = App.IsInSharedDeviceMode
            });
        }

        public override Task HandleProfileSelected(ProfileListModel profile)
        {
            return ShowProfileNew(profile);
        }

        public override async Task ShowProfileNew(ProfileListModel profile)
        {
            if (profile == null) { return; }

            // Each exit below, apart from a thrown exception, hides this loading indicator before
            // returning or navigating.
            ShowLoading("Processing...");

            // if not personal use, then verify DOB
            if (App.IsInSharedDeviceMode)
            {
                // Prompt for DOB
                var date = await Dialogs.DatePromptAsync(new DatePromptConfig()
                {
                    Title = "Enter birth date",
                    OkText = "Confirm Birthdate",
                    CancelText = "Cancel",
                    MinimumDate = new DateTime(DateTime.UtcNow.Year, 1, 1).AddYears(-100).AddDays(1),
                    MaximumDate = new DateTime(DateTime.UtcNow.Year, 1, 1).AddYears(-14).AddDays(1),
                    SelectedDate = new DateTime(DateTime.UtcNow.Year, 1, 1).AddYears(-25).AddDays(1),
                    UnspecifiedDateTimeKindReplacement = DateTimeKind.Utc,
                    AndroidStyleId = (int)DialogStyle.Spinner,
                    iOSPickerStyle = iOSPickerStyle.Auto
                });
                    
                // For current year Y, the picker spans 2 January of Y-100 to 2 January of Y-14 and
                // starts at 2 January of Y-25. Year, month and day are each compared to the stored
                // birth date, so a profile with no BirthDate never passes.
                if (!date.Ok || date.SelectedDate.Year != profile.BirthDate?.Year || date.SelectedDate.Month != profile.BirthDate?.Month
                    || date.SelectedDate.Day != profile.BirthDate?.Day)
                {
                    this.HideLoading();

                    // Cancelling the picker returns silently; only a wrongly entered date shows
                    // the confirmation.
                    if (!date.Ok) { return; }

                    await Dialogs.ConfirmAsync(new ConfirmConfig()
                        .SetTitle("Incorrect Birth Date")
                        .SetMessage("Incorrect Birth Date")
                        .SetCancelText("Cancel")
                        .SetOkText("Ok"));
                    return;
                }
            }

            // Logged only after the birth date check has passed or was not required.
            App.TryAddAccountActivityLog(profile.Id, AccountActivityType.BaselinesTabClicked, null);

            var accountViewModel = new ProfileViewModelParameters { ProfileId = profile.Id, IsOrgConnect = false };

            this.HideLoading();
            await Navigation.Navigate<ProfileViewModel, ProfileViewModelParameters>(accountViewModel);
        }

        protected override IEnumerable<ProfileCellModel> AddDemandInfo(IEnumerable<ProfileCellModel> profiles, bool includeEvents = true, bool includeLastTest = true)
        {
            // Each dictionary is keyed by profile id and read once, before the loop runs over the
            // profiles.
            var demandsDictionary = App.GetLatestDemandDictionary(DemandType.Reminder);          
            var openEventsDictionary = App.GetOpenEventDictionary();
            var latestTestsDictionary = App.GetLatestTestDictionary();

            var result = new List<ProfileCellModel>();
            foreach (var profile in profiles)
            {
                var profileId = profile.Profile.Id;
                var profileDemands = new List<ProfileTestDemand>();

                if (demandsDictionary.ContainsKey(profileId))
                {
                    // At most one demand is added per profile, namely the latest Reminder demand.
                    profileDemands.Add(demandsDictionary[profileId]);
                }

                if (latestTestsDictionary.ContainsKey(profileId))
                {
                    // Replaces the LastTestDate computed in UpdateInfo; it becomes null if the
                    // dictionary's test has no CompletedOn.
                    profile.LastTestDate = latestTestsDictionary[profileId]?.CompletedOn?.DateTime;
                }

                profile.HasOpenEvent = openEventsDictionary.ContainsKey(profileId);

                // The demand list handed to SetDemandFlag holds either no entries or one.
                SetDemandFlag(profile, profileDemands);
                
                // The same cell objects are updated in place and collected into a new list.
                result.Add(profile);
            }
            return result;
        }

        public async override Task ShowActions()
        {
            // This sheet has a title and Cancel only, with no actions.
            var config = new ActionSheetConfig()
                .SetTitle("Group Actions");

            config = config.SetCancel("Cancel");
            Dialogs.ActionSheet(config);
        }
    }
}
