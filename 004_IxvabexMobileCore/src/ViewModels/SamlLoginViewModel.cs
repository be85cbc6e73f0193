/*
 * Drives a SAML single sign-on for an email address passed in as the navigation parameter.
 * LoginUrl and GetTokenUrl build SAML service addresses with every query value URL-encoded. After
 * the web flow, the view places the account JSON in SamlAccountJson, and HandleLogin deserializes
 * it and finishes authentication through App. Cancel logs out and resets navigation to the login
 * screen. LoginWithPassword opens the login screen with the email prefilled.
 */
using Ixvabex.Mobile.Core.Entities;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft;
using System.Net.Http;
using Realms;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Microsoft.AppCenter.Crashes;
using Ixvabex.Mobile.Core.ViewModels.Base;
using Newtonsoft.Json;
using Microsoft.AppCenter.Analytics;
using Plugin.FirebasePushNotification;
using Ixvabex.Mobile.Core.Extensions;
using Xamarin.Essentials;
using System.Net.Http.Headers;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Plugin.LocalNotifications;
using Plugin.LocalNotifications.Abstractions;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class SamlLoginViewModel : BaseViewModel<string>
    {
        public string Title { get; } = "Saml Login";
        public string Email { get; set; }
        private string _json;
        private string _samlAccountJson;

        public IMvxAsyncCommand HandleLoginCommand { get; }
        public IMvxAsyncCommand CancelCommand { get; }

        public string LoginUrl
        {
            get
            {
                var url = $"{AppEnvironment.SamlBaseUrl}/login?email={WebUtility.UrlEncode(Email)}&mobileSso=true";
                return url;
            }
        }

        public string Json
        {
            get { return _json; }
            // SetProperty already raises a notice when the value differs. The extra call raises
            // another one, even when the value is unchanged.
            set { SetProperty(ref _json, value); RaisePropertyChanged(() => Json); }
        }

        public string SamlAccountJson
        {
            get { return _samlAccountJson; }
            set { SetProperty(ref _samlAccountJson, value); RaisePropertyChanged(() => SamlAccountJson); }
        }

        /// <summary>
        /// Serializes the current account into Json at construction, before Prepare has set Email.
        /// A null account serializes to the text null.
        /// </summary>
        public SamlLoginViewModel()
        {
            var account = App.GetCurrentAccount();

            Json = JsonConvert.SerializeObject(account);
            HandleLoginCommand = new MvxAsyncCommand(HandleLogin);
            CancelCommand = new MvxAsyncCommand(Cancel);
        }

        public override void Prepare(string parameter)
        {
            Email = parameter;
        }

        public async Task Cancel()
        {
            await CancelWithMessage();
        }

        /// <summary>
        /// Shows the alert only for a non-empty message, then logs out. It then navigates to
        /// LoginViewModel with a bundle asking for a new root and a cleared stack, so this screen
        /// can't be returned to.
        /// </summary>
        public async Task CancelWithMessage(string errorMessage = null)
        {
            if (!string.IsNullOrEmpty(errorMessage))
            {
                await Dialogs.AlertAsync(errorMessage);
            }

            await App.LogOutAsync();

            await Navigation.Navigate<LoginViewModel>(new MvxBundle(new Dictionary<string, string>
            {
                {"TransitionModeKey", "TransitionModeSetRootViewController" },
                {"NavigationModeKey", "NavigationModeClearStack" }
            }));
        }

        /// <summary>
        /// The LoginViewModel is built directly so InitialEmail is set before navigating. It uses
        /// the same root-replacing bundle.
        /// </summary>
        public async Task LoginWithPassword()
        {
            var initialVm = new LoginViewModel { InitialEmail = Email };

            await Navigation.Navigate(initialVm, new MvxBundle(new Dictionary<string, string>
            {
                {"TransitionModeKey", "TransitionModeSetRootViewController" },
                {"NavigationModeKey", "NavigationModeClearStack" }
            }));
        }

        public async Task HandleLogin()
        {
            try
            {
                // Unknown JSON members are ignored. A null SamlAccountJson makes DeserializeObject
                // throw, and the catch below handles it.
                var loginResult = JsonConvert.DeserializeObject<Account>(SamlAccountJson, new JsonSerializerSettings
                {
                    MissingMemberHandling = MissingMemberHandling.Ignore
                });

                // Authentication must finish before the account is read, App Center properties are
                // updated and the next screens are chosen.
                await App.AuthenticatePartTwo(Email, loginResult);

                App.GetCurrentAccount();

                App.UpdateAppCenterProperties();

                // Shared-device mode is cleared before HandleAuthViewModels receives this view
                // model's type.
                App.IsInSharedDeviceMode = false;
                await App.HandleAuthViewModels(this.GetType());

                HideLoading();
            }
            catch (Exception ex)
            {
                HideLoading();
                Crashes.TrackError(ex);
                await Dialogs.AlertAsync("Login failed. Please try again.");
            }
        }

        /// <summary>
        /// Builds the token-exchange address from device details, the email and the given token.
        /// Each value is URL-encoded, so characters such as &amp; or + can't split the query.
        /// </summary>
        public string GetTokenUrl(string token)
        {
            var url = $"{AppEnvironment.SamlBaseUrl}/get-mobile-token"
                      + $"?deviceId={WebUtility.UrlEncode(DeviceManager.DeviceId)}"
                      + $"&deviceName={WebUtility.UrlEncode(DeviceManager.DeviceName)}"
                      + $"&appVersion={WebUtility.UrlEncode(DeviceManager.AppVersion)}"
                      + $"&platform={WebUtility.UrlEncode(DeviceManager.Platform)}"
                      + $"&osVersion={WebUtility.UrlEncode(DeviceManager.OsVersion)}"
                      + $"&email={WebUtility.UrlEncode(Email)}"
                      + $"&token={WebUtility.UrlEncode(token)}";
            return url;
        }
    }
}
