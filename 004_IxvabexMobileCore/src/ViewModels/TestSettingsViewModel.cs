/*
 * Edits the current account's test settings stored in Realm. The constructor makes sure the
 * account has a TestSettingsModel, creating one with VomsMetronomeBpm 180 when it is missing, and
 * keeps a reference to it. Each appearance serializes that model into Json for the view.
 * SaveSettings replaces the account's model in a write transaction, closes the screen on success,
 * and reports the outcome through IsChangeSuccessful.
 */
using MvvmCross.Commands;
using Realms;
using Ixvabex.Mobile.Core.ViewModels.Base;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class TestSettingsViewModel : BaseViewModel
    {
        public string Title { get; } = "Test Settings";

        private string _json;
        public string Json
        {
            get => _json;
            set
            {
                SetProperty(ref _json, value);
                RaisePropertyChanged(nameof(Json));
            }
        }

        private bool _isChangeSuccessful = false;
        public bool IsChangeSuccessful
        {
            get => _isChangeSuccessful;
            set
            {
                SetProperty(ref _isChangeSuccessful, value);
                RaisePropertyChanged(nameof(IsChangeSuccessful));
            }
        }

        public bool IsFromMoreTab { get; set; }
        public TestSettingsModel TestSettingsModel { get; set; }

        public TestSettingsViewModel()
        {
            if (App.GetCurrentAccount()?.TestSettingsModel == null)
            {
                // The using block disposes this realm instance once the default settings are
                // written.
                using (var realm = App.GetRealmInstance())
                {
                    var account = App.GetCurrentAccount(realm);
                    realm.Write(() => account.TestSettingsModel = new TestSettingsModel { VomsMetronomeBpm = 180 });
                }
            }

            // Read through a fresh GetCurrentAccount call, so the model written above is picked
            // up.
            TestSettingsModel = App.GetCurrentAccount()?.TestSettingsModel;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            UpdateData();
        }

        public async Task Cancel()
        {
            await CloseViewModel();
        }

        public async Task SaveSettings(TestSettingsModel testSettingsModel)
        {
            try
            {
                using (var realm = App.GetRealmInstance())
                {
                    var account = App.GetCurrentAccount(realm);
                    // The passed object replaces the account's model as a whole. If the write or
                    // the close throws, IsChangeSuccessful ends up false.
                    realm.Write(() => account.TestSettingsModel = testSettingsModel);
                }
                IsChangeSuccessful = true;
                await Navigation.Close(this);
            }
            catch
            {
                IsChangeSuccessful = false;
            }
        }

        private async Task UpdateData()
        {
            try
            {
                // A serialization error is swallowed and leaves Json at its previous value.
                Json = JsonConvert.SerializeObject(TestSettingsModel);
            }
            catch
            {
            }
        }

    }
}
