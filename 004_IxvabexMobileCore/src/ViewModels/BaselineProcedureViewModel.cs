/*
 * Runs a baseline or screening session. It builds a step list from the session's test blueprint
 * and serializes it to Json for a web-based view, then launches each test by modal navigation.
 * When the session ends, it navigates according to deep links and login state. Prepare supplies
 * the blueprint and first-test flag, and Initialize rejects legacy session types and builds the
 * steps. ShowNextExpedited checks the required app version, then opens the next measure.
 * ViewAppearing marks the step for App.CompletedTests as done when a test returns. State is shared
 * through App.CurrentBaselineSession, App.CurrentTest and App.CompletedTests. HandleSessionEnding
 * runs at most once per instance because of IsClosing.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Realms;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.Core.ViewModels.Base;
using Ixvabex.Mobile.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using BaselineSessionTypes = Ixvabex.Mobile.Core.Entities.BaselineSessionTypes;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class BaselineProcedureViewModel : BaseViewModel<BaselineProcedureParameters>
    {
        public IMvxAsyncCommand DismissCommand { get; }

        public IMvxAsyncCommand ShowNextCommand { get; }

        public IMvxAsyncCommand HardwareVerificationCommand { get; }

        public string Title { get; } = "";

        /// <summary>
        /// ES and FR language codes get translated labels; any other code, or a null App, gets
        /// English.
        /// </summary>
        public string CancelButtonLabel
        {
            get
            {
                if (App?.CurrentLanguageCode == "ES")
                    return "Cancelar";

                if (App?.CurrentLanguageCode == "FR")
                    return "Annuler";

                return "Cancel";
            }
        }

        /// <summary>
        /// Starts true but Prepare overwrites it, so a null parameter leaves it false.
        /// </summary>
        private bool IsFirstEverTest { get; set; } = true;

        private bool IncludePractice { get; set; }

        private int SavedTestsRequired { get; set; }

        /// <summary>
        /// Practice adds one to the saved count; for example, 3 saved tests with practice gives 4.
        /// </summary>
        private int TotalTestsRequired => SavedTestsRequired + (IncludePractice ? 1 : 0);

        private string _json;
        public string Json
        {
            get => _json;
            set => SetProperty(ref _json, value);
        }

        private BaselineSessionTypes _sessionType { get; set; }

        private readonly ProtocolService protocolService;

        public List<BaselineStepWebModel> TestSteps { get; set; }

        public ExpSessionProfileTestBlueprint ExpeditedTestBlueprint { get; set; }

        /// <summary>
        /// Ensures the first-test popup is pushed only once per instance, even if ViewCreated runs
        /// again.
        /// </summary>
        private bool hasShownPopup { get; set; } = false;

        /// <summary>
        /// Set by HandleSessionEnding so repeated end requests, such as cancel pressed twice,
        /// return early.
        /// </summary>
        private bool IsClosing { get; set; } = false;

        public BaselineProcedureViewModel()
        {
            protocolService = Mvx.IoCProvider.Resolve<ProtocolService>();

            DismissCommand = new MvxAsyncCommand(CancelAsync);
            ShowNextCommand = new MvxAsyncCommand(ShowNextExpedited);
            HardwareVerificationCommand = new MvxAsyncCommand(PerformHardwareVerificationAsync);
        }

        public override void Prepare(BaselineProcedureParameters parameter)
        {
            // A null parameter gives a null blueprint, which InitializeExpedited then builds from
            // the current session.
            IsFirstEverTest = parameter?.IsFirstEverTest ?? false;
            ExpeditedTestBlueprint = parameter?.SessionBlueprint;
        }

        public override async Task Initialize()
        {
            _sessionType = (BaselineSessionTypes)App.CurrentBaselineSession.BaselineSessionTypeId.Value;

            // Legacy session types get an alert and a close, skipping step building and
            // base.Initialize.
            if (_sessionType == BaselineSessionTypes.OldSymptomSession ||
                _sessionType == BaselineSessionTypes.OldSymptomSessionNewProfile ||
                _sessionType == BaselineSessionTypes.OldMassBaselineSession)
            {
                await Dialogs.AlertAsync(
                    "This code is no longer supported. Please contact your system admin to create a new code.",
                    null,
                    null);
                await Navigation.Close(this);
                return;
            }

            InitializeExpedited();

            await base.Initialize();
        }

        private void InitializeExpedited()
        {
            // Reset completed tests count since we are starting fresh
            App.CompletedTests = 0;
            App.CurrentTest = null;

            // Set steps
            TestSteps = new List<BaselineStepWebModel>();

            // If we don't have a blueprint here, build one from the session here
            if (ExpeditedTestBlueprint == null)
            {
                ExpeditedTestBlueprint = protocolService.BuildTestBlueprint(App.CurrentBaselineSession);
            }

            // Each measure repeater yields one step, and a null MeasureEntity gets the
            // symptom-recording defaults; 3 repeaters give StepIds 1, 2 and 3 and
            // SavedTestsRequired 3.
            IEnumerable<RegulationMeasure> measures = ExpeditedTestBlueprint
                .MeasureRepeaters
                .Select(x => x.MeasureEntity);

            int count = 0;

            foreach (RegulationMeasure item in measures)
            {
                count += 1;

                TestSteps.Add(new BaselineStepWebModel()
                {
                    StepId = count,
                    Title = item?.Name ?? "Save Symptoms",
                    Description = item?.Description ?? "Record symptoms for your healthcare provider."
                });
            }

            SavedTestsRequired = count;

            // CurrentTest was cleared above, so HasUnsyncedTests returns true and
            // IsApiSyncComplete is false in this first model.
            BaselineProcedureWebModel webModel = new BaselineProcedureWebModel()
            {
                IsEvent = App.CurrentBaselineSession?.IsNonBaseline ?? false,
                Steps = TestSteps,
                IsApiSyncComplete = IsSyncComplete(),
            };

            Json = JsonConvert.SerializeObject(webModel);

            return;
        }

        public override void ViewCreated()
        {
            // Popup before the first ever test
            if (AppEnvironment.IsImpairment && IsFirstEverTest && !hasShownPopup)
            {
                // Set before navigating so a second ViewCreated does not push the popup again.
                hasShownPopup = true;

                // Push a full screen view with the popup
                StaticPopupViewModel vm = new StaticPopupViewModel()
                {
                    PageType = StaticPopupViewModel.BeforeFirstBaselineSession(),
                    HideNavigation = true,
                    ShouldCloseAfterOkayActionIos = true
                };

                // Not awaited, because ViewCreated is synchronous; the popup is shown modally over
                // the full screen.
                Navigation.Navigate(vm, new MvxBundle(new Dictionary<string, string>()
                {
                    { "TransitionModeKey", "TransitionModeModalAppearOverFullscreen" }
                }));
            }

            base.ViewCreated();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing(); 

            // Skips the refresh only when the first-test popup is still pending; otherwise the
            // step list may be updated from App.CompletedTests.
            if (AppEnvironment.IsImpairment && IsFirstEverTest && !hasShownPopup)
            {
                // Do nothing
            }
            else
            {
                // CompletedTests acts as a 1-based count, so index 2 ticks TestSteps[1], the
                // second step; with no test run (CurrentTest null or index 0) the steps stay
                // unchecked.
                int index = App.CompletedTests;

                if (App.CurrentTest == null || index == 0)
                {
                    return;
                }

                // Check this one off in the list
                BaselineStepWebModel currentItem = TestSteps[index - 1];
                currentItem.IsStepComplete = true;

                // At least one test has been performed
                if (index > 0)
                {
                    // Reaching here means at least one test finished, so later popup checks treat
                    // the user as past the first test.
                    IsFirstEverTest = false;
                }

                // Create the JSON
                BaselineProcedureWebModel webModel = new BaselineProcedureWebModel()
                {
                    IsEvent = App.CurrentBaselineSession?.IsNonBaseline ?? false,
                    Steps = TestSteps,
                    IsApiSyncComplete = IsSyncComplete(),
                };

                // Re-serializing raises Json's change so the web view redraws ticks and the sync
                // flag.
                Json = JsonConvert.SerializeObject(webModel);
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Stop the timeout timer
            App.StopTimeoutTimer();

            if (App.GetCurrentAccount() == null)
            {
                // A sync is started only when no account is signed in.
                App.StartSync();
            }

            // Not awaited, so the view finishes appearing without waiting on the camera permission
            // prompt.
            App.GetCameraPermissions().ConfigureAwait(false);
        }

        private async Task CancelAsync()
        {
            string testNomenclature = "Assessment";
            // Only a blueprint whose IsAssessment is explicitly false is called a Screening; a
            // null blueprint stays an Assessment.
            if (ExpeditedTestBlueprint?.IsAssessment == false)
                testNomenclature = "Screening";

            string title = "Cancel " + testNomenclature;
            string message = "Are you sure you want to cancel your " + testNomenclature + "?";

            bool cancelSession = await Dialogs.ConfirmAsync(message, title, okText: "Yes", cancelText: "No");

            if (cancelSession == false)
            {
                // Raising Json without changing it makes the web view reload its status after the
                // user declines.
                await RaisePropertyChanged(nameof(Json)); // Recycle so the status refreshes
                return;
            }

            await HandleSessionEnding();
        }

        /// <summary>
        /// Show the next test in the expedited sequence.
        /// </summary>
        private async Task ShowNextExpedited()
        {
            Version currentAppVersion = new Version(DeviceManager.AppVersion);

            // Gathers the distinct test type IDs across every measure of every repeater so the app
            // version check covers the whole protocol.
            IEnumerable<Tests> testTypes = ExpeditedTestBlueprint.MeasureRepeaters.SelectMany(x => x.Measures.SelectMany(y => y.TestResults.Select(z => (Tests)z.TestType.TestId))).Distinct();
            Version requiredVersion = App.GetRequiredAppVersion(testTypes);

            // The protocol selected is not supported by the current version of the app.
            if (requiredVersion > currentAppVersion)
            {
                string storeName = DeviceInfo.Platform == DevicePlatform.Android ? "Google Play Store" : "App Store";
                string unsupportedTestMessage = AppEnvironment.IsImpairment
                    ? $"The employee protocol you have selected is not supported for the version of Ready Check App. Please go to the {storeName} and update to version {requiredVersion} or higher."
                    : $"The baseline assessment protocol you have selected is not supported for the version of Ixvabex App. Please go to the {storeName} and update to version {requiredVersion} or higher.";

                await Dialogs.AlertAsync(unsupportedTestMessage, "Update Required", null);
                return;
            }

            // Once the blueprint reports all testing done, the next action ends the session
            // instead of launching a test.
            if (ExpeditedTestBlueprint.IsTestingComplete())
            {
                await HandleSessionEnding();
                return;
            }

            // Set number is 1 when nothing is completed and equals CompletedTests otherwise; 0
            // gives 1, 1 gives 1 and 3 gives 3.
            int cuedStroopNumber = 1;

            if (App.CompletedTests != 0)
            {
                cuedStroopNumber = App.CompletedTests;
            }

            App.CurrentTestIncludeInspectionPractice = false;
            // Since we're starting a new sequence of tests, then the cued count for the tests should be reset based on completed tests.
            App.CurrentCuedStroopSetNumber = cuedStroopNumber;
            // Set before navigating so ViewAppearing sees a non-null CurrentTest when the test
            // returns.
            App.CurrentTest = ExpeditedTestBlueprint.TestData;


            IMeasureBlueprint currentCollection = ExpeditedTestBlueprint.GetNextMeasureBlueprint();

            // The flag is true only for the first test of the session; only the first view model
            // of the list is opened here.
            List<BaseChainableViewModel> viewModels = protocolService.MeasureCollectionToViewModels(currentCollection, App.CompletedTests == 0);
            await NavigateToTest(viewModels.First());
        }

        private async Task NavigateToTest(BaseChainableViewModel viewModel)
        {
            await Navigation.Navigate(viewModel, new MvxBundle(new Dictionary<string, string>()
            {
                {"TransitionModeKey", "TransitionModeModalAppearAnimatedOverFullscreen"}
            }));
        }

        /// <summary>
        /// Ends the session once and returns the user to the right place: closing, a deep-link
        /// callback, terms, or login.
        /// </summary>
        public async Task HandleSessionEnding()
        {
            // Invalid request
            if (IsClosing)
            {
                return;
            }

            IsClosing = true;

            // Without a session there is nothing to return to, so the user is logged out and this
            // view closed.
            if (App.CurrentBaselineSession == null)
            {
                await App.LogOutAsync();
                await Navigation.Close(this);
                return;
            }

            // Profile, account profile and the synthetic-ID check are read before the session is
            // cleared, because the branches below need them.
            Profile profile = App.CurrentBaselineSession.Profile;
            AccountProfile accountProfile = App.GetCurrentAccountProfile();
            bool isFakeBaselineSession = (App.CurrentBaselineSession.Id == 0);

            // Sythentic baselines sessions for testing have an ID of 0
            App.CurrentBaselineSession = null;
            App.CurrentTest = null;

            // With a return URL, iOS closes this view before opening the callback and other
            // platforms open it first; both clear the deep-link fields so a later session does not
            // reuse them.
            if (String.IsNullOrEmpty(App.DeepLinkReturnUrl) == false)
            {
                // Now that we have tabs, deeplinks behave strangely on iOS. Workaround: Return to the screen before launching the deeplink
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    await Navigation.Close(this);

                    string callbackUrl = App.DeepLinkReturnUrl;
                    App.DeepLinkReturnUrl = null;
                    App.DeepLinkUrl = null;
                    Hud.GoToApp(callbackUrl, Dialogs);
                }
                else
                {
                    string callbackUrl = App.DeepLinkReturnUrl;
                    App.DeepLinkReturnUrl = null;
                    App.DeepLinkUrl = null;

                    Hud.GoToApp(callbackUrl, Dialogs);
                    await Navigation.Close(this);
                }
            }
            else
            {
                // Handle closing if we didn't launch from a deep-link
                try
                {
                    App.CurrentBaselineSession = null;
                    App.CurrentTest = null;

                    // Return to dashboard if we're logged in and completed a baseline / post-duty test
                    if (accountProfile != null || App.IsInSharedDeviceMode || isFakeBaselineSession)
                    {
                        await Navigation.Close(this);
                    }
                    else if (string.IsNullOrEmpty(profile.AccountEmail) == false && string.IsNullOrEmpty(profile.AccountPassword) == false)
                    {
                        Utils.Result.Result<Account> authAccount = await App.AuthenticateAsync(profile.AccountEmail, profile.AccountPassword);

                        if (authAccount.IsFailure || authAccount.Value == null || authAccount.Value.OperationSuccessful == false)
                        {
                            // Authentication failed, log out and reset to login view
                            await App.LogOutAsync();
                            await Navigation.Navigate<LoginViewModel>(new MvxBundle(new Dictionary<string, string>()
                            {
                                { "TransitionModeKey", "TransitionModeSetRootViewController" },
                                { "NavigationModeKey", "NavigationModeClearStack" }
                            }));
                        }
                        else
                        {
                            // Return to terms screen, with accounts theoretically not yet loaded so it will always go to the terms screen
                            await Navigation.Navigate<TermsViewModel>(new MvxBundle(new Dictionary<string, string>()
                            {
                                { "TransitionModeKey", "TransitionModeAppear" }
                            }));
                        }
                    }
                    else
                    {
                        // We don't have an email address saved

                        // Log out
                        await App.LogOutAsync();
                        await Navigation.Close(this);
                    }
                }
                catch (Exception)
                {
                    // Something weird happened, go to the login screen.
                    await Navigation.Navigate<LoginViewModel>(new MvxBundle(new Dictionary<string, string>()
                    {
                        { "TransitionModeKey", "TransitionModeSetRootViewController" },
                        { "NavigationModeKey", "NavigationModeClearStack" }
                    }));
                }
            }
        }

        /// <summary>
        /// Runs two syncs in sequence, then rebuilds Json so IsApiSyncComplete reflects what was
        /// uploaded.
        /// </summary>
        public async Task RetryTestUpload()
        {
            await App.PerformSyncAsync(false);
            await App.PerformSyncAsync(false);

            BaselineProcedureWebModel webModel = new BaselineProcedureWebModel()
            {
                IsEvent = App.CurrentBaselineSession?.IsNonBaseline ?? false,
                Steps = TestSteps,
                IsApiSyncComplete = IsSyncComplete(),
            };

            Json = JsonConvert.SerializeObject(webModel);
            return;
        }

        private bool IsSyncComplete()
        {
            // True only when the blueprint reports testing complete and nothing for the profile
            // awaits upload; a null blueprint gives false.
            return (ExpeditedTestBlueprint?.IsTestingComplete() ?? false)
                && !HasUnsyncedTests();
        }

        private bool HasUnsyncedTests()
        {
            // Scans every stored ProfileTest for the current test's profile; a test counts as
            // unsynced if it needs sync for any reason other than SafetyCoachEvent, or if any of
            // its results needs sync.
            if (App.CurrentTest != null)
            {
                Realm realm = App.GetRealmInstance();

                IQueryable<ProfileTest> tests = realm.All<ProfileTest>()
                    .Where(x => x.ProfileId == App.CurrentTest.ProfileId);

                foreach (ProfileTest item in tests)
                {
                    if (item != null)
                    {
                        if (item.NeedsSync == true && item.UpSyncReasons.Any(x => x != "SafetyCoachEvent"))
                        {
                            return true;
                        }

                        // The last test may have been uploadedd before attachments finish.
                        // Until those event details and attachments POST endpoints return "204 no content", don't return that the session is complete.
                        if (item.Results?.Any(x => x.NeedsSync == true) == true)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            else
            {
                // Haven't start testing yet, technically considers unsynced
                return true;
            }
        }

        private async Task PerformHardwareVerificationAsync()
        {
            await Navigation.Navigate<HardwareVerificationViewModel>();
        }
    }

    /// <summary>
    /// Navigation parameter read by Prepare.
    /// </summary>
    public class BaselineProcedureParameters
    {
        public bool IsFirstEverTest { get; set; }

        public ExpSessionProfileTestBlueprint SessionBlueprint { get; set; }
    }

    /// <summary>
    /// Serialized by Json.NET into the Json property that the web view reads.
    /// </summary>
    public class BaselineProcedureWebModel
    {
        public bool IsEvent { get; set; }

        public List<BaselineStepWebModel> Steps { get; set; }

        public bool IsApiSyncComplete { get; set; }
    }

    public class BaselineStepWebModel
    {
        /// <summary>
        /// 1-based position matching the order of the blueprint's measure repeaters.
        /// </summary>
        public int StepId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public bool IsStepComplete { get; set; }
    }
}
