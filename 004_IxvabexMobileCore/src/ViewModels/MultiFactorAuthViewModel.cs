/*
 * Backs the multi-factor authentication step. It exposes the current account as JSON for the view.
 * It requests a code by SMS or email and submits the code the user enters, and it records each
 * outcome in the SuccessfulMfaSend and SuccessfulMfaSubmit flags. Both server calls run inside an
 * App sync blocker. A submit that clears the MFA requirement hands control to
 * App.HandleAuthViewModels, while Cancel logs out and closes this step.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class MultiFactorAuthViewModel : BaseViewModel
    {
        private string _json;
        private bool _successfulMfaSend;
        private bool _successfulMfaSubmit;

        public string Json
        {
            get => _json;
            set
            {
                SetProperty(ref _json, value);
                RaisePropertyChanged(() => Json);
            }
        }

        public bool SuccessfulMfaSend
        {
            get => _successfulMfaSend;
            set
            {
                SetProperty(ref _successfulMfaSend, value);
                RaisePropertyChanged(() => SuccessfulMfaSend);
            }
        }

        public bool SuccessfulMfaSubmit
        {
            get => _successfulMfaSubmit;
            set
            {
                SetProperty(ref _successfulMfaSubmit, value);
                RaisePropertyChanged(() => SuccessfulMfaSubmit);
            }
        }

        public string Title { get; } = "Multi-factor Authentication";

        public MultiFactorAuthViewModel()
        {
            Account account = App.GetCurrentAccount();
            // Taken once at construction. If there is no current account, Newtonsoft serializes
            // null as the text "null".
            Json = JsonConvert.SerializeObject(account);
        }

        /// <summary>
        /// Logs out before closing, so leaving this step never leaves a logged-in account behind.
        /// </summary>
        public async Task Cancel()
        {
            await App.LogOutAsync();
            await CloseViewModel();
        }

        public async Task RequestMfaCode(bool isSms)
        {
            var account = App.GetCurrentAccount();

            // Without an account the method returns and leaves SuccessfulMfaSend unchanged.
            if (account == null)
            {
                return;
            }

            try
            {
                Utils.Result.Result result;

                // The sync blocker is disposed as soon as the call returns, whether it succeeds or
                // throws.
                using (App.CreateSyncBlocker())
                {
                    // true selects SMS and false selects email. The phone number is passed with
                    // either choice.
                    result = await App.SendMfaCode(account.Email, account.PhoneNumber, isSms ? MfaVerificationMethod.Sms : MfaVerificationMethod.Email);
                }

                if (result.IsFailure)
                {
                    SuccessfulMfaSend = false;
                }
                else
                {
                    SuccessfulMfaSend = true;
                }
            }
            catch (Exception)
            {
                // Any exception counts as a failed send, so the view receives false rather than an
                // error.
                SuccessfulMfaSend = false;
            }
        }

        public async Task SubmitMfaCode(string code)
        {
            var account = App.GetCurrentAccount();

            if (account == null)
            {
                return;
            }

            try
            {
                Utils.Result.Result<Account> result;

                using (App.CreateSyncBlocker())
                {
                    result = await App.SubmitMfaCode(account.Email, code);
                }

                // A failed result and a missing account both count as a failed submit.
                if (result.IsFailure || result.Value == null)
                {
                    SuccessfulMfaSubmit = false;
                }
                else
                {
                    // The server must report success and also no further MFA requirement. For
                    // example, OperationSuccessful true with MfaIsRequired true gives false.
                    SuccessfulMfaSubmit = result.Value.OperationSuccessful && !result.Value.MfaIsRequired;
                    // The returned account is stored before the check, so it is saved even when
                    // the submit did not clear MFA.
                    await App.SetCurrentAccount(result.Value);

                    if (SuccessfulMfaSubmit)
                    {
                        // The view model's own type is passed so that App can decide which
                        // authentication screen follows this one.
                        await App.HandleAuthViewModels(GetType());
                    }
                    else
                    {
                        var tryAgainResult = await Dialogs.ConfirmAsync(
                            new Acr.UserDialogs.ConfirmConfig()
                            .SetTitle("Authorization Failed")
                            .SetMessage(result.Value?.Message ?? "There was an error submitting your MFA code. Please try again.")
                            .SetCancelText("Cancel")
                            .SetOkText("Ok"));
                    }
                }
            }
            catch (Exception)
            {
                SuccessfulMfaSubmit = false;
            }
        }
    }
}
