/*
 * Shows a test-settings screen as a web page and relays data between the page and
 * TestSettingsViewModel. Its WebView is borrowed from a shared webViewHolder and is fetched again
 * in ViewDidLoad if the constructors left it null. It is disposed and cleared from the holder in
 * ViewDidDisappear. ViewWillAppear subscribes to view-model changes and loads the page, with
 * UpdateData as the load callback that sends ViewModel.Json into window.updateData. Save calls
 * window.submitClicked, a saveSettings script message goes to ViewModel.SaveSettings, and
 * IsChangeSuccessful is reported back through window.changePasswordComplete.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using Newtonsoft.Json;
using Foundation;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using Ixvabex.Mobile.iOS.Extensions;
using UIKit;
using WebKit;

namespace Ixvabex.Mobile.iOS.Sports.Controllers
{
    [MvxChildPresentation]
    [Register("TestSettingsViewController")]
    public class TestSettingsViewController : BaseWebViewController<TestSettingsViewModel>
    {
        #region Constructors

        /// <summary>
        /// Any exception from the holder is swallowed here, leaving WebView null until ViewDidLoad
        /// tries again.
        /// </summary>
        public TestSettingsViewController()
        {
            try
            {
                WebView = webViewHolder.TestSettingsWebView;
            }
            catch (Exception)
            {
            }

        }

        #endregion

        public TestSettingsViewController(IntPtr handle) : base(handle)
        {
            try
            {
                WebView = webViewHolder.TestSettingsWebView;
            }
            catch (Exception)
            {
            }
        }

        #region Overrides

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            if (WebView == null)
            {
                WebView = webViewHolder.TestSettingsWebView;
            }

            // The navigation title follows the view model's Title once the set is applied below.
            var set = this.CreateBindingSet<TestSettingsViewController, TestSettingsViewModel>();
            set.Bind(NavigationItem)
                .For(p => p.Title)
                .To(vm => vm.Title);

            // The back button is hidden and replaced by Cancel, which calls ViewModel.Cancel, and
            // Save, which goes through the page.
            NavigationItem.HidesBackButton = true;

           NavigationItem.SetLeftBarButtonItems(new [] { new UIBarButtonItem("Cancel", UIBarButtonItemStyle.Plain, (sender, args) =>
           {
              ViewModel.Cancel();
           }) }, true);

            NavigationItem.SetRightBarButtonItems(new[] { new UIBarButtonItem("Save", UIBarButtonItemStyle.Plain, (sender, args) =>
            {
                TriggerSubmit();
            }) }, true);

            set.Apply();
        }

        public override void ViewWillAppear(bool animated)
        {
            // The navigation bar is shown and the tab bar hidden while this screen is visible.
            NavigationController.SetNavigationBarHidden(false, true);

            if (TabBarController?.TabBar != null)
            {
                TabBarController.TabBar.Hidden = true;
            }

            this.ForceOrientation();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            base.ViewWillAppear(animated);

            // Blocks the calling thread for 20 ms before the bar buttons are set again.
            Task.Delay(20).Wait();

            NavigationItem.HidesBackButton = true;

            // The same Cancel and Save buttons are set as in ViewDidLoad, so they are in place on
            // each appearance.
            NavigationItem.SetLeftBarButtonItems(new[] { new UIBarButtonItem("Cancel", UIBarButtonItemStyle.Plain, (sender, args) =>
            {
                ViewModel.Cancel();
            }) }, true);

            NavigationItem.SetRightBarButtonItems(new[] { new UIBarButtonItem("Save", UIBarButtonItemStyle.Plain, (sender, args) =>
            {
                TriggerSubmit();
            }) }, true);

            // When the page has loaded, UpdateData pushes the current Json to it.
            LoadWebView(() => webViewHolder.TestSettingsWebView, () => UpdateData(), false);
        }

        public void UpdateData()
        {
            if (WebView == null)
            {
                return;
            }
            // Json is spliced in as raw script text, so it must be a valid JavaScript expression;
            // for example {"a":1} becomes window.updateData({"a":1}).
            WebView.RunJavaScriptWithLogging("window.updateData(" + ViewModel.Json + ")");
        }

        public override async void ViewDidAppear(bool animated)
        {
            base.ViewDidAppear(animated);
            ActivityIndicator.Hidden = true;
        }

        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.Json))
            {
                UpdateData();
            }
            // The result is wrapped as an object, so true is sent as
            // window.changePasswordComplete({"success":true}).
            if (e.PropertyName == nameof(ViewModel.IsChangeSuccessful))
            {
                if (WebView == null)
                {
                    return;
                }
                var result = JsonConvert.SerializeObject(new {success = ViewModel.IsChangeSuccessful});
                WebView.RunJavaScriptWithLogging("window.changePasswordComplete(" + result + ")");
            }
        }

        public override void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            // A body that is not a dictionary returns before the base handler runs. A dictionary
            // body always reaches the base handler, after any save.
            if (!(message.Body is NSDictionary body))
            {
                return;
            }

            if (body.ObjectForKey(new NSString("command")).ToString() == "saveSettings")
            {
                // The payload's string form is parsed as JSON into TestSettingsModel before it is
                // passed to the view model.
                var settings =
                    JsonConvert.DeserializeObject<TestSettingsModel>(
                        body.ObjectForKey(new NSString("payload")).ToString());
                ViewModel.SaveSettings(settings);
            }
            base.DidReceiveScriptMessage(userContentController, message);
        }

        private void TriggerSubmit()
        {
            if (WebView == null)
            {
                return;
            }
            // Save does not call the view model directly; in this class, settings are saved only
            // when a saveSettings message arrives.
            WebView.RunJavaScriptWithLogging("window.submitClicked()");
        }

        public override void ViewDidDisappear(bool animated)
        {
            try
            {
                // The view is torn down in this order: dispose, set to null, then clear the
                // holder's copy. Exceptions are swallowed so that base.ViewDidDisappear still
                // runs.
                if (WebView != null)
                {
                    ReleaseDesignerOutlets();

                    WebView?.Dispose();
                    WebView = null;
                    webViewHolder.ClearTestSettingsWebView();
                }
            }
            catch (Exception)
            {
            }

            base.ViewDidDisappear(animated);
        }

        protected override void ReleaseDesignerOutlets()
        {
        }

        #endregion
    }
}
