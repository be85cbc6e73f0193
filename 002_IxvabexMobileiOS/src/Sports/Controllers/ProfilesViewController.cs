/*
 * Shows the profile list in the profiles web view taken from WebViewHolder and feeds it the view
 * model's JSON. ViewDidLoad binds the title, and binds the add button unless the user has a single
 * profile or the screen is shown for code creation. In those two cases the back and right buttons
 * are hidden. Each ViewWillAppear attaches the property-changed handler, loads the web view and
 * pushes the current JSON. Later Json changes push it again. Script messages with the command
 * "profileSelected" are turned into a ProfileListModel and passed to HandleProfileSelected.
 */
using WebKit;
using CoreGraphics;
using Foundation;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Converters;
using MvvmCross.Platforms.Ios.Binding.Views;
using MvvmCross.Platforms.Ios.Core;
using MvvmCross.Platforms.Ios.Presenters;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using SDWebImage;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS.Extensions;
using Ixvabex.Mobile.iOS.Implementations;
using Ixvabex.Mobile.iOS.ViewModels;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using UIKit;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.iOS.Sports.Controllers
{
    [MvxFromStoryboard(StoryboardName = "Profiles")]
    [MvxChildPresentation]
    [Register("ProfilesViewController")]
    public class ProfilesViewController : BaseWebViewController<ProfilesViewModel>
    {
        [Outlet]
        UIBarButtonItem AddButton { get; set; }

        public ProfilesViewController(IntPtr handle) : base(handle)
        {
            // The web view is read from the holder as soon as the controller is created.
            // ViewDidLoad reads it again if it was still null here.
            WebView = webViewHolder.ProfilesListWebView;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            if (TabBarController?.TabBar != null)
            {
                TabBarController.TabBar.Hidden = false;
            }

            if (WebView == null)
            {
                WebView = webViewHolder.ProfilesListWebView;
            }
            var bindingSet = this.CreateBindingSet<ProfilesViewController, ProfilesViewModel>();

            bindingSet.Bind(NavigationItem)
                      .For(p => p.Title)
                      .To(vm => vm.Title);
            // Either condition removes both the back button and the right button, and AddButton is
            // then never bound to ShowActionsCommand.
            if (App.IsSingleProfileUser || ViewModel.IsShownForCodeCreation)
            {
                NavigationItem.HidesBackButton = true;
                NavigationItem.SetRightBarButtonItem(null, true);
            }
            else
            {
                bindingSet.Bind(AddButton)
                          .To(vm => vm.ShowActionsCommand);
            }

            bindingSet.Apply();
        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);
            if (TabBarController?.TabBar != null)
            {
                TabBarController.TabBar.Hidden = false;
            }
            Task.Delay(20).Wait();
            // The handler is attached here, once for every time the view is about to appear.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            if (App.IsSingleProfileUser || ViewModel.IsShownForCodeCreation)
            {
                NavigationItem.SetRightBarButtonItem(null, true);
            }
            else
            {
                // Puts the outlet back on the right whenever neither condition holds, so the
                // button returns even if it was removed earlier.
                NavigationItem.SetRightBarButtonItem(AddButton, true);
            }
            try
            {
                // Resolution failures are swallowed. Execution then continues to LoadWebView with
                // whatever holder is set.
                if (webViewHolder == null)
                {
                    webViewHolder = Mvx.IoCProvider.Resolve<WebViewHolder>();
                }
            }
            catch (Exception)
            {
                // ignored because this may not even be used
            }
            // The lambda lets LoadWebView read ProfilesListWebView when it needs it rather than
            // now. UpdateData is passed as the callback.
            LoadWebView(() => webViewHolder.ProfilesListWebView, UpdateData, false);

            // Force update on this view -- in case a profile or event has been removed and this screen won't get triggered by the web view
            // the delay / waiting is a hack - this webview may be shared from a child screen's webview and updateData needs to be run after that screen has completed its work currently
            UpdateData();
        }

        /// <summary>
        /// UpdateData is only re-sent during the first launch of the current version. Any exception
        /// from it is discarded before the base call.
        /// </summary>
        async public override void ViewDidAppear(bool animated)
        {
            try
            {
                if (VersionTracking.IsFirstLaunchForCurrentVersion)
                {
                    UpdateData();
                }
            }
            catch (Exception)
            {

            }
            base.ViewDidAppear(animated);
        }

        protected override void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Json changes are handled. Other view model properties do not touch the page.
            if (e.PropertyName == nameof(ViewModel.Json))
            {
                UpdateData();
            }
        }

        public void UpdateData()
        {
            if (WebView == null)
            {
                /// this is fired when the method is accessed by other queues and the all 
                /// webviews may have been released already
                return;
            }
            // Json is inserted into the script unquoted, so it must already be a JavaScript
            // expression. For example, "[]" produces window.updateData([]).
            WebView.RunJavaScriptWithLogging($"window.updateData({ViewModel.Json})");
        }

        public override void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            // Messages whose body is not a dictionary are ignored, and any other command falls
            // through without action or a base call.
            if (!(message.Body is NSDictionary body)) return;

            var command = body.ObjectForKey(new NSString("command"));

            if (command.ToString() == "profileSelected")
            {
                // The payload is converted to a string and deserialized with Json.NET before it is
                // handed to the view model.
                var profile = JsonConvert.DeserializeObject<ProfileListModel>(body.ObjectForKey(new NSString("payload")).ToString());
                ViewModel.HandleProfileSelected(profile);
            }
        }

        protected override void ReleaseDesignerOutlets()
        {

        }
    }
}
