using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Utils.Result;
using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.ViewModels
{
    /// <summary>
    /// Forgot-password screen opened from the login screen: takes an e-mail address and asks the
    /// server to send a password reset to it.
    /// </summary>
    public class ResetPasswordViewModel : BaseViewModel
    {
        private string _email;

        public IMvxAsyncCommand SubmitResetPasswordCommand { get; }
        public IMvxAsyncCommand ReturnToLoginCommand { get; }

        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        public ResetPasswordViewModel()
        {
            SubmitResetPasswordCommand = new MvxAsyncCommand(SubmitResetPassword);
            ReturnToLoginCommand = new MvxAsyncCommand(CloseViewModel);
        }

        public async Task SubmitResetPassword()
        {
            if (String.IsNullOrWhiteSpace(Email))
            {
                ShowErrorAlert("Please enter an email address.", "Error");
                return;
            }

            ShowLoading("Sending...");
            Result result = await App.ForgotPassword(Email.Trim());
            HideLoading();

            if (result.IsFailure)
            {
                ShowErrorAlert(result);
                return;
            }

            // The server answers with the account, whose message explains the outcome. The screen
            // stays open when the server refuses, so the address can be corrected.
            Account account = (result as Result<Account>)?.Value;
            if (account != null && !account.OperationSuccessful)
            {
                await Dialogs.AlertAsync(account.Message ?? "Unable to reset the password for this email address.", "Reset Password Failed");
                return;
            }

            await Dialogs.AlertAsync(account?.Message ?? "Instructions to reset your password have been sent to your email address.", "Reset Password");
            await CloseViewModel();
        }
    }
}
