/*
 * Offers a setup command that opens the passcode screen in new-PIN mode, passing on whether this
 * is the user's first PIN.
 */
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Base;
using System;
using System.Collections.Generic;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class PasscodeAnnouncementViewModel : BaseViewModel
    {
        public PasscodeAnnouncementViewModel()
        {
            SetupCommand = new MvxCommand(Setup);
        }

        public bool IsInitialCode { get; set; }

        public IMvxCommand SetupCommand { get; }

        /// <summary>
        /// Declared async void because MvxCommand wraps a synchronous Action, so the caller does
        /// not wait for navigation to finish.
        /// </summary>
        private async void Setup()
        {
            var vm = new PasscodeViewModel
            {
                IsInitialCode = IsInitialCode,
                PasscodeEntryType = PasscodeEntryType.NewCode
            };

            // The bundle passes the transition mode to the presenter as a string key/value pair.
            await Navigation.Navigate(vm, new MvxBundle(new Dictionary<string, string>
                {{"TransitionModeKey", "TransitionModeAppearAnimated"}}));
        }
    }
}
