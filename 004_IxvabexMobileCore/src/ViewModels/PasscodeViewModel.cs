/*
 * Drives a six-digit PIN keypad that unlocks the app and also sets or changes the PIN. Each digit
 * command goes through EnterDigit into Passcode, whose setter refreshes the six dot indicators and
 * calls ProcessCode when the sixth digit arrives. ProcessCode branches on PasscodeEntryType:
 * Unlocking and OldCode check the entry against the stored account passcode through
 * AuthenticateAsync, while NewCode and ReEnterCode collect the PIN twice and save it to realm when
 * both entries match. Each step clears Passcode and may change PasscodeEntryType, so the same
 * keypad can walk from OldCode to NewCode to ReEnterCode.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.Core.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class PasscodeViewModel : BaseViewModel
    {
        private string _passcode;

        /// <summary>
        /// Defaults to Unlocking, so an instance whose type is never set behaves as a lock screen.
        /// </summary>
        private PasscodeEntryType _passcodeEntryType = PasscodeEntryType.Unlocking;

        public PasscodeViewModel()
        {
            KeyOneCommand = new MvxCommand(KeyOnePressed);
            KeyTwoCommand = new MvxCommand(KeyTwoPressed);
            KeyThreeCommand = new MvxCommand(KeyThreePressed);
            KeyFourCommand = new MvxCommand(KeyFourPressed);
            KeyFiveCommand = new MvxCommand(KeyFivePressed);
            KeySixCommand = new MvxCommand(KeySixPressed);
            KeySevenCommand = new MvxCommand(KeySevenPressed);
            KeyEightCommand = new MvxCommand(KeyEightPressed);
            KeyNineCommand = new MvxCommand(KeyNinePressed);
            KeyZeroCommand = new MvxCommand(KeyZeroPressed);

            BackspaceCommand = new MvxCommand(BackspacePressed);

            ActionBtnCommand = new MvxCommand(ActionButtonPressed);
        }

        /// <summary>
        /// Only the Unlocking path calls this, after a correct PIN and after the view has been
        /// asked to close.
        /// </summary>
        public Action OnSuccessCallback { get; set; }

        public string Passcode
        {
            // A null backing field reads as empty, so the Length checks in EnterDigit,
            // BackspacePressed and the HasDigit properties need no null test.
            get => _passcode ?? "";
            private set
            {
                SetProperty(ref _passcode, value);
                // The HasDigit properties are computed from Passcode, so they are raised here for
                // the dot indicators to refresh.
                RaisePropertyChanged(nameof(HasDigitOne));
                RaisePropertyChanged(nameof(HasDigitTwo));
                RaisePropertyChanged(nameof(HasDigitThree));
                RaisePropertyChanged(nameof(HasDigitFour));
                RaisePropertyChanged(nameof(HasDigitFive));
                RaisePropertyChanged(nameof(HasDigitSix));

                // Only exactly six characters trigger processing. For example, "12345" plus a 6
                // becomes "123456" and runs ProcessCode. Setting the value to empty never triggers
                // it, and because ProcessCode is async void, the setter returns before processing
                // ends.
                if (value.Length == 6) ProcessCode();
            }
        }

        public bool HasDigitOne => Passcode.Length >= 1;

        public bool HasDigitTwo => Passcode.Length >= 2;

        public bool HasDigitThree => Passcode.Length >= 3;

        public bool HasDigitFour => Passcode.Length >= 4;

        public bool HasDigitFive => Passcode.Length >= 5;

        /// <summary>
        /// The check uses == rather than &gt;=, but EnterDigit never lets the length exceed six, so
        /// the result is the same.
        /// </summary>
        public bool HasDigitSix => Passcode.Length == 6;

        public bool IsInitialCode { get; set; }

        /// <summary>
        /// Holds the first entry made in NewCode so that ReEnterCode can compare the second entry
        /// with it.
        /// </summary>
        public string NewPasscode { get; set; }

        public PasscodeEntryType PasscodeEntryType
        {
            get => _passcodeEntryType;
            set
            {
                SetProperty(ref _passcodeEntryType, value);
                // InstructionDisplay is computed from the entry type, so it is raised together
                // with it.
                RaisePropertyChanged(nameof(InstructionDisplay));
            }
        }

        public string InstructionDisplay
        {
            get
            {
                switch (PasscodeEntryType)
                {
                    case PasscodeEntryType.OldCode:
                        return "Enter old PIN";

                    case PasscodeEntryType.NewCode:
                        return "Enter new PIN";

                    case PasscodeEntryType.ReEnterCode:
                        return "Re-enter PIN";

                    default:
                        return "Enter PIN";
                }
            }
        }

        /// <summary>
        /// In Unlocking mode the button offers the forgotten-PIN route, which ActionButtonPressed
        /// handles by logging out. Every other mode shows Cancel.
        /// </summary>
        public string ActionButtonDisplay =>
            PasscodeEntryType == PasscodeEntryType.Unlocking ? "Forgot your PIN?" : "Cancel";

        /// <summary>
        /// Set for the whole of AuthenticateAsync, including the error alert it awaits, so that
        /// ProcessCode ignores a second trigger during that time.
        /// </summary>
        private bool IsAuthenticating { get; set; }

        public IMvxCommand KeyOneCommand { get; }

        public IMvxCommand KeyTwoCommand { get; }

        public IMvxCommand KeyThreeCommand { get; }

        public IMvxCommand KeyFourCommand { get; }

        public IMvxCommand KeyFiveCommand { get; }

        public IMvxCommand KeySixCommand { get; }

        public IMvxCommand KeySevenCommand { get; }

        public IMvxCommand KeyEightCommand { get; }

        public IMvxCommand KeyNineCommand { get; }

        public IMvxCommand KeyZeroCommand { get; }

        public IMvxCommand BackspaceCommand { get; }

        public IMvxCommand ActionBtnCommand { get; }

        public override void ViewAppearing()
        {
            try
            {
                // If the user isn't logged in, dismiss this view
                var currentAccount = App.GetCurrentAccount();
                // With no current account, or if the lookup throws, the view is closed
                // synchronously. base.ViewAppearing still runs afterwards in every case.
                if (currentAccount == null)
                {
                    Navigation.Close(this).Wait();
                }
            }
            catch (Exception)
            {
                Navigation.Close(this).Wait();
            }

            base.ViewAppearing();
        }

        private async void ProcessCode()
        {
            // Stops a second run while an authentication is still in progress.
            if (IsAuthenticating) return;

            switch (PasscodeEntryType)
            {
                case PasscodeEntryType.Unlocking:
                    // The async lambda becomes an Action, so AuthenticateAsync does not wait for
                    // CloseAsync. OnSuccessCallback runs only after the close has been awaited
                    // inside the lambda.
                    await AuthenticateAsync(async () =>
                    {
                        await CloseAsync();
                        OnSuccessCallback?.Invoke();
                    });
                    break;

                case PasscodeEntryType.OldCode:
                    // A correct old PIN clears the entry and switches to NewCode, so the same
                    // screen then asks for the new PIN.
                    await AuthenticateAsync(() =>
                    {
                        Passcode = string.Empty;
                        PasscodeEntryType = PasscodeEntryType.NewCode;
                    });
                    break;

                case PasscodeEntryType.NewCode:
                    // The first entry is kept and the field is cleared. Clearing it does not
                    // re-enter ProcessCode because the length is zero.
                    NewPasscode = Passcode;
                    Passcode = string.Empty;
                    PasscodeEntryType = PasscodeEntryType.ReEnterCode;
                    break;

                case PasscodeEntryType.ReEnterCode:
                    if (Passcode == NewPasscode)
                    {
                        // The passcode and the enabled flag are written in two separate write
                        // transactions on one realm instance, which is disposed before any alert
                        // is shown.
                        using (var realm = App.GetRealmInstance())
                        {
                            var account = App.GetCurrentAccount(realm);
                            realm.Write(() => account.Passcode = Passcode);
                            realm.Write(() => account.LocalPasscodeEnabled = true);
                        }

                        if (IsInitialCode)
                            await Dialogs.AlertAsync("You have successfully set up your PIN.", "PIN Setup");
                        else
                            await Dialogs.AlertAsync("You have successfully updated your PIN.", "PIN Updated");

                        // Show the main screen (and dismiss the passcodeAnnouncementView if needed)
                        App.IsLocked = false;

                        // Prompt for Organization selection if the user has more than one Organization
                        if (App.GetAllOrganizations().Count > 1)
                            await Navigation.Navigate<AbstractOrganizationsViewModel>(new MvxBundle(
                                new Dictionary<string, string>
                                {
                                    { "TransitionModeKey", "TransitionModeModalAppearOverFullscreen" }
                                }));
                        else
                            await Navigation.Navigate<MainTabViewModel>(
                                new MvxBundle(new Dictionary<string, string>
                                {
                                    { "TransitionModeKey", "TransitionModeSetRootViewControllerNoNavigation" },
                                    { "NavigationModeKey", "NavigationModeClearStack" }
                                }));
                    }
                    else
                    {
                        // A mismatch discards both entries and goes back to NewCode, so the user
                        // must type the new PIN twice again.
                        await Dialogs.AlertAsync("The PIN you entered did not match. Please try again.", "Error");
                        NewPasscode = string.Empty;
                        Passcode = string.Empty;
                        PasscodeEntryType = PasscodeEntryType.NewCode;
                    }

                    break;
            }
        }

        /// <summary>
        /// Compares the current entry with the passcode stored on the current account. A match
        /// clears App.IsLocked before invoking the callback. A mismatch awaits an error alert and
        /// then clears the entry. The IsAuthenticating flag is reset in both cases.
        /// </summary>
        private async Task AuthenticateAsync(Action successCallback)
        {
            IsAuthenticating = true;

            var account = App.GetCurrentAccount();
            var storedPasscode = account.Passcode;

            if (Passcode == storedPasscode)
            {
                App.IsLocked = false;
                successCallback.Invoke();
            }
            else
            {
                await Dialogs.AlertAsync("Incorrect PIN. Please try again.", "Error");
                Passcode = string.Empty;
            }

            IsAuthenticating = false;
        }

        private async Task CloseAsync()
        {
            // Alerts are restarted before the view closes. ActionButtonPressed does the same on
            // its cancel path.
            App.StartAlerts();
            await Navigation.Close(this);
        }

        /// <summary>
        /// In Unlocking mode this logs out and then replaces the root with the login screen,
        /// clearing the stack. In every other mode it restarts alerts and closes, the same way
        /// CloseAsync does.
        /// </summary>
        private async void ActionButtonPressed()
        {
            if (PasscodeEntryType == PasscodeEntryType.Unlocking)
            {
                await App.LogOutAsync();
                await Navigation.Navigate<LoginViewModel>(new MvxBundle(new Dictionary<string, string>
                    {
                        {"TransitionModeKey", "TransitionModeSetRootViewController"},
                        {"NavigationModeKey", "NavigationModeClearStack"}
                    }));
            }
            else
            {
                App.StartAlerts();
                await Navigation.Close(this);
            }
        }

        private void BackspacePressed()
        {
            // Does nothing when the entry is empty. Otherwise it drops the last character.
            if (Passcode.Length != 0) Passcode = Passcode.Remove(Passcode.Length - 1);
        }

        private void EnterDigit(int code)
        {
            // Digits past the sixth are ignored. Each value from 0 to 9 adds exactly one
            // character.
            if (Passcode.Length < 6) Passcode += code.ToString();
        }

        /// <summary>
        /// Each key handler forwards its fixed digit to EnterDigit.
        /// </summary>
        private void KeyOnePressed()
        {
            EnterDigit(1);
        }

        private void KeyTwoPressed()
        {
            EnterDigit(2);
        }

        private void KeyThreePressed()
        {
            EnterDigit(3);
        }

        private void KeyFourPressed()
        {
            EnterDigit(4);
        }

        private void KeyFivePressed()
        {
            EnterDigit(5);
        }

        private void KeySixPressed()
        {
            EnterDigit(6);
        }

        private void KeySevenPressed()
        {
            EnterDigit(7);
        }

        private void KeyEightPressed()
        {
            EnterDigit(8);
        }

        private void KeyNinePressed()
        {
            EnterDigit(9);
        }

        private void KeyZeroPressed()
        {
            EnterDigit(0);
        }
    }
}
