/*
 * Hosts a web page that edits a test and code builder, feeds it view-model JSON and turns its save
 * message into a view-model update. The web view comes from a shared WebViewHolder: the
 * constructors and ViewDidLoad try to take its protocol builder view, and ViewWillAppear resolves
 * the holder if needed and passes LoadWebView a lookup of that view. Data reaches the page as
 * JavaScript calls built from ViewModel.Json, on each appearance and whenever Json changes. Submit
 * asks the page to submit, and a saveBuilder message saves and dismisses. ViewDidDisappear
 * disposes the view, clears the holder's slot and re-runs the visible tab controller's appearance
 * methods.
 */
using System;
using System.Threading.Tasks;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS.Extensions;
using Ixvabex.Mobile.iOS.Implementations;
using UIKit;
using WebKit;

namespace Ixvabex.Mobile.iOS.Sports.Controllers
{
    [Register(nameof(ProtocolBuilderViewController))]
    [MvxChildPresentation]
    public class ProtocolBuilderViewController : BaseWebViewController<ProtocolBuilderViewModel>
    {
        #region Computed Properties

        public UIBarButtonItem CancelButton { get; set; }

        public UIBarButtonItem SaveButton { get; set; }

        #endregion

        #region Constructors

        public ProtocolBuilderViewController()
        {
            // If webViewHolder is not set yet, reading its property throws and the exception is
            // swallowed, which leaves WebView null for ViewDidLoad or ViewWillAppear to fill in.
            try
            {
                if (WebView == null)
                {
                    WebView = webViewHolder.ProtocolBuilderWebView;
                }
            }
            catch (Exception e)
            {
                // do nothing
            }
        }

        public ProtocolBuilderViewController(IntPtr handle) : base(handle)
        {
            try
            {
                if (WebView == null)
                {
                    WebView = webViewHolder.ProtocolBuilderWebView;
                }
            }
            catch (Exception e)
            {
                // do nothing
            }
        }

        #endregion

        #region Override Methods

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            if (WebView == null)
            {
                WebView = webViewHolder.ProtocolBuilderWebView;
            }

            var set = this.CreateBindingSet<ProtocolBuilderViewController, ProtocolBuilderViewModel>();

            set.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);

            // With back hidden, the navigation bar offers Cancel, which runs DismissCommand, as
            // its way out; a handled saveBuilder message also dismisses.
            NavigationItem.HidesBackButton = true;

            NavigationItem.SetLeftBarButtonItems(new UIBarButtonItem[] {
                new UIBarButtonItem("Cancel", UIBarButtonItemStyle.Plain, (sender, args) =>
                {
                    ViewModel.DismissCommand.Execute();
                })
            }, true);

            // Submit does not save here; TriggerSubmit only asks the page to run its submit
            // handler, and saving happens when a saveBuilder message arrives.
            NavigationItem.SetRightBarButtonItems(new UIBarButtonItem[] {
                new UIBarButtonItem("Submit", UIBarButtonItemStyle.Plain, (sender, args) =>
                {
                    TriggerSubmit();
                })
            }, true);

            set.Apply();
        }

        public override void ViewWillAppear(bool animated)
        {
            this.ForceOrientation();

            try
            {
                if (webViewHolder == null)
                {
                    // A failed resolution is swallowed and leaves the holder null.
                    webViewHolder = MvvmCross.Mvx.IoCProvider.Resolve<WebViewHolder>();
                }
            }
            catch (Exception e)
            {
                // do nothing
            }

            // LoadWebView receives a function that returns the holder's view rather than the view
            // itself, with UpdateEnvironmentAndData as its callback.
            LoadWebView(() => webViewHolder.ProtocolBuilderWebView, UpdateEnvironmentAndData, false);

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            base.ViewWillAppear(animated);

            // Blocks the calling thread for about 20 ms after the base appearance work, then sends
            // environment and data to the page.
            Task.Delay(20).Wait();

            UpdateEnvironmentAndData();
        }

        public override async void ViewDidAppear(bool animated)
        {
            base.ViewDidAppear(animated);
        }

        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.Json))
            {
                UpdateData();
            }
        }

        void UpdateEnvironmentAndData()
        {
            // The environment JSON is sent before the data, and the activity indicator is hidden
            // once both calls have been issued.
            UpdateEnvironmentDataJson();
            UpdateData();
            ActivityIndicator.Hidden = true;
        }

        public void UpdateData()
        {
            if (WebView == null)
            {
                return;
            }

            // Json is inserted unquoted as a JavaScript literal, so {"a":1} runs
            // window.updateData({"a":1}), and a null Json produces window.updateData().
            WebView.RunJavaScriptWithLogging($"window.updateData({ViewModel.Json})");
        }

        private void TriggerSubmit()
        {
            if (WebView == null)
            {
                return;
            }

            WebView.RunJavaScriptWithLogging($"window.submitClicked()");
        }

        #endregion

        public override void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            // Bodies that are not dictionaries return early and never reach the base handler.
            var messageBody = message.Body as Foundation.NSDictionary;

            if (messageBody is null)
            {
                return;
            }

            if (messageBody.ObjectForKey(new Foundation.NSString("command")).ToString() == "saveBuilder")
            {
                // The payload is a JSON string; only its TestAndCodeBuilder part goes to the view
                // model, and then the screen is dismissed.
                var model = JsonConvert.DeserializeObject<TestAndCodeBuilderJsonModel>(messageBody.ObjectForKey(new Foundation.NSString("payload")).ToString());
                ViewModel.UpdateTestBuilder(model.TestAndCodeBuilder);

                ViewModel.DismissCommand.Execute();
            }

            base.DidReceiveScriptMessage(userContentController, message);
        }

        public override void ViewDidDisappear(bool animated)
        {
            try
            {
                if (WebView != null)
                {
                    // The view is disposed and the holder's slot cleared, so the next
                    // ViewWillAppear looks the view up from the holder again.
                    ReleaseDesignerOutlets();
                    WebView?.Dispose();
                    WebView = null;
                    webViewHolder.ClearProtocolBuilderWebView();
                }

                // The cast throws if the root controller is another type; that and any other
                // failure here is swallowed, and the base call still runs. Otherwise the visible
                // controller's appearance methods are called by hand so it runs its appearance
                // work again.
                var controller = ((MainTabBarController)(UIKit.UIApplication.SharedApplication.KeyWindow.RootViewController))?.VisibleUIViewController;
                if (controller != null)
                {
                    controller.ViewWillAppear(true);
                    controller.ViewDidAppear(true);
                }
            }
            catch (Exception ex)
            {
                // nothing to do
            }

            base.ViewDidDisappear(animated);
        }

        /// <summary>
        /// Empty in this controller, so the call in ViewDidDisappear releases no outlets.
        /// </summary>
        protected override void ReleaseDesignerOutlets()
        {
            
        }
    }
}
