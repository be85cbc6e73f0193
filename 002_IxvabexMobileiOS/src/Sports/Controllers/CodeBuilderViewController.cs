/*
 * Hosts the code builder screen as a web page inside a web view taken from the shared
 * WebViewHolder. It is shown as a child presentation with Cancel and Save buttons replacing the
 * back button. Each time it appears, it loads the web view, subscribes to view-model changes and
 * runs UpdateEnvironmentDataJson and UpdateData. Later Json and UsersJson changes call the page's
 * window.updateData and window.updateUsers functions. Messages posted from the page come back
 * through DidReceiveScriptMessage and are dispatched on their command string. On disappearance the
 * web view is disposed, the holder is cleared, and the tab bar's visible controller has its appear
 * callbacks replayed.
 */
using System;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using Foundation;
using UIKit;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Microsoft.Extensions.Logging;
using WebKit;
using Ixvabex.Mobile.iOS.Extensions;
using Ixvabex.Mobile.iOS.Implementations;
using MvvmCross;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.iOS.Controllers.Sports;
using System.ComponentModel;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.iOS.Sports.Controllers
{
    [MvxChildPresentation]
    [Register("CodeBuilderViewController")]
    public class CodeBuilderViewController : BaseWebViewController<CodeBuilderViewModel>
    {
        public UIBarButtonItem CancelButton { get; set; }
        public UIBarButtonItem SaveButton { get; set; }
        /// <summary>
        /// Any exception while reading the holder is ignored and leaves WebView null; ViewDidLoad
        /// tries again.
        /// </summary>
        public CodeBuilderViewController()
        {
            try
            {
                WebView = webViewHolder.CodeBuilderWebView;
            }
            catch (Exception)
            {
            }
        }
       

        public CodeBuilderViewController(IntPtr handle) : base(handle)
        {
            
            try
            {
                WebView = webViewHolder.CodeBuilderWebView;
            }
            catch (Exception)
            {
            }
           
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
                     
            // This retries the holder lookup in case the constructor could not assign the web
            // view.
            if (WebView == null)
            {
                WebView = webViewHolder.CodeBuilderWebView;
                
            }

            var set = this.CreateBindingSet<CodeBuilderViewController, CodeBuilderViewModel>();
            set.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);
            // Cancel runs DismissCommand and Save calls SaveCode. The back button is hidden, so
            // these two buttons are the screen's only navigation items.
            this.NavigationItem.SetLeftBarButtonItems(new UIBarButtonItem[]
            {
                new UIBarButtonItem("Cancel", UIBarButtonItemStyle.Plain, (sender, args) =>
                {
                    ViewModel.DismissCommand.Execute();
                })
            }, true);
            
            this.NavigationItem.SetRightBarButtonItems(new UIBarButtonItem[]
            {
                new UIBarButtonItem("Save", UIBarButtonItemStyle.Plain, (sender, args) =>
                {
                    ViewModel.SaveCode();
                })
            }, true);
            this.NavigationItem.HidesBackButton = true;
       
            // Only the title is bound; the buttons call the view model directly through their
            // handlers.
            set.Apply();
        }

        public override void ViewWillAppear(bool animated)
        {
            this.ForceOrientation();
            try
            {
                // The holder is resolved from IoC only if the inherited field is still null. Setup
                // registers WebViewHolder as a singleton, so this is the same instance every other
                // controller uses.
                webViewHolder ??= Mvx.IoCProvider.Resolve<WebViewHolder>();
            }
            catch (Exception e)
            {
            }
           
            // A getter lambda is passed, so LoadWebView reads the holder's current code builder
            // web view when it needs it. UpdateEnvironmentAndData is passed as its callback.
            LoadWebView(()=>webViewHolder.CodeBuilderWebView, UpdateEnvironmentAndData, false);
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            base.ViewWillAppear(animated);
            // I had to do this so we had a chance for the nav 
            // controller to open up first.  Otherwise, the web view 
            // is empty upon the first request
            System.Threading.Tasks.Task.Delay(20).Wait();
            // UpdateEnvironmentAndData runs here and is also passed as the LoadWebView callback,
            // so the page can receive window.updateData more than once per appearance.
            UpdateEnvironmentAndData();
        }
        
        public override async void ViewDidAppear(bool animated)
        {
            var isFirstLaunch = VersionTracking.IsFirstLaunchForCurrentVersion;
            base.ViewDidAppear(animated);
        }
        
        
        
        protected override void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The two checks are independent and run in order; property changes other than Json
            // and UsersJson are not forwarded to the base handler.
            if (e.PropertyName == nameof(CodeBuilderViewModel.Json))
            {
                UpdateData();
            }

            if (e.PropertyName == nameof(CodeBuilderViewModel.UsersJson))
            {
                UpdateUsers();
            }
        }


        private void UpdateEnvironmentAndData()
        {
           
            UpdateEnvironmentDataJson();
            UpdateData();
            
            // The activity indicator is hidden only after both the environment and the data have
            // been sent to the page.
            ActivityIndicator.Hidden = true;
            
        }
        
        public void UpdateData()
        {
            if (WebView == null)
            {
                return;
            }
            // Json is interpolated raw into the script, so it has to be a valid JavaScript
            // expression. For example, Json {"a":1} produces window.updateData({"a":1}). A null
            // WebView, such as after ViewDidDisappear, makes this return silently.
            WebView.RunJavaScriptWithLogging($"window.updateData({ViewModel.Json})");
        }
        
        public void UpdateUsers()
        {
            if (WebView == null)
            {
                return;
            }

            WebView.RunJavaScriptWithLogging($"window.updateUsers({ViewModel.UsersJson})");
        }

        public override void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            // Bodies that are not dictionaries return before the base handler sees them.
            if (!(message.Body is NSDictionary payload))
            {
                return;
            }

            var command = payload.ObjectForKey(new NSString("command")).ToString();
            if (command == "saveBuilder")
            {   
                // For saveBuilder, the "payload" entry holds a JSON string that is deserialized
                // into a TestAndCodeBuilderModel and handed to UpdateTestBuilder.
                TestAndCodeBuilderModel builder = JsonConvert.DeserializeObject<TestAndCodeBuilderModel>(payload?.ObjectForKey(new NSString("payload")).ToString());
                ViewModel.UpdateTestBuilder(builder);
            }
            // Commands are matched with separate ifs, and every dictionary message, whether
            // recognised or not, is then passed on to the base handler.
            if (command == "selectProfile")
            {
                ViewModel.GoToProfilesList();
            }
            if (command == "selectProtocol")
            {
                ViewModel.GoToProtocolBuilder();
            }
            if (command == "selectEvent")
            {
                ViewModel.GoToEventBuilder();
            }

            base.DidReceiveScriptMessage(userContentController, message);
            
        }
        
        public override void ViewDidDisappear(bool animated)
        {
            try
            {
                if (WebView != null)
                {
                    // ReleaseDesignerOutlets is empty in this class, so this call has no effect
                    // here.
                    ReleaseDesignerOutlets();

                    WebView?.Dispose();
                    // WebView is nulled after disposal so that UpdateData and UpdateUsers return
                    // early if a property change arrives after the screen is gone.
                    WebView = null;
                    webViewHolder.ClearCodeBuilderWebView();
                }

                // This only runs when the root controller is a MainTabBarController. Its visible
                // controller is sent ViewWillAppear and ViewDidAppear by hand, so the screen
                // underneath re-runs its appearance logic after this one closes.
                var controller = (UIApplication.SharedApplication.KeyWindow.RootViewController as MainTabBarController)
                    ?.VisibleUIViewController;
                if (controller != null)
                {
                    controller.ViewWillAppear(true);
                    
                    controller.ViewDidAppear(true);
                    
                }
            }
            catch (Exception e)
            {
            }
            // The base call runs after the cleanup, even if the cleanup threw.
            base.ViewDidDisappear(animated);
        }
        
        protected override void ReleaseDesignerOutlets()
        {
        }
    }
}
