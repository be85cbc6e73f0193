/*
 * Wraps the app's calls to its backend REST API and turns each response into a Result. Each public
 * method builds an endpoint path, an HTTP method and an optional body, then hands them to
 * ExecuteRequestAsync, which delegates to GetRequestResult. That method checks connectivity, picks
 * the sync or default HttpClient from ApiAuthenticationService, serializes the body as snake_case
 * JSON and sends it through SendRequest. Status codes become a success or a typed failure;
 * BadRequest and unexpected statuses are reported to App Center Crashes, and a Forbidden response
 * that carries a ForceLogoutReason header triggers a forced logout through AppService. The JSON
 * settings, the resolved services and the popup flag are shared by every call on an instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AutoMapper;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Plugin.FirebasePushNotification;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Managers;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Utils.Result;
using Xamarin.Essentials;
using Profile = Ixvabex.Mobile.Core.Entities.Profile;

namespace Ixvabex.Mobile.Core.Services
{
    public class ApiService
    {
        private IDeviceManager DeviceManager { get; }
        /// <summary>
        /// Only NetworkAccess.Internet counts as connected. Local, ConstrainedInternet, None and
        /// Unknown all make GetRequestResult fail at once with MessageNotConnected, and nothing is
        /// sent.
        /// </summary>
        public bool IsNotConnected => Connectivity.NetworkAccess != NetworkAccess.Internet;
        private IAppEnvironment Environment { get; }
        private ApiAuthenticationService ApiAuth { get; }
        /// <summary>
        /// The constructor leaves this null. It is resolved from the container the first time a
        /// Forbidden response carries a ForceLogoutReason header, and that instance is kept for
        /// later calls.
        /// </summary>
        private AppService App { get; set; }
        public const string MessageNotConnected = "You are not connected to the Internet. Please try again.";
        /// <summary>
        /// Used to write request bodies and to read successful response bodies. Error bodies parsed
        /// in GetRequestResult do not use these settings.
        /// </summary>
        private JsonSerializerSettings JsonSerializerSettings { get; }
        /// <summary>
        /// Read on every failed request, so changing it after construction affects later calls on
        /// the same instance.
        /// </summary>
        public bool IsErrorPopupEnabled { get; set; }

        /// <summary>
        /// Dependencies are resolved from the MvvmCross container at construction time, so they
        /// must be registered before this service is created. The showErrorPopup argument decides
        /// whether failures pop up an alert. requiresHeaders is taken from callers written for an
        /// older form and changes nothing: the Basic header goes with every call once ApiAuth holds it.
        /// </summary>
        public ApiService(bool showErrorPopup = false, bool requiresHeaders = true)
        {
            DeviceManager = Mvx.IoCProvider.Resolve<IDeviceManager>();
            Environment = Mvx.IoCProvider.Resolve<IAppEnvironment>();
            ApiAuth = Mvx.IoCProvider.Resolve<ApiAuthenticationService>();
            IsErrorPopupEnabled = showErrorPopup;

            // JsonConvert.DefaultSettings is a delegate that this line invokes, so it must be
            // assigned before any ApiService is constructed. The settings object it returns is
            // then adjusted below.
            JsonSerializerSettings = JsonConvert.DefaultSettings();
            // With both Ignore options, nulls and default values are left out of every body. An
            // int 0 or a bool false is not written at all, so the server sees those fields as
            // absent. A null DeviceName from the ?. calls below is dropped the same way instead of
            // being sent as null.
            JsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore;
            JsonSerializerSettings.DefaultValueHandling = DefaultValueHandling.Ignore;
            // Property names are written and read in snake_case, so DeviceNotificationToken goes
            // out as device_notification_token.
            JsonSerializerSettings.ContractResolver = new DefaultContractResolver
            {
                NamingStrategy = new SnakeCaseNamingStrategy()
            };
        }

        // Accounts //

        public async Task<Result<Account>> AuthenticateAsync(string email, string password)
        {
            // DeviceName?.Truncate(50) stays null when the device reports no name. It is then
            // omitted from the body rather than sent empty.
            var request = new Account
            {
                Email = email,
                Password = password,
                DeviceId = DeviceManager.DeviceId,
                DeviceName = DeviceManager.DeviceName?.Truncate(50),
                SystemTypeId = (int)Environment.SystemTypeId
            };

            var result = await ExecuteRequestAsync<Account>("account/token", HttpMethod.Post, request);
            return result;
        }

        public async Task<Result<Account>> LogoutDevice(string email)
        {
            var uri = "account/logoutdevice";
            var method = HttpMethod.Post;

            var request = new Account
            {
                Email = email,
                Password = "****",
                DeviceId = DeviceManager.DeviceId,
                DeviceName = DeviceManager.DeviceName?.Truncate(50),
                SystemTypeId = (int)Environment.SystemTypeId
            };

            return await ExecuteRequestAsync<Account>(uri, method, request);
        }

        public async Task<Result<Account>> UpdateDeviceNotificationToken(string deviceNotificationToken)
        {
            var uri = "account/updatedevicenotificationtoken";
            var method = HttpMethod.Post;

            // No user credentials are passed in here. Only the token for this DeviceId changes,
            // and the call relies on whatever Authorization header ApiAuth holds.
            var request = new Account
            {
                Email = "****",
                Password = "****",
                DeviceId = DeviceManager.DeviceId,
                DeviceName = DeviceManager.DeviceName?.Truncate(50),
                DeviceNotificationToken = deviceNotificationToken,
                SystemTypeId = (int)Environment.SystemTypeId
            };

            return await ExecuteRequestAsync<Account>(uri, method, request);
        }

        public async Task<Result<Account>> ForgotPassword(string email)
        {
            var uri = "account/forgotpassword";
            var method = HttpMethod.Post;

            var request = new Account
            {
                Email = email,
                Password = "****",
                DeviceId = DeviceManager.DeviceId,
                DeviceName = DeviceManager.DeviceName?.Truncate(50),
                SystemTypeId = (int)Environment.SystemTypeId
            };

            return await ExecuteRequestAsync<Account>(uri, method, request);
        }

        public async Task<Result<LoginMethodResponse>> CheckEmailAsync(string email)
        {
            return await ExecuteRequestAsync<LoginMethodResponse>("account/checkemail", HttpMethod.Post, new CheckEmailAddressRequest { Email = email });
        }

        public async Task<Result<Account>> UpdatePassword(UpdatePasswordRequest request)
        {
            // A path starting with '/' resolves from the host root of the client's BaseAddress,
            // and a path without one resolves against its full path. The two forms give the same
            // URL only when BaseAddress has no path beyond the host, and both forms are used in
            // this class.
            var response = await ExecuteRequestAsync<Account>("/account/updatepassword", HttpMethod.Post, request);
            return response;
        }

        public async Task<Result> SendMfaCode(MfaCodeSendRequest request)
        {
            return await ExecuteRequestAsync<string>("/account/requestmfacode", HttpMethod.Post, request);
        }

        public async Task<Result<Account>> SubmitMfaCode(VerifyMfaCodeRequest request)
        {
            var response = await ExecuteRequestAsync<Account>("/account/verifymfacode", HttpMethod.Post, request);
            return response;
        }

        //GET

        public async Task<Result<SyncInfo>> RetrieveSyncInfoAsync(string syncValidationId)
        {
            // A null id gives the path "sync/". Passing true routes the call through
            // SyncHttpClient and adds the FirebaseToken header in SendRequest; no other method
            // here passes true.
            return await ExecuteRequestAsync<SyncInfo>($"sync/{syncValidationId ?? string.Empty}", HttpMethod.Get,
                null, true);
        }

        public async Task<Result<TestsOnlySyncInfo>> RetrieveProfileTestsSyncInfoAsync(int profileId)
        {
            return await ExecuteRequestAsync<TestsOnlySyncInfo>($"sync/tests/{profileId}", HttpMethod.Get);
        }

        public async Task<Result<SettingInfo>> RetrieveSettingsInfoAsync()
        {
            return await ExecuteRequestAsync<SettingInfo>($"sync/settings/{Environment.SystemTypeId}",
                HttpMethod.Get);
        }


        public async Task<Result<SyncInfo>> RetrieveInitialLoginDataAsync()
        {
            return await ExecuteRequestAsync<SyncInfo>("sync/getinitiallogindata", HttpMethod.Get);
        }

        public async Task<Result<BaselineSession>> RetrieveBaselineSessionAsync(string code)
        {
            return await ExecuteRequestAsync<BaselineSession>($"baseline-sessions/code/{code}",
                HttpMethod.Get);
        }

        public async Task<Result<List<BaselineSession>>> RetrieveAllSessionsAsync(string organizationId)
        {
            // A null organizationId gives "baseline-sessions/getallsessions/" rather than
            // throwing.
            return await ExecuteRequestAsync<List<BaselineSession>>(
                $"baseline-sessions/getallsessions/{organizationId ?? string.Empty}", HttpMethod.Get);
        }

        public async Task<Result<List<BaselineSession>>> RetrieveAllSessionsForProfileAsync(string profileId)
        {
            return await ExecuteRequestAsync<List<BaselineSession>>($"profiles/{profileId}/sessions", HttpMethod.Get);
        }

        // POST

        public async Task<Result<List<BaselineSessionAccountNotification>>> CreateOrUpdateBaselineSessionAccountNotifications(
            int baselineSessionId, List<BaselineSessionAccountNotification> notifications)
        {
            return await ExecuteRequestAsync<List<BaselineSessionAccountNotification>>(
                $"baseline-sessions/{baselineSessionId}/accountnotifications", HttpMethod.Post, notifications);
        }

        public async Task<Result<ProfileAccessLink>> GenerateProfileAccessLink(int profileId)
        {
            // No body is passed, so this POST goes out with no content.
            return await ExecuteRequestAsync<ProfileAccessLink>($"profiles/{profileId}/accesslink", HttpMethod.Post);
        }

        public async Task<Result<BaselineSession>> CreateAsync(BaselineSession session)
        {
            return await ExecuteRequestAsync<BaselineSession>("baseline-sessions", HttpMethod.Post, session);
        }

        public async Task<Result<BaselineSession>> UpdateSessionEndDate(BaselineSession session)
        {
            return await ExecuteRequestAsync<BaselineSession>("baseline-sessions/update-session-end-date",
                HttpMethod.Post, session);
        }

        public async Task<Result<Profile>> SaveBaselineSessionProfileAsync(int baselineSessionId, Profile profile)
        {
            return await ExecuteRequestAsync<Profile>($"baseline-sessions/{baselineSessionId}/profiles",
                HttpMethod.Post, profile);
        }

        public async Task<Result<ProfileTest>> SaveBaselineSessionProfileTestAsync(int baselineSessionId,
            ProfileTest profileTest)
        {
            return await ExecuteRequestAsync<ProfileTest>(
                $"baseline-sessions/{baselineSessionId}/profiles/{profileTest.ProfileId}/tests", HttpMethod.Post,
                profileTest);
        }

        /// <summary>
        /// With no access modifier this overload is private. Callers reach it only through the
        /// public overload that takes omitData.
        /// </summary>
        async Task<Result<ProfileTestResult>> BaselineSessionAppendTestResultAsync(int baselineSessionId,
            int profileTestId, ProfileTestResult testResult)
        {
            return await ExecuteRequestAsync<ProfileTestResult>(
                $"baseline-sessions/{baselineSessionId}/appendTestResult/{profileTestId}",
                HttpMethod.Post, testResult);
        }

        public async Task<Result<ProfileTestResult>> BaselineSessionUploadTestResultData(int baselineSessionId,
            int profileTestId, ProfileTestResult testResult)
        {
            return await ExecuteRequestAsync<ProfileTestResult>(
                $"baseline-sessions/{baselineSessionId}/uploadTestResultData/{profileTestId}",
                HttpMethod.Post, testResult);
        }

        /// <summary>
        /// With omitData true, the result is sent without its Data. With false, it is sent as
        /// given.
        /// </summary>
        public async Task<Result<ProfileTestResult>> BaselineSessionAppendTestResultAsync(int baselineSessionId,
            int profileTestId, ProfileTestResult testResult, bool omitData)
        {
            if (omitData)
            {
                // Data is nulled on the object CloneToNonRealmObject returns, and that object is
                // sent in place of testResult.
                var noData = testResult.CloneToNonRealmObject();
                noData.Data = null;
                return await BaselineSessionAppendTestResultAsync(baselineSessionId, profileTestId, noData);
            }

            return await BaselineSessionAppendTestResultAsync(baselineSessionId, profileTestId, testResult);
        }


        public async Task<Result<ProfileTest>> CompleteBaselineSessionTestAsync(int baselineSessionId,
            ProfileTest profileTest)
        {
            return await ExecuteRequestAsync<ProfileTest>(
                $"baseline-sessions/{baselineSessionId}/profiles/{profileTest.ProfileId}/completeTest",
                HttpMethod.Post, profileTest);
        }

        public async Task<Result<Profile>> CreateAsync(Profile profile)
        {
            return await ExecuteRequestAsync<Profile>("profiles", HttpMethod.Post, profile);
        }

        public async Task<Result<ProfileEvent>> CreateAsync(ProfileEvent profileEvent)
        {
            return await ExecuteRequestAsync<ProfileEvent>($"profiles/{profileEvent.ProfileId}/events",
                HttpMethod.Post, profileEvent);
        }

        public async Task<Result<ProfileTestDemand>> CreateAsync(ProfileTestDemand profileDemand)
        {
            return await ExecuteRequestAsync<ProfileTestDemand>($"profiles/{profileDemand.ProfileId}/demands",
                HttpMethod.Post, profileDemand);
        }

        public async Task<Result<ProfileTest>> CreateAsync(ProfileTest profileTest)
        {
            return await ExecuteRequestAsync<ProfileTest>($"profiles/{profileTest.ProfileId}/tests",
                HttpMethod.Post, profileTest);
        }

        /// <summary>
        /// Private counterpart of the public overload below, which decides whether Data goes with
        /// the result.
        /// </summary>
        private async Task<Result<ProfileTestResult>> AppendTestResultAsync(int profileId, int profileTestId,
            ProfileTestResult testResult)
        {
            return await ExecuteRequestAsync<ProfileTestResult>($"profiles/{profileId}/appendTestResult/{profileTestId}",
                HttpMethod.Post, testResult);
        }

        public async Task<Result<ProfileTestResult>> UploadTestResultData(int profileId, int profileTestId,
            ProfileTestResult testResult)
        {
            return await ExecuteRequestAsync<ProfileTestResult>(
                $"profiles/{profileId}/uploadTestResultData/{profileTestId}",
                HttpMethod.Post, testResult);
        }

        /// <summary>
        /// Same omitData handling as BaselineSessionAppendTestResultAsync, but against the profile
        /// path instead of a baseline session.
        /// </summary>
        public async Task<Result<ProfileTestResult>> AppendTestResultAsync(int profileId, int profileTestId,
            ProfileTestResult testResult, bool omitData)
        {
            if (omitData)
            {
                var noData = testResult.CloneToNonRealmObject();
                noData.Data = null;
                return await AppendTestResultAsync(profileId, profileTestId, noData);
            }

            return await AppendTestResultAsync(profileId, profileTestId, testResult);
        }

        public async Task<Result<ProfileTest>> CompleteTestAsync(ProfileTest profileTest)
        {
            return await ExecuteRequestAsync<ProfileTest>($"profiles/{profileTest.ProfileId}/completeTest",
                HttpMethod.Post, profileTest);
        }

        public async Task<Result<ProfileTest>> SendSafetyCoachAlert(ProfileTest profileTest)
        {
            return await ExecuteRequestAsync<ProfileTest>($"profiles/{profileTest.ProfileId}/sendSafetyCoachAlert",
                HttpMethod.Post, profileTest);
        }

        public async Task<Result<byte[]>> ExportProfilePdf(int id)
        {
            // For id 42 the anonymous body is written as {"id":42}. For id 0,
            // DefaultValueHandling.Ignore drops the field and the body is {}. Json.NET reads a
            // byte[] result from a base64 JSON string.
            return await ExecuteRequestAsync<byte[]>($"/profiles/test/{id}/GetProfileTestPdfFromPortal", HttpMethod.Post,
                new { id });
        }

        // PUT

        public async Task<Result<Profile>> UpdateAsync(Profile profile)
        {
            return await ExecuteRequestAsync<Profile>($"profiles/{profile.Id}", HttpMethod.Put, profile);
        }

        public async Task<Result<ProfileEvent>> UpdateAsync(ProfileEvent profileEvent)
        {
            return await ExecuteRequestAsync<ProfileEvent>($"profiles/{profileEvent.ProfileId}/events/{profileEvent.Id}",
                HttpMethod.Put,
                profileEvent);
        }

        public async Task<Result<ProfileTestDemand>> UpdateAsync(ProfileTestDemand profileDemand)
        {
            return await ExecuteRequestAsync<ProfileTestDemand>(
                $"profiles/{profileDemand.ProfileId}/demands/{profileDemand.Id}",
                HttpMethod.Put, profileDemand);
        }

        public async Task<Result> UpdateBaselineStartDateAsync(int profileId, DateTime? startDate)
        {
            // A null startDate leaves the body null, so the PUT is sent with no content at all.
            UpdateBaselineStartDateModel date = null;
            if (startDate != null)
            {
                date = new UpdateBaselineStartDateModel {StartDate = startDate.Value};
            }

            return await ExecuteRequestAsync<string>($"/profiles/{profileId}/baseline-start-date",
                HttpMethod.Put, date);
        }

        public async Task<Result<ProfileTestResult>> UpdateTestResultIsExcluded(int profileId,
            ProfileTestResult profileTestResult)
        {
            var response =
                await ExecuteRequestAsync<ProfileTestResult>($"/profiles/{profileId}/update-test-result-is-excluded",
                    HttpMethod.Put, profileTestResult);
            return response;
        }

        public async Task<Result<ProfileTestResult>> UpdateTestResultIsExcludedFromSession(int profileId,
            int sessionId, ProfileTestResult profileTestResult)
        {
            var response = await ExecuteRequestAsync<ProfileTestResult>(
                $"/baseline-sessions/{profileId}/update-test-result-is-excluded-from-session/{sessionId}",
                HttpMethod.Put, profileTestResult);
            return response;
        }

        public async Task<Result<ProfileTest>> UpdateIsNonBaseline(ProfileTest profileTest)
        {
            var response =
                await ExecuteRequestAsync<ProfileTest>($"/profiles/{profileTest.ProfileId}/update-is-non-baseline",
                    HttpMethod.Put, profileTest);
            return response;
        }

        public async Task<Result<ProfileTest>> UpdateProfileTestNote(ProfileTest profileTest)
        {
            var response =
                await ExecuteRequestAsync<ProfileTest>($"/profiles/{profileTest.ProfileId}/update-profile-test-note",
                    HttpMethod.Put, profileTest);
            return response;
        }

        public async Task<Result<ProfileTest>> UpdateBaselineSessionTestNote(ProfileTest profileTest)
        {
            // Uses POST, unlike the PUT updates around it. BaselineSessionId, ProfileId and Id
            // must all be set on profileTest to build the path.
            var response =
                await ExecuteRequestAsync<ProfileTest>(
                    $"/baseline-sessions/{profileTest.BaselineSessionId}/profiles/{profileTest.ProfileId}/update-test-note/{profileTest.Id}",
                    HttpMethod.Post, profileTest);
            return response;
        }

        public async Task<Result> UpdateSnoozeDateAsync(int profileId, DateTime snoozeStartDate,
            DateTime snoozeEndDate)
        {
            // If either date is default(DateTime), DefaultValueHandling.Ignore leaves it out of
            // the JSON.
            var snoozeUpdateModel = new UpdateSnoozeDateModel
            {
                SnoozeStartDate = snoozeStartDate,
                SnoozeEndDate = snoozeEndDate
            };

            return await ExecuteRequestAsync<string>($"/profiles/{profileId}/snooze-date",
                HttpMethod.Put, snoozeUpdateModel);
        }

        public async Task<Result<List<GroupPreferences>>> RetrieveGroupPreferencesByGroupIdAsync(int groupId)
        {
            return await ExecuteRequestAsync<List<GroupPreferences>>($"groups/getgrouppreferencesbygroup/{groupId}",
                HttpMethod.Get);
        }

        public async Task<Result<List<GroupPreferences>>> UpdateGroupPreferencesAsync(int groupId,
            List<GroupPreferences> preferences)
        {
            return await ExecuteRequestAsync<List<GroupPreferences>>($"groups/{groupId}/preferences", HttpMethod.Put,
                preferences);
        }

        public async Task<Result<List<GroupNotificationPreferences>>>
            RetrieveGroupNotificationPreferencesByGroupIdAsync(
                int groupId)
        {
            return await ExecuteRequestAsync<List<GroupNotificationPreferences>>(
                $"groups/getgroupnotificationpreferencesbygroup/{groupId}", HttpMethod.Get);
        }

        public async Task<Result<List<GroupNotificationPreferences>>>
            UpdateGroupNotificationPreferencesAsync(int groupId, List<GroupNotificationPreferences> preferences)
        {
            return await ExecuteRequestAsync<List<GroupNotificationPreferences>>(
                $"groups/{groupId}/notificationpreferences", HttpMethod.Put, preferences);
        }

        // Account Activity Log Sync Request - Actually is executing a POST
        public async Task<Result> SaveAccountActivities(List<AccountActivityLog> activities)
        {
            return await ExecuteRequestAsync<string>($"sync/SaveAccountActivityLogs", HttpMethod.Post, activities);
        }

        /// <summary>
        /// Makes at most three attempts, waiting 500 ms after the first failure and 1000 ms after
        /// the second. A call that fails every time costs its three attempts plus 1.5 seconds of
        /// delay. Only the last result is returned, and a success on any attempt stops further
        /// tries.
        /// </summary>
        public async Task<Result<T>> TryRunThreeTimes<T>(Func<Task<Result<T>>> action)
        {
            try
            {
                // The action runs again on each retry, so it must be safe to repeat. A POST that
                // reached the server but came back as a failure is sent again.
                var result = await action();
                if (result.IsFailure)
                {
                    await Task.Delay(500);
                    result = await action();

                    if (result.IsFailure)
                    {
                        await Task.Delay(1000);
                        result = await action();
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                DebugHelper.DebugException(ex);
                // Any exception from an attempt ends the retries at once. The caller gets this
                // fixed upload message whatever the action was.
                return Result.Failure<T>(ResultErrorType.Unexpected,
                    "An error occurred while uploading your tests. Please try syncing again through the More tab. Please contact Ixvabex if the issue persists.");
            }
        }

        /// <summary>
        /// Adds the optional error popup on top of GetRequestResult. The popup shows
        /// result.ErrorMessage, which is null for Unexpected failures from non-handled statuses and
        /// for Forbidden without a logout reason.
        /// </summary>
        private async Task<Result<T>> ExecuteRequestAsync<T>(string endpoint, HttpMethod method, object body = null,
            bool isSyncFetch = false)
        {
            try
            {
                var result = await GetRequestResult<T>(endpoint, method, body, isSyncFetch);
                if (result.IsFailure && IsErrorPopupEnabled)
                {
                    try
                    {
                        // IUserDialogs is resolved on each failure. Any error while resolving it
                        // or showing the alert is only logged, so a popup problem never changes
                        // the returned result.
                        var Dialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
                        Dialogs.Alert(result.ErrorMessage, "Error");
                    }
                    catch (Exception ex)
                    {
                        DebugHelper.DebugException(ex);
                    }
                }

                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private async Task<Result<T>> GetRequestResult<T>(string endpoint, HttpMethod method,
            object body, bool isSyncFetch = false)
        {
            // Checked before any client or body work, so an offline call neither touches ApiAuth
            // nor serializes the body.
            if(IsNotConnected) return GetNoConnectionResult<T>();

            // Only the sync fetch uses SyncHttpClient; every other call shares DefaultHttpClient.
            var client = isSyncFetch ? ApiAuth.SyncHttpClient : ApiAuth.DefaultHttpClient;

            try
            {
                // A null body leaves the request without content. A non-null body is serialized
                // with the shared snake_case settings.
                StringContent bodyStringContent = null;
                if (body != null)
                    bodyStringContent = GetHttpStringContent(body);

                var response = await SendRequest(client, method, endpoint, isSyncFetch, bodyStringContent);

                // The body is read before the status is checked, so error responses can be parsed
                // for their message below.
                var responseString = await response.Content.ReadAsStringAsync();

                if(response.IsSuccessStatusCode)
                {
                    // Any 2xx status counts as success. The body must be JSON that fits T; if it
                    // doesn't, the exception falls into the catch below and the call becomes an
                    // Unexpected failure.
                    var data = JsonConvert.DeserializeObject<T>(responseString, JsonSerializerSettings);

                    return Result.Success(data);
                }

                switch (response.StatusCode)
                {
                    case HttpStatusCode.BadRequest:
                        // Error bodies are parsed with Json.NET's default settings, not this
                        // service's snake_case settings. The error?.Message check covers a body
                        // that parses to null.
                        var error = JsonConvert.DeserializeObject<ApiError>(responseString);
                        // The body goes through GetLoggableBody, so bodies of account/ calls reach
                        // the crash report as "[redacted]".
                        Crashes.TrackError(new Exception("ApiService Error BadRequest. Url: " + endpoint + "   Body: " + GetLoggableBody(endpoint, body) + "   error:" + error?.Message));
                        return Result.Failure<T>(ResultErrorType.Validation, error?.Message);
                    case HttpStatusCode.Unauthorized:
                        var apierror = JsonConvert.DeserializeObject<ApiError>(responseString);
                        // When the server gives no message, this fixed credentials prompt is used.
                        return Result.Failure<T>(ResultErrorType.Unauthorized, apierror?.Message ?? "There was a problem with your login credentials. Please re-enter your email/password.");
                    case HttpStatusCode.Forbidden:
                        // Contains is checked first because HttpHeaders.GetValues throws when the
                        // header is absent.
                        var logoutReason = response.Headers.Contains("ForceLogoutReason")
                            ? response.Headers.GetValues("ForceLogoutReason").FirstOrDefault()
                            : null;

                        //Forbidden can be valid in other responses, but only if ForceLogout was provided.
                        if (logoutReason != null)
                        {
                            // Resolved on first need and kept in App for later forced logouts.
                            if (App == null)
                                App = Mvx.IoCProvider.Resolve<AppService>();

                            // The forced logout is awaited before the failure is returned, so it
                            // has finished by the time the caller sees the Unauthorized result.
                            await App.PerformForceLogout(logoutReason);
                        }
                        // Forbidden always maps to Unauthorized. Without the header, ErrorMessage
                        // is null and no logout happens.
                        return Result.Failure<T>(ResultErrorType.Unauthorized, logoutReason);
                    default:
                        // Every other non-success status, such as 404 or 500, is logged and
                        // returned as Unexpected with no message. The response body is not parsed.
                        Crashes.TrackError(new Exception("ApiService Error Default. Url: " + endpoint + "   Body: " + GetLoggableBody(endpoint, body))); 
                        return Result.Failure<T>(ResultErrorType.Unexpected);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.DebugException(ex);
                // Exceptions from serializing, sending, reading or deserializing all end here,
                // including a send that times out or is cancelled.
                return Result.Failure<T>(ResultErrorType.Unexpected);
            }
        }

        /// <summary>
        /// Trimming leading slashes first lets "/account/updatepassword" and "account/token" both
        /// match the "account/" prefix, case-insensitively. "sync/SaveAccountActivityLogs" does not
        /// match and is logged in full, and a null body is written as "null".
        /// </summary>
        private static string GetLoggableBody(string endpoint, object body)
        {
            return endpoint.TrimStart('/').StartsWith("account/", StringComparison.OrdinalIgnoreCase)
                ? "[redacted]"
                : JsonConvert.SerializeObject(body);
        }

        /// <summary>
        /// Disposing the request message when this returns also disposes its content. The response
        /// is not disposed here; it goes back to the caller, which reads its content afterwards.
        /// </summary>
        private async Task<HttpResponseMessage> SendRequest(HttpClient client, HttpMethod method, string requestUri, bool isSyncFetch, HttpContent content = null)
        {
            using (var requestMessage = new HttpRequestMessage(method, requestUri))
            {
                // Read on every request, so a header value set or cleared in ApiAuth applies to
                // the next call without rebuilding this service.
                if (ApiAuth.AuthHeaderValue != null)
                    requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Basic", ApiAuth.AuthHeaderValue);

                // Only sync fetches carry FirebaseToken. TryAddWithoutValidation adds the value
                // without header-format checks.
                if(isSyncFetch)
                    requestMessage.Headers.TryAddWithoutValidation("FirebaseToken", CrossFirebasePushNotification.Current?.Token);

                if (content != null)
                    requestMessage.Content = content;

                var result = await client.SendAsync(requestMessage);

                return result;
            }
        }

        /// <summary>
        /// Returns null for a null object. Any other object is serialized with the shared settings
        /// and sent as UTF-8 application/json.
        /// </summary>
        private StringContent GetHttpStringContent(object content)
        {
            var contentString = content != null
                ? JsonConvert.SerializeObject(content, JsonSerializerSettings)
                : null;

            return contentString != null
                ? new StringContent(contentString, Encoding.UTF8, "application/json")
                : null;
        }

        /// <summary>
        /// Non-generic form of the offline failure, with the same error type and message as the
        /// generic one below.
        /// </summary>
        private Result GetNoConnectionResult()
        {
            return Result.Failure(ResultErrorType.Unexpected, MessageNotConnected);
        }

        private Result<T> GetNoConnectionResult<T>()
        {
            return Result.Failure<T>(ResultErrorType.Unexpected, MessageNotConnected);
        }
    }
}
