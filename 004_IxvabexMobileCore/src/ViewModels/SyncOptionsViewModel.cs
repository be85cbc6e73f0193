/*
 * Shows the account's last sync time and how much data is still waiting to upload, and lets the
 * user start a sync. An UnsyncedDataTracker, built on the first ViewAppearing over a Realm
 * instance, raises change notifications for the derived display properties. ViewDestroy tears the
 * tracker down, so the next appearance builds a fresh one. Changes to the account's LastSyncedOn
 * also refresh SyncDateDisplay, and each appearance re-serializes the unsynced tests into
 * UnsyncedTestJson.
 */
using MvvmCross.Commands;
using Newtonsoft.Json;
using Realms;
using Ixvabex.Mobile.Core.Utils;
using Ixvabex.Mobile.Core.ViewModels.Base;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class SyncOptionsViewModel : BaseViewModel {
        public string Title { get; } = "Sync Options";
        private Entities.Account CurrentAccount { get; }

        /// <summary>
        /// Null until the first ViewAppearing, and null again after ViewDestroy.
        /// </summary>
        private UnsyncedDataTracker _unsyncedData = null;
        public string UnsyncedTestDisplay => _unsyncedData?.UnsyncedTestDisplay;
        public bool HasUnsyncedItems => _unsyncedData?.HasUnsyncedItems ?? false;
        private string _unsyncedTestJson;
        public string UnsyncedTestJson {
            // Never returns null to the view; an unset or cleared value reads as an empty string.
            get => _unsyncedTestJson ?? "";
            private set {
                SetProperty(ref _unsyncedTestJson, value);
                RaisePropertyChanged(nameof(UnsyncedTestJson));
            }
        }

        public SyncOptionsViewModel() {
            CurrentAccount = App.GetCurrentAccount();
            // Only a change to LastSyncedOn, matched by its property name string, refreshes the
            // sync text.
            CurrentAccount.PropertyChanged += (sender, e) => {
                if(e.PropertyName == "LastSyncedOn") RaisePropertyChanged(nameof(SyncDateDisplay));
            };

            // Always passes false, so this command never requests a full sync.
            PerformSyncCommand = new MvxCommand(async () => await PerformSyncAsync(false));
        }
        public override void ViewAppearing() {
            if (_unsyncedData == null) {
                var realm = App.GetRealmInstance();
                // The tracker calls this back whenever its unsynced state changes, refreshing all
                // three dependent properties.
                _unsyncedData = new UnsyncedDataTracker(() => {
                        RaisePropertyChanged(nameof(HasUnsyncedItems));
                        RaisePropertyChanged(nameof(UnsyncedTestDisplay));
                        RaisePropertyChanged(nameof(SyncDateDisplay));
                    });
                _unsyncedData.OnInitialize(realm);
            }

            if(_unsyncedData != null) {
                if(_unsyncedData.UnsyncedTests != null && _unsyncedData.UnsyncedTests.Count > 0) {
                    List<Entities.ProfileTest> tests = new List<Entities.ProfileTest>();
                    foreach (var item in _unsyncedData.UnsyncedTests) {
                        // Copies each test's Results into ApiTestResults so that the serialized
                        // JSON carries them. This changes the tracked test objects themselves.
                        item.ApiTestResults = item.Results.ToList();
                        tests.Add(item);
                    }
                    UnsyncedTestJson = JsonConvert.SerializeObject(tests);
                }
                else {
                    UnsyncedTestJson = null;
                }                
            }
            base.ViewAppearing();
        }

        public override void ViewDestroy(bool viewFinishing = true) {
            base.ViewDestroy(viewFinishing);
            _unsyncedData?.OnDestroy();
            _unsyncedData = null;
        }

        public void ShowNoSyncedTestsDialog() {
            Dialogs.AlertAsync("No unsynced tests currently available", "No Unsynced Tests");
        }

        public string SyncDateDisplay {
            get {
                // A missing LastSyncedOn falls back to the default DateTime before it is converted
                // to local time.
                var date = CurrentAccount.LastSyncedOn.GetValueOrDefault().ToLocalTime();
                var syncDate = new System.Text.StringBuilder();
                // Formats the time as hour, minutes and seconds with AM/PM, then the date as
                // month/day/two-digit year.
                syncDate.Append(string.Format("Last Sync: {0:h:mm:ss tt} on {1:M/d/yy}", date, date));
                if(!string.IsNullOrEmpty(UnsyncedTestDisplay)) {
                    // Picks the verb by count: "1" gives "has" and any other count gives "have".
                    var threeletterverb = UnsyncedTestDisplay == "1" ? "has" : "have";
                    syncDate.Append("\n\n" + UnsyncedTestDisplay + " offline tests " + threeletterverb + " not yet been uploaded to Ixvabex.");
                }
                else if (HasUnsyncedItems) {
                    syncDate.Append("\n\nOffline Ixvabex data has not yet been uploaded to Ixvabex.");
                }
                return syncDate.ToString();
            }
        }

        private async Task PerformSyncAsync(bool isFullSync) {
            var syncResult = await App.PerformSyncAsync(isFullSync);
            // Only a failure is reported to the user; a successful sync shows nothing here.
            if(syncResult.IsFailure) ShowErrorAlert(syncResult.ErrorMessage);
        }

        public IMvxCommand PerformSyncCommand { get; }
    }
}
