/*
 * Shows a profile test through a serialized JSON payload and lets the user finish or export it as
 * a PDF. Prepare stores the navigation parameters, and ViewAppeared uses them to report any
 * earlier API error and then either close or call ShowProfileTest. ShowProfileTest sets Model and
 * Json, which ExportTestPdf later reads for the file name. DoneAsync flags safety-coach event
 * tests for upload before closing.
 */
using Newtonsoft.Json;
using Realms;
using Ixvabex.Common.Libraries.WebViews;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Sports.Services;
using Ixvabex.Mobile.Core.Utils;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.Core.Sports.ViewModels
{
    public class ProfileTestViewModel : AbstractProfileTestViewModel
    {
        /// <summary>
        /// Casts App on every access, so an App that is not a SportsAppService throws
        /// InvalidCastException here.
        /// </summary>
        public SportsAppService SportsApp => (SportsAppService)App;

        /// <summary>
        /// Only copies the parameters; nothing is loaded until ViewAppeared.
        /// </summary>
        public override void Prepare(ProfileTestViewModelParameters parameter)
        {
            ProfileId = parameter.ProfileId;
            ProfileTestClientId = parameter.ProfileTestClientId;
            IsAfterTest = parameter.IsAfterTest;
            ApiErrorMessage = parameter.ApiErrorMessage;
        }

        public override async void ViewAppeared()
        {
            base.ViewAppeared();
            App.StopTimeoutTimer();
            if (!string.IsNullOrEmpty(ApiErrorMessage))
            {
                // With a signed-in account the raw API error is swapped for a retry message;
                // without one the ApiErrorMessage text is shown as is.
                if (App.GetCurrentAccount() != null)
                {
                    var message =
                        "There was an issue while saving your test. Don't worry, we'll try again shortly. You can check the sync status by clicking the More tab from the Home screen. Please make sure you are connected to the internet.";
                    await Dialogs.AlertAsync(message, "Error");
                }
                else
                {
                    await Dialogs.AlertAsync(ApiErrorMessage, "Error");
                }
            }

            // The return stops ShowProfileTest from building a payload for a view that is already
            // closing.
            if (ShouldCloseImmediately() || App.AccountTypeId == 4)
            {
                await Navigation.Close(this);
                return;
            }
            ShowProfileTest();
        }

        protected override void ShowProfileTest(int? profileTestId = null, IEnumerable<ProfileTest> profileTests = null)
        {
            var webProfileDetail = WebProfileFactory
                .GetWebProfileBuilder(ProfileId)
                .BuildWebProfileDetail();
            // A missing profile detail leaves Json and Model as they were.
            if (webProfileDetail == null) return;
            var currentTest = App.GetCurrentTest();
            // The profileTestId argument is overwritten: a baseline session uses the current
            // test's Id, otherwise the test is looked up by ProfileTestClientId.
            profileTestId = App.CurrentBaselineSession != null ? currentTest?.Id
                    : App.GetByClientId<ProfileTest>(ProfileTestClientId)?.Id;
            if (profileTestId == null)
            {
                CloseViewModel();
            }
            // FirstOrDefault leaves Model null when no test in the detail has that Id.
            Model = webProfileDetail.Tests.FirstOrDefault(x => x.Id == profileTestId);
            // Serializes to an object with the properties webProfileDetail and profileTestId, and
            // the change notification pushes it to whatever is bound to Json.
            var json = new { webProfileDetail, profileTestId };
            Json = JsonConvert.SerializeObject(json);
            RaisePropertyChanged(nameof(Json));
        }

        protected override async Task DoneAsync()
        {
            var currentTest = App.GetCurrentTest();
            // Only event tests run by a safety coach get the callback prompt and the upload flag;
            // all other tests just close.
            if (currentTest != null && currentTest.IsEvent && App.IsSafetyCoach)
            {
                var callbackNumber = await App.CollectCallbackPhoneAsync(Dialogs);
                // The blocker is disposed at the end of the using block, so it covers the record
                // update, the connectivity warning and the clearing of CurrentEvent.
                using (App.CreateSyncBlocker())
                {
                    var realm = App.GetRealmInstance();
                    var profileTest = realm.Find<ProfileTest>(ProfileTestClientId);
                    if (profileTest != null)
                    {
                        // The reasons list is read, extended and then assigned back inside the
                        // write transaction, so NeedsSync and the new reason are committed
                        // together.
                        var upSyncReasons = profileTest.UpSyncReasons;
                        upSyncReasons.Add("SafetyCoachEvent");
                        realm.Write(() =>
                        {
                            // A null callback number keeps any phone already stored on the test.
                            if (callbackNumber != null)
                            {
                                profileTest.CallbackPhone = callbackNumber;
                            }
                            profileTest.NeedsSync = true;
                            profileTest.UpSyncReasons = upSyncReasons;
                        });
                    }
                    if (App.IsNotConnected)
                    {
                        await Dialogs.AlertAsync(
                            "You are not connected to the Internet. Your test and callback number have been saved, but will not be sent until you have an Internet connection. Please connect to the Internet, visit More > Sync Options within this app, and tap Sync Now.",
                            "Warning");
                    }
                    // CurrentEvent is cleared whether or not the device is online.
                    SportsApp.CurrentEvent = null;
                }
            }
            await Navigation.Close(this);
        }

        public void ExportTestPdf(DownloadPdfReportRequest request, Action<string> downloadSuccessAction)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // A failing alert is only logged, and the method still returns without
                // downloading.
                try
                {
                    Dialogs.Alert("You are not connected to the Internet. Please try again.", "Error");
                }
                catch (Exception ex)
                {
                    ex.DebugException(false);
                }

                return;
            }
            ShowLoading("Generating...");
            App.TryAddAccountActivityLog(ProfileId, AccountActivityType.TestDownloadedPdf,
                new
                {
                    selectedTestId = request.SelectedTestId
                });
            var authenticationService = MvvmCross.Mvx.IoCProvider.Resolve<ApiAuthenticationService>();
            var client = new WebClient();
            var fileName = DeviceManager.DownloadsFolder;
            // For ProfileId 42 the name is Ixvabex_42_ followed by Model.CompletedOn in
            // yyyy-MM-dd--HH-mm form and .pdf.
            var filePath = Path.Combine(fileName, $"Ixvabex_{ProfileId}_{Model.CompletedOn:yyyy-MM-dd--HH-mm}.pdf");
            // Runs when the download ends; either outcome hides the loading indicator, and only
            // success passes the saved path to the caller.
            client.DownloadFileCompleted += (s, e) =>
            {
                if (e.Error != null)
                {
                    Dialogs.Alert(
                        "An unexpected error occurred. Please try again. If the issue persists, please contact Ixvabex support.");
                }
                else
                {
                    downloadSuccessAction.Invoke(filePath);
                }
                HideLoading();
            };
            // A JWT is sent as Bearer and takes precedence; the Basic value is used only when no
            // JWT exists, and with neither no Authorization header is added.
            if (!string.IsNullOrEmpty(authenticationService.JwtToken))
            {
                client.Headers.Add(
                            HttpRequestHeader.Authorization,
                            "Bearer " + authenticationService.JwtToken);
            }
            else if (!string.IsNullOrEmpty(authenticationService.AuthHeaderValue))
            {
                client.Headers.Add(
                            HttpRequestHeader.Authorization,
                            "Basic " + authenticationService.AuthHeaderValue);
            }

            var uri = new Uri($"{AppEnvironment.ApiBaseUrl}/profiles/{ProfileId}/test/{request.SelectedTestId}/GetProfileTestPdfFromPortal");
            client.QueryString.Add("password", request.Password);
            // Ids are joined with commas, so [3, 7] is sent as "3,7".
            client.QueryString.Add("includedTestIds", string.Join(",", request.IncludedTestIds));
            client.QueryString.Add("timezone", request.Timezone);
            // Returns at once; the result arrives only through the completion handler above.
            client.DownloadFileAsync(uri, filePath);
        }
    }
}
