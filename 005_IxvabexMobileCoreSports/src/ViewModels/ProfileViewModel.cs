/*
 * Drives a profile screen whose content a web view renders from the Json string. UpdateJsonAsync
 * builds the web profile, adds unexpired session codes for patient accounts, serializes both and
 * raises a change for Json. ShowActions builds an action sheet whose entries depend on the current
 * account, the organization and any open event. Those entries call the navigation, event, sync and
 * report methods below. EndEvent, SyncTests and the flagged-test dialogs each rebuild the JSON
 * after changing data. ExportTestPdf downloads a test report into the downloads folder and hands
 * the saved path to the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Realms;
using Ixvabex.Common.Libraries.WebViews;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Sports.Services;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.Core.Utils;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.Core.Sports.ViewModels
{
    /// <summary>
    /// Within this class WebProfile is assigned only in UpdateJsonAsync. Members that read it can
    /// see null until that has run with a profile the builder could build.
    /// </summary>
    public class ProfileViewModel : AbstractProfileViewModel
    {
        /// <summary>
        /// The accounts linked to this profile, as the profile page lists them.
        /// </summary>
        public string AccountProfilesJson => JsonConvert.SerializeObject(App.GetRealmInstance().All<AccountProfile>().Where(x => x.ProfileId == ProfileId).ToList()
            .Select(x => new { x.Id, x.AccountId, x.ProfileId, x.Account?.Email }));

        private bool _hasMultipleDemandTypes;
        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool HasMultipleDemandTypes
        {
            get => _hasMultipleDemandTypes;
            set
            {
                _hasMultipleDemandTypes = value;
                RaisePropertyChanged(nameof(HasMultipleDemandTypes));
            }
        }
        
        public IMvxCommand ShowFlaggedTestDialogCommand { get; }

        /// <summary>
        /// Casts the base App service, so reading it throws InvalidCastException when App is not a
        /// SportsAppService.
        /// </summary>
        public SportsAppService SportsApp => (SportsAppService)App;

        public bool IsCreatingRemoteTestingCode { get; set; }

        /// <summary>
        /// True only when the most recent entry in ProfileTests is an event; a null or empty list
        /// gives false.
        /// </summary>
        public bool InOpenEvent => ProfileTests?.LastOrDefault()?.IsEvent == true;
        /// <summary>
        /// Uses the device's local date at the moment of reading, formatted day/month/year, and not
        /// any stored event start.
        /// </summary>
        public string OpenEventDisplay => $"Event Open - {DateTime.Now.Date:dd/MM/yyyy}";

        public ProfileViewModel()
        {
            ShowFlaggedTestDialogCommand = new MvxCommand(ShowFlaggedTestDialog);
        }

        // The base calls UpdateJson without waiting; the awaiting callers here use UpdateJsonAsync.
        protected override void UpdateJson(object sender = null, EventArgs eventArgs = null) => _ = UpdateJsonAsync();

        /// <summary>
        /// Returns early without touching Json when the builder yields no web profile, so the page
        /// keeps its last JSON. Otherwise new JSON is always produced. Its code list is empty for
        /// non-patient accounts and when the session request fails or throws.
        /// </summary>
        private async Task UpdateJsonAsync()
        {
            var webProfileBuilder = WebProfileFactory.GetWebProfileBuilder(ProfileId);
            WebProfile = webProfileBuilder.BuildWebProfileDetail();
            if (WebProfile == null)
            {
                return;
            }
            
            var apiService = new ApiService();
            var codes = new List<SessionModel>();
            
            if (App.GetCurrentAccount().IsPatient()) // prevent this API call for organization accounts

            {
                try
                {
                    // Any exception from this request or from the mapping below is caught and
                    // written to the console. Since codes is filled only as the last step, it then
                    // stays empty.
                    var sessions = await apiService.RetrieveAllSessionsForProfileAsync(ProfileId.ToString());
                    var allSessions = new List<BaselineSession>();

                    if (!sessions.IsFailure)
                    {
                        allSessions.AddRange(sessions.Value);

                        // Protocols and organizations are loaded into lists once, so each
                        // session's lookups below run in memory and don't query Realm per session.
                        var realm = App.GetRealmInstance();
                        var organizationProtocols = realm.All<OrganizationProtocol>().ToList();
                        var organizations = realm.All<Organization>().ToList();
                        // Sessions whose EndsOn is not after the current UTC time are dropped, and
                        // the rest are ordered by descending Id. For example, Ids 5, 9 and 7 with
                        // 7 expired give 9 then 5.
                        var sessionModels = allSessions
                            .Where(x => x.EndsOn > DateTimeOffset.UtcNow)
                            .OrderByDescending(x => x.Id)
                            .ToList().Select(x =>
                            {
                                var sessionModel = x.ToSessionModel();
                                
                                // A session whose ProtocolId matches no local protocol keeps
                                // whatever items and name ToSessionModel set.
                                var protocol = organizationProtocols.FirstOrDefault(y => y.OrganizationProtocolId == x.ProtocolId);
                                if (protocol != null)
                                {
                                    sessionModel.ProtocolItems = protocol.Items.Select(y => y.ToOrganizationProtocolItemModel()).ToList();
                                    sessionModel.ProtocolName = protocol.Name;
                                }

                                var organization = organizations.FirstOrDefault(y => y.Id == x.OrganizationId);
                                if (organization != null)
                                {
                                    sessionModel.OrganizationName = organization.Name;
                                }

                                return sessionModel;
                            }).ToList();

                       
                       codes.AddRange(sessionModels);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }                
            }      
            
            // Serialized as one object, so the page receives the profile detail, the codes and the
            // optimized-sync flag together.
            var profileCodes = new ProfileVueViewModel
            {
                WebProfileDetail = WebProfile,
                ProfileCodes = codes,
                IsOptimizedSyncEnabled = App.GetCurrentAccount().IsOptimizedSyncEnabled
            };

            Json = JsonConvert.SerializeObject(profileCodes);
            RaisePropertyChanged(nameof(Json));
        }

        protected override void ShowActions()
        {
            var actionSheetConfig = new ActionSheetConfig().SetTitle("What would you like to do?");

            // Account type 4 gets a sheet with only Cancel. Patients get Edit and Share. Other
            // accounts get options gated by org-connect mode, the safety coach flag and the
            // current organization's settings.
            if (App.GetCurrentAccount().AccountTypeId != 4)
            {
                if (App.GetCurrentAccount().IsPatient())
                {
                    actionSheetConfig = actionSheetConfig.Add("Edit Profile", async () => await ShowEditProfileAsync(), null);
                    actionSheetConfig = actionSheetConfig.Add("Share Profile", async () => await GoToShareProfile(), null);
                }
                else
                {
                    // A missing current organization counts as sharing disabled.
                    var isIxvabexVisaEnabled = App.GetCurrentOrganization()?.IsIxvabexVisaEnabled ?? false;

                    // Edit, the optional Share and Download Report are all hidden in org-connect
                    // mode or when the app is in safety coach mode.
                    if (Parameter.IsOrgConnect == false && App.IsSafetyCoach == false)
                    {
                        actionSheetConfig = actionSheetConfig.Add("Edit Profile", async () => await ShowEditProfileAsync(), null);

                        if (isIxvabexVisaEnabled)
                        {
                            actionSheetConfig = actionSheetConfig.Add("Share Profile", async () => await GoToShareProfile(), null);
                        }

                        // Download Report calls no method; it raises a property change for
                        // DownloadPdfCommand and leaves the response to whatever observes it.
                        actionSheetConfig = actionSheetConfig.Add("Download Report", async () => RaisePropertyChanged(nameof(DownloadPdfCommand)), null);
                    }

                    // As above, a missing current organization counts as at-home testing
                    // disabled.
                    if ((App.GetCurrentOrganization()?.IsAtHomeTestingEnabled ?? false) && !App.IsSafetyCoach)
                    {
                        actionSheetConfig = actionSheetConfig.Add("Assign Test (Create Code)", async () => await ShowEditAtHomeTests(), null);
                    }

                    // Only one of Create Event and End Event is offered, depending on whether the
                    // profile has a current event.
                    if (App.GetCurrentEvent(ProfileId) == null)
                    {
                        actionSheetConfig = actionSheetConfig.Add("Create Event", async () => await ShowEventBuilder(), null);
                    }
                    else
                    {
                        actionSheetConfig = actionSheetConfig.Add("End Event", async () => await EndEvent(), null);
                    }
                    
                    // Sync Tests appears only for accounts with optimized sync, the same flag
                    // UpdateJsonAsync sends to the page.
                    if (App.GetCurrentAccount().IsOptimizedSyncEnabled)
                    {
                        actionSheetConfig = actionSheetConfig.Add("Sync Tests", async () => await SyncTests(), null);
                    }
                }
            }

            actionSheetConfig = actionSheetConfig.SetCancel("Cancel", null);

            Dialogs.ActionSheet(actionSheetConfig);
        }

        /// <summary>
        /// Does nothing if the profile has no current event or the user answers No.
        /// </summary>
        public async Task EndEvent()
        {
            if (App.GetCurrentEvent(ProfileId) != null)
            {
                var result = await Dialogs.ConfirmAsync($"Do you want to end this profile’s open event?", "End Event?",
                    "Yes",
                    "No");
                if (result)
                {
                    using (var realm = App.GetRealmInstance())
                    using (App.CreateSyncBlocker())
                    {
                        // The event is read again through the realm opened here, so the write
                        // edits an object from that instance. If the event is gone by now, nothing
                        // is written but the JSON is still rebuilt.
                        var newRealmProfileEvent = App.GetCurrentEvent(ProfileId, realm);

                        if (newRealmProfileEvent != null)
                        {
                            realm.Write(() =>
                            {
                                newRealmProfileEvent.EndedOn = DateTimeOffset.UtcNow;
                                newRealmProfileEvent.NeedsSync = true;
                            });
                        }
                    }
                    // Runs after the realm and the sync blocker are disposed, so the rebuilt page
                    // reads the committed end time.
                    await UpdateJsonAsync();
                }
            }

        }
        
        /// <summary>
        /// Shows a loading indicator around the single-profile fetch. On failure it alerts the
        /// error and keeps the current JSON; on success it rebuilds the JSON. The indicator is
        /// hidden after either branch.
        /// </summary>
        public async Task SyncTests()
        {
            var syncService = Mvx.IoCProvider.Resolve<SyncService>();

            ShowLoading("Loading...");
            var r = await syncService.ReceiveSingleProfileTestChangesAsync(ProfileId);
            if (r.IsFailure)
            {
                Dialogs.Alert(r.ErrorMessage);
            }
            else
            {
                await UpdateJsonAsync();
            }
            HideLoading();
        }

        protected override async Task ShowProfileTest(ProfileTest profileTest)
        {
            // Opens the test by its ClientId, with the same animated transition the other pushes
            // here use.
            await Navigation.Navigate<AbstractProfileTestViewModel,
                ProfileTestViewModelParameters>(
                new ProfileTestViewModelParameters
                {
                    ProfileId = ProfileId, ProfileTestClientId = profileTest.ClientId
                },
                presentationBundle: new MvxBundle(new Dictionary<string, string>
                {
                    {"TransitionModeKey", "TransitionModeAppearAnimated" }
                }));
        }
        

        public async Task GoToEvent(int eventId)
        {
            // The event is looked up in the local Realm by Id. When it is absent, the user is told
            // to log out and back in and no navigation happens. The parameters carry the copy from
            // CloneToNonRealmObject rather than the Realm-managed object.
            var profileEvent =
                App.GetRealmInstance().All<ProfileEvent>().FirstOrDefault(x => x.Id == eventId);

            if (profileEvent == null)
            {
                Dialogs.Alert("Oops! This event doesn't appear to be synced. Please log out and back in.");
                return;
            }

            await Navigation.Navigate<EventManagerViewModel, EventManagerParameters>(
                new EventManagerParameters
                {
                    ProfileId = ProfileId, ProfileEvent = profileEvent.CloneToNonRealmObject()
                },
                presentationBundle: new MvxBundle(new Dictionary<string, string>
                {
                    {"TransitionModeKey", "TransitionModeAppearAnimated" }
                }));
        }

        public async Task GoToShareProfile()
        {
            // Opens the share screen for this profile as a modal popover.
            await Navigation.Navigate<ShareProfileViewModel, ShareProfileViewModelParameters>(
                new ShareProfileViewModelParameters
                {
                    ProfileId = ProfileId
                },
                presentationBundle: new MvxBundle(new Dictionary<string, string>
                {
                    {"TransitionModeKey", "TransitionModeModalAppearAnimatedPopover" }
                }));
        }

        public async Task GoToEnterCode()
        {
            // Navigates to the same share screen, with the same parameters and popover transition
            // as GoToShareProfile.
            await Navigation.Navigate<ShareProfileViewModel, ShareProfileViewModelParameters>(
                new ShareProfileViewModelParameters
                {
                    ProfileId = ProfileId
                },
                presentationBundle: new MvxBundle(new Dictionary<string, string>
                {
                    {"TransitionModeKey", "TransitionModeModalAppearAnimatedPopover" }
                }));
        }
        
        public async Task TakeCodeTest(string code)
        {
            // Starts the code-based procedure for this profile. A failure shows the returned
            // message in a Warning alert, or a generic retry message when that is null. Success
            // shows nothing here.
            var result = await App.BeginBaselineProcedure(code, true, ProfileId);

            if (result.IsFailure)
            {
                await Mvx.IoCProvider.Resolve<IUserDialogs>().AlertAsync(
                    result.ErrorMessage ?? "Oops! That code didn't work.\nPlease try again.", "Warning");
            }
        }
        
        public override async void ViewAppeared()
        {
            base.ViewAppeared();
        }
        
        /// <summary>
        /// Starts from 565, adds 36 when an event has started and subtracts 132 when no test has
        /// graphable data. For example, an open event with no graphable data gives 565 + 36 - 132 =
        /// 469. Without a web profile the base 565 is returned.
        /// </summary>
        public int GetNewWebViewHeight()
        {
            if (WebProfile == null)
            {
                return 565;
            }
            var heightOfWebView = 565;

            if (WebProfile.EventStartedOn != null)
            {
                heightOfWebView += 36;
            }

            if (!WebProfile.HasTestsWithGraphableData)
            {
                heightOfWebView -= 132;
            }

            return heightOfWebView;
        }

        /// <summary>
        /// if profile test id is -1, then navigate user to demand status covid screen
        /// otherwise nav used to specific test
        /// </summary>
        /// <param name="profileTestId"></param>
        /// <returns></returns>
        public async Task ShowProfileTest(int profileTestId)
        {
            var realm = App.GetRealmInstance();
            
            var allProfileTests = App.ListProfileTests(ProfileId, realm);

            string mProfileTestClientId;

            // -1 maps to the fixed client id "covid". Any other id not found among this profile's
            // tests leaves the client id null, and navigation still happens with it.
            if (profileTestId == -1)
            {
                mProfileTestClientId = "covid";
            }
            else
            {
                mProfileTestClientId = allProfileTests.FirstOrDefault(x => x.Id == profileTestId)?.ClientId;
            }

            await Navigation.Navigate<AbstractProfileTestViewModel,
                ProfileTestViewModelParameters>(
                new ProfileTestViewModelParameters
                {
                    ProfileId = ProfileId, ProfileTestClientId = mProfileTestClientId
                },
                presentationBundle: new MvxBundle(new Dictionary<string, string>
                {
                    {"TransitionModeKey", "TransitionModeAppearAnimated" }
                }));
        }

        /// <summary>
        /// Show Flagged Test dialog based on color of demand status
        /// </summary>
        private void ShowFlaggedTestDialog()
        {
            //red or yellow demand status
            if (WebProfile != null &&(WebProfile.CovidDemandStatusImageId == 2 ||
                                      WebProfile.CovidDemandStatusImageId == 1))
            {
                // Image ids 1 and 2 open the flagged-test dialog and 3 opens the scheduled-test
                // dialog, each with a callback that rebuilds the JSON. Any other id, or no web
                // profile, shows nothing.
                SportsApp.PopupFlaggedTestDialog(Profile, Dialogs, async () => { await UpdateJsonAsync(); });
                return;
            }
            //scheduled test
            if (WebProfile != null && WebProfile.CovidDemandStatusImageId == 3)
            {
                SportsApp.PopupScheduledTestDialog(Profile, Dialogs, async () => { await UpdateJsonAsync(); });
            }
        }
        
        public void ExportTestPdf(DownloadPdfReportRequest request, Action<string> downloadSuccessAction)
        {
            // Requires internet access. Without it an alert is shown, with any failure to show it
            // only logged, and the method returns before the loading indicator appears. The
            // outcome is reported through downloadSuccessAction with the saved path, not through a
            // return value.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                try
                {
                    Dialogs.Alert("You are not connected to the Internet. Please try again.", "Error");
                }
                catch (Exception ex)
                {
                    DebugHelper.DebugException(ex);
                }
                return;
            }

            ShowLoading("Generating...");

            // The activity is logged before the test lookup, so a request for an unknown test is
            // still logged.
            App.TryAddAccountActivityLog(ProfileId, AccountActivityType.DownloadPdfReport,
                new {SelectedTestId = request.SelectedTestId});

            var apiAuthenticationService = Mvx.IoCProvider.Resolve<ApiAuthenticationService>();
            var client = new System.Net.WebClient();
            var downloadsFolder = DeviceManager.DownloadsFolder;

            var profileTest = App.GetRealmInstance().All<ProfileTest>().FirstOrDefault(x => x.Id == request.SelectedTestId);

            // An unknown test id ends the export silently after hiding the loading indicator.
            if (profileTest == null)
            {
                HideLoading();
                return;
            }

            var tempDateFileName = "";

            if (profileTest.CompletedOn != null)
            {
                // Without a completion date the name has an empty date part, e.g. Ixvabex_42_.pdf;
                // with one, e.g. Ixvabex_42_2021-03-05--14-30.pdf.
                tempDateFileName = profileTest.CompletedOn.Value.DateTime.ToString("yyyy-MM-dd--HH-mm");
            }

            var fileName = $"Ixvabex_{WebProfile.Profile.Id}_{tempDateFileName}.pdf";

            var filePath = Path.Combine(downloadsFolder, fileName);

            // Runs when the asynchronous download finishes. An error shows a generic alert,
            // success passes the local path to the callback, and the loading indicator is hidden
            // in both cases.
            client.DownloadFileCompleted += (s, e) =>
            {
                if (e.Error != null)
                {
                    Dialogs.Alert("An unexpected error occurred. Please try again. If the issue persists, please contact Ixvabex support.");
                }
                else
                {
                    downloadSuccessAction.Invoke(filePath);
                }
                HideLoading();
            };

            // A JWT, when present, is sent as a Bearer token and takes precedence. Otherwise the
            // stored value is sent as Basic, and with neither no Authorization header is added.
            if (!string.IsNullOrEmpty(apiAuthenticationService.JwtToken))
            {
                client.Headers.Add(System.Net.HttpRequestHeader.Authorization,
                    $"Bearer {apiAuthenticationService.JwtToken}");
            }
            else if (!string.IsNullOrEmpty(apiAuthenticationService.AuthHeaderValue))
            {
                client.Headers.Add(System.Net.HttpRequestHeader.Authorization,
                    "Basic " + apiAuthenticationService.AuthHeaderValue);
            }

            var url =
                new Uri(AppEnvironment.ApiBaseUrl +
                        $"/profiles/{WebProfile.Profile.Id}/test/{request.SelectedTestId}/GetProfileTestPdfFromPortal");
                        
            client.QueryString.Add("password", request.Password);
            // Included test ids are sent comma-separated; for example, 12, 15 and 20 become
            // "12,15,20".
            client.QueryString.Add("includedTestIds", string.Join(",", request.IncludedTestIds));
            client.QueryString.Add("timezone", request.Timezone);
            // Returns at once; the file is written to filePath in the background and the handler
            // above reports the outcome.
            client.DownloadFileAsync(url, filePath);
        }
    }
}
