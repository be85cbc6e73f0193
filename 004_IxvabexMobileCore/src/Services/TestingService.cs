/*
 * Turns the trial data from a finished measure into stored test results and sends them to the API,
 * using a Realm database and services resolved from MvvmCross. SaveSingleMeasure drives the flow:
 * it finds or creates the local ProfileTest, saves it to the server while it has no server id,
 * compiles results through GetFinalTestResults, writes them into the test, appends them remotely,
 * completes the test when the whole blueprint is done, and uploads separate data columns last.
 * GetFinalTestResults passes one trial list to a series of per-test compilers, and each one
 * filters by its own Tests value, scores the trials and appends to a shared output list. Reaction
 * compilers trim extreme trials through GetFinalReactionScores, the touch Cued Stroop compiler
 * uses GetCuedStroopDisplayData, and skipped trials become placeholders from BuildSkippedTest.
 * Pending uploads are marked on the local records with NeedsSync and UpSyncReasons strings.
 */
using Acr.UserDialogs;
using MvvmCross;
using Newtonsoft.Json;
using Realms;
using Ixvabex.Common.Libraries;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.TestCalculation;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Common.Libraries.Utils;
using static Ixvabex.Common.Libraries.Extensions.Extensions;
using static Ixvabex.Common.Libraries.Extensions.MathExtensions;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Managers;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Models.TestData;
using Ixvabex.Mobile.Core.Utils;
using Ixvabex.Mobile.Core.Utils.Result;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.Core.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using BaselineSessionTypes = Ixvabex.Mobile.Core.Entities.BaselineSessionTypes;
using DemandStatus = Ixvabex.Mobile.Core.Entities.DemandStatus;
using DemandType = Ixvabex.Mobile.Core.Entities.DemandType;
using TrialDataModel = Ixvabex.Mobile.Core.Entities.TrialDataModel;
using MemoryTestData = Ixvabex.Mobile.Core.Models.TestData.MemoryTestData;
using MultipleObjectTrackingTestData = Ixvabex.Mobile.Core.Models.TestData.MultipleObjectTrackingTestData;
using ReactionTestData = Ixvabex.Mobile.Core.Models.TestData.ReactionTestData;

namespace Ixvabex.Mobile.Core.Services
{
    /// <summary>
    /// Base for testing services: it holds the app, navigation, device and data services and every
    /// result-compilation helper, and derived classes reach all of them through protected members.
    /// </summary>
    public abstract class TestingService
    {
        #region Properties
        protected NavigationWrapper Navigation { get; set; }
        protected AppService App { get; set; }

        /// <summary>
        /// Read-only to derived classes; the backing field is set once in the constructor and
        /// supplies the device details written into test metadata.
        /// </summary>
        protected IDeviceManager DeviceManager
        {
            get => _deviceManager;
        }

        private IDeviceManager _deviceManager;

        protected DataService Data { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Resolves all four dependencies from the MvvmCross IoC container, so NavigationWrapper,
        /// AppService, IDeviceManager and DataService must be registered before any derived service
        /// is constructed.
        /// </summary>
        public TestingService()
        {
            Navigation = Mvx.IoCProvider.Resolve<NavigationWrapper>();
            App = Mvx.IoCProvider.Resolve<AppService>();
            _deviceManager = Mvx.IoCProvider.Resolve<IDeviceManager>();
            Data = Mvx.IoCProvider.Resolve<DataService>();
        }
        #endregion

        #region Save

        /// <summary>
        /// Saves one measure end to end and returns the parameters for the profile test screen.
        /// ApiErrorMessage holds the last API error seen, or null when every call succeeded. Local
        /// Realm writes always happen before the matching API call, so results are stored on the
        /// device even when the network calls fail.
        /// </summary>
        public async Task<ProfileTestViewModelParameters> SaveSingleMeasure(IMeasureBlueprint measureBlueprint, BaseViewModel callingViewModel)
        {
            try
            {
                // The whole save runs inside the sync blocker from AppService, which is disposed
                // when the using block ends, on success and on exception alike.
                using (App.CreateSyncBlocker())
                {
                    var realm = App.GetRealmInstance();
                    var baselineSession = App.CurrentBaselineSession;
                    // A session counts as a real baseline only when one exists and its type is not
                    // a codeless session. Later, this flag selects the baseline-session API
                    // endpoints over the plain profile ones and links new tests to the session.
                    var isActualBaseline = baselineSession != null && !((BaselineSessionTypes)baselineSession.BaselineSessionTypeId.Value).IsCodelessSession();

                    // Any failure to release the keep-screen-on flag is ignored, so the save goes
                    // on regardless.
                    try { DeviceDisplay.KeepScreenOn = false; }
                    catch(Exception) { }

                    // Each failing API step below overwrites this, so the caller gets the message
                    // from the last step that failed.
                    string errorMessage = null;

                    if (measureBlueprint == null)
                        throw new Exception("Measure Blueprint not found in SaveSingleMeasure");

                    // Looking the test up by UniqueId reuses a record that is already in Realm, so
                    // saving a measure again does not create a second ProfileTest.
                    var currentTestData = measureBlueprint.GetTestData();
                    var currentTest = realm.All<ProfileTest>().FirstOrDefault(x => x.UniqueId == currentTestData.UniqueId);
                    if (currentTest == null)
                    {
                        currentTest = new ProfileTest(currentTestData);
                    }

                    var api = new ApiService(false);

                    // Paired with HideLoading near the end, after every API call has finished.
                    callingViewModel.ShowLoading("Saving...");

                    // An unmanaged object is not yet stored in Realm, so only a newly built test
                    // gets metadata, a first completion time and its baseline links. IsIncomplete
                    // stays true until the completion branch below clears it.
                    if (!currentTest.IsManaged)
                    {
                        PopulateTestMetadata(currentTest);

                        // A provisional completion time; the completion branch moves it forward to
                        // the latest result time when that is later.
                        currentTest.CompletedOn = DateTimeOffset.UtcNow;
                        currentTest.IsIncomplete = true;

                        if (isActualBaseline)
                        {
                            currentTest.SessionUniqueId = baselineSession.SessionUniqueId;
                            currentTest.BaselineSessionId = baselineSession.Id;

                            // The test is attached to the session's Tests list before it is saved,
                            // so both are stored together with their links.
                            baselineSession.Tests.Add(currentTest);
                        }

                        // From here on the test is expected to be a stored record, which the later
                        // realm.Write blocks modify.
                        App.SaveTest(currentTest);
                    }

                    // Save the test first without any results
                    if (currentTest.Id == 0)
                    {
                        // An Id of zero means the server has not assigned an id yet, so the bare
                        // test is sent first without results. Without this, the result-append
                        // calls below would have no server test id to target.
                        if (isActualBaseline)
                        {
                            errorMessage = await TrySaveBaselineSessionTestToApi(baselineSession.Id, currentTest);
                        }
                        else
                        {
                            var result = await App.SaveTestToApi(currentTest);
                            errorMessage = result.ErrorMessage;
                        }
                    }

                    // Then do all of the sorting and compiling
                    
                    var resultsToAppend = new List<ProfileTestResult>();
                    // Each test blueprint of the measure is compiled separately, so one measure
                    // can yield results for several test types.
                    foreach (var testBlueprint in measureBlueprint.GetTestResults())
                    {
                        // Every compiler sees this blueprint's trials but keeps only those of its
                        // own test type; the list can hold zero, one or several results.
                        var resultToAppend = GetFinalTestResults(testBlueprint.TrialData);

                        // For a symptoms test whose ProfileTest already carries symptoms, the
                        // blueprint gets those symptoms instead of a compiled score.
                        if (currentTest.Symptoms != null && testBlueprint.TestType.TestId == (int)Tests.Symptoms)
                        {
                            testBlueprint.SymptomsOnlyData = currentTest.Symptoms;
                        }
                        else
                        {
                            // Only the first compiled result feeds the blueprint's score and
                            // display data; when the list is empty, all three become null.
                            var firstResult = resultToAppend.FirstOrDefault();
                            testBlueprint.Score = firstResult?.GetIxvabexOrTimeScore();
                            testBlueprint.DisplayData = firstResult?.DisplayData;
                            testBlueprint.TestResultEntity = firstResult;
                        }

                        resultsToAppend.AddRange(resultToAppend);
                    }

                    foreach (var resultToAppend in resultsToAppend)
                    {
                        // The repeat number is kept only for assessments; for any other blueprint
                        // the value is null.
                        resultToAppend.MeasureRepeatNumber = measureBlueprint.ProfileTestBlueprint.IsAssessment
                            ? (short?) measureBlueprint.MeasureRepeatNumber
                            : null;

                        resultToAppend.IsPractice = measureBlueprint.IsPracticeSequence;
                        // NeedsSync stays set here; the API calls below do not clear it directly,
                        // and they use Data.SetEntityId for results that come back with a value.
                        resultToAppend.NeedsSync = true;
                        resultToAppend.ProfileTestUniqueId = currentTest.UniqueId;

                        // Results that carry data for a data test are flagged so their data goes
                        // up through the separate upload step at the end, not inside the append
                        // call.
                        if (resultToAppend.Data != null && resultToAppend.Test.IsXyzDataTest())
                        {
                            resultToAppend.UpSyncReasons = resultToAppend.UpSyncReasons.AddIfMissing("UploadDataColumn");
                        }

                        // Each result is added in its own write transaction, so results already
                        // added stay stored if a later one fails.
                        realm.Write(() =>
                        {
                            currentTest.Results.Add(resultToAppend);
                        });
                    }

                    // THIS COMES AFTER appending so we don't rewrite the file twice
                    // Try and upload the completed test stuff
                    if (currentTest.Id != 0)
                    {
                        // The Id is checked again after the save attempt above, so results are
                        // sent only when the test has a server id by now; otherwise they stay
                        // local with NeedsSync set.
                        foreach (var resultToAppend in resultsToAppend)
                        {
                            // For data tests, the data is left out of the append call because the
                            // upload step at the end sends it on its own.
                            var omitData = resultToAppend.Test.IsXyzDataTest();
                            // TryRunThreeTimes wraps each call; the baseline flag selects the
                            // session endpoint with the session id, or the profile endpoint with
                            // the test's ProfileId.
                            var result = isActualBaseline
                                ? await api.TryRunThreeTimes(() => api.BaselineSessionAppendTestResultAsync(baselineSession.Id, currentTest.Id, resultToAppend, omitData))
                                : await api.TryRunThreeTimes(() => api.AppendTestResultAsync(currentTest.ProfileId, currentTest.Id, resultToAppend, omitData));

                            // Only when no account is signed in does a failed or missing result
                            // get one more round of three tries, after a two-second wait.
                            if ((result == null || result.IsFailure) && App.GetCurrentAccount() == null)
                            {
                                await Task.Delay(2000);
                                result = isActualBaseline
                                    ? await api.TryRunThreeTimes(() => api.BaselineSessionAppendTestResultAsync(baselineSession.Id, currentTest.Id, resultToAppend, omitData))
                                    : await api.TryRunThreeTimes(() => api.AppendTestResultAsync(currentTest.ProfileId, currentTest.Id, resultToAppend, omitData));
                            }

                            if (result.IsFailure)
                                errorMessage = result.ErrorMessage;

                            // A successful result with a value is handed to Data.SetEntityId with
                            // the result's ClientId, which matches the local record to the server
                            // response.
                            if (result.ErrorMessage == null && result.Value != null)
                                await Data.SetEntityId(resultToAppend.ClientId, result);
                        }
                    }

                    // Completion is decided by the whole profile test blueprint, not by this
                    // measure, so the test is completed only after its last measure is saved.
                    var isFullTestingCompleted = measureBlueprint.ProfileTestBlueprint.IsTestingComplete();
                    if (isFullTestingCompleted)
                    {
                        // The test's completion time moves forward to the latest result time; an
                        // earlier stored time is never moved back.
                        var completedOn = currentTest.Results.Max(x => x.CompletedOn);
                        realm.Write(() =>
                        {
                            if (completedOn > currentTest.CompletedOn)
                                currentTest.CompletedOn = completedOn;

                            currentTest.IsIncomplete = false;
                            // The TestComplete reason is added only when a server id exists,
                            // because the completion call below needs that id.
                            if (currentTest.Id != 0)
                            {
                                currentTest.UpSyncReasons = currentTest.UpSyncReasons.AddIfMissing("TestComplete");
                                currentTest.NeedsSync = true;
                            }
                        });

                        // The completion call is made even when the local update above added no
                        // sync reason.
                        var result = isActualBaseline
                            ? await api.TryRunThreeTimes(() => api.CompleteBaselineSessionTestAsync(baselineSession.Id, currentTest))
                            : await api.TryRunThreeTimes(() => api.CompleteTestAsync(currentTest));

                        // Unlike the append retry, this second round of three tries when no
                        // account is signed in starts right away, with no delay.
                        if ((result == null || result.IsFailure) && App.GetCurrentAccount() == null)
                        {
                            result = isActualBaseline
                                ? await api.TryRunThreeTimes(() => api.CompleteBaselineSessionTestAsync(baselineSession.Id, currentTest))
                                : await api.TryRunThreeTimes(() => api.CompleteTestAsync(currentTest));
                        }

                        // Only a non-null error message replaces the one collected so far, so an
                        // earlier error survives a completion that succeeds.
                        if (result.ErrorMessage != null)
                            errorMessage = result.ErrorMessage;

                        // The completion result is passed to DataService, which decides what to do
                        // with the TestComplete reason on the local test.
                        await Data.RemoveUpSyncReason(currentTest.ClientId, result, "TestComplete");
                    }

                    // Data columns go up last, after append and completion, so the uploaded data
                    // belongs to a result the server already holds.
                    if (currentTest.Id != 0)
                    {
                        foreach (var resultToAppend in resultsToAppend)
                        {
                            // Only results flagged at the staging step carry this reason; the
                            // reason is removed only after the upload returns no error and
                            // succeeds.
                            if (resultToAppend.UpSyncReasons.Contains("UploadDataColumn"))
                            {
                                // This upload is sent once, without the TryRunThreeTimes wrapper
                                // used for the other calls.
                                var result = isActualBaseline
                                    ? await api.BaselineSessionUploadTestResultData(baselineSession.Id, currentTest.Id, resultToAppend)
                                    : await api.UploadTestResultData(currentTest.ProfileId, currentTest.Id, resultToAppend);

                                if (result.ErrorMessage == null && result.IsSuccess)
                                    await Data.RemoveUpSyncReason(resultToAppend.ClientId, result, "UploadDataColumn");
                            }
                        }
                    }

                    callingViewModel.HideLoading();

                    // IsAfterTest tells the next screen it was reached right after a test, and
                    // ProfileTestClientId lets it find the local record.
                    var profileViewModelParameters = new ProfileTestViewModelParameters()
                    {
                        ProfileId = currentTest.ProfileId,
                        ProfileTestClientId = currentTest.ClientId,
                        IsAfterTest = true,
                        ApiErrorMessage = errorMessage
                    };

                    // The measure's test data object is updated from the saved ProfileTest before
                    // the parameters are returned.
                    currentTestData.UpdateProperties(currentTest);
                    return profileViewModelParameters;
                }
            }
            catch (Exception ex)
            {
                // throw; rethrows the same exception with its original stack trace.
                throw;
            }
        }
        #endregion

        #region Handlers

        /// <summary>
        /// Grades a COVID screening survey result in the test and links the test to a screening
        /// demand, reusing the current demand for the profile or creating one. It returns the
        /// demand, or null when the test has no survey result or the survey cannot be read or
        /// graded.
        /// </summary>
        protected ProfileTestDemand HandleCovidTestDemand(Realm realm, ProfileTest currentTest)
        {
            var currentTestResult = currentTest.Results.FirstOrDefault(y => y.IsCovid19SurveyResult());
            if (currentTestResult != null)
            {
                // Only a demand returned by AppService for this profile and type is reused; when
                // there is none, a new one is built.
                var currentDemand = App.GetCurrentDemand(currentTest.ProfileId, DemandType.CovidScreening);
                var demandStatus = DemandStatus.Passed;

                if (currentDemand == null)
                {
                    // A new demand starts as Pending with a one-hour window from now, but its
                    // status is replaced by the graded outcome before it is written.
                    currentDemand = new ProfileTestDemand()
                    {
                        DemandStartDate = DateTimeOffset.UtcNow,
                        DemandEndDate = DateTimeOffset.UtcNow.AddHours(1),
                        DemandStatusId = (int)DemandStatus.Pending,
                        ProfileId = currentTest.ProfileId,
                        RequestedForGroupId = null,
                        NeedsSync = true,
                        UniqueId = Guid.NewGuid().ToString(),
                        DemandTypeId = (int)DemandType.CovidScreening
                    };
                }

                try
                {
                    // The survey JSON may use either snake_case or PascalCase names; any parse or
                    // grading error sends control to the catch block below.
                    var surveyResults = currentTestResult.Data.DeserializeSnakeOrPascal<OrganizationSurvey>();
                    var gradedResults = App.SetCovidPassFailStatus(surveyResults.Answers);
                    // A single failed answer fails the whole survey; for example, three passes and
                    // one fail give Failed.
                    if (gradedResults.Any(x => x.DidPass == false))
                    {
                        currentTestResult.PassFailStatusId = (int)DemandStatus.Failed;
                        demandStatus = DemandStatus.Failed;
                    }
                    else
                    {
                        currentTestResult.PassFailStatusId = (int)DemandStatus.Passed;
                        demandStatus = DemandStatus.Passed;
                    }
                }
                catch (Exception ex)
                {
                    // Log
                    DebugHelper.DebugException(ex, false);
                    // On error, neither the test nor the demand is changed, so a bad survey leaves
                    // the test unlinked.
                    return null;
                }

                currentTest.ProfileTestDemandId = currentDemand.Id;
                currentTest.DemandUniqueId = currentDemand.UniqueId;
                // The list is read, extended and assigned back through the property, so the
                // property setter receives the new list.
                var currentIds = currentTest.ProfileTestDemandUniqueIds;
                currentIds.Add(currentDemand.UniqueId);
                
                currentTest.ProfileTestDemandUniqueIds = currentIds;
                
                // An unmanaged demand is new: its graded status is set, and then it is added to
                // Realm. A demand already stored is updated inside a write and flagged for sync.
                if (!currentDemand.IsManaged)
                {
                    currentDemand.DemandStatusId = (int)demandStatus;
                    realm.Write(() =>
                    {
                        realm.Add(currentDemand);
                    });
                }
                else
                {
                    realm.Write(() =>
                    {
                        // This ideally would run _after_ the demand from web came back...
                        currentDemand.DemandStatusId = (int) demandStatus;
                        currentDemand.NeedsSync = true;
                    });
                }

                return currentDemand;
            }

            return null;
        }

        /// <summary>
        /// Saves a test to a baseline session through the API and returns the error message, or
        /// null on success. A returned value with no error is passed to Data.SetEntityId for the
        /// test's ClientId.
        /// </summary>
        protected async Task<string> TrySaveBaselineSessionTestToApi(int baselineSessionId, ProfileTest currentTest)
        {
            string errorMessage = null;
            var api = new ApiService(false);
            var result = await api.TryRunThreeTimes(() => api.SaveBaselineSessionProfileTestAsync(baselineSessionId, currentTest));
            // When the first three tries fail and no account is signed in, it waits two seconds
            // and tries three more times.
            if ((result == null || result.IsFailure) && App.GetCurrentAccount() == null)
            {
                await Task.Delay(2000);
                result = await api.TryRunThreeTimes(() => api.SaveBaselineSessionProfileTestAsync(baselineSessionId, currentTest));
            }

            if (result.IsFailure)
                errorMessage = result.ErrorMessage;

            if (result.ErrorMessage == null && result.Value != null)
                await Data.SetEntityId(currentTest.ClientId, result);

            return errorMessage;
        }

        /// <summary>
        /// Stores device, app, account and device-id details as one JSON string on the test;
        /// AccountId is null when no account is signed in.
        /// </summary>
        private void PopulateTestMetadata(ProfileTest profileTest)
        {
            profileTest.Metadata = JsonConvert.SerializeObject(new
            {
                Platform = DeviceManager.Platform,
                OSVersion = DeviceManager.OsVersion,
                AppVersion = DeviceManager.AppVersion,
                AppBuild = DeviceManager.AppBuild,
                Manufacturer = DeviceManager.Manufacturer,
                Model = DeviceManager.Model,
                AccountId = App.GetCurrentAccount()?.Id,
                DeviceId = DeviceManager.DeviceId
            });
        }

        /// <summary>
        /// Handle sorting and compiling the current testResults into the final testResults to be appended to
        /// the server.
        /// </summary>
        /// <param name="testResults"></param>
        private List<ProfileTestResult> GetFinalTestResults(List<TrialDataModel> testResults)
        {
            // Each compiler filters by its own test type, so a trial feeds only compilers for its
            // Tests value. Results are appended in call order: flat results, surveys, reaction,
            // inspection time, memory, number counting, object tracking and then touch Cued
            // Stroop.
            var allTestResults = new List<ProfileTestResult>();

            allTestResults.AddRange(CompileFlatTestResults(testResults));
            allTestResults.AddRange(CompileOrganizationSurveyResults(testResults));
            // The reaction compiler also handles the ImpulseControl type, which
            // GetFinalReactionScores treats differently through its isGo filter.
            CompileReactionTestResults(Tests.Reaction, testResults, allTestResults);
            CompileReactionTestResults(Tests.ImpulseControl, testResults, allTestResults);
            CompileReaction2TestResults(Tests.Reaction_New, testResults, allTestResults);
            CompileReaction2TestResults(Tests.ImpulseControl_New, testResults, allTestResults);
            CompileInspectionTime(Tests.InspectionTime, testResults, allTestResults);
            CompileInspectionTimeNew(Tests.InspectionTime_New, testResults, allTestResults);
            CompileMemoryResults(Tests.Memory, testResults, allTestResults);
            CompileMemoryResults(Tests.Memory_New, testResults, allTestResults);
            CompileNumberCounting(Tests.NumberCountingForward, testResults, allTestResults);
            CompileNumberCounting(Tests.NumberCountingBackward, testResults, allTestResults);
            CompileNumberCounting(Tests.NumberCountingForward_New, testResults, allTestResults);
            CompileNumberCounting(Tests.SkipCountingBy3s, testResults, allTestResults);
            CompileNumberCounting(Tests.NumberCounting15, testResults, allTestResults);
            CompileNumberCounting(Tests.NumberCounting20, testResults, allTestResults);
            CompileNumberCounting(Tests.NumberCounting24, testResults, allTestResults);
            CompileMultipleObjectTracking(testResults, allTestResults);
            CompileCuedStroopTouch(Tests.CuedStroopTouch, testResults, allTestResults);

            return allTestResults;
        }

        /// <summary>
        /// Append final results to supplied profile test.  We need to write everything to test results
        /// that contains all the trial data because the calculations are different between API and Mobile.
        /// 
        /// This method also populates the API Results in case they sync later when internet comes back.
        /// </summary>
        /// <param name="profileTest"></param>
        private void PopulateFinalTestResults(ProfileTest profileTest)
        {
            // Unlike SaveSingleMeasure, this path compiles the test's whole TrialDataList and
            // replaces any existing results.
            var testResults = profileTest.TrialDataList;

            var finalTestResults = GetFinalTestResults(testResults);

            // ADD TO TEST RESULTS
            profileTest.Results.Clear();
            foreach (var result in finalTestResults)
            {
                profileTest.Results.Add(result);
            }

            // ToList takes a separate copy of the current results, so later changes to Results do
            // not change ApiTestResults.
            profileTest.ApiTestResults = profileTest.Results.ToList();
        }


        /// <summary>
        /// Organize Test Data into Results as-needed at the end of the defaults that can use all the test data.
        /// </summary>
        /// <param name="testResults"></param>
        protected IEnumerable<ProfileTestResult> CompileFlatTestResults(IReadOnlyCollection<TrialDataModel> testResults)
        {
            // These test types need no aggregation, and each matching trial becomes one result
            // with no scoring. For example, two balance trials give two results.
            var filteredTestResults = testResults
                .Where(x => x.Test.IsBalance() ||
                            x.Test.IsCobaltArmsExtended() ||
                            x.Test.IsCobaltHeadRotation() ||
                            x.Test == Tests.IntelligentWalking ||
                            x.Test.IsFunctionalSquat() ||
                            x.Test == Tests.FunctionalSitToStandV1 ||
                            x.Test.IsNeuromotor() ||
                            x.Test == Tests.HeelToToeTandem ||
                            x.Test == Tests.CraniocervicalFlexionTest);

            // Select is lazy; the caller's AddRange enumerates it at once, so the filter runs
            // against the list as it is at that moment.
            return filteredTestResults.Select(x => new ProfileTestResult(x));
        }

        /// <summary>
        /// Organize Test Data into Results as-needed at the end of the defaults that can use all the test data.
        /// </summary>
        /// <param name="testResults"></param>
        protected IEnumerable<ProfileTestResult> CompileOrganizationSurveyResults(IReadOnlyCollection<TrialDataModel> testResults)
        {
            // Survey-type trials, including the VOMS test, are also passed through one result per
            // trial.
            var filteredTestResults = testResults
                .Where(x => x.Test.IsOrganizationSurvey() || x.Test.IsVOMS());

            return filteredTestResults.Select(x => new ProfileTestResult(x));
        }

        /// <summary>
        /// Builds on the reaction compiler, which has already added its result to finalResults, and
        /// then rewrites that same object in place. The result is left unchanged when it is missing
        /// or marked as not attempted by a skip.
        /// </summary>
        protected void CompileInspectionTime(Tests test, IReadOnlyCollection<TrialDataModel> testResults,
            List<ProfileTestResult> finalResults)
        {
            var currentTestResult = CompileReactionTestResults(test, testResults, finalResults);
            if (currentTestResult == null || currentTestResult.PassFailStatusId == (int) PassFailStatuses.NotAttempted)
                return;

            // Only the last trial of this test type supplies the inspection time; earlier trials
            // affect only the reaction-based fields.
            var inspectionTimeResult = testResults.LastOrDefault(i => i.Test == test);
            if (inspectionTimeResult == null)
                return;

            var inspectionTime = inspectionTimeResult.Score;
            currentTestResult.AltValue = inspectionTime;
            // The score is in seconds and is shown in milliseconds; for example, 0.051 becomes "51
            // ms". A zero value formats as an empty number with the "###" pattern.
            currentTestResult.Display = (inspectionTime * 1000.0).ToString("###") + " ms";
            // The time is converted into 0.017-second steps. For example, 0.051 gives t = 3 and a
            // score of 100 - 2 * 2.5 = 95, clamped to 0-100, and times of 0.017 or less reach 100.
            var t = Math.Round(inspectionTime / 0.017);
            currentTestResult.Score = Math.Min(100, Math.Max(0, 100 - (t - 1) * 2.5));
        }

        protected void CompileInspectionTimeNew(Tests test, IReadOnlyCollection<TrialDataModel> testResults, List<ProfileTestResult> finalResults)
        {
            // Newer inspection time path: all trials of the type are typed and scored together by
            // InspectionTimeCalculation instead of taking one trial's score.
            var currentTrialResults = testResults.Where(i => i.Test == test).ToList();
            // If any trial is skipped, the whole test becomes one skipped result, with the latest
            // trial time as its completion time.
            if (currentTrialResults.Any(r => r.IsSkipped))
            {
                var testResult = BuildSkippedTest(currentTrialResults.FirstOrDefault());
                testResult.CompletedOn = currentTrialResults.Max(x => x.CompletedOn);
                finalResults.Add(testResult);
                return;
            }
            
            // At least two trials are required; with zero or one, nothing is added.
            if (currentTrialResults.Count <= 1)
                return;

            // Callers in this class pass only InspectionTime_New, but a derived class calling with
            // another type gets no result.
            if (test == Tests.InspectionTime_New)
            {
                // do scoring and append
                var completedOn = currentTrialResults.Max(x => x.CompletedOn);
                var trialData = currentTrialResults.Select(x => JsonConvert.DeserializeObject<InspectionTimeTrialData>(x.Data)).ToList();
                var calc = new InspectionTimeCalculation();
                // GetScore_New's value is used as score, alternate value and display, all
                // unchanged; the display does not multiply by 1000 as the older path does.
                var inspectionTime = calc.GetScore_New(trialData);

                var finalResult = new ProfileTestResult
                {
                    Test = test,
                    AltValue = inspectionTime,
                    Display = $"{inspectionTime:###} ms",
                    Score = inspectionTime,
                    Data = JsonConvert.SerializeObject(new InspectionTimeTestData()
                    {
                        Trials = trialData
                    }),
                    CompletedOn = completedOn,
                    RegulationMeasureId = currentTrialResults.FirstOrDefault()?.RegulationMeasureId,
                };

                finalResults.Add(finalResult);
            }
        }

        /// <summary>
        /// Sums correct answers through CompileMultipleObjectTrackingResults and then maps the
        /// total onto a 0-100 scale. Skipped or missing results are left as built.
        /// </summary>
        protected void CompileMultipleObjectTracking(IReadOnlyCollection<TrialDataModel> testResults, List<ProfileTestResult> finalResults)
        {
            var currentTestResult = CompileMultipleObjectTrackingResults(Tests.MultipleObjectTracking, testResults, finalResults);
            if (currentTestResult == null || currentTestResult.PassFailStatusId == (int)PassFailStatuses.NotAttempted)
                return;

            // Display uses the raw count before Score is rescaled below.
            currentTestResult.Display = $"{currentTestResult.Score} Correct";

            // From Web
            var minScore = 2;
            var scoreIncrement = 4;

            var increment = 2.5;
            // With these constants the fraction is 100 - 2 * 4 * 2.5 = 80, so 0 correct scores 80,
            // each correct answer adds 2.5, and 8 or more reach the cap of 100; for example, 6
            // correct give 95.
            var fraction = 100 - minScore * scoreIncrement * increment;

            currentTestResult.Score = Math.Min(100, Math.Max(0, fraction + currentTestResult.Score * increment));
        }

        #region Reaction Tests

        /// <summary>
        /// Scores the older reaction and impulse control tests from trial scores in seconds.
        /// Invalid trials are dropped, the fastest and slowest kept trials are trimmed, the mean is
        /// stored as AltValue, and the score comes from CalculationExtensions. It returns the added
        /// result or the skip result, or null when there are too few usable trials.
        /// </summary>
        protected ProfileTestResult CompileReactionTestResults(Tests test, IReadOnlyCollection<TrialDataModel> testResults,
            List<ProfileTestResult> finalResults)
        {
            var currentTrialResults = testResults.Where(i => i.Test == test).ToList();
            // Any skipped trial turns the whole test into a single skipped result; the other
            // trials are ignored.
            if (currentTrialResults.Any(r => r.IsSkipped))
            {
                var testResult = BuildSkippedTest(currentTrialResults.FirstOrDefault());
                testResult.CompletedOn = currentTrialResults.Max(x => x.CompletedOn);
                finalResults.Add(testResult);
                return testResult;
            }

            if (currentTrialResults.Count <= 1)
                return null;

            // A trial is valid when its data has no invalidReasonId key or that value is null.
            var validTrials = currentTrialResults
                .Where(x => !x.DataDict.ContainsKey("invalidReasonId") ||
                            !((int?)x.DataDict["invalidReasonId"]).HasValue)
                .ToList();

            // After trimming the extremes, fewer than three kept trials leave nothing to average,
            // and the method then returns null without adding a result.
            var finalReactionScores = GetFinalReactionScores(validTrials);
            if (!finalReactionScores.Any())
            {
                return null;
            }
            //Avg. for attempted trials
            var reactionTime = finalReactionScores.Average();

            var completedOn = validTrials.Max(x => x.CompletedOn);
            
            // Display data includes every trial of the type, the invalid ones too, while the score
            // uses only the valid ones.
            var dataTypedList = currentTrialResults
                .Select(x => JsonConvert.DeserializeObject<ReactionTimeDisplayTrialData>(x.DisplayData))
                .ToList();
            
            string displayData = null;
            // Try to make it smaller than 4000 characters by dropping a few pieces of tail for some
            // edge cases of three flags and the like.
            for (int i = 0; i < 1000 && (displayData == null || displayData.Length >= 4000); i++)
            {
                var displayDataObject = new ReactionTimeDisplayData()
                {
                    TotalErrors = test == Tests.ImpulseControl ? dataTypedList.Count(x => x.InvalidReasonId == 3) : (int?)null,
                    TotalTrials = currentTrialResults.Count,
                    Trials = dataTypedList.Skip(i).ToList()
                };
                displayData = JsonConvert.SerializeObject(displayDataObject, Utilities.SnakeCaseSerializer);
            }
            
            var finalResult = new ProfileTestResult
            {
                Test = test,
                AltValue = reactionTime,
                Display = $"{reactionTime * 1000.0:###} ms",
                Score = CalculationExtensions.GetReactionScore(finalReactionScores),
                Data = JsonConvert.SerializeObject(new ReactionTestData()
                {
                    Trials = currentTrialResults
                }, Utilities.SnakeCaseSerializer),
                DisplayData = displayData,
                CompletedOn = completedOn,
                RegulationMeasureId = currentTrialResults.FirstOrDefault()?.RegulationMeasureId
            };

            finalResults.Add(finalResult);
            return finalResult;
        }

        /// <summary>
        /// Scores the newer reaction and impulse control tests. Validity and scores come from each
        /// trial's typed display data, not from the raw trial scores, and the rest follows the
        /// older reaction path.
        /// </summary>
        protected ProfileTestResult CompileReaction2TestResults(Tests test, IReadOnlyCollection<TrialDataModel> testResults,
            List<ProfileTestResult> finalResults)
        {
            var currentTrialResults = testResults.Where(i => i.Test == test).ToList();
            if (currentTrialResults.Any(r => r.IsSkipped))
            {
                var testResult = BuildSkippedTest(currentTrialResults.FirstOrDefault());
                testResult.CompletedOn = currentTrialResults.Max(x => x.CompletedOn);
                finalResults.Add(testResult);
                return testResult;
            }

            if (currentTrialResults.Count <= 1)
                return null;

            var dataTypedList = currentTrialResults
                .Select(x => JsonConvert.DeserializeObject<ReactionTimeDisplayTrialData_New>(x.DisplayData))
                .ToList();

            // A trial is valid when its display data has no InvalidReasonId value.
            var validTrials = dataTypedList
                .Where(y => !y.InvalidReasonId.HasValue)
                .ToList();

            // The impulse-control flag drops no-go trials before the extremes are trimmed.
            var finalReactionScores = GetFinalReactionScores(validTrials, test.IsImpulseControl());
            if (!finalReactionScores.Any())
            {
                return null;
            }

            //Avg. for attempted trials
            var reactionTime = finalReactionScores.Average();

            // Completion time comes from the valid typed trials only.
            var completedOn = validTrials.Max(x => x.CompletedOn);

            string displayData = null;
            // Try to make it smaller than 4000 characters by dropping a few pieces of tail for some
            // edge cases of three flags and the like.
            for (int i = 0; i < 1000 && (displayData == null || displayData.Length >= 4000); i++)
            {
                var displayDataObject = new ReactionTimeDisplayData_New()
                {
                    TotalErrors = test == Tests.ImpulseControl_New ? dataTypedList.Count(x => x.InvalidReasonId == 3) : (int?)null,
                    TotalTrials = currentTrialResults.Count,
                    Trials = dataTypedList.Skip(i).ToList()
                };
                displayData = JsonConvert.SerializeObject(displayDataObject, Utilities.SnakeCaseSerializer);
            }

            // The stored data is re-typed per trial from each row's Data JSON before
            // serialization.
            var trialDataTyped = currentTrialResults.Select(x => JsonConvert.DeserializeObject<ReactionTrialData_New>(x.Data)).ToList();

            var finalResult = new ProfileTestResult
            {
                Test = test,
                AltValue = reactionTime,
                Display = $"{reactionTime * 1000.0:###} ms",
                Score = CalculationExtensions.GetReactionScore(finalReactionScores),
                Data = JsonConvert.SerializeObject(new ReactionTestData_New()
                {
                    Trials = trialDataTyped
                }, Utilities.SnakeCaseSerializer),
                DisplayData = displayData,
                CompletedOn = completedOn,
                RegulationMeasureId = currentTrialResults.FirstOrDefault()?.RegulationMeasureId
            };

            finalResults.Add(finalResult);
            return finalResult;
        }

        /// <summary>
        /// Each row of this test holds a complete Cued Stroop session in its Data JSON, so one
        /// result is built per row. A skipped row adds a skip result and ends processing of any
        /// later rows, and so does a session with fewer than two inner trials.
        /// </summary>
        protected void CompileCuedStroopTouch(Tests test, IReadOnlyCollection<TrialDataModel> testResults, List<ProfileTestResult> finalResults)
        {
            var currentTrialResults = testResults.Where(i => i.Test == test).ToList();
            foreach (var trialResult in currentTrialResults)
            {
                if (trialResult.IsSkipped)
                {
                    var skippedResult = BuildSkippedTest(trialResult);
                    skippedResult.CompletedOn = trialResult.CompletedOn;
                    finalResults.Add(skippedResult);
                    return;
                }

                var cuedStroopTestData = JsonConvert.DeserializeObject<CuedStroopTestData>(trialResult.Data);
                if (cuedStroopTestData?.Trials == null || cuedStroopTestData.Trials.Count <= 1)
                    return;

                // Time to complete runs from the earliest trial start to the latest trial
                // completion within the session.
                var completedStarted = cuedStroopTestData.Trials.Min(x => x.StartedOn);
                var completedOn = cuedStroopTestData.Trials.Max(x => x.CompletedOn);

                TimeSpan? timeToComplete = completedOn - completedStarted;
                
                // Errors and per-stimulus averages come from GetCuedStroopDisplayData; the score
                // uses the word and colour reaction times and the total error count.
                var cuedStroopScores = GetCuedStroopDisplayData(cuedStroopTestData);
                cuedStroopScores.TimeToComplete = timeToComplete.Value;
                
                var finalResult = new ProfileTestResult
                {
                    Test = test,
                    AltValue = cuedStroopScores.AverageReactionTime,
                    Display = cuedStroopScores.AverageReactionTime.ToString("###") + " ms",
                    Score = CalculationExtensions.GetCuedStroopScore(cuedStroopScores.NonFatigueEtcIncludedTrialScores, cuedStroopScores.Errors),
                    Data = JsonConvert.SerializeObject(cuedStroopTestData, Utilities.SnakeCaseSerializer),
                    DisplayData = JsonConvert.SerializeObject(cuedStroopScores, Utilities.SnakeCaseSerializer),
                    CompletedOn = completedOn,
                    RegulationMeasureId = trialResult.RegulationMeasureId,
                };

                finalResults.Add(finalResult);
            }
        }

        /// <summary>
        /// Compiles Cued Stroop from individual trial rows, with any skipped trial producing one
        /// skip result and fewer than two trials producing null. The display data object is created
        /// fresh with only TimeToComplete set, so the score and averages come from its default
        /// values.
        /// </summary>
        protected ProfileTestResult CompileCuedStroop(Tests test, IReadOnlyCollection<TrialDataModel> testResults, List<ProfileTestResult> finalResults)
        {
            var currentTrialResults = testResults.Where(i => i.Test == test).ToList();

            // if we have skipped, in trial data, add skip result and return
            if (currentTrialResults.Any(r => r.IsSkipped))
            {
                var testResult = BuildSkippedTest(currentTrialResults.FirstOrDefault());
                testResult.CompletedOn = currentTrialResults.Max(x => x.CompletedOn);
                finalResults.Add(testResult);
                return testResult;
            }

            if (currentTrialResults.Count <= 1)
                return null;

            // The span here uses the earliest and latest CompletedOn of the rows, not trial start
            // times.
            var completedStarted = currentTrialResults.Min(x => x.CompletedOn);
            var completedOn = currentTrialResults.Max(x => x.CompletedOn);

            TimeSpan? timeToComplete = completedOn - completedStarted;
            
            var cuedStroopScores = new CuedStroopTestDisplayData();
            cuedStroopScores.TimeToComplete = timeToComplete.Value;
            
            var finalResult = new ProfileTestResult
            {
                Test = test,
                AltValue = cuedStroopScores.AverageReactionTime,
                Display = cuedStroopScores.AverageReactionTime.ToString("###") + " ms",
                Score = CalculationExtensions.GetCuedStroopScore(cuedStroopScores.NonFatigueEtcIncludedTrialScores, cuedStroopScores.Errors),
                Data = JsonConvert.SerializeObject(new
                {
                    Trials = currentTrialResults
                }, Utilities.SnakeCaseSerializer),
                DisplayData = JsonConvert.SerializeObject(cuedStroopScores, Utilities.SnakeCaseSerializer),
                CompletedOn = completedOn,
                RegulationMeasureId = currentTrialResults.FirstOrDefault()?.RegulationMeasureId,
            };

            finalResults.Add(finalResult);
            return finalResult;
        }

        /// <summary>
        /// Sums the scores of all trials of the type, truncating each one to int; for example, 3.0,
        /// 4.0 and 2.0 give 9. Score, AltValue and display all hold that raw total, and
        /// CompileMultipleObjectTracking rescales it afterwards.
        /// </summary>
        protected ProfileTestResult CompileMultipleObjectTrackingResults(Tests test, IReadOnlyCollection<TrialDataModel> testResults, List<ProfileTestResult> finalResults)
        {
            var currentTrialResults = testResults.Where(i => i.Test == test).ToList();
            if (currentTrialResults.Any(r => r.IsSkipped))
            {
                var testResult = BuildSkippedTest(currentTrialResults.FirstOrDefault());
                testResult.CompletedOn = currentTrialResults.Max(x => x.CompletedOn);
                finalResults.Add(testResult);
                return testResult;
            }

            // At least two trials are required; with zero or one, the method returns null without
            // adding a result.
            if (currentTrialResults.Count <= 1)
                return null;

            var r = 0;
            foreach (var result in currentTrialResults)
            {
                r += (int)result.Score;
            }

            var completedOn = currentTrialResults.Max(x => x.CompletedOn);
            var finalResult = new ProfileTestResult
            {
                Test = test,
                AltValue = r,
                Display = $"{r}",
                Score = r,
                Data = JsonConvert.SerializeObject(new MultipleObjectTrackingTestData()
                {
                    Trials = currentTrialResults
                }, Utilities.SnakeCaseSerializer),
                CompletedOn = completedOn,
                RegulationMeasureId = currentTrialResults.FirstOrDefault()?.RegulationMeasureId
            };

            finalResults.Add(finalResult);
            return finalResult;
        }
        
        /// <summary>
        /// Builds the memory result from the first trial of the type only; the other trials matter
        /// only when one of them is skipped.
        /// </summary>
        protected ProfileTestResult CompileMemoryResults(Tests test, IReadOnlyCollection<TrialDataModel> testResults,
            List<ProfileTestResult> finalResults)
        {
            var currentTrialResults = testResults.Where(i => i.Test == test).ToList();
            if (!currentTrialResults.Any())
                return null;

            var currentTestResult = currentTrialResults.FirstOrDefault();

            if (currentTrialResults.Any(r => r.IsSkipped))
            {
                var testResult = BuildSkippedTest(currentTestResult);
                testResult.CompletedOn = currentTrialResults.Max(x => x.CompletedOn);
                finalResults.Add(testResult);
                return testResult;
            }

            // The trial's own score is clamped to 0-100 in place, so the input trial is changed
            // too; for example, 130 becomes 100 and -5 becomes 0.
            currentTestResult.Score = Math.Min(100, Math.Max(0, currentTestResult.Score));

            // Missing keys fall back to 0, an empty string or false; each value is cast straight
            // to its field type.
            var displayResult = new MemoryTestData()
            {
                WorkingMemoryCount = (int)currentTestResult.DataDict.GetValueOrFallback<string, object>("workingMemoryCount", 0),
                CorrectDelayedRecallCount = (int)currentTestResult.DataDict.GetValueOrFallback<string, object>("correctDelayedRecallCount", 0),
                DelayedRecallString = (string)currentTestResult.DataDict.GetValueOrFallback<string, object>("delayedRecallString", ""),
                DelayedRecallUserInput = (string)currentTestResult.DataDict.GetValueOrFallback<string, object>("delayedRecallUserInput", ""),
                DelayedRecallSuccess = (bool)currentTestResult.DataDict.GetValueOrFallback<string, object>("delayedRecallSuccess", false)
            };

            // Data and DisplayData hold the same memory fields, both serialized with the
            // snake_case serializer.
            var resultTestData = new ProfileTestResult
            {
                Test = currentTestResult.Test,
                AltValue = currentTestResult.Score,
                Display = $"{currentTestResult.Score}",
                Score = currentTestResult.Score,
                Data = JsonConvert.SerializeObject(new MemoryTestData()
                {
                    WorkingMemoryCount = (int)currentTestResult.DataDict.GetValueOrFallback<string, object>("workingMemoryCount", 0),
                    CorrectDelayedRecallCount = (int)currentTestResult.DataDict.GetValueOrFallback<string, object>("correctDelayedRecallCount", 0),
                    DelayedRecallString = (string)currentTestResult.DataDict.GetValueOrFallback<string, object>("delayedRecallString", ""),
                    DelayedRecallUserInput = (string)currentTestResult.DataDict.GetValueOrFallback<string, object>("delayedRecallUserInput", ""),
                    DelayedRecallSuccess = (bool)currentTestResult.DataDict.GetValueOrFallback<string, object>("delayedRecallSuccess", false)
                }, Utilities.SnakeCaseSerializer),
                DisplayData = JsonConvert.SerializeObject(displayResult, Utilities.SnakeCaseSerializer),
                CompletedOn = currentTestResult.CompletedOn,
                RegulationMeasureId = currentTestResult.RegulationMeasureId
            };

            finalResults.Add(resultTestData);
            return resultTestData;
        }

        /// <summary>
        /// Covers every number counting variant the same way: the first trial's clamped score
        /// becomes the result, and its Data and DisplayData are copied unchanged.
        /// </summary>
        protected ProfileTestResult CompileNumberCounting(Tests test, IReadOnlyCollection<TrialDataModel> testResults,
            List<ProfileTestResult> finalResults)
        {
            var currentTrialResults = testResults.Where(i => i.Test == test).ToList();
            if (!currentTrialResults.Any())
                return null;

            var currentTestResult = currentTrialResults.FirstOrDefault();
            if (currentTrialResults.Any(r => r.IsSkipped))
            {
                var testResult = BuildSkippedTest(currentTestResult);
                testResult.CompletedOn = currentTrialResults.Max(x => x.CompletedOn);
                finalResults.Add(testResult);
                return testResult;
            }

            // This clamps the input trial's score in place, just as the memory path does.
            currentTestResult.Score = Math.Min(100, Math.Max(0, currentTestResult.Score));

            var resultTestData = new ProfileTestResult
            {
                Test = currentTestResult.Test,
                AltValue = currentTestResult.Score,
                Display = $"{currentTestResult.Score}",
                Score = currentTestResult.Score,
                Data = currentTestResult.Data,
                DisplayData = currentTestResult.DisplayData,
                CompletedOn = currentTestResult.CompletedOn,
                RegulationMeasureId = currentTestResult.RegulationMeasureId
            };

            finalResults.Add(resultTestData);
            return resultTestData;
        }

        /// <summary>
        /// Orders trials by score, drops no-go trials for ImpulseControl, removes the fastest and
        /// slowest, and floors each remaining score at 0.125 seconds. At least one trial must
        /// survive the filter, because First is called on the list.
        /// </summary>
        protected double[] GetFinalReactionScores(IReadOnlyCollection<TrialDataModel> reactionResults)
        {
            var orderedTrialResults = reactionResults.OrderBy(i => i.Score).ToList();
            var finalResults = new List<TrialDataModel>();
            //Filter our Impulse Control Rejections
            foreach (var result in orderedTrialResults)
            {
                // Trials without an isGo value count as no-go here and are dropped, but only for
                // the ImpulseControl type.
                if (result.Test == Tests.ImpulseControl && !(bool)result.DataDict.GetValueOrFallback("isGo", false))
                {
                    continue;
                }

                finalResults.Add(result);
            }

            // With one surviving trial, lowest and highest are the same element, so the result is
            // an empty array and callers return null.
            var lowest = finalResults.First();
            var highest = finalResults.Last();

            //index 2 - 12
            finalResults.Remove(lowest);
            finalResults.Remove(highest);

            //Override 10ms triaks to 125ms base on SPEC
            var temp = finalResults.Select(i => Math.Max(i.Score, 1.0 / 8)).ToArray();

            return temp;
        }

        /// <summary>
        /// Same trimming and flooring as the older overload, applied to typed display trials; a
        /// trial with no score counts as 0 and is then floored to 0.125.
        /// </summary>
        protected double[] GetFinalReactionScores(IReadOnlyCollection<ReactionTimeDisplayTrialData_New> reactionResults, bool isImpulseControl)
        {
            var orderedTrialResults = reactionResults.OrderBy(i => i.Score).ToList();
            var finalResults = new List<ReactionTimeDisplayTrialData_New>();
            //Filter our Impulse Control Rejections
            foreach (var result in orderedTrialResults)
            {
                // A trial is dropped only when IsGo is exactly false; a null IsGo is kept.
                if (isImpulseControl && result.IsGo == false)
                {
                    continue;
                }

                finalResults.Add(result);
            }

            var lowest = finalResults.First();
            var highest = finalResults.Last();

            //index 2 - 12
            finalResults.Remove(lowest);
            finalResults.Remove(highest);

            //Override 10ms triaks to 125ms base on SPEC
            var temp = finalResults.Select(i => Math.Max(i.Score.GetValueOrDefault(), 1.0 / 8)).ToArray();

            return temp;
        }

        /// <summary>
        /// Same filter and 0.125-second floor as the reaction version, but every trial is kept,
        /// with no trimming of the fastest and slowest.
        /// </summary>
        protected double[] GetFinalCuedStroopScores(IReadOnlyCollection<TrialDataModel> reactionResults)
        {
            var orderedTrialResults = reactionResults.OrderBy(i => i.Score).ToList();
            var finalResults = new List<TrialDataModel>();
            //Filter our Impulse Control Rejections
            foreach (var result in orderedTrialResults)
            {
                if (result.Test == Tests.ImpulseControl && !(bool)result.DataDict.GetValueOrFallback("isGo", false))
                {
                    continue;
                }

                finalResults.Add(result);
            }
            
            //Override 10ms triaks to 125ms base on SPEC
            var temp = finalResults.Select(i => Math.Max(i.Score, 1.0 / 8)).ToArray();

            return temp;
        }
        #endregion

        #region Cued Stroop
        /// <summary>
        /// Sorts the session's trials by reaction time and sorts each one into a word, colour,
        /// fatigue, drug or alcohol group by stimulus type. It counts errors overall and per group,
        /// and averages the times in milliseconds.
        /// </summary>
        protected CuedStroopTestDisplayData GetCuedStroopDisplayData(CuedStroopTestData cuedStroopResults)
        {
            var csResults = new CuedStroopTestDisplayData();
            csResults.CuedStroopSetNumber = cuedStroopResults.CuedStroopSetNumber;

            var finalResults = cuedStroopResults.Trials.OrderBy(i => i.ReactionTime).ToList();
            var wordCongruentData = new List<double>();
            var wordIncongruentData = new List<double>();
            var wordNeutralData = new List<double>();
            var colorCongruentData = new List<double>();
            var colorIncongruentData = new List<double>();
            var colorNeutralData = new List<double>();
            var fatigueTimes = new List<double>();
            var drugTimes = new List<double>();
            var alcoholTimes = new List<double>();
            foreach (var currentTrialResults in finalResults)
            {
                try
                {
                    var stimType = currentTrialResults.Stimulus.StimulusType;
                    // Every failed trial counts toward the total Errors, whatever its stimulus
                    // type.
                    var isFail = currentTrialResults.IsFailure;
                    if (isFail)
                        csResults.Errors++;

                    switch (stimType)
                    {
                        case CuedStroopSimulusType.FatigueNeutral:
                            // The fatigue, drug and alcohol error counts start as null and become
                            // 0 on the first matching trial, so a null value means no trial of
                            // that kind was seen.
                            if (!csResults.ErrorsFatigueNeutral.HasValue)
                                csResults.ErrorsFatigueNeutral = 0;
                            if (isFail)
                                csResults.ErrorsFatigueNeutral++;

                            fatigueTimes.Add(currentTrialResults.ReactionTime);
                            break;
                        case CuedStroopSimulusType.DrugNeutral:
                        case CuedStroopSimulusType.DrugDrugNeutralCongruent:
                        case CuedStroopSimulusType.DrugDrugSemi:
                            if (!csResults.ErrorsDrugNeutral.HasValue)
                                csResults.ErrorsDrugNeutral = 0;
                            if (isFail)
                                csResults.ErrorsDrugNeutral++;

                            drugTimes.Add(currentTrialResults.ReactionTime);
                            break;
                        case CuedStroopSimulusType.AlcoholNeutral:
                        case CuedStroopSimulusType.DrinkingSemi:
                            if (!csResults.ErrorsAlcoholNeutral.HasValue)
                                csResults.ErrorsAlcoholNeutral = 0;
                            if (isFail)
                                csResults.ErrorsAlcoholNeutral++;

                            alcoholTimes.Add(currentTrialResults.ReactionTime);
                            break;

                        case CuedStroopSimulusType.CongruentWord:
                        case CuedStroopSimulusType.WordWordSemi:
                            // Word and colour error counters are incremented directly, with no
                            // null start as the fatigue, drug and alcohol groups have.
                            if (isFail)
                                csResults.ErrorsWordCongruent++;

                            wordCongruentData.Add(currentTrialResults.ReactionTime);
                            break;
                        case CuedStroopSimulusType.IncongruentWord:
                        case CuedStroopSimulusType.WordWordIncongruent:
                            if (isFail)
                                csResults.ErrorsWordIncongruent++;

                            wordIncongruentData.Add(currentTrialResults.ReactionTime);
                            break;
                        case CuedStroopSimulusType.NeutralWord:
                        case CuedStroopSimulusType.WordWordNeutralCongruent:
                            if (isFail)
                                csResults.ErrorsWordNeutral++;

                            wordNeutralData.Add(currentTrialResults.ReactionTime);
                            break;

                        case CuedStroopSimulusType.CongruentColor:
                        case CuedStroopSimulusType.ColorColorSemi:
                            if (isFail)
                                csResults.ErrorsColorCongruent++;

                            colorCongruentData.Add(currentTrialResults.ReactionTime);
                            break;
                        case CuedStroopSimulusType.IncongruentColor:
                        case CuedStroopSimulusType.ColorColorIncongruent:
                            if (isFail)
                                csResults.ErrorsColorIncongruent++;

                            colorIncongruentData.Add(currentTrialResults.ReactionTime);
                            break;
                        case CuedStroopSimulusType.NeutralColor:
                        case CuedStroopSimulusType.ColorColorNeutralCongruent:
                            if (isFail)
                                csResults.ErrorsColorNeutral++;

                            colorNeutralData.Add(currentTrialResults.ReactionTime);
                            break;
                    }
                }
                catch (Exception)
                {
                }
            }

            // The combined list holds only word and colour times, in group order rather than
            // sorted order; fatigue, drug and alcohol times never enter the overall average or the
            // score.
            var finalTrialResults = new List<double>();

            finalTrialResults.AddRange(wordCongruentData);
            finalTrialResults.AddRange(wordIncongruentData);
            finalTrialResults.AddRange(wordNeutralData);
            finalTrialResults.AddRange(colorCongruentData);
            finalTrialResults.AddRange(colorIncongruentData);
            finalTrialResults.AddRange(colorNeutralData);
            csResults.NonFatigueEtcIncludedTrialScores = finalTrialResults.ToArray();

            // Times are multiplied by 1000 for display in milliseconds; for example, colour
            // congruent times 0.5 and 0.7 average to 600. An empty group gives 0.
            csResults.AverageReactionTime = finalTrialResults.AverageOrZero() * 1000;

            csResults.AverageColorCongruentTime = colorCongruentData.AverageOrZero() * 1000;
            csResults.AverageColorIncongruentTime = colorIncongruentData.AverageOrZero() * 1000;
            csResults.AverageColorNeutralTime = colorNeutralData.AverageOrZero() * 1000;
            csResults.AverageWordCongruentTime = wordCongruentData.AverageOrZero() * 1000;
            csResults.AverageWordIncongruentTime = wordIncongruentData.AverageOrZero() * 1000;
            csResults.AverageWordNeutralTime = wordNeutralData.AverageOrZero() * 1000;

            // this _seems_ backwards but it's not...
            // or does not seem to be about if we have _all_ results rather than if we have less than
            // all results which is why we have to check the count...
            if (fatigueTimes.Count > 0)
            {
                csResults.AverageFatigueNeutral = fatigueTimes.AverageOrZero() * 1000;
            }

            if (drugTimes.Count > 0)
            {
                csResults.AverageDrugNeutral = drugTimes.AverageOrZero() * 1000;
            }

            if (alcoholTimes.Count > 0)
            {
                csResults.AverageAlcoholNeutral = alcoholTimes.AverageOrZero() * 1000;
            }

            return csResults;
        }
        #endregion
        
        #endregion
        
        #region Build Skipped Test
        /// <summary>
        /// This function is poorly named, but it just creates a small mocked object so that it
        /// can be consumed by some circuitous path down realm
        /// </summary>
        /// <param name="trialData"></param>
        /// <returns></returns>
        protected ProfileTestResult BuildSkippedTest(TrialDataModel trialData)
        {
            return new ProfileTestResult
            {
                Test = trialData?.Test ?? Tests.Unknown,
                AltValue = 0,
                Display = "Skipped",
                Score = 0,
                Data = "{}",
                PassFailStatusId = (int)PassFailStatuses.NotAttempted,
                RegulationMeasureId = trialData?.RegulationMeasureId,
            };
        }
        #endregion
    }
}
