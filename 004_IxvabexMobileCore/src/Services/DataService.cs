using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Logging;
using Realms;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Entities.Interfaces;
using Ixvabex.Mobile.Core.Utils.Result;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Ixvabex.Mobile.Core.Services
{
    /// <summary>
    /// Service for fetching and persisting to local Realm database
    /// </summary>
    public class DataService
    {
        /// <summary>
        /// Every Realm instance this service opens uses RealmConfig, so the file name, schema
        /// version and key set in the constructor apply to all reads and writes here.
        /// </summary>
        private IMvxLog Log { get; }
        private RealmConfiguration RealmConfig { get; }
        /// <summary>
        /// Raising this value runs MigrationCallback once on devices whose stored schema is lower;
        /// each list of account schema versions must stay at or below this value to take effect.
        /// </summary>
        const ulong schemaVersion = 40;

        /// <summary>
        /// Set by MigrationCallback and cleared by the first GetValidationId call, so only one sync
        /// request after an upgrade goes out without a validation id.
        /// </summary>
        private bool _forceFullSync { get; set; }

        public DataService(bool isReadyCheck)
        {
            Log = Mvx.IoCProvider.Resolve<IMvxLogProvider>().GetLogFor<DataService>();

            // The ready-check mode keeps a separate file, so clearing or migrating one store never
            // touches the other.
            if (!isReadyCheck)
            {
                RealmConfig = new RealmConfiguration("Ixvabex.realm")
                {
                    SchemaVersion = schemaVersion,
                    EncryptionKey = new byte[64] /* 64-byte encryption key placeholder */
                    ,
                    MigrationCallback = (migration, oldSchemaVersion) =>
                    {
                        // Migration runs only when the stored schema is older than schemaVersion,
                        // so the next sync after any upgrade is a full one.
                        _forceFullSync = true;

                        //if current schema updates accounts, then clear it on upgrade
                        var accountSchemaUpdates = new ulong[] { 7, 11, 13, 19, 20, 23 };

                        // Clears accounts if any listed version lies in (old, current]. Example:
                        // upgrading from 18 to 40 crosses 19, 20 and 23 and clears; from 23 to 40
                        // crosses none and keeps accounts.
                        var needsClear = accountSchemaUpdates.Any(x => oldSchemaVersion < x && x <= schemaVersion);
                        if (needsClear)
                        {
                            // Removing the account also removes its SyncValidationId, so a later
                            // sync cannot send a stale id.
                            migration.NewRealm.RemoveAll(nameof(Account));
                        }
                    }
                };
            }
            else
            {
                RealmConfig = new RealmConfiguration("ReadyCheck.realm")
                {
                    SchemaVersion = schemaVersion,
                    EncryptionKey = new byte[64] /* 64-byte encryption key placeholder */
                    ,
                    MigrationCallback = (migration, oldSchemaVersion) =>
                    {
                        _forceFullSync = true;

                        //if current schema updates accounts, then clear it on upgrade
                        var accountSchemaUpdates = new ulong[] { 7, 11, 13, 19, 20, 21 };

                        // Same rule as the main store, but this list ends at 21 instead of 23, so
                        // an upgrade from 21 or 22 keeps ready-check accounts.
                        var needsClear = accountSchemaUpdates.Any(x => oldSchemaVersion < x && x <= schemaVersion);
                        if (needsClear)
                        {
                            migration.NewRealm.RemoveAll(nameof(Account));
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Opens a new instance on each call; callers that pass no realm to the lookup methods get
        /// objects tied to that instance and thread.
        /// </summary>
        public Realm GetRealmInstance() => Realm.GetInstance(RealmConfig);
        public async Task<Realm> GetRealmInstanceAsync() => await Realm.GetInstanceAsync(RealmConfig);

        /// <summary>
        /// Returns the current ClientValidationId for current account, if there is one
        /// </summary>
        public string GetValidationId()
        {
            //When database schema updates, that indicates we have discarded record that allow
            //us to know which objects were previously synced
            //This causes a situation where we need to do a full sync, so we send a blank validation ID
            if (_forceFullSync)
            {
                // Reset before returning, so only the first call after a migration returns null
                // and later calls go back to the stored account id.
                _forceFullSync = false;
                // A null id asks the server for a full sync instead of changes since the last
                // validation id.
                return null;
            }
            else
            {
                // Null when no account is stored, the same value as the forced full sync case.
                return GetCurrentAccount()?.SyncValidationId;
            }
        }

        /// <summary>
        /// Gets the current logged in account if there is one
        /// </summary>
        public Account GetCurrentAccount(Realm realm = null)
        {
            // The store holds at most one logged-in account, so the first row is taken as current.
            var account = (realm ?? GetRealmInstance()).All<Account>()
                .FirstOrDefault();
            return account;
        }

        /// <summary>
        /// Gets the current logged in account's profile if there is one
        /// </summary>
        public AccountProfile GetCurrentAccountProfile(Realm realm = null)
        {
            var accountProfile = (realm ?? GetRealmInstance()).All<AccountProfile>().FirstOrDefault();
            if (accountProfile != null)
            {
                // Profile is filled in here by matching ProfileId; it is null when no profile with
                // that id is stored.
                accountProfile.Profile = (realm ?? GetRealmInstance()).All<Profile>().Where(x => x.Id == accountProfile.ProfileId).FirstOrDefault();
            }

            return accountProfile;
        }

        /// <summary>
        /// Removes all data
        /// </summary>
        public async Task<Result> ClearAllDataAsync()
        {
            try
            {
                using (var realm = await GetRealmInstanceAsync())
                {
                    // All removals run in one write transaction, so a failure part-way leaves
                    // every type in place.
                    await realm.WriteAsync(tmpRealm =>
                    {
                        tmpRealm.RemoveAll<Account>();
                        tmpRealm.RemoveAll<AccountProfile>();
                        tmpRealm.RemoveAll<AccountOrganization>();
                        tmpRealm.RemoveAll<Group>();
                        tmpRealm.RemoveAll<GroupPreferences>();
                        tmpRealm.RemoveAll<Organization>();
                        // AccountOrganization is already removed three lines above; removing it
                        // again is harmless and matches nothing.
                        tmpRealm.RemoveAll<AccountOrganization>();
                        tmpRealm.RemoveAll<OrganizationProtocol>();
                        tmpRealm.RemoveAll<OrgConnect>();
                        tmpRealm.RemoveAll<Profile>();
                        tmpRealm.RemoveAll<ProfileEvent>();
                        tmpRealm.RemoveAll<ProfileTest>();
                        tmpRealm.RemoveAll<ProfileTestDemand>();
                        tmpRealm.RemoveAll<ProfileTestResult>();
                        tmpRealm.RemoveAll<Protocol>();
                        tmpRealm.RemoveAll<ProtocolTest>();
                        tmpRealm.RemoveAll<RegulationMeasure>();
                    });
                }
            }
            catch (Exception e)
            {
                // Exceptions are caught and turned into a failed Result, so callers must check the
                // Result instead of catching.
                DebugHelper.DebugException(e);
                Log.ErrorException("Failed to clear all data", e);
                return Result.Failure(ResultErrorType.Unexpected);
            }

            return Result.Success();
        }

        /// <summary>
        /// Removes all Profile data and related test data to prepare for new data
        /// </summary>
        public async Task<Result> ClearProfileAndTestDataAsync()
        {
            try
            {
                using (var realm = await GetRealmInstanceAsync())
                {
                    // Only profile, group and test types are removed; accounts, organizations and
                    // protocols stay.
                    await realm.WriteAsync(tmpRealm =>
                    {
                        tmpRealm.RemoveAll<Group>();
                        tmpRealm.RemoveAll<GroupPreferences>();
                        tmpRealm.RemoveAll<Profile>();
                        tmpRealm.RemoveAll<ProfileEvent>();
                        tmpRealm.RemoveAll<ProfileTest>();
                        tmpRealm.RemoveAll<ProfileTestDemand>();
                        tmpRealm.RemoveAll<ProfileTestResult>();
                    });
                }
            }
            catch (Exception e)
            {
                DebugHelper.DebugException(e);
                Log.ErrorException("Failed to clear profile and test data", e);
                return Result.Failure(ResultErrorType.Unexpected);
            }

            return Result.Success();
        }

        /// <summary>
        /// Clear any data that is being synced as a group
        /// </summary>
        public void ClearSyncData(Realm realm)
        {
            // The caller must already be inside a write transaction on this realm, since no write
            // is opened here.
            realm.RemoveAll<AccountProfile>();
            realm.RemoveAll<AccountOrganization>();
            realm.RemoveAll<Group>();
            realm.RemoveAll<GroupPreferences>();
            realm.RemoveAll<Organization>();
            realm.RemoveAll<OrganizationProtocol>();
            realm.RemoveAll<OrgConnect>();
            realm.RemoveAll<Profile>();
            realm.RemoveAll<Protocol>();
            realm.RemoveAll<ProtocolTest>();
            realm.RemoveAll<RegulationMeasure>();

            //cleanup data that already has an id, and gets completely replaced
            realm.RemoveRange(realm.All<ProfileEvent>().Where(i => i.Id != default(int)));
            // Records with Id 0 were created on the device and not yet sent to the server, so they
            // are kept for upload; records with a server Id are dropped and come back from the
            // server.
            realm.RemoveRange(realm.All<ProfileTest>().Where(i => i.Id != default(int)));
            realm.RemoveRange(realm.All<ProfileTestDemand>().Where(i => i.Id != default(int)));
            realm.RemoveRange(realm.All<ProfileTestResult>().Where(i => i.Id != default(int)));
        }

        /// <summary>
        /// Assigns the protocol and groups to the given profile
        /// </summary>
        public static void PopulateProfile(OrganizationProtocol[] allProtocols, Group[] allGroups, Profile profile)
        {
            //populate protocol
            profile.OrgProtocol = allProtocols.FirstOrDefault(i => i.Id == profile.ProtocolId);

            //populate groups
            foreach (var group in allGroups.Where(i => profile.GroupIds.Contains(i.Id)))
            {
                // Groups are appended, so calling this twice on the same profile adds each group
                // twice.
                profile.Groups.Add(group);
            }
        }

        /// <summary>
        /// Assigns the group to the given session
        /// </summary>
        public void PopulateBaselineSession(BaselineSession session)
        {
            var groupId = session.GroupId;
            // A GroupId of 0 means no group, so Group is left as it is.
            if (groupId == default(int)) return;
            var realm = GetRealmInstance();
            session.Group = realm.All<Group>().FirstOrDefault(i => i.Id == groupId);
        }

        public T GetById<T>(int id, Realm realm = null) where T : RealmObject, ISyncEntity
        {
            if (realm == null) realm = GetRealmInstance();
            // Looks up by server Id; records not yet sent still have Id 0 and would all match an
            // id of 0.
            return realm.All<T>().Where(i => i.Id == id).FirstOrDefault();
        }

        public T GetByClientId<T>(string clientId, Realm realm = null) where T : RealmObject
        {
            if (realm == null) realm = GetRealmInstance();
            // Find looks up by primary key, so the client id must be the primary key of T.
            return realm.Find<T>(clientId);
        }

        public T Get<T>(Expression<Func<T, bool>> expression, Realm realm = null) where T : RealmObject
        {
            if (realm == null) realm = GetRealmInstance();
            return realm.All<T>().Where(expression).FirstOrDefault();
        }

        /// <summary>
        /// Sets the EntityId of an object that was just created in Api, so it can be synced later
        /// </summary>
        public async Task SetEntityId<T>(string clientId, Result<T> apiResult) where T : RealmObject, ISyncEntity
        {
            if (apiResult.IsSuccess)
            {
                await Task.Run(() =>
                {
                    using (var realm = GetRealmInstance())
                    {
                        // The record may have been removed, for example by a sync clear, while the
                        // request was running; then nothing is written.
                        var entity = realm.Find<T>(clientId);
                        if (entity == null) return;
                        // Storing the server Id marks the record as sent, so ClearSyncData may
                        // later remove and replace it.
                        realm.Write(() => entity.Id = apiResult.Value.Id);
                    }
                });
            }
            else
            {
                Log.Debug("Error creating T: ClientId = " + clientId);
            }
        }

        /// <summary>
        /// Marks an object that was just updated in Api as no longer needing sync
        /// </summary>
        public async Task SetNeedsSync<T>(string clientId, Result<T> apiResult) where T : RealmObject, ISyncUpdatable
        {
            if (apiResult.IsSuccess)
            {
                await Task.Run(() =>
                {
                    using (var realm = GetRealmInstance())
                    {
                        var entity = realm.Find<T>(clientId);
                        if (entity == null) return;
                        // Other records keep NeedsSync as it is, so a failed request leaves the
                        // record to be sent again.
                        realm.Write(() => entity.NeedsSync = false);
                    }
                });
            }
            else
            {
                Log.Debug("Error updating T: ClientId = " + clientId);
            }
        }

        /// <summary>
        /// Sets the EntityId of a result that was newly created, and requires blob storage of any file attachments
        /// </summary>
        public async Task SetEntityId(string clientId, Result<ProfileTestResult> apiResult)
        {
            if (apiResult.IsSuccess)
            {
                await Task.Run(() =>
                {
                    using (var realm = GetRealmInstance())
                    {
                        var entity = realm.Find<ProfileTestResult>(clientId);
                        if (entity == null) return;
                        // Pending upload reasons, such as file attachments, keep NeedsSync true
                        // after creation so they are sent in later calls.
                        var upSyncReasons = entity.UpSyncReasons;

                        realm.Write(() =>
                        {
                            entity.NeedsSync = upSyncReasons.Any();
                            entity.Id = apiResult.Value.Id;
                        });
                    }
                });
            }
            else
            {
                Log.Debug("Error creating ProfileTestResult: ClientId = " + clientId);
            }
        }

        /// <summary>
        /// Marks the upSync reason as complete, which may mean the record no longer needs sync, or still  does
        /// </summary>
        public async Task RemoveUpSyncReason(string clientId, Result<ProfileTestResult> apiResult, string upSyncReason)
        {
            if (apiResult.IsSuccess)
            {
                await Task.Run(() =>
                {
                    using (var realm = GetRealmInstance())
                    {
                        var entity = realm.Find<ProfileTestResult>(clientId);
                        if (entity == null) return;
                        var upSyncReasons = entity.UpSyncReasons;
                        // The list is changed before the write; it is saved back in the
                        // transaction below.
                        upSyncReasons.Remove(upSyncReason);

                        realm.Write(() =>
                        {
                            // NeedsSync stays true while any reason is left. Example: reasons {a,
                            // b} minus a leaves {b}, so the record is still sent again.
                            entity.NeedsSync = upSyncReasons.Any();
                            entity.UpSyncReasons = upSyncReasons;
                        });
                    }
                });
            }
            else
            {
                Log.Debug("Error updating ProfileTestResult: ClientId = " + clientId);
            }
        }

        /// <summary>
        /// Marks the upSync reason as complete, which may mean the record no longer needs sync, or still  does
        /// </summary>
        public async Task RemoveUpSyncReason(string clientId, Result<ProfileTest> apiResult, string upSyncReason)
        {
            if (apiResult.IsSuccess)
            {
                await Task.Run(() =>
                {
                    using (var realm = GetRealmInstance())
                    {
                        var entity = realm.Find<ProfileTest>(clientId);
                        if (entity == null) return;
                        var upSyncReasons = entity.UpSyncReasons;
                        // Removing a reason that is not in the list leaves it unchanged, so
                        // NeedsSync stays as before.
                        upSyncReasons.Remove(upSyncReason);

                        realm.Write(() =>
                        {
                            entity.NeedsSync = upSyncReasons.Any();
                            entity.UpSyncReasons = upSyncReasons;
                        });
                    }
                });
            }
            else
            {
                Log.Debug("Error updating ProfileTest: ClientId = " + clientId);
            }
        }
    }
}
