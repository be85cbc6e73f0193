/*
 * Presents a modal profile editor whose form lives in a shared WKWebView and serves both new and
 * existing profiles. On appearance, the base environment data and the view model's Json are pushed
 * into the page. Later changes to Json and AccountProfilesJson are pushed through
 * window.updateData and window.updateAccountProfiles. The native Save button only asks the page to
 * submit; the page's saveProfile and cancelButton messages become SaveProfile and DismissCommand
 * calls. When the modal goes away, the web view is disposed and the tab screen underneath is made
 * to re-run its appearance callbacks.
 */
using Foundation;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Binding.BindingContext;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS.Extensions;
using Ixvabex.Mobile.iOS.Implementations;
using System;
using System.Threading.Tasks;
using UIKit;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.iOS.Sports.Controllers
{
    [MvxModalPresentation]
    [Register("NewManageProfileViewController")]
    public class NewManageProfileViewController : BaseWebViewController<NewManageProfileViewModel>
    {

        /// <summary>
        /// Created once in ViewDidLoad and kept afterwards; its title follows CancelButtonLabel
        /// through the binding set.
        /// </summary>
        public UIBarButtonItem CancelButton { get; set; }

        public UIBarButtonItem SaveButton { get; set; }

        public NewManageProfileViewController() : base()
        {
            try
            {
                WebView = webViewHolder.ManageProfileWebView;
            }
            catch (Exception)
            {
            }
        }

        public NewManageProfileViewController(IntPtr handle) : base(handle)
        {
            try
            {
                WebView = webViewHolder.ManageProfileWebView;
            }
            catch (Exception)
            {
            }
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            if (WebView == null)
            {
                WebView = webViewHolder.ManageProfileWebView;
            }

            var set = this.CreateBindingSet<NewManageProfileViewController, NewManageProfileViewModel>();
            set.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);

            // The ?? keeps an existing button, so a repeated ViewDidLoad reuses it rather than
            // creating a second one. The button starts with the current label and is then bound,
            // so later label changes update it.
            CancelButton = CancelButton ?? new UIBarButtonItem(ViewModel.CancelButtonLabel, UIBarButtonItemStyle.Plain, (sender, args) => ViewModel.DismissCommand.Execute());
            NavigationItem.SetLeftBarButtonItems(new[] { CancelButton }, true);

            set.Bind(CancelButton).For(p => p.Title).To(vm => vm.CancelButtonLabel);

            // Gives existing profiles a Save button that calls TriggerSubmit; new profiles get no
            // right-side button here.
            if (!ViewModel.IsNewProfile)
            {
                NavigationItem.SetRightBarButtonItems(new[] {
                    new UIBarButtonItem("Save", UIBarButtonItemStyle.Plain, (sender, args) => TriggerSubmit())
                }, true);
            }
            else
            {
                NavigationItem.SetRightBarButtonItem(null, true);
            }
        
            // Runs after the IsNewProfile branch, so a single-profile user never gets a Save
            // button, even when editing an existing profile.
            if (App.IsSingleProfileUser)
            {
                NavigationItem.HidesBackButton = true;
                NavigationItem.SetRightBarButtonItem(null, true);
            }

            set.Apply();
        }

        public override void ViewWillAppear(bool animated)
        {
           
            this.ForceOrientation();

            try
            {
                if (webViewHolder == null)
                {
                    this.webViewHolder = MvvmCross.Mvx.IoCProvider.Resolve<WebViewHolder>();
                }
            }
            catch (Exception) { }

            // LoadWebView receives UpdateEnvironmentAndData as its callback, and the same method
            // is also called at the end of ViewWillAppear.
            LoadWebView(() => webViewHolder.ManageProfileWebView, UpdateEnvironmentAndData, false);
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            base.ViewWillAppear(animated);
            // Blocks for 20 ms after base.ViewWillAppear, then applies the single-profile rule to
            // the right button again.
            Task.Delay(20).Wait();

            if (App.IsSingleProfileUser)
            {
                NavigationItem.SetRightBarButtonItem(null, true);
            }

            UpdateEnvironmentAndData();
        }

        public override async void ViewDidAppear(bool animated)
        {
            var lastVersion = VersionTracking.IsFirstLaunchForCurrentVersion;
            base.ViewDidAppear(animated);
            

        }

        /// <summary>
        /// Sends Json and AccountProfilesJson changes to the page. CurrentLanguage raises change
        /// notifications for Title and CancelButtonLabel, so the navigation title and the Cancel
        /// button pick up the new text through their bindings.
        /// </summary>
        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Json")
            {
                UpdateData();
            }

            if (e.PropertyName == nameof(ViewModel.AccountProfilesJson))
            {
                UpdateAccountProfiles();
            }

            if (e.PropertyName == "CurrentLanguage")
            {
                ViewModel.RaisePropertyChanged("Title");
                ViewModel.RaisePropertyChanged("CancelButtonLabel");
            }
        }

        /// <summary>
        /// Pushes environment data through the base class first, then the view model data. The
        /// activity indicator is hidden afterwards even if UpdateData returned early because the
        /// web view was missing.
        /// </summary>
        private void UpdateEnvironmentAndData()
        {
            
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
            // Inlines Json unquoted; a null Json gives window.updateData().
            WebView.RunJavaScriptWithLogging("window.updateData(" + ViewModel.Json + ")");
        }

        /// <summary>
        /// Unlike UpdateData, this skips null or empty JSON, so an empty AccountProfilesJson never
        /// produces window.updateAccountProfiles().
        /// </summary>
        protected void UpdateAccountProfiles()
        {
            if (string.IsNullOrEmpty(ViewModel.AccountProfilesJson) || WebView == null)
            {
                return;
            }

            WebView.RunJavaScriptWithLogging("window.updateAccountProfiles(" + ViewModel.AccountProfilesJson + ")");
        }

        /// <summary>
        /// Only tells the page that submit was clicked and saves nothing on the native side;
        /// without a web view, the tap has no effect.
        /// </summary>
        private void TriggerSubmit()
        {
            if (WebView == null)
            {
                return;
            }

            WebView.RunJavaScriptWithLogging("window.submitClicked()");
        }

        /// <summary>
        /// A saveProfile payload is deserialized into a ManageProfileProfile and saved, and
        /// cancelButton dismisses the modal just as the native Cancel button does. Non-dictionary
        /// bodies are dropped without reaching base.
        /// </summary>
        public override void DidReceiveScriptMessage(WebKit.WKUserContentController userContentController, WebKit.WKScriptMessage message)
        {
            if (!(message.Body is NSDictionary messageBody))
            {
                return;
            }

            var command = messageBody.ObjectForKey(new NSString("command")).ToString();
            if (command == "saveProfile")
            {
                var profile = JsonConvert.DeserializeObject<ManageProfileProfile>(messageBody.ObjectForKey(new NSString("payload")).ToString());
                ViewModel.SaveProfile(profile);
            }

            if (command == "cancelButton")
            {
                ViewModel.DismissCommand.Execute();
            }

            base.DidReceiveScriptMessage(userContentController, message);
        }

        /// <summary>
        /// Disposes the web view only once, since WebView is null on later calls, and clears the
        /// holder's manage-profile web view.
        /// </summary>
        public override void ViewDidDisappear(bool animated)
        {
            try
            {
                if (WebView != null)
                {
                    ReleaseDesignerOutlets();
                    WebView?.Dispose();
                    WebView = null;
                    this.webViewHolder.ClearNewManageProfileWebView();
                }

                // After the modal goes, calls ViewWillAppear and ViewDidAppear by hand on the
                // controller visible in the root MainTabBarController. Screens such as the profile
                // list then re-run their appearance code and push fresh data. This is skipped if
                // the root is not a MainTabBarController or nothing is visible, and any exception
                // in the block is swallowed.
                var tabBar = UIApplication.SharedApplication.KeyWindow.RootViewController as MainTabBarController;
                var visibleController = tabBar?.VisibleUIViewController;
                if (visibleController != null)
                {
                    visibleController.ViewWillAppear(animated: true);
                    visibleController.ViewDidAppear(animated: true);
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
    }
}
