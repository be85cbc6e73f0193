/*
 * Shows the profile list in a shared WKWebView and connects it both ways to
 * IndividualProfilesListViewModel. Data goes out through UpdateData, which calls window.updateData
 * with the view model's Json when the view appears and whenever Json changes. Selections come back
 * as script messages, whose payload is deserialized and handed to HandleProfileSelected. The web
 * view comes from a WebViewHolder and is looked up again at load and appearance while it is still
 * missing. Single-profile users get no Add button and no back button.
 */
using Foundation;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Binding.BindingContext;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS.Implementations;
using System;
using System.Threading.Tasks;
using UIKit;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.iOS.Sports.Controllers
{
    [MvxTabPresentation(WrapInNavigationController = true, TabIconName = "ProfilesIcon", TabName = "Profiles")]
    [Register("IndividualProfilesListViewController")]
    public class IndividualProfilesListViewController : BaseWebViewController<IndividualProfilesListViewModel>
    {
        /// <summary>
        /// If reading the holder throws, the exception is swallowed and WebView stays unset until
        /// ViewDidLoad tries again.
        /// </summary>
        public IndividualProfilesListViewController() : base()
        {
            try
            {
                WebView = webViewHolder.IndividualProfilesListWebView;
            }
            catch (Exception)
            {
            }
        }

        public IndividualProfilesListViewController(IntPtr handle) : base(handle)
        {
            this.WebView = webViewHolder.IndividualProfilesListWebView;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            if (TabBarController?.TabBar != null)
            {
                TabBarController.TabBar.Hidden = false;
            }

            // Fills in the web view if the constructor left it null.
            if (WebView == null)
            {
                WebView = webViewHolder.IndividualProfilesListWebView;
            }

            var set = this.CreateBindingSet<IndividualProfilesListViewController, IndividualProfilesListViewModel>();
            set.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);

            // Single-profile users lose the back button and the right-side button, and AddButton
            // is never bound for them; all other users have AddButton wired to ShowActionsCommand.
            if (App.IsSingleProfileUser)
            {
                NavigationItem.HidesBackButton = true;
                NavigationItem.SetRightBarButtonItem(null, true);
            }
            else
            {
                set.Bind(AddButton).To(vm => vm.ShowActionsCommand);
            }

            set.Apply();
        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);

            if (TabBarController?.TabBar != null)
            {
                TabBarController.TabBar.Hidden = false;
            }

            // Blocks the calling thread for 20 ms before subscribing and setting up the buttons.
            Task.Delay(20).Wait();
            // Subscribes on every appearance; ViewModel_PropertyChanged then pushes data into the
            // page whenever Json changes.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Sets the right button again on every appearance, following the same single-profile
            // rule as ViewDidLoad.
            if (App.IsSingleProfileUser)
            {
                NavigationItem.SetRightBarButtonItem(null, true);
            }
            else
            {
                NavigationItem.SetRightBarButtonItem(AddButton, true);
            }

            try
            {
                // Resolves the holder from the MvvmCross IoC container if it is null; any
                // resolution error is swallowed.
                if (webViewHolder == null)
                {
                    this.webViewHolder = MvvmCross.Mvx.IoCProvider.Resolve<WebViewHolder>();
                }
            }
            catch (Exception)
            {
            }

            // LoadWebView gets a getter for the holder's list web view and UpdateData as its
            // callback. The direct UpdateData call does nothing while WebView is null.
            LoadWebView(() => webViewHolder.IndividualProfilesListWebView, UpdateData, false);
            UpdateData();
        }

        /// <summary>
        /// Pushes the data once more after the view is on screen.
        /// </summary>
        public override async void ViewDidAppear(bool animated)
        {
            var lastVersion = VersionTracking.IsFirstLaunchForCurrentVersion;
            UpdateData();
            base.ViewDidAppear(animated);
        }

        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Json")
            {
                UpdateData();
            }
        }

        /// <summary>
        /// Inlines Json unquoted as the argument of window.updateData, so it must be a valid
        /// JavaScript expression. For example, {"a":1} gives window.updateData({"a":1}), and a null
        /// Json gives window.updateData().
        /// </summary>
        public void UpdateData()
        {
            if (WebView == null)
            {
                return;
            }
            WebView.RunJavaScriptWithLogging("window.updateData(" + ViewModel.Json + ")");
        }

        /// <summary>
        /// Drops bodies that are not dictionaries. For a profileSelected command, the payload
        /// string is deserialized into a ProfileListWithStatusModel and passed to the view model.
        /// Other commands are ignored, and the base implementation is not called.
        /// </summary>
        public override void DidReceiveScriptMessage(WebKit.WKUserContentController userContentController, WebKit.WKScriptMessage message)
        {
            if (!(message.Body is NSDictionary messageBody))
            {
                return;
            }

            var command = messageBody.ObjectForKey(new NSString("command")).ToString();
            if (command == "profileSelected")
            {
                ProfileListWithStatusModel selectedProfile = JsonConvert.DeserializeObject<ProfileListWithStatusModel>(messageBody.ObjectForKey(new NSString("payload")).ToString());
                ViewModel.HandleProfileSelected(selectedProfile);
            }
        }

        [Outlet]
        private UIBarButtonItem AddButton { get; set; }

        protected override void ReleaseDesignerOutlets()
        {
            
        }
    }
}
