/*
 * Lists the organizations stored in Realm as JSON for a selection view and switches the app to the
 * one the user picks. ReloadData counts profiles and groups for each organization, sorts the rows
 * by name and puts a "Return to Login" row first. SelectOrganization either logs out to the login
 * screen, or sets the current organization, publishes OrganizationChangedMessage and opens the
 * main tabs. The main tabs open behind a loading popup while the first sync is incomplete. When
 * exactly one organization exists, ViewAppearing selects it with no user input.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Realms;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Utils;
using Ixvabex.Mobile.Core.Utils.MessengerModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixvabex.Mobile.Core.Sports.ViewModels
{
    public class OrganizationsViewModel : AbstractOrganizationsViewModel
    {
        public List<Organization> RealmOrganizations { get; set; }

        private IList<Organization> _displayOrganizations;
        public IList<Organization> DisplayOrganizations
        {
            get => _displayOrganizations;
            private set => SetProperty(ref _displayOrganizations, value);
        }


        public string Title { get; } = "Organizations";

        public IMvxAsyncCommand<int> ShowGroupsCommand { get; }

        public bool IsRootView = true;
        /// <summary>
        /// This is the id of the extra logout row. SelectOrganization treats it as a request to log
        /// out instead of as an organization.
        /// </summary>
        public const int ReturnToLoginRowId = -1;


        private MvxMessengerHub MessengerHub { get; set; }



        public OrganizationsViewModel()
        {
            // The view runs this command with the id of the tapped row, including
            // ReturnToLoginRowId.
            ShowGroupsCommand = new MvxAsyncCommand<int>(SelectOrganization);

            MessengerHub = Mvx.IoCProvider.Resolve<MvxMessengerHub>();
        }

        /// <summary>
        /// Loads the organizations before the view first appears, so ViewAppearing can check how
        /// many there are.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            var realm = await App.GetRealmInstanceAsync();
            RealmOrganizations = realm.All<Organization>().ToList();

            ReloadData();
        }

        /// <summary>
        /// Rebuilds the list on each appearance, so the counts reflect changes made since the last
        /// visit.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();

            ReloadData();
        }

        public void ReloadData()
        {
            var organizationSummaries = new List<OrganizationModelForList>();

            Realm realm = App.GetRealmInstance();

            RealmOrganizations = realm.All<Organization>().ToList();

            foreach (var realmOrganization in RealmOrganizations)
            {
                // ToList runs before Where, so each organization's filter goes in memory over
                // every stored profile and group.
                var profiles = realm.All<Profile>().ToList().Where(x => x.OrganizationId == realmOrganization.Id);
                var groupsCount = realm.All<Group>().ToList().Where(x => x.OrganizationId == realmOrganization.Id);

                organizationSummaries.Add(new OrganizationModelForList
                {
                    OrganizationId = realmOrganization.Id,
                    OrganizationName = realmOrganization.Name,
                    ProfileCount = profiles.Count(),
                    GroupCount = groupsCount.Count()
                });
            }

            // Sorting happens before the logout row is inserted, so that row always stays at index
            // 0. For example, organizations "B" with 3 profiles and "A" with none give the rows:
            // Return to Login, A (0), B (3).
            organizationSummaries = organizationSummaries.OrderBy(x => x.OrganizationName).ToList();

            // Allow the user to return to the login page.
            organizationSummaries.Insert(0, new OrganizationModelForList()
            {
                OrganizationId = ReturnToLoginRowId,
                OrganizationName = "Return to Login",
            });


            var organizationsModel = new OrganizationsListModel()
            {
                Organizations = organizationSummaries
            };
            Json = JsonConvert.SerializeObject(organizationsModel);
        }

        public async Task SelectOrganization(int orgId)
        {
            // Logs out first, then makes the login screen the new root and clears the navigation
            // stack.
            if (orgId == ReturnToLoginRowId)
            {
                await App.LogOutAsync();
                await Navigation.Navigate<LoginViewModel>(new MvxBundle(new Dictionary<string, string> { { "TransitionModeKey", "TransitionModeSetRootViewController" }, { "NavigationModeKey", "NavigationModeClearStack" } }));
            }
            else
            {
                // The current organization is set before the message is published, so receivers
                // read the new id.
                App.CurrentOrgId = orgId;

                App.UpdateAppCenterProperties();

                MessengerHub.Publish(new OrganizationChangedMessage(this));

                // Until the first sync completes, a full-screen modal loading popup is shown, set
                // to close 10 seconds from now. Its OkayAction is what opens the main tabs.
                if (!App.IsFirstSyncComplete)
                {
                    var loadingScreen = new StaticPopupViewModel
                    {
                        PageType = StaticPopupViewModel.InitialLoadingScreen(),
                        HideNavigation = true,
                        AutoCloseUtcTime = DateTime.UtcNow.AddSeconds(10)
                    };
                    loadingScreen.OkayAction = async () =>
                    {
                        var goToMainTabParams = new MvxBundle(new Dictionary<string, string> { { "TransitionModeKey", "TransitionModeSetRootViewControllerNoNavigation" }, { "NavigationModeKey", "NavigationModeClearStack" } });
                        await Navigation.Navigate<MainTabViewModel>(goToMainTabParams);
                    };
                    var loadingScreenParams = new MvxBundle(new Dictionary<string, string> { { "TransitionModeKey", "TransitionModeModalAppearAnimatedOverFullscreen" } });
                    await Navigation.Navigate(loadingScreen, loadingScreenParams);
                }
                else
                {
                    await Navigation.Navigate<MainTabViewModel>(new MvxBundle(new Dictionary<string, string> { { "TransitionModeKey", "TransitionModeSetRootViewControllerNoNavigation" }, { "NavigationModeKey", "NavigationModeClearStack" } }));
                }
            }
        }

        /// <summary>
        /// Runs on every appearance and uses the list that Initialize loaded. With zero
        /// organizations, or more than one, the list stays on screen for the user to choose.
        /// </summary>
        public override async void ViewAppearing()
        {
            base.ViewAppearing();

            if (RealmOrganizations != null && RealmOrganizations.Any())
            {
                if (RealmOrganizations?.Count == 1)
                {
                    await SelectOrganization(RealmOrganizations.First().Id);
                }
            }
        }


    }

    public class OrganizationsListModel
    {
        public List<OrganizationModelForList> Organizations { get; set; }
    }
}
