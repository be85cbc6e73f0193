/*
 * Lists the current organization's groups, led by a synthetic "All Profiles" entry, and routes the
 * user from there to a group's profiles, to a new-profile form, or back to the organization list.
 * When the view appears and the account has agreed to terms, RefreshData runs on a background
 * task. It waits for the first sync, counts the organization's Realm profiles and merges in the
 * groups from App. It then publishes the sorted Groups list and a JSON copy of it. Patient
 * accounts that have a current organization and profile skip the list and open that organization's
 * profiles directly.
 */
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Realms;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Utils.MessengerModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.Core.Sports.ViewModels
{
    public class GroupsViewModel : AbstractGroupsViewModel
    {
        /// <summary>
        /// Backing field for Groups; the setter goes through SetProperty so bindings are notified
        /// each time RefreshData publishes a new list.
        /// </summary>
        private IList<NonRealmGroupModel> _groups;

        public string Title { get; } = "Groups";

        public IMvxAsyncCommand ShowActionsCommand { get; }

        public IList<NonRealmGroupModel> Groups
        {
            get => _groups;
            private set => SetProperty(ref _groups, value, nameof(Groups));
        }

        public IMvxAsyncCommand<NonRealmGroupModel> ShowProfilesCommand { get; }

        public MvxAsyncCommand BackToOrganizationsCommand { get; }

        public GroupsViewModel()
        {
            ShowProfilesCommand = new MvxAsyncCommand<NonRealmGroupModel>(ShowProfiles);
            BackToOrganizationsCommand = new MvxAsyncCommand(BackToOrganizations);
            ShowActionsCommand = new MvxAsyncCommand(ShowActions);
        }

        public async override Task Initialize()
        {
            await base.Initialize();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            var account = App.GetCurrentAccount();
            if (account != null && account.HasAgreedToTerms)
            {
                // RefreshData blocks on the first sync itself, so it is started on a worker task
                // instead of holding up the appearing view.
                Task.Run(async () =>
                {
                    RefreshData();
                });

                IsFirstSyncComplete = App.IsFirstSyncComplete;
            }
        }

        public async override void ViewAppeared()
        {
            base.ViewAppeared();

            var realm = App.GetRealmInstance();
            var currentProfile = App.GetCurrentAccountProfile(realm);

            if (App?.GetCurrentOrganization() != null && currentProfile != null && App.AccountTypeId == (int)Ixvabex.Common.Libraries.Enums.AccountType.Patient)
            {
                // Id -1 matches the "All Profiles" entry built in RefreshData, so the profiles
                // screen opens for the whole current organization.
                await ShowProfiles(new NonRealmGroupModel
                {
                    Id = -1,
                    OrganizationId = App.GetCurrentOrganization().Id
                });
            }

            IsFirstSyncComplete = App.IsFirstSyncComplete;
        }

        public override void ViewCreated()
        {
            base.ViewCreated();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);
        }

        protected async Task ShowAddProfile()
        {
            // Adding a profile needs a connection; without Internet access an alert is shown and
            // no navigation happens.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // A failure while showing the alert is only logged through DebugHelper, so the
                // method still returns quietly.
                try
                {
                    Dialogs.Alert("You are not connected to the Internet. Please try again.", "Error", null);
                }
                catch (Exception e1) { DebugHelper.DebugException(e1); }

                return;
            }

            // Falls back to false when there is no current organization.
            bool isOrgAccountCreation = App.GetCurrentOrganization()?.EnablePatientAccountCreation ?? false;


            // ProfileId 0 with IsNewProfile true requests a blank profile form, and the bundle
            // asks for a modal full-screen transition.
            await Navigation.Navigate<AbstractNewManageProfileViewModel, NewManageProfileViewModelParameters>(new NewManageProfileViewModelParameters { ProfileId = 0, IsNewProfile = true, IsAccountCreationEnabled = isOrgAccountCreation },
                new MvxBundle(new Dictionary<string, string>() { { "TransitionModeKey", "TransitionModeModalAppearAnimatedOverFullscreen" } }));
        }

        public async Task ShowActions()
        {
            // The sheet offers a single action, "Add Profile", plus Cancel; ActionSheet displays
            // it without waiting for the user's choice.
            var config = new ActionSheetConfig()
                .SetTitle("Group Actions")
                .Add("Add Profile", async () =>
                {
                    await ShowAddProfile();
                });


            config = config.SetCancel("Cancel");

            Dialogs.ActionSheet(config);
        }

        public async Task ShowProfiles(NonRealmGroupModel nonRealmGroup)
        {
            await Navigation.Navigate<ProfilesViewModel, ProfilesListParameters>(new ProfilesListParameters()
            {
                IsShownForCodeCreation = false,
                NonRealmGroupModel = nonRealmGroup
            });
        }

        private async Task BackToOrganizations()
        {
            // Clearing the organization id first makes any later RefreshData on this view model
            // return before building groups.
            App.CurrentOrgId = null;
            await Navigation.Navigate<OrganizationsViewModel>();
        }


        protected async override void RefreshData(SyncMessage message = null)
        {
            // Polls every 500 ms until App reports the first sync as done, so the Realm query
            // below runs only after it.
            while (!App.IsFirstSyncComplete)
            {
                await Task.Delay(500);
            }

            IsFirstSyncComplete = App.IsFirstSyncComplete;
            var realm = App.GetRealmInstance();

            var orgId = App.CurrentOrgId ?? App.CurrentOrgId;
            // With no organization selected there is nothing to list, and Groups keeps its
            // previous value.
            if (orgId == null) { return; }

            var groupModels = new List<NonRealmGroupModel>();

            var allProfiles = realm.All<Profile>().Where(x => x.OrganizationId == orgId);

            // Position -1 places this entry ahead of any group with a higher Position, and its
            // count is every Realm profile in the organization.
            groupModels.Add(new NonRealmGroupModel
            {
                Id = -1,
                Name = "All Profiles",
                Position = -1,
                OrganizationId = orgId.Value,
                ProfileCount = allProfiles.Count()
            });

            groupModels.AddRange(await App.GetNonRealmAllGroups());

            // Sorts by Position and breaks ties by Name; for example, groups "B" and "A" that both
            // have Position 0 come out as A then B.
            Groups = groupModels.OrderBy(i => i.Position).ThenBy(i => i.Name).ToList();

            // Wraps the list in an anonymous object, so the JSON has the shape {"Groups":[...]}.
            Json = JsonConvert.SerializeObject(new
            {
                Groups
            });
        }      
    }
}
