/*
 * Collects a five-character code and starts the baseline procedure as soon as all five characters
 * are present. Every change to Code re-raises the five per-position display properties and runs
 * AuthenticateCommand. The command returns early until the code reaches five characters. It then
 * calls App.BeginBaselineProcedure, with IsAuthenticating set around the await. On failure it
 * shows an error and clears Code, which runs the command again, but the length guard stops it at
 * once.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class BaselineCodeViewModel : BaseViewModel
    {
        public string Title { get; } = "Enter Code";

        public IMvxAsyncCommand AuthenticateCommand { get; }

        public IMvxAsyncCommand DismissCommand { get; }

        private string _code;
        public string Code
        {
            get => _code;
            set
            {
                SetProperty(ref _code, value);
                RaisePropertyChanged(nameof(Digit1Text));
                RaisePropertyChanged(nameof(Digit2Text));
                RaisePropertyChanged(nameof(Digit3Text));
                RaisePropertyChanged(nameof(Digit4Text));
                RaisePropertyChanged(nameof(Digit5Text));

                // Running the command on every set is what submits the code when the fifth
                // character arrives, with no separate submit step.
                AuthenticateCommand.Execute();
            }
        }

        /// <summary>
        /// Each DigitNText returns the character at that position in upper case, or null while the
        /// code is shorter; for example, Code "ab" gives Digit1Text "A", Digit2Text "B" and
        /// Digit3Text null.
        /// </summary>
        public string Digit1Text => Code?.Length >= 1 ? Code[0].ToString().ToUpper() : null;

        public string Digit2Text => Code?.Length >= 2 ? Code[1].ToString().ToUpper() : null;

        public string Digit3Text => Code?.Length >= 3 ? Code[2].ToString().ToUpper() : null;

        public string Digit4Text => Code?.Length >= 4 ? Code[3].ToString().ToUpper() : null;

        public string Digit5Text => Code?.Length >= 5 ? Code[4].ToString().ToUpper() : null;

        private string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                SetProperty(ref _errorMessage, value);
                // IsCodeInvalid is derived from ErrorMessage, so it is re-raised here for bound
                // views to update.
                RaisePropertyChanged(nameof(IsCodeInvalid));
            }
        }

        public bool IsCodeInvalid => ErrorMessage != null;

        private bool _isAuthenticating;
        public bool IsAuthenticating
        {
            get => _isAuthenticating;
            set => SetProperty(ref _isAuthenticating, value);
        }

        public BaselineCodeViewModel()
        {
            AuthenticateCommand = new MvxAsyncCommand(AuthenticateAsync);
            DismissCommand = new MvxAsyncCommand(() => Navigation.Close(this));
        }

        private async Task AuthenticateAsync()
        {
            // Only a null code or one shorter than five returns here; a code longer than five
            // still goes on to authenticate.
            if (Code == null || Code.Length < 5)
                return;

            // Clears any earlier error so a new attempt starts with IsCodeInvalid false.
            ErrorMessage = null;

            IsAuthenticating = true;
            Utils.Result.Result result = await App.BeginBaselineProcedure(code: Code);
            IsAuthenticating = false;

            if (result.IsFailure)
            {
                // Falls back to a generic message when the failed result carries none, then clears
                // Code so the entry boxes empty out.
                ErrorMessage = result.ErrorMessage ?? "Oops! That code didn't work.\nPlease try again.";
                Code = null;
            }

            return;
        }
    }
}
