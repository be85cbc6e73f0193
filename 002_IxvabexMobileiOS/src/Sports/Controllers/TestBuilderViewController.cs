/*
 * Hosts a web-based test builder page in a WebView taken from a shared WebViewHolder and connects
 * it to AbstractTestBuilderViewModel. On appearing, it loads the page, listens for ViewModel
 * changes and pushes environment data and ViewModel.Json into the page through window.updateData.
 * Later Json changes push the data again. Script messages with the commands saveBuilder,
 * selectProtocol or selectEvent go to the ViewModel. On disappearing, it disposes the web view,
 * clears it in the holder and re-invokes the appear callbacks of the tab bar's visible controller.
 */
using System;
using WebKit;
using Foundation;
using MvvmCross.Commands;
using MvvmCross.Views;
using MvvmCross.Binding.BindingContext;
using UIKit;
using Newtonsoft.Json;
using Realms;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Interfaces;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.iOS.Controllers;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS.Implementations;
using System.Threading.Tasks;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.iOS.Extensions;
using MvvmCross;
using MvvmCross.Platforms.Ios.Views;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.iOS.Sports.Controllers
{
    [MvxChildPresentation]
    [Register(nameof(TestBuilderViewController))]
    public class TestBuilderViewController : BaseWebViewController<AbstractTestBuilderViewModel>
    {
        public UIBarButtonItem CancelButton
        {
            get;
            set;
        }

        public UIBarButtonItem SaveButton
        {
            get;
            set;
        }

        /// <summary>
        /// If reading the holder throws, the exception is swallowed and WebView stays unset;
        /// ViewDidLoad and ViewWillAppear try again.
        /// </summary>
        public TestBuilderViewController()
        {
            try
            {
                WebView = webViewHolder.TestBuilderWebView;
            }
            catch (Exception)
            {
            }
        }

        public TestBuilderViewController(IntPtr handle) : base(handle)
        {
            try
            {
                WebView = webViewHolder.TestBuilderWebView;
            }
            catch (Exception)
            {
            }
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Retries the web view lookup when neither constructor managed to set it.
            if (WebView == null)
            {
                WebView = webViewHolder.TestBuilderWebView;
            }

            var set = this.CreateBindingSet<TestBuilderViewController, AbstractTestBuilderViewModel>();

            set.Bind(NavigationItem)
                .For(p => p.Title)
                .To(vm => vm.Title);

            // Adds a literal "Cancel" button that runs DismissCommand.
            NavigationItem.SetLeftBarButtonItems(
                new[] { new UIBarButtonItem("Cancel",  UIBarButtonItemStyle.Plain,
                    (sender, args) =>
                    {
                        ViewModel.DismissCommand.Execute();
                    }) },
            true);
            
            NavigationItem.SetRightBarButtonItems(
                new[] { new UIBarButtonItem("Continue", UIBarButtonItemStyle.Plain,
                    (sender, args) =>
                    {
                        // ContinueToTests runs first, then IsSaveClicked is cleared.
                        ViewModel.ContinueToTests();
                        ViewModel.IsSaveClicked = false;
                    }) },
            true);

            // The back button is hidden, so this screen is left only through Cancel or Continue.
            NavigationItem.HidesBackButton = true;
            
            set.Apply();
        }

        public override void ViewWillAppear(bool animated)
        {
            this.ForceOrientation();

            try
            {
                // Resolves the holder from the IoC container when it is missing; a resolve failure
                // is swallowed.
                if (webViewHolder == null)
                {
                    webViewHolder = Mvx.IoCProvider.Resolve<WebViewHolder>();
                }
            }
            catch (Exception ex)
            {

            }

            // The web view is passed as a lambda, so the holder is read when LoadWebView runs, not
            // here.
            LoadWebView(() => webViewHolder.TestBuilderWebView, UpdateEnvironmentAndData);
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            
            base.ViewWillAppear(animated);
            
            // Blocks for 20 ms, then pushes environment and data, whatever LoadWebView has done
            // with its callback.
            Task.Delay(20).Wait();
            UpdateEnvironmentAndData();
        }

        public override async void ViewDidAppear(bool animated)
        {
            bool _ = VersionTracking.IsFirstLaunchForCurrentVersion;

            base.ViewDidAppear(animated);
        }


        /// <summary>
        /// Only Json changes are handled; other property changes are ignored, and the base handler
        /// is not called.
        /// </summary>
        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.Json))
            {
                UpdateData();
            }
        }

        private void UpdateEnvironmentAndData()
        {
            UpdateEnvironmentDataJson();
            UpdateData();

            // The activity indicator is hidden only after both updates have been sent.
            ActivityIndicator.Hidden = true;
        }

        public void UpdateData()
        {
            if (WebView == null)
                return;

            // Json is pasted into the script text as a raw argument, so it must be a valid
            // JavaScript literal; Json {"a":1} yields window.updateData({"a":1}).
            WebView.RunJavaScriptWithLogging($@"window.updateData({ViewModel.Json})");
        }

        public override void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            // A message body that is not a dictionary is dropped before the base handler is
            // reached.
            var jsFunction = message.Body as NSDictionary;

            if (jsFunction == null)
                return;

            var command = jsFunction.ObjectForKey(new NSString("command")).ToString();

            if (command == "saveBuilder")
            {
                // The "payload" string is parsed as JSON, and only its TestAndCodeBuilder part
                // goes to the ViewModel.
                var testBuilderJsonModel = JsonConvert.DeserializeObject<TestAndCodeBuilderJsonModel>(jsFunction.ObjectForKey(new NSString("payload")).ToString());
                ViewModel.UpdateTestBuilder(testBuilderJsonModel.TestAndCodeBuilder);
            }

            if (command == "selectProtocol")
            {
                ViewModel.GoToProtocolBuilder();
            }

            if (command == "selectEvent")
            {
                ViewModel.GoToEventBuilder();
            }

            // Every dictionary message reaches the base handler, including one whose command
            // matched none of the three above.
            base.DidReceiveScriptMessage(userContentController, message);
        }

        public override void ViewDidDisappear(bool animated)
        {
            try
            {
                // The web view is disposed and cleared from the holder, so the next appearance
                // takes a new one from the holder.
                if(WebView != null)
                {
                    ReleaseDesignerOutlets();
                    WebView?.Dispose();
                    WebView = null;
                    webViewHolder.ClearTestBuilderWebView();
                }

                // If the root is not a MainTabBarController, the cast throws and the empty catch
                // swallows it, so base.ViewDidDisappear still runs.
                var lastController = ((MainTabBarController)UIApplication.SharedApplication.KeyWindow.RootViewController)?.VisibleUIViewController;

                if (lastController != null)
                {
                    lastController.ViewWillAppear(true);
                    lastController.ViewDidAppear(true);
                }
            }
            catch (Exception ex)
            {

            }

            base.ViewDidDisappear(animated);
        }

        protected override void ReleaseDesignerOutlets()
        {}
    }
}
