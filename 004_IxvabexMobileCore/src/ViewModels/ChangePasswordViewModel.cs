/*
 * Handles a password change for the signed-in account. SubmitPasswordChange checks that there is a
 * current account and that the confirmation matches, sends an UpdatePasswordRequest through
 * ApiService and records the outcome in IsChangeSuccessful for bound views. IsFromMoreTab must be
 * set before submitting because it chooses the ending: either a success dialog and closing this
 * screen, or storing the returned account and passing control to App.HandleAuthViewModels. Cancel
 * only closes the view model.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Base;
using Ixvabex.Mobile.Core.Utils.Result;
using Acr.UserDialogs;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class ChangePasswordViewModel : BaseViewModel
    {
        #region Public Properties

        public bool IsFromMoreTab { get; set; }

        private bool _isChangeSuccessful;
        public bool IsChangeSuccessful
        {
            get => _isChangeSuccessful;
            set
            {
                // SetProperty notifies only when the value changes, while the explicit
                // RaisePropertyChanged always notifies, so assigning false twice still reaches
                // bindings.
                SetProperty(ref _isChangeSuccessful, value);
                RaisePropertyChanged(() => IsChangeSuccessful);
            }
        }

        public string Title { get; } = "Change Password";

        #endregion

        public ChangePasswordViewModel()
        {
        }

        #region Public Methods

        public async Task Cancel()
        {
            await CloseViewModel();
        }

        /// <summary>
        /// Returns without touching IsChangeSuccessful when no account is signed in or the two new
        /// passwords differ, so the previous value stays in place.
        /// </summary>
        public async Task SubmitPasswordChange(string oldPassword, string newPassword, string confirmNewPassword)
        {
            var account = App.GetCurrentAccount();
            if (account == null)
                return;

            if (newPassword != confirmNewPassword)
                return;

            try
            {
                // DeviceName goes through Truncate(50) with a null-conditional call, so a missing
                // device name is sent as null.
                var request = new UpdatePasswordRequest
                {
                    DeviceId = DeviceManager.DeviceId,
                    DeviceName = DeviceManager.DeviceName?.Truncate(50),
                    Email = account.Email,
                    OldPassword = oldPassword,
                    NewPassword = newPassword
                };

                Result<Account> result = await new ApiService(true).UpdatePassword(request);
                // A failed Result and a successful Result with no Account are both treated as a
                // plain failure, without a dialog.
                if (result.IsFailure || result.Value == null)
                {
                    IsChangeSuccessful = false;
                }
                else
                {
                    // A call the server accepted still counts as a failure if the returned account
                    // says a password change is still required.
                    IsChangeSuccessful = result.Value.OperationSuccessful && result.Value.PasswordChangeRequired == false;
                    if (!IsChangeSuccessful)
                    {
                        var tryAgainResult = await Dialogs.ConfirmAsync(new ConfirmConfig
                        {
                            Title = "Error Changing Password",
                            Message = result.Value?.Message ?? "Error Changing Password.",
                            CancelText = "Cancel",
                            OkText = "Ok"
                        });
                    }
                    else if (IsFromMoreTab)
                    {
                        var tryAgainResult = await Dialogs.ConfirmAsync(new ConfirmConfig
                        {
                            Title = "Success",
                            Message = "Password Successfully Changed.",
                            CancelText = "Cancel",
                            OkText = "Ok"
                        });
                    }

                    // On the More tab the screen closes only after success; after a failure the
                    // user stays on this screen.
                    if (IsFromMoreTab)
                    {
                        if (IsChangeSuccessful)
                            await Navigation.Close(this);
                    }
                    else
                    {
                        // Away from the More tab the returned account replaces the current one
                        // whether or not the change succeeded, and only a success moves on through
                        // HandleAuthViewModels for this view model's type.
                        await App.SetCurrentAccount(result.Value);
                        if (IsChangeSuccessful)
                            await App.HandleAuthViewModels(this.GetType());
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from building the request, the API call, the dialogs or navigation
                // is reported only as a failed change.
                IsChangeSuccessful = false;
            }
        }

        #endregion

        /// <summary>
        /// Groups the three fields that SubmitPasswordChange takes as separate arguments.
        /// </summary>
        public class ChangePasswordSubmitModel
        {
            public string OldPassword { get; set; }
            public string NewPassword { get; set; }
            public string ConfirmNewPassword { get; set; }
        }
    }
}
