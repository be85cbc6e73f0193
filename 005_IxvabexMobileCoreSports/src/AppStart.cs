/*
 * Picks the first screen at launch. It opens the main tabs when the stored account exists, has
 * agreed to the terms and holds a token, and the login screen in every other case, including when
 * reading the account throws.
 */
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Threading.Tasks;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.Services;

namespace Ixvabex.Mobile.Core.Sports
{
    public class AppStart : MvxAppStart
    {
        private readonly AppService _appService;

        public AppStart(IMvxApplication application, IMvxNavigationService navigationService, AppService appService) : base(application, navigationService)
        {
            _appService = appService;
        }

        protected override Task NavigateToFirstViewModel(object hint = null)
        {
            try
            {
                var _account = _appService.GetCurrentAccount();

                // An account that lacks either the terms agreement or a token is sent to login,
                // not to the tabs.
                if (_account is not null && _account.HasAgreedToTerms && _account.Token is not null)
                {
                    return this.NavigationService.Navigate<MainTabViewModel>();
                }
                else
                {
                    return this.NavigationService.Navigate<LoginViewModel>();
                }
            }
            catch (Exception)
            {
                return this.NavigationService.Navigate<LoginViewModel>();
            }
        }
    }
}
