/*
 * Drives an email-first sign-in screen. A press of the login command checks the email with the
 * server, then either opens the SAML screen or reveals the password field, and a press with the
 * password field showing authenticates. After a successful sign-in, HandleAuthViewModels routes
 * onward and the fields are cleared. On appearing, the screen may start a baseline procedure from
 * a code, show a pending alert, or route past login when an account is stored.
 */
using MvvmCross.Commands;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Managers;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Base;
using Xamarin.Essentials;
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        private string _email;
        private string _password;

        public IMvxAsyncCommand AuthenticateCommand { get; }
        public IMvxAsyncCommand TakeBaselineSessionCommand { get; }
        public IMvxAsyncCommand ForgotPasswordCommand { get; }
        public IMvxAsyncCommand GoToSignUpCommand { get; }
        /// <summary>
        /// When set, the next appearance starts the baseline procedure with this code instead of
        /// running the normal checks.
        /// </summary>
        public string AutomaticBaselineCode { get; set; }
        /// <summary>
        /// Shown once on the next appearance and then cleared.
        /// </summary>
        public string PopupAlertMessage { get; set; }

        public string Email
        {
            get => _email;
            private set => SetProperty(ref _email, value);
        }

        /// <summary>
        /// Fills the email in before the screen opens, e.g. from the SAML screen.
        /// </summary>
        public string InitialEmail
        {
            get => Email;
            set => Email = value;
        }

        public string Password
        {
            get => _password;
            private set => SetProperty(ref _password, value);
        }

        public LoginViewModel()
        {
            AuthenticateCommand = new MvxAsyncCommand(AuthenticateAsync);
            TakeBaselineSessionCommand = new MvxAsyncCommand(TakeBaselineSessionAsync);
            ForgotPasswordCommand = new MvxAsyncCommand(ForgotPassword);
            GoToSignUpCommand = new MvxAsyncCommand(GoToSignUp);
        }

        public async override Task Initialize()
        {
            await base.Initialize();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
        }

        /// <summary>
        /// Clears the first-sync flags each time the login view is created.
        /// </summary>
        public async override void ViewCreated()
        {
            base.ViewCreated();
            App.IsFirstSyncComplete = false;
            App.FirstSyncStarted = false;
        }

        public async override void ViewAppeared()
        {
            // A baseline code takes precedence over the alert and stored-account checks, and it is
            // cleared after use so the next appearance does not rerun it.
            if (!String.IsNullOrEmpty(AutomaticBaselineCode))
            {
                await App.GetCameraPermissions();
                var result = await App.BeginBaselineProcedure(AutomaticBaselineCode);
                AutomaticBaselineCode = null;
            }
            else
            {
                if (PopupAlertMessage != null)
                {
                    await Dialogs.AlertAsync(PopupAlertMessage);
                    PopupAlertMessage = null;
                }
                Account account = App.GetCurrentAccount();
                // A stored account with a nonzero Id counts as signed in, so the user is routed on
                // without logging in.
                if (account != null && account.Id != 0)
                {
                    await App.HandleAuthViewModels(GetType());
                }
            }
            // The base handler runs only after these awaits finish.
            base.ViewAppeared();
        }

        /// <summary>
        /// Validates both fields before calling the API. A failed call returns silently, and an
        /// empty or unsuccessful reply shows the server message, or "Incorrect Password" when there
        /// is none.
        /// </summary>
        public async Task AuthenticateAsync()
        {
            // Setup view state and call API to authenticate
            if (String.IsNullOrEmpty(Email))
            {
                ShowErrorAlert("Please enter an email address.", "Error");
                return;
            }
            if (String.IsNullOrEmpty(Password))
            {
                ShowErrorAlert("Please enter a password.", "Error");
                return;
            }
            ShowLoading("Logging In...");
            var result = await App.AuthenticateAsync(Email, Password);
            HideLoading();

            if (result.IsFailure)
            {
                return;
            }

            if (result.Value == null || !(result.Value.OperationSuccessful))
            {
                bool tryAgainResult = await Dialogs.ConfirmAsync(new ConfirmConfig()
                    .SetTitle("Login Failed")
                    .SetMessage(result.Value?.Message ?? "Incorrect Password")
                    .SetCancelText("Cancel")
                    .SetOkText("Ok"));

                return;
            }

            Account account = App.GetCurrentAccount();
            App.UpdateAppCenterProperties();
            // A successful password sign-in turns shared device mode off.
            App.IsInSharedDeviceMode = false;

            await App.HandleAuthViewModels(GetType());
            // The fields are cleared 500 ms after routing on, not before.
            await Task.Delay(500);
            Email = String.Empty;
            Password = String.Empty;
        }

        private bool _isPasswordShowing;
        private IMvxAsyncCommand _loginPressedCommand;
        private IMvxCommand _changeEmailCommand;

        /// <summary>
        /// Sign-in is email first: the password field shows only once the server has said the
        /// email signs in with a password.
        /// </summary>
        public bool IsPasswordShowing
        {
            get => _isPasswordShowing;
            private set => SetProperty(ref _isPasswordShowing, value);
        }

        public IMvxAsyncCommand LoginPressedCommand => _loginPressedCommand ??= new MvxAsyncCommand(LoginPressedAsync);

        /// <summary>
        /// Going back to the email step clears the password and hides the field, so the next press
        /// checks the email again.
        /// </summary>
        public IMvxCommand ChangeEmailCommand => _changeEmailCommand ??= new MvxCommand(() =>
        {
            Password = String.Empty;
            IsPasswordShowing = false;
        });

        /// <summary>
        /// Lets code run the command directly; because it is async void, the caller gets no task to
        /// await or observe errors on.
        /// </summary>
        public async void LoginPressed()
        {
            await LoginPressedCommand.ExecuteAsync();
        }

        /// <summary>
        /// With the password showing this signs in. Otherwise it asks the server how the email signs
        /// in: single sign-on without a password option goes to the SAML screen, anything else
        /// shows the password field.
        /// </summary>
        private async Task LoginPressedAsync()
        {
            if (IsPasswordShowing)
            {
                await AuthenticateAsync();
                return;
            }
            if (String.IsNullOrEmpty(Email))
            {
                ShowErrorAlert("Please enter an email address.", "Error");
                return;
            }
            ShowLoading("Checking Email...");
            var result = await new ApiService(true).CheckEmailAsync(Email);
            HideLoading();

            // A failed or empty check returns silently and leaves the password field hidden.
            if (result.IsFailure || result.Value == null)
            {
                return;
            }

            // For example, an SSO email with password sign-in disallowed goes to the SAML screen
            // with the email, while SSO with passwords allowed, or any other source, shows the
            // password field.
            if (result.Value.AuthenticationSourceTypeId == (int)AuthenticationSourceType.SamlSso && !result.Value.AllowIxvabexUsernamePassword)
            {
                await Navigation.Navigate<SamlLoginViewModel, string>(Email);
                return;
            }
            IsPasswordShowing = true;
        }

        private async Task ForgotPassword()
        {
            await Navigation.Navigate<ResetPasswordViewModel>();
        }

        /// <summary>
        /// Shows the app build string in an alert.
        /// </summary>
        private async Task DisplayVersion()
        {
            await Dialogs.AlertAsync(DeviceManager.AppBuild);
        }

        private async Task GoToSignUp()
        {
            // Opens an external page in the system-preferred browser instead of an in-app screen.
            await Browser.OpenAsync("https://vendor.example/pricing", BrowserLaunchMode.SystemPreferred);
        }

        /// <summary>
        /// Goes to the screen for entering a baseline code.
        /// </summary>
        private async Task TakeBaselineSessionAsync()
        {
            await Navigation.Navigate<BaselineCodeViewModel>();
        }
    }
}
