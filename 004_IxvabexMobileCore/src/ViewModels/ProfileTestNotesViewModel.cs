using MvvmCross.Commands;
using Realms;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.Core.ViewModels.Base;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Ixvabex.Mobile.Core.ViewModels
{
    /// <summary>
    /// Edits the note of one ProfileTest, found by UniqueId. Saving writes the note, marks the test
    /// for up-sync and replaces App.CurrentTest.
    /// </summary>
    public class ProfileTestNotesViewModel : BaseViewModel<ProfileTestNotesViewModelParameters>
    {
        public string ProfileTestUniqueId { get; set; }
        public int ProfileId { get; set; }
        public string Notes { get; set; }
        public string Title { get; private set; } = "Edit Notes";
        private ProfileTest CurrentOpenProfileTest { get; set; }
        public IMvxAsyncCommand SaveCommand { get; protected set; }
        public IMvxAsyncCommand DismissCommand { get; protected set; }

        public ProfileTestNotesViewModel()
        {
            SaveCommand = new MvxAsyncCommand(SaveAsync);

            DismissCommand = new MvxAsyncCommand(() => Navigation.Close(this));
        }

        public override void Prepare(ProfileTestNotesViewModelParameters parameter)
        {
            ProfileId = parameter.ProfileId;
            ProfileTestUniqueId = parameter.ProfileTestUniqueId;
            Notes = parameter.Notes;
        }

        public override Task Initialize()
        {
            return base.Initialize();
        }

        /// <summary>
        /// There are two paths. With a baseline session active, the note is also written to the
        /// baseline realm, without a sync blocker. Otherwise the write runs under a sync blocker.
        /// </summary>
        private async Task SaveAsync()
        {
            // Update the appropriate values here in realm since the currentTest does not have
            // the appropriate DateStarted value (it would appear the object is frozen).

            /* Check for an active baseline test in progress or uploading */
            if (App.CurrentBaselineSession != null)
            {
                var realm = App.GetRealmInstance();
                using (realm)
                {
                    // Only this object's ClientId is used, to find the same test in a second realm
                    // instance.
                    var existingObject = realm.All<ProfileTest>().Where(x => x.UniqueId == ProfileTestUniqueId).FirstOrDefault();

                    /* First update in normal realm */
                    using (var innerRealm = App.GetRealmInstance())
                    {
                        var innerObject = innerRealm.Find<ProfileTest>(existingObject.ClientId);
                        // If no test has that ClientId, the method returns without closing the
                        // view or touching CurrentTest.
                        if (innerObject == null)
                            return;
                        innerRealm.Write(() =>
                        {
                            innerObject.Note = Notes;
                            innerObject.NeedsSync = true;
                            // Records "UpdateNote" as a reason for the up-sync, next to NeedsSync.
                            innerObject.UpSyncReasons = innerObject.UpSyncReasons.AddIfMissing("UpdateNote");
                        });
                    }
                }

                
                // A new instance is read after the write commits, so updatedObject carries the new
                // note.
                realm = App.GetRealmInstance();
                var updatedObject = realm.All<ProfileTest>().Where(x => x.UniqueId == ProfileTestUniqueId).FirstOrDefault();

                /* Now update in the baseline realm */
                await App.UpdateBaselineSessionTestNote(updatedObject);

                /* Regardless, update CurrentTest entity */
                App.CurrentTest = new TestDataModel();
                // CurrentTest is replaced with a new model filled from the stored object, not
                // edited in place.
                App.CurrentTest.UpdateProperties(updatedObject);
            }
            else
            {
                /* This is to protect against data race collisions in realms between the 'innerRealm' here and the UpSync which is requested */
                var realm = App.GetRealmInstance();

                /* This will prevent the application from co-executing with a SYnc on another thread, and post after the Sync is complete */
                using (App.CreateSyncBlocker())
                {
                    using (realm)
                    {
                        var existingObject = realm.All<ProfileTest>().Where(x => x.UniqueId == ProfileTestUniqueId).FirstOrDefault();

                        /* First update in normal realm */
                        using (var innerRealm = App.GetRealmInstance())
                        {
                            // Same lookup by ClientId as the baseline path, but here it runs while
                            // the sync blocker is held.
                            var innerObject = innerRealm.Find<ProfileTest>(existingObject.ClientId);
                            if (innerObject == null)
                                return;
                            innerRealm.Write(() =>
                            {
                                innerObject.Note = Notes;
                                innerObject.NeedsSync = true;
                                innerObject.UpSyncReasons = innerObject.UpSyncReasons.AddIfMissing("UpdateNote");
                            });
                        }
                    }

                    realm = App.GetRealmInstance();
                    var updatedObject = realm.All<ProfileTest>().Where(x => x.UniqueId == ProfileTestUniqueId).FirstOrDefault();

                    /* Update CurrentTest entity while the SyncBlocker is still acquired */
                    App.CurrentTest = new TestDataModel();
                    // The blocker is released only after this refresh, so a sync cannot run
                    // between the write and the CurrentTest update.
                    App.CurrentTest.UpdateProperties(updatedObject);
                }
            }

            /* Close off this view */
            await Navigation.Close(this);
        }
    }
}
