/*
 * Provides the common base for these view models. The constructor resolves the navigation, app
 * state, HUD, dialog, logging, device, environment, type-resolver and messenger services from the
 * MvvmCross IoC container, so they are ready before any lifecycle call. ViewAppearing reports the
 * concrete type name to App Center analytics when AppService allows it. Helpers wrap error alerts,
 * the loading HUD and language changes. Actions close the view model or reset navigation to the
 * main tabs, and they log out instead when no account is found. A generic variant adds a typed
 * Prepare, and BaseWebViewModel adds environment and page JSON.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;

using Acr.UserDialogs;

using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Microsoft.AppCenter.Analytics;

using Ixvabex.Mobile.Core.Managers;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Utils.Result;

namespace Ixvabex.Mobile.Core.ViewModels.Base
{
    public abstract class BaseViewModel : MvxViewModel
    {
        #region Services
        protected NavigationWrapper Navigation { get; set; }
        protected AppService App { get; set; }
        protected IHudManager Hud { get; set; }
        protected IUserDialogs Dialogs { get; set; }
        protected IMvxLog Log { get; }
        protected IDeviceManager DeviceManager { get; }
        protected IAppEnvironment AppEnvironment { get; }
        protected MvxMessengerHub MessengerHub {  get; }
        protected IViewModelTypeResolver VMResolver { get; }
        #endregion

        protected BaseViewModel()
        {
            // Every service is resolved here, so each one must be registered before any view model
            // is constructed. A missing registration makes Resolve throw.
            Navigation = Mvx.IoCProvider.Resolve<NavigationWrapper>();
            App = Mvx.IoCProvider.Resolve<AppService>();
            Hud = Mvx.IoCProvider.Resolve<IHudManager>();
            Dialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
            Log = Mvx.IoCProvider.Resolve<IMvxLog>();
            DeviceManager = Mvx.IoCProvider.Resolve<IDeviceManager>();
            AppEnvironment = Mvx.IoCProvider.Resolve<IAppEnvironment>();
            VMResolver = Mvx.IoCProvider.Resolve<IViewModelTypeResolver>();
            MessengerHub = Mvx.IoCProvider.Resolve<MvxMessengerHub>();
        }

        public override void ViewAppearing()
        {
            try
            {
                if (App.ShouldTrackViewAppearing())
                {
                    // The event is named after the runtime type. For example, a VideoViewModel
                    // sends the event "VideoViewModel" with Name set to "VideoViewModel".
                    var typeName = GetType().Name;
                    var properties = new System.Collections.Generic.Dictionary<string, string>
                    {
                        { "Name", typeName }
                    };
                    Analytics.TrackEvent(typeName, properties);
                }
            }
            catch (Exception ex)
            {
                // Tracking failures are logged and do not stop the view from appearing.
                DebugHelper.DebugException(ex);
            }

            base.ViewAppeared();
        }

        /***********/
        /* Helpers */
        /***********/
        #region Helpers
        public void ShowErrorAlert(Result result, string title = "Error") => Dialogs.Alert(result.ErrorMessage, title, null);

        public void ShowErrorAlert(string message, string title = "Error") => Dialogs.Alert(message, title, null);

        public void ShowLoading(string message = "Processing...") => Hud.Show(message);

        /// <summary>
        /// Virtual so that subclasses can change how loading is hidden.
        /// </summary>
        public virtual void HideLoading() => Hud.Dismiss();

        /// <summary>
        /// Called by the web pages' changeLanguage message with a code such as "ES" or "FR".
        /// </summary>
        public void ChangeLanguage(string languageCode) => App.CurrentLanguageCode = languageCode;
        #endregion

        /***********/
        /* Actions */
        /***********/
        #region Actions
        public async Task CloseViewModel()
        {
            await Navigation.Close(this);
        }

        /// <summary>
        /// This method handles resetting the main tab view model back to it's
        /// root state.
        /// </summary>
        /// <returns>The main tab view model.</returns>
        public async Task ResetMainTabViewModel()
        {
            var currentAccount = App.GetCurrentAccount();

            // If the account can't be found, trigger a logout and stop the command's execution
            if (currentAccount == null)
            {
                // With no current account the user is logged out and no navigation takes place.
                await App.LogOutAsync();

                return;
            }
            
            // To support iOS 10.3.4, we need to use the alternate reset navigation used when changing
            // organizations.
            var parameters = new MvxBundle(new System.Collections.Generic.Dictionary<string, string>
            {
                { "TransitionModeKey", "TransitionModeSetRootViewControllerNoNavigation" },
                { "NavigationModeKey", "NavigationModeClearStack" }
            });
            // The bundle asks for a new root with the navigation stack cleared, so no earlier
            // screen remains beneath the main tabs.
            await Navigation.Navigate<MainTabViewModel>(parameters);
        }
        #endregion
    }

    public abstract class BaseViewModel<TParameter> : BaseViewModel, IMvxViewModel<TParameter>
    {
        /// <summary>
        /// MvvmCross passes the navigation parameter here before Initialize, and subclasses store
        /// it.
        /// </summary>
        public abstract void Prepare(TParameter parameter);

        protected BaseViewModel() : base() { }
    }

    /// <summary>
    /// Base web view model which contains the environment and page JSON
    /// </summary>
    public class BaseWebViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the environment JSON that web pages receive alongside Json.
        /// </summary>
        private string _environmentJson;
        public string EnvironmentJson
        {
            get { return _environmentJson; }
            set { SetProperty(ref _environmentJson, value); RaisePropertyChanged(() => EnvironmentJson); }
        }

        private string _json;
        public string Json
        {
            get { return _json; }
            set { SetProperty(ref _json, value); RaisePropertyChanged(() => Json); }
        }
    }
}
