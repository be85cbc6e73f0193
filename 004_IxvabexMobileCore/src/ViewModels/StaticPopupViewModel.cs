/*
 * Drives a popup screen whose content is picked by a page-type key, which is serialized to JSON
 * for the view. The popup can close in four ways: the user taps okay, the user taps cancel, a sync
 * message arrives while it shows the initial loading screen, or a polling loop started in
 * ViewAppeared reaches AutoCloseUtcTime or its tick limit. CloseCalled is the shared flag that
 * ends the polling loop and keeps AutoCloseFinished from running twice or after a button tap. The
 * static helpers choose a page-type key from the app environment's IsImpairment flag.
 */
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Ixvabex.Mobile.Core.Utils.MessengerModels;
using Ixvabex.Mobile.Core.ViewModels.Base;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.Core.ViewModels {

    public class StaticPopupViewModel : BaseViewModel {
        /// <summary>
        /// Held so ViewDestroy can dispose the messenger subscription made in the constructor.
        /// </summary>
        public readonly MvxSubscriptionToken _syncSubscriptionToken;
        public bool HideNavigation { get; set; }
        public string PageType { get; set; }
        public bool CloseCalled { get; set; } = false;
        public Func<Task> OkayAction { get; set; }
        public IMvxAsyncCommand OkayCommand { get; }
        public IMvxAsyncCommand CancelCommand { get; }
        /// <summary>
        /// While this is null, ViewAppeared starts no polling loop.
        /// </summary>
        public DateTime? AutoCloseUtcTime { get; set; } = null;
        /// <summary>
        /// Read only by OkayClicked, and only on iOS, to close the popup before OkayAction runs.
        /// </summary>
        public bool ShouldCloseAfterOkayActionIos { get; set; }

        public StaticPopupViewModel() {
            OkayCommand = new MvxAsyncCommand(OkayClicked);
            CancelCommand = new MvxAsyncCommand(CancelClicked);
            _syncSubscriptionToken = MessengerHub.Subscribe<SyncMessage>(async (message) => await SyncFinishedHandler());
        }

        public override async void ViewAppeared() {
            base.ViewAppeared();

            // Polls every 500 ms until a button or another close path sets CloseCalled.
            if (AutoCloseUtcTime != null) {
                int count = 0;
                while (!CloseCalled) {
                    await Task.Delay(500);
                    ++count;
                    var now = DateTime.UtcNow;
                    // && binds tighter than ||, so count > 30 closes the popup on its own. The
                    // popup therefore closes after at most 31 ticks, about 15.5 seconds, even if
                    // AutoCloseUtcTime is later.
                    if (AutoCloseUtcTime != null && now > AutoCloseUtcTime || count > 30) {
                        await AutoCloseFinished();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Anonymous object whose single snake_case key page_type is what DataJson sends to the
        /// view.
        /// </summary>
        public object DataObject => new {
            page_type = PageType,
        };

        public string DataJson => Newtonsoft.Json.JsonConvert.SerializeObject(DataObject);

        /// <summary>
        /// Sync messages are ignored unless the popup is showing the initial loading screen key.
        /// </summary>
        private async Task SyncFinishedHandler() {
            if (PageType == InitialLoadingScreen()) {
                await AutoCloseFinished();
            }
        }

        /// <summary>
        /// When OkayAction is set, that action alone decides what happens next. Otherwise the code
        /// moves to the main tabs first and then closes this popup.
        /// </summary>
        public async Task AutoCloseFinished() {
            if (CloseCalled == false) {
                CloseCalled = true;
                if (OkayAction != null) {
                    await OkayAction();
                }
                else {
                    await Navigation.Navigate<MainTabViewModel>();
                    await Navigation.Close(this);
                }
            }
        }

        /// <summary>
        /// Closing depends on the platform. On iOS the popup closes before OkayAction runs, if
        /// there is no action or ShouldCloseAfterOkayActionIos is set. On Android it closes after
        /// the action. On other platforms this method does not close it.
        /// </summary>
        private async Task OkayClicked() {
            CloseCalled = true;
            if (OkayAction == null || ShouldCloseAfterOkayActionIos) {
                if (DeviceInfo.Platform == DevicePlatform.iOS) await Navigation.Close(this);
            }

            if (OkayAction != null) {
                await OkayAction();
            }

            if (DeviceInfo.Platform == DevicePlatform.Android) await Navigation.Close(this);
        }

        /// <summary>
        /// Cancel never runs OkayAction.
        /// </summary>
        private async Task CancelClicked() {
            CloseCalled = true;
            await Navigation.Close(this);
        }

        /// <summary>
        /// Each helper resolves IAppEnvironment from the IoC container on every call.
        /// </summary>
        public static string AppDownloadedPopup() {
            var appEnvironment = MvvmCross.Mvx.IoCProvider.Resolve<Services.IAppEnvironment>();

            return appEnvironment.IsImpairment ? "readycheckdownloadintro" : "swaydownloadintro";
        }

        public static string BeforeProfileCreation() {
            var appEnvironment = MvvmCross.Mvx.IoCProvider.Resolve<Services.IAppEnvironment>();
            return appEnvironment.IsImpairment ? "readycheckintroexplanation" : "swayintroexplanation";
        }

        public static string BeforeFirstBaselineSession() {
            var appEnvironment = MvvmCross.Mvx.IoCProvider.Resolve<Services.IAppEnvironment>();
            return appEnvironment.IsImpairment ? "readycheckbaselineexplanation" : "swaybaselineexplanation";
        }

        public static string BeforeEachTestSession() {
            var appEnvironment = MvvmCross.Mvx.IoCProvider.Resolve<Services.IAppEnvironment>();
            // Returns the same key in either environment.
            return appEnvironment.IsImpairment ? "pretestinstructions" : "pretestinstructions";
        }

        public static string InitialLoadingScreen() {
            var appEnvironment = MvvmCross.Mvx.IoCProvider.Resolve<Services.IAppEnvironment>();
            return appEnvironment.IsImpairment ? "readycheckloadingscreen" : "swayloadingscreen";
        }

        public override void ViewDestroy (bool viewFinishing = true) {
            try {
                // Exceptions from disposal are swallowed so that base.ViewDestroy still runs.
                _syncSubscriptionToken?.Dispose();
            } catch (Exception) {
            }
            base.ViewDestroy (viewFinishing);
        }
    }
}
