/*
 * Base view model for a screen about one profile, keyed by the ProfileId passed to Prepare.
 * Initialize and ViewAppearing load that profile from a realm instance and fill Title, Profiles
 * and ProfileTests. ViewAppearing also rebuilds Json through the subclass's UpdateJson. While the
 * view is visible, a messenger subscription reruns UpdateTests and UpdateJson on each sync
 * message, and AdjustBaselineStartDate does the same after its background update. The other
 * members show dialogs or navigate to profile editing, code builder, event builder and baseline
 * screens, while subclasses supply the actions sheet, test detail navigation and JSON building.
 */
using Acr.UserDialogs;
using AutoMapper;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Realms;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.ViewModels.Base;
using Ixvabex.Mobile.Core.Utils.MessengerModels;
using Ixvabex.Mobile.Core.Utils.Result;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Common.Libraries.WebViews;
using Newtonsoft.Json;
using Xamarin.Essentials;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Profile = Ixvabex.Mobile.Core.Entities.Profile;

namespace Ixvabex.Mobile.Core.ViewModels.Abstract
{
    public abstract class AbstractProfileViewModel : BaseViewModel<ProfileViewModelParameters>
    {
        public ProfileViewModelParameters Parameter { get; set; }
        /// <summary>
        /// Reads through Parameter, so it can only be used after Prepare has run; MvvmCross calls
        /// Prepare before Initialize.
        /// </summary>
        protected int ProfileId => Parameter.ProfileId;
        /// <summary>
        /// Holds a detached copy after Initialize but the live realm object after ViewAppearing,
        /// which is why BeginTestingProcess checks IsValid before using it.
        /// </summary>
        protected Profile Profile { get; set; }
        public WebProfileDetail WebProfile { get; set; }
        public const string ActionTitle = "What would you like to do?";

        public IMvxAsyncCommand TakeBaselineSessionCommand { get; }

        protected ObservableCollection<Profile> Profiles { get; set; }
        protected ObservableCollection<ProfileTest> _profileTests;

        public ObservableCollection<ProfileTest> ProfileTests

        {
            get => _profileTests;

            set => SetProperty(ref _profileTests, value);
        }

        private string _json;
        public string Json
        {
            get => _json;
            set => SetProperty(ref _json, value);
        }

        bool _successfulBaselineUpdate;
        public bool SuccessfulBaselineUpdate
        {
            get => _successfulBaselineUpdate;
            set
            {
                SetProperty(ref _successfulBaselineUpdate, value);
                RaisePropertyChanged(nameof(SuccessfulBaselineUpdate));
            }
        }

        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                SetProperty(ref _title, value);
                RaisePropertyChanged(nameof(Title));
            }
        }

        public bool EnableNewTestViewVisualizations { get; set; } = true;

        public ProtocolService protocolService { get; }

        /// <summary>
        /// EnableNewTestViewVisualizations starts true from its initializer but is set here from
        /// the current organization: only an explicit true gives true, while a missing App, a
        /// missing organization or a false flag gives false.
        /// </summary>
        public AbstractProfileViewModel()
        {
            BeginTestingProcessCommand = new MvxCommand(BeginTestingProcess);
            ShowActionsCommand = new MvxCommand(ShowActions);
            ShowProfileTestCommand = new MvxAsyncCommand<ProfileTest>(ShowProfileTest);
            TakeBaselineSessionCommand = new MvxAsyncCommand(TakeBaselineSessionAsync);
            protocolService = Mvx.IoCProvider.Resolve<ProtocolService>();
            if(App?.GetCurrentOrganization()?.EnableNewTestViewVisualizations == true)
            {
                EnableNewTestViewVisualizations = true;
            }
            else
            {
                EnableNewTestViewVisualizations = false;
            }
        }

        private async Task TakeBaselineSessionAsync()
        {
            await Navigation.Navigate<BaselineCodeViewModel>();
        }

        public override void Prepare(ProfileViewModelParameters parameter) => Parameter = parameter;

        public override Task Initialize()
        {
            Realms.Realm realm = App.GetRealmInstance();
            // Keeps only the regulation measures of the current organization, materialized into a
            // list so it no longer follows later realm changes.
            Measures = realm.All<RegulationMeasure>().Where(x => x.OrganizationId == App.CurrentOrgId)
                .ToList();
            IQueryable<Profile> Profile_View = realm.All<Profile>().Where(i => i.Id == ProfileId);
            Profiles = new ObservableCollection<Profile>(Profile_View);
            Profile tempProfile = Profile_View.FirstOrDefault();
            // The profile is kept as a detached copy, while Profiles still wraps the live query
            // results.
            Profile = tempProfile.CloneToNonRealmObject();
            Title = tempProfile?.LastName;
            // Starts empty here; tests are filled later by ViewAppearing and by sync messages.
            ProfileTests = new ObservableCollection<ProfileTest>();
            return base.Initialize();
        }
        /// <summary>
        /// Shared refresh used by the sync subscription and by AdjustBaselineStartDate; tests are
        /// reloaded first, then the JSON is rebuilt.
        /// </summary>
        void UpdateTestsAndJson()
        {
            UpdateTests();
            UpdateJson();
        }

        public async Task<string> GetPdfPassword()
        {
            var pdfPasswordPromptMessage = "Please enter a password for your PDF. Leave blank if you prefer no password.";
            var pdfPasswordPromptResult = await Dialogs.PromptAsync(pdfPasswordPromptMessage, title: "Enter PDF Password", okText: "Continue", placeholder: "Password", inputType: InputType.Password);
            return pdfPasswordPromptResult.Value;
        }

        /// <summary>
        /// Realm instances are tied to the thread that opened them, so a caller can pass its own;
        /// otherwise one is taken from App. The whole collection is replaced, so bound views get
        /// one ProfileTests change rather than item changes.
        /// </summary>
        public void UpdateTests(Realms.Realm realm = null)
        {
            if(realm == null)
            {
                realm = App.GetRealmInstance();
            }
            Realms.IRealmCollection<ProfileTest> list = App.ListProfileTests(ProfileId, realm);

            ProfileTests =  new ObservableCollection<ProfileTest>(list);
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // Reloads the profile on every appearance, this time storing the live realm object
            // instead of a copy, so the screen reflects the current stored data.
            Realms.Realm realm = App.GetRealmInstance();
            IQueryable<Profile> Profile_View = realm.All<Profile>().Where(i => i.Id == ProfileId);
            Profiles = new ObservableCollection<Profile>(Profile_View);
            Profile tempProfile = Profile_View.FirstOrDefault();
            Profile = tempProfile;
            Title = tempProfile?.LastName;
            // Cleared first, then replaced by UpdateTests with the current list of tests for the
            // profile.
            ProfileTests = new ObservableCollection<ProfileTest>();
            UpdateTests();
            UpdateJson();
            try
            {
                // Restores the brightness saved in App.ExistingBrightness; a failure here is only
                // logged, so the screen still appears.
                if (App.ExistingBrightness != null)
                {
                    DeviceManager.SetBrightness((float)App.ExistingBrightness);
                }
            }
            catch (Exception ex)
            {
                Log.Debug("Error thrown that we SWALLOW! StackTrace: " + ex.StackTrace);
            }
            // Clears any pending deep link target, so reaching this screen consumes it.
            App.DeepLinkGoToProfileUniqueId = null;
        }

        private MvxSubscriptionToken _syncSubscriptionToken;
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // The handler runs on the UI thread, so UpdateTests and UpdateJson use a realm
            // instance of that thread. Each appearance takes a new token; it is disposed
            // in ViewDisappeared and ViewDestroy.
            _syncSubscriptionToken = MessengerHub.SubscribeOnMainThread<SyncMessage>((message) => UpdateTestsAndJson());
        }

        protected void BeginTestingProcess()
        {
            Profile profile;
            // A deleted profile or one whose realm is closed reports IsValid false; it is then
            // reloaded by ProfileId from a new realm instance. In both branches ProtocolService
            // receives a detached copy rather than the live object.
            if (Profile.IsValid)
            {
                profile = Profile.CloneToNonRealmObject();
            } else {
                Realms.Realm realm = App.GetRealmInstance();
                IQueryable<Profile> Profile_View = realm.All<Profile>().Where(i => i.Id == ProfileId);
                Profiles = new ObservableCollection<Profile>(Profile_View);
                Profile tempProfile = Profile_View.FirstOrDefault();
                Profile = tempProfile;
                profile = Profile.CloneToNonRealmObject();
            }
            
            protocolService.BeginTestingProcess(profile, Dialogs);
        }

        protected async Task ShowEditProfileAsync()
        {
            // Without internet access an alert is shown and no navigation happens; if showing the
            // alert throws, the exception is logged and the method still ends.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                try
                {
                    Dialogs.Alert("You are not connected to the Internet. Please try again.", "Error");
                    return;
                }
                catch (Exception ex)
                {
                    DebugHelper.DebugException(ex);
                    return;
                }
            }

            NewManageProfileViewModelParameters manageParams = new NewManageProfileViewModelParameters() { ProfileId = ProfileId, IsNewProfile = false };

            // The bundle passes a transition mode under TransitionModeKey for the platform
            // presenter to read when showing the edit screen.
            await Navigation.Navigate<AbstractNewManageProfileViewModel, NewManageProfileViewModelParameters>(manageParams, new MvxBundle(new Dictionary<string, string>() { { "TransitionModeKey", "TransitionModeModalAppearAnimatedOverFullscreen" } }));
        }

        protected async Task ShowAdjustCalculations()
        {
            // Shows guidance only; nothing is changed here.
            Dialogs.Alert("Please hold and move the Baseline Start Date slider on the Profile History tab.");
        }

        protected async Task ShowEditAtHomeTests()
        {
            // IsGroupCode false asks the code builder for a code for this single profile.
            var parameters = new CodeBuilderViewModelParameters
            {
                IsGroupCode = false,
                ProfileId = ProfileId
            };
            await Navigation.Navigate<AbstractCodeBuilderViewModel, CodeBuilderViewModelParameters>(parameters, new MvxBundle(new Dictionary<string, string>() { { "TransitionModeKey", "TransitionModeAppearAnimated" } }));
        }

        protected async Task ShowEventBuilder()
        {
            var testAndCodeBuilderService = Mvx.IoCProvider.Resolve<TestAndCodeBuilderService>();
            // The builder is set up for this profile, and any CurrentEvent it holds is cleared
            // next, so the event builder opens with no event selected.
            testAndCodeBuilderService.InitializeCurrentTestBuilder(ProfileId);
            if(testAndCodeBuilderService?.CurrentTestAndCodeBuilder?.CurrentEvent != null)
                testAndCodeBuilderService.CurrentTestAndCodeBuilder.CurrentEvent = null;
            await Navigation.Navigate<EventBuilderViewModel, EventBuilderParameters>(new EventBuilderParameters
                    {
                        IsEventBuilderOnly = true,
                        ProfileId = ProfileId
                    }, 
                        new MvxBundle(new Dictionary<string, string>() { { "TransitionModeKey", "TransitionModeAppearAnimated" } }));
        }

        protected void ShowProfileId()
        {
            Realms.Realm realm = App.GetRealmInstance();
            // Looks the profile up again instead of using Profile; when none matches ProfileId, no
            // alert appears.
            Profile profile = realm.All<Profile>().FirstOrDefault(i => i.Id == ProfileId);
            if (profile != null)
                Dialogs.Alert($"The Profile ID for {profile.FirstName} {profile.LastName} is {profile.Id}", "Profile ID", "OK");
        }

        public async Task AdjustBaselineStartDate(DateTime startDate)
        {
            try
            {
                // The update runs on the thread pool and is not awaited, so this method returns
                // before it finishes; callers learn the outcome through SuccessfulBaselineUpdate.
                Task.Run(async () =>
                {
                    Result result;
                    // The sync blocker covers only the update call and is disposed before the UI
                    // refresh is queued.
                    using (App.CreateSyncBlocker())
                    {
                        result = await App.UpdateBaselineStartDateAsync(ProfileId, startDate);
                    }
                    // UpdateTestsAndJson is queued to the main thread because the bound
                    // collections and their realm instance belong to it; it runs whether or not
                    // the update succeeded.
                    MainThread.BeginInvokeOnMainThread(UpdateTestsAndJson);
                    if(result.IsSuccess)
                    {
                        SuccessfulBaselineUpdate = true;
                    } else {
                        SuccessfulBaselineUpdate = false;
                    }
                });
            }
            catch(Exception exc)
            {
                SuccessfulBaselineUpdate = false;
            }
        }

        /// <summary>
        /// The default arguments allow a call with no arguments, as in UpdateTestsAndJson and
        /// ViewAppearing.
        /// </summary>
        protected abstract void UpdateJson(object sender = null, EventArgs eventArgs = null);
        protected abstract void ShowActions();
        protected abstract Task ShowProfileTest(ProfileTest profileTest);

        public IMvxCommand BeginTestingProcessCommand { get; }
        public IMvxCommand ShowActionsCommand { get; }
        public IMvxAsyncCommand<ProfileTest> ShowProfileTestCommand { get; }
        public List<RegulationMeasure> Measures { get; set; }
        public string DownloadPdfCommand = "DownloadPdfCommand";

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            try
            {
                _syncSubscriptionToken?.Dispose();
            }
            catch (Exception ex)
            {

            }
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            try
            {
                // The null-conditional covers a view that is destroyed without ever having
                // appeared.
                _syncSubscriptionToken?.Dispose();
            }
            catch (Exception ex)
            {

            }
            base.ViewDestroy(viewFinishing);
        }
    }

    /// <summary>
    /// Passed to Prepare; ProfileId drives the profile lookups and the parameters sent to the other
    /// screens.
    /// </summary>
    public class ProfileViewModelParameters
    {
        public int ProfileId { get; set; }
        public bool IsOrgConnect { get; set; }
    }
}
