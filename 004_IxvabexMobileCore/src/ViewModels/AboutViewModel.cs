/*
 * Builds the About page URL from the content base address plus a query value holding the platform
 * and app version, URL-encoded.
 */
using System;
using System.Net;
using Ixvabex.Mobile.Core.ViewModels.Base;
using Ixvabex.Mobile.Core.Managers;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public String Title => "About";
        public String Url { get; }
        private IDeviceManager Device { get; }

        public AboutViewModel() : base() {
            Device = MvvmCross.Mvx.IoCProvider.Resolve<IDeviceManager>();

            var versions = Device.Platform + " " + Device.AppVersion;
            var account = App.GetCurrentAccount();
            // The build number is appended only for a signed-in account whose email contains one
            // particular domain string.
            if(account != null && account.Email != null && account.Email.Contains("vendor-domain.example")) {
                versions += " (" + Device.AppBuild + ")";
            }

            Url = $"{App.GetContentV2BaseUrl()}/about?v={WebUtility.UrlEncode(versions)}";
        }
    }
}
