/*
 * Runs the two-way sync between the Realm store and the server API. RunAsync, driven by the timer
 * from Start or called directly, passes a lock-guarded gate that admits one run at a time and none
 * while any SyncBlocker is alive. It uploads local changes, then fetches a full or delta payload,
 * which Apply writes in a single Realm transaction before publishing messenger notices.
 * InitialLoginSync shares the gate but skips the upload, while
 * ReceiveSingleProfileTestChangesAsync merges one profile's tests without the gate.
 * ProcessSyncEntities is the shared merge step, keyed on server Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using Realms;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Entities.Interfaces;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Utils.MessengerModels;
using Ixvabex.Mobile.Core.Utils.Result;

namespace Ixvabex.Mobile.Core.Services
{
    /// <summary>
    /// Keeps the local store and the server in step: a run first uploads what was recorded on the
    /// device, then downloads what changed on the server since the account's SyncValidationId.
    /// </summary>
    public class SyncService
    {
        /// <summary>
        /// Guards _isRunning and the blocker check, so two callers cannot both start a run.
        /// </summary>
        private readonly object _runLock = new object();
        /// <summary>
        /// Changed through Interlocked by SyncBlocker and read under _runLock by TryBeginRun, so a
        /// blocker taken during a run only stops the next run.
        /// </summary>
        private int _blockerCount;
        private bool _isRunning;

        private Timer SyncTimer { get; set; }

        private IMvxLog Log { get; }

        /// <summary>
        /// Resolved from the container on each access rather than held.
        /// </summary>
        private DataService Data => Mvx.IoCProvider.Resolve<DataService>();

        private AppService App => Mvx.IoCProvider.Resolve<AppService>();

        /// <summary>
        /// Number of download runs applied since the last sign-in; reset on log out.
        /// </summary>
        public int SyncCounterSinceLogin { get; set; }

        public SyncService()
        {
            Log = Mvx.IoCProvider.Resolve<IMvxLogProvider>().GetLogFor<SyncService>();
        }

        /// <summary>
        /// Holds off every sync run while it is alive; the UI takes one while it writes.
        /// </summary>
        public class SyncBlocker : IDisposable
        {
            private SyncService _owner;

            internal SyncBlocker(SyncService owner)
            {
                _owner = owner;
                Interlocked.Increment(ref owner._blockerCount);
            }

            public void Dispose()
            {
                // Exchange clears the owner on the first call, so a second Dispose finds null and
                // the count drops only once; for example, one blocker disposed twice takes the
                // count from 1 to 0, not to -1.
                var owner = Interlocked.Exchange(ref _owner, null);
                if (owner != null) Interlocked.Decrement(ref owner._blockerCount);
            }
        }

        public SyncBlocker CreateSyncBlocker() => new SyncBlocker(this);

        public void Start()
        {
            // Stopping first means repeated Start calls leave a single timer, restarted with the
            // current interval.
            Stop();
            var interval = App.GetSyncIntervalMilliseconds();
            // The first tick comes after one interval, then one each interval; a tick that arrives
            // while a run is active is turned away by TryBeginRun.
            SyncTimer = new Timer(async _ => await RunAsync(false), null, interval, interval);
        }

        public void Stop()
        {
            SyncTimer?.Dispose();
            SyncTimer = null;
        }

        public async Task<Result> RunAsync(bool isFullSync)
        {
            // A busy or blocked call reports success without doing anything, so callers cannot
            // tell a skipped run from a finished one.
            if (!TryBeginRun()) return Result.Success();
            try
            {
                // The upload comes first, and its failure is only logged, so the download still
                // happens and pending records wait for a later run.
                var uploadResult = await UploadAsync();
                if (uploadResult.IsFailure) Log.Error("Sync upload left records pending: " + uploadResult.ErrorMessage);

                var api = new ApiService(false);
                // A null validation id asks for the full payload; otherwise the server sends only
                // the changes since the stored id.
                var syncInfo = await api.RetrieveSyncInfoAsync(isFullSync ? null : Data.GetValidationId());
                if (syncInfo == null) return Result.Failure(ResultErrorType.Unexpected);
                // A download failure is returned as is, and the upload's result is not reported.
                if (syncInfo.IsFailure) return syncInfo;

                Apply(syncInfo.Value);
                // Only a full payload, whether requested or chosen by the server, marks the first
                // sync complete.
                if (isFullSync || syncInfo.Value.IsFullSync) App.IsFirstSyncComplete = true;
                // A successful download still returns the upload's failure, so callers see records
                // left pending.
                return uploadResult;
            }
            catch (Exception e)
            {
                DebugHelper.DebugException(e);
                Log.ErrorException("Sync failed", e);
                return Result.Failure(ResultErrorType.Unexpected);
            }
            finally
            {
                // Sits in finally, so an exception or an early return still releases the gate.
                EndRun();
            }
        }

        public async Task<Result> InitialLoginSync()
        {
            if (!TryBeginRun()) return Result.Success();
            try
            {
                // No upload happens before this download.
                var syncInfo = await new ApiService(false).RetrieveInitialLoginDataAsync();
                if (syncInfo == null) return Result.Failure(ResultErrorType.Unexpected);
                if (syncInfo.IsFailure) return syncInfo;

                Apply(syncInfo.Value);
                return Result.Success();
            }
            catch (Exception e)
            {
                DebugHelper.DebugException(e);
                Log.ErrorException("Initial login sync failed", e);
                return Result.Failure(ResultErrorType.Unexpected);
            }
            finally
            {
                EndRun();
            }
        }

        /// <summary>
        /// Downloads the tests of one profile and merges them into the store.
        /// </summary>
        public async Task<Result> ReceiveSingleProfileTestChangesAsync(int profileId)
        {
            // Not gated by TryBeginRun, so blockers and a running sync do not hold it off.
            var syncInfo = await new ApiService(false).RetrieveProfileTestsSyncInfoAsync(profileId);
            if (syncInfo == null) return Result.Failure(ResultErrorType.Unexpected);
            if (syncInfo.IsFailure) return syncInfo;

            // Copies each received test's ApiTestResults into its stored Results list, since only
            // Results is persisted.
            AttachReceivedChildren(null, null, null, syncInfo.Value.Tests);
            using (var realm = Data.GetRealmInstance())
            {
                // One write transaction holds all the tests, so a failure stores none of them.
                realm.Write(() => ProcessSyncEntities(syncInfo.Value.Tests, realm));
            }
            // Tells listeners that only this profile changed.
            Mvx.IoCProvider.Resolve<MvxMessengerHub>().Publish(new SyncUpdateProfilesMessage(this, new List<int> { profileId }));
            return Result.Success();
        }

        /// <summary>
        /// Adds or replaces each entity by its server Id, or removes it when the server deleted it.
        /// The caller holds the write transaction.
        /// </summary>
        public static void ProcessSyncEntities<T>(IEnumerable<T> entities, Realm realm) where T : RealmObject, ISyncEntity
        {
            if (entities == null) return;
            foreach (var entity in entities.ToList())
            {
                // Reads every stored row of T and filters by server Id in memory, so each entity
                // costs a full table scan; every row sharing the Id is found.
                var existing = realm.All<T>().ToList().Where(i => i.Id == entity.Id).ToList();
                // A delete removes each matching row and stores nothing; with no match, nothing
                // changes.
                if (entity.SyncOperation == SyncOperation.Delete)
                {
                    foreach (var item in existing) realm.Remove(item);
                    continue;
                }

                // The stored row keeps its key: a received entity gets a fresh default ClientId.
                if (existing.Any() || string.IsNullOrEmpty(entity.ClientId))
                    entity.ClientId = existing.FirstOrDefault()?.ClientId ?? Guid.NewGuid().ToString();
                // With update set, the row whose ClientId matches is overwritten; otherwise a new
                // row is added.
                realm.Add(entity, update: true);
            }
        }

        /// <summary>
        /// Moves the children the server sends inside each record into the stored lists, as
        /// BeginBaselineProcedure does for a session.
        /// </summary>
        private static void AttachReceivedChildren(List<OrganizationProtocol> protocols, List<OrganizationSurvey> surveys,
            List<RegulationMeasure> measures, List<ProfileTest> tests)
        {
            // Null lists are treated as empty, which lets ReceiveSingleProfileTestChangesAsync
            // pass only tests.
            foreach (var protocol in protocols ?? new List<OrganizationProtocol>())
                foreach (var item in protocol.ReceivedItems) protocol.Items.Add(item);
            foreach (var survey in surveys ?? new List<OrganizationSurvey>())
                foreach (var item in survey.ReceivedItems)
                {
                    // Answers move into the item before the item joins the survey, so adding the
                    // survey brings the whole tree with it.
                    foreach (var answer in item.ReceivedItems) item.Items.Add(answer);
                    survey.Items.Add(item);
                }
            foreach (var measure in measures ?? new List<RegulationMeasure>())
                foreach (var test in measure.ReceivedTests) measure.Tests.Add(test);
            foreach (var test in tests ?? new List<ProfileTest>())
                foreach (var result in test.ApiTestResults) test.Results.Add(result);
        }

        private bool TryBeginRun()
        {
            lock (_runLock)
            {
                // Refuses while a run is active or any blocker is alive; otherwise claims the run.
                if (_isRunning || _blockerCount > 0) return false;
                _isRunning = true;
                return true;
            }
        }

        private void EndRun()
        {
            lock (_runLock) _isRunning = false;
        }

        /// <summary>
        /// Sends everything pending; a record whose call fails stays pending for the next run.
        /// </summary>
        private async Task<Result> UploadAsync()
        {
            var api = new ApiService(false);
            var failures = new List<string>();
            // Collects error messages; a null Result counts as a failure with no message.
            void Track(Result result)
            {
                if (result == null) failures.Add(null);
                else if (result.IsFailure) failures.Add(result.ErrorMessage);
            }

            var realm = Data.GetRealmInstance();

            // Tests with Id 0 have never reached the server, and they are created before any
            // results are appended to them.
            foreach (var test in realm.All<ProfileTest>().Where(i => i.Id == 0).ToList())
            {
                // Tests outside a baseline session go through App.SaveTestToApi; session tests use
                // the session endpoint through TryRunThreeTimes, and that result goes to
                // SetEntityId.
                if (test.BaselineSessionId.GetValueOrDefault() == 0)
                {
                    Track(await App.SaveTestToApi(test));
                    continue;
                }
                var result = await api.TryRunThreeTimes(() => api.SaveBaselineSessionProfileTestAsync(test.BaselineSessionId.Value, test));
                Track(result);
                await Data.SetEntityId(test.ClientId, result);
            }

            // Tests that already have a server Id: their new or changed results are sent first,
            // then the test-level reasons.
            foreach (var test in realm.All<ProfileTest>().Where(i => i.Id != 0).ToList())
            {
                var sessionId = test.BaselineSessionId.GetValueOrDefault();
                // Takes only results flagged NeedsSync, and ToList snapshots them before any
                // awaits.
                foreach (var testResult in test.Results.Where(i => i.NeedsSync).ToList())
                {
                    if (testResult.Id == 0)
                    {
                        var omitData = testResult.Test.IsXyzDataTest();
                        // A non-zero BaselineSessionId picks the session route; for example, 0
                        // goes to the profile endpoint with test.ProfileId.
                        var result = sessionId != 0
                            ? await api.TryRunThreeTimes(() => api.BaselineSessionAppendTestResultAsync(sessionId, test.Id, testResult, omitData))
                            : await api.TryRunThreeTimes(() => api.AppendTestResultAsync(test.ProfileId, test.Id, testResult, omitData));
                        Track(result);
                        // A failed append leaves Id at 0, so the data upload below is skipped for
                        // this run too.
                        if (result.IsFailure) continue;
                        await Data.SetEntityId(testResult.ClientId, result);
                    }

                    // The data column is sent in its own call once the result exists on the
                    // server; this call is not wrapped in TryRunThreeTimes.
                    if (testResult.UpSyncReasons.Contains(ProfileTestResult.Reason_UploadDataColumn))
                    {
                        var result = sessionId != 0
                            ? await api.BaselineSessionUploadTestResultData(sessionId, test.Id, testResult)
                            : await api.UploadTestResultData(test.ProfileId, test.Id, testResult);
                        Track(result);
                        // A null result leaves the reason in place.
                        if (result != null) await Data.RemoveUpSyncReason(testResult.ClientId, result, ProfileTestResult.Reason_UploadDataColumn);
                    }
                }

                if (!test.NeedsSync) continue;
                // Iterates a copy; reasons other than the three handled ones are skipped and stay
                // stored.
                foreach (var reason in test.UpSyncReasons.ToList())
                {
                    Result<ProfileTest> result = null;
                    if (reason == "TestComplete")
                        result = sessionId != 0
                            ? await api.TryRunThreeTimes(() => api.CompleteBaselineSessionTestAsync(sessionId, test))
                            : await api.TryRunThreeTimes(() => api.CompleteTestAsync(test));
                    else if (reason == "UpdateNote")
                        result = sessionId != 0
                            ? await api.TryRunThreeTimes(() => api.UpdateBaselineSessionTestNote(test))
                            : await api.TryRunThreeTimes(() => api.UpdateProfileTestNote(test));
                    else if (reason == "SafetyCoachEvent")
                        result = await api.TryRunThreeTimes(() => api.SendSafetyCoachAlert(test));
                    else
                        continue;
                    Track(result);
                    await Data.RemoveUpSyncReason(test.ClientId, result, reason);
                }
            }

            // Takes events that are new or flagged; a new event is created and a flagged one is
            // updated.
            foreach (var profileEvent in realm.All<ProfileEvent>().Where(i => i.Id == 0 || i.NeedsSync).ToList())
            {
                if (profileEvent.Id == 0)
                {
                    var result = await api.TryRunThreeTimes(() => api.CreateAsync(profileEvent));
                    Track(result);
                    // A failed create keeps Id 0, so the event is tried again on the next run.
                    if (result.IsFailure) continue;
                    await Data.SetEntityId(profileEvent.ClientId, result);
                    await Data.SetNeedsSync(profileEvent.ClientId, result);
                }
                else
                {
                    var result = await api.TryRunThreeTimes(() => api.UpdateAsync(profileEvent));
                    Track(result);
                    await Data.SetNeedsSync(profileEvent.ClientId, result);
                }
            }

            // Each new or flagged demand is handed to App.SaveDemandToApi.
            foreach (var demand in realm.All<ProfileTestDemand>().Where(i => i.Id == 0 || i.NeedsSync).ToList())
            {
                Track(await App.SaveDemandToApi(demand));
            }

            // All activity logs go in one call and are removed only after it succeeds; logs
            // written during the call are not in the list and stay.
            var activities = realm.All<AccountActivityLog>().ToList();
            if (activities.Any())
            {
                var result = await api.SaveAccountActivities(activities);
                Track(result);
                if (result != null && result.IsSuccess)
                    realm.Write(() => realm.RemoveRange(realm.All<AccountActivityLog>().Where(i => activities.Contains(i))));
            }

            // Reports the first non-null message, or none if every failure was a null result.
            return failures.Any()
                ? Result.Failure(ResultErrorType.Unexpected, failures.FirstOrDefault(i => i != null))
                : Result.Success();
        }

        /// <summary>
        /// Stores a sync payload: a full payload replaces what the server already knew (local
        /// records not yet uploaded stay), a delta is merged by Id and SyncOperation.
        /// </summary>
        private void Apply(SyncInfo syncInfo)
        {
            // Filled inside the transaction and published after it commits.
            var changedProfileIds = new List<int>();
            using (var realm = Data.GetRealmInstance())
            {
                realm.Write(() =>
                {
                    // Clearing and refilling share one transaction, so a throw inside rolls back
                    // and the old data stays.
                    if (syncInfo.IsFullSync) Data.ClearSyncData(realm);
                    // Children move into the stored lists before their parents are added, so each
                    // parent is stored with them.
                    AttachReceivedChildren(syncInfo.OrganizationProtocols, syncInfo.OrganizationSurveys, syncInfo.AllMeasures, syncInfo.Tests);

                    if (syncInfo.AccountProfile != null)
                    {
                        // Only one AccountProfile row is kept; a received one replaces it.
                        realm.RemoveAll<AccountProfile>();
                        realm.Add(syncInfo.AccountProfile, update: true);
                    }

                    // Reference data goes in first, so the protocols and groups read below include
                    // this payload's changes.
                    ProcessSyncEntities(syncInfo.Organizations, realm);
                    ProcessSyncEntities(syncInfo.AccountOrganizations, realm);
                    ProcessSyncEntities(syncInfo.OrgConnects, realm);
                    ProcessSyncEntities(syncInfo.Groups, realm);
                    ProcessSyncEntities(syncInfo.GroupDemandTypePreferences, realm);
                    ProcessSyncEntities(syncInfo.OrganizationSurveys, realm);
                    ProcessSyncEntities(syncInfo.AllMeasures, realm);
                    ProcessSyncEntities(syncInfo.OrganizationProtocols, realm);
                    ProcessSyncEntities(syncInfo.MobileWebviews, realm);

                    var protocols = realm.All<OrganizationProtocol>().ToArray();
                    var groups = realm.All<Group>().ToArray();
                    // Profiles being deleted are not populated; the rest are passed to
                    // PopulateProfile with the stored protocols and groups.
                    foreach (var profile in syncInfo.Profiles.Where(i => i.SyncOperation != SyncOperation.Delete))
                        DataService.PopulateProfile(protocols, groups, profile);
                    ProcessSyncEntities(syncInfo.Profiles, realm);

                    ProcessSyncEntities(syncInfo.Tests, realm);
                    ProcessSyncEntities(syncInfo.ProfileEvents, realm);
                    ProcessSyncEntities(syncInfo.ProfileTestDemands, realm);

                    // Ids come from every changed list, deletions included, and can repeat; for
                    // example, profile 7 plus two of its tests gives 7, 7, 7, and Distinct below
                    // sends just 7.
                    changedProfileIds.AddRange(syncInfo.Profiles.Select(i => i.Id));
                    changedProfileIds.AddRange(syncInfo.Tests.Select(i => i.ProfileId));
                    changedProfileIds.AddRange(syncInfo.ProfileEvents.Select(i => i.ProfileId));
                    changedProfileIds.AddRange(syncInfo.ProfileTestDemands.Select(i => i.ProfileId));

                    // The account's sync position moves in the same transaction as the data it
                    // describes.
                    var account = Data.GetCurrentAccount(realm);
                    if (account != null)
                    {
                        account.SyncValidationId = syncInfo.SyncValidationId;
                        account.LastSyncedOn = syncInfo.LastSyncedOn;
                    }
                });
            }

            // The counter rises and the notices go out only after the write commits, so listeners
            // read stored data.
            SyncCounterSinceLogin++;
            var messenger = Mvx.IoCProvider.Resolve<MvxMessengerHub>();
            messenger.Publish(new SyncMessage(this, syncInfo.LastSyncedOn));
            messenger.Publish(new SyncUpdateProfilesMessage(this, changedProfileIds.Distinct().ToList()));
        }
    }
}
