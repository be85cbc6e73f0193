/*
 * Shows an organization list in a web view taken from a shared holder and sends the view model's
 * Json into the page. The page's "orgSelected" messages become calls to SelectOrganization.
 * ViewWillAppear subscribes to view model property changes, resolves the holder if needed and
 * loads the web view with UpdateData as its callback. Later changes to "Json" call UpdateData
 * again. Single-profile users get no back button and no right bar button.
 */
using System;
using UIKit;
using Foundation;
using System.ComponentModel;
using WebKit;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using Ixvabex.Mobile.Core.Services;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Binding;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.iOS.Implementations;
using Ixvabex.Mobile.iOS.Extensions;
using Microsoft.Extensions.Logging;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Ixvabex.Mobile.iOS.Sports.Controllers
{
    [Register("OrganizationsViewController")]
    [MvxFromStoryboard("Organizations")]
    [MvxModalPresentation(WrapInNavigationController = true)]
    public class OrganizationsViewController : BaseWebViewController<OrganizationsViewModel>
    {

        public OrganizationsViewController(IntPtr handle) : base(handle)
        {
            try
            {
                // If the holder is not usable yet, the exception is swallowed and WebView stays
                // null until ViewDidLoad tries the same assignment again.
                WebView = webViewHolder.OrganizationsWebView;
            }
            catch (Exception ex)
            {

            }
        }

        [Outlet]
        UITableView TableView { get; set; }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Paints the background with the configured navigation bar hex color at full opacity.
            View.BackgroundColor = UIColor.Clear.FromHexString(ColorSettings.Instance.NavBarColor, 1f);

            if (WebView == null)
            {
                WebView = webViewHolder.OrganizationsWebView;
            }
            var set = this.CreateBindingSet<OrganizationsViewController, OrganizationsViewModel>();

            set.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);

            // Single-profile users land here with no list to return to, so the back button and the
            // right bar button are removed.
            if (App.IsSingleProfileUser)
            {
                NavigationItem.HidesBackButton = true;
                NavigationItem.SetRightBarButtonItem(null, true);
            }

            set.Apply();
        }
        public async override void ViewDidAppear(bool animated)
        {
            var _logger = Mvx.IoCProvider.Resolve<Microsoft.Extensions.Logging.ILogger<OrganizationsViewModel>>();

            var firstVersionInstall = VersionTracking.IsFirstLaunchForCurrentVersion;

            _logger.LogDebug($"ViewDidAppear() HasLoadedTestUserOrgData " + App.HasLoadedTestUserOrgData.ToString());
            // The current flag is logged first, then it is set to true; once true it stays true.
            if (!App.HasLoadedTestUserOrgData)
            {
                App.HasLoadedTestUserOrgData = true;
            }

            base.ViewDidAppear(animated);
        }


        /// <summary>
        /// Only a change to "Json" pushes data to the page; other view model properties are ignored
        /// here.
        /// </summary>
        protected override void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Json")
            {
                UpdateData();
            }
        }

        public override void ViewWillAppear(bool animated)
        {
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            base.ViewWillAppear(animated);

            System.Threading.Tasks.Task.Delay(20).Wait();

            if (App.IsSingleProfileUser)
            {
                NavigationItem.SetRightBarButtonItem(null, true);
            }

            try
            {
                // Resolves the holder from the IoC container when the controller was built without
                // one.
                if (webViewHolder == null)
                {
                    webViewHolder = Mvx.IoCProvider.Resolve<WebViewHolder>();
                }
            }
            catch (Exception ex) { }

            // The lambda reads the holder's web view at call time, so the holder resolved just
            // above is used. UpdateData is passed as the callback.
            LoadWebView(() => { return webViewHolder.OrganizationsWebView; }, UpdateData, false);

        }

        public void UpdateData()
        {
            if (WebView == null) return;
            // Json is written verbatim into the script as a JavaScript expression, so a value of
            // [{"id":3}] runs window.updateData([{"id":3}]).
            WebView.RunJavaScriptWithLogging($"window.updateData({ViewModel.Json})");
        }

        public override void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            // Bodies that are not dictionaries carry no command and are ignored.
            var dic = message.Body as NSDictionary;
            if (dic == null)
            {
                return;
            }
            var cmd = dic.ObjectForKey(new NSString("command")).ToString();
            if (cmd == "orgSelected")
            {
                // The payload text is parsed as a JSON integer, so "42" selects organization 42.
                var organizationId = JsonConvert.DeserializeObject<int>(dic.ObjectForKey(new NSString("payload")).ToString());
                ViewModel.SelectOrganization(organizationId);
            }
        }

        protected override void ReleaseDesignerOutlets()
        {
            
        }
    }
}
