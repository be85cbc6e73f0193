using WebKit;
using Foundation;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Core;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS.Extensions;
using Ixvabex.Mobile.iOS.Implementations;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using UIKit;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.iOS.Sports.Controllers
{
    /// <summary>
    /// Groups list shown in the Profiles tab, drawn by a shared web view whose page script receives
    /// the view model's Json.
    /// </summary>
    [MvxFromStoryboard(StoryboardName = "Groups")]
    [MvxTabPresentation(WrapInNavigationController = true, TabName = "Profiles", TabIconName = "ProfilesIcon")]
    [Register("GroupsViewController")]
    public class GroupsViewController : BaseWebViewController<GroupsViewModel>
    {
        [Outlet]
        UIBarButtonItem AddButton { get; set; }

        public GroupsViewController(IntPtr handle) : base(handle)
        {
            try
            {
                // The holder may not be ready when the controller is built; ViewDidLoad assigns
                // the web view again if this fails.
                WebView = webViewHolder.GroupsListWebView;
            }
            catch (Exception)
            {
                // ignored because this may not even be used
            }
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
                WebView = webViewHolder.GroupsListWebView;
            }

            var bindingSet = this.CreateBindingSet<GroupsViewController, GroupsViewModel>();

            bindingSet.Bind(NavigationItem)
                      .For(p => p.Title)
                      .To(vm => vm.Title);
            // Single-profile users get no back button and no add action, so ShowActionsCommand is
            // not bound for them.
            if (App.IsSingleProfileUser)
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
            // Blocks the UI thread for 20 ms so a child screen sharing this web view can finish
            // its work before this screen pushes its data.
            Task.Delay(20).Wait();
            // The handler is added on every appearance, and nothing shown here removes it.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            if (App.IsSingleProfileUser)
            {
                NavigationItem.SetRightBarButtonItem(null, true);
            }
            try
            {
                if (webViewHolder == null)
                {
                    webViewHolder = Mvx.IoCProvider.Resolve<WebViewHolder>();
                }
            }
            catch (Exception)
            {
                // ignored because this may not even be used
            }
            // The false argument and the UpdateData callback are passed as they stand; the
            // explicit UpdateData call below runs whether or not the callback fires.
            LoadWebView(() => webViewHolder.GroupsListWebView, UpdateData, false);

            // Force update on this view -- in case a profile or event has been removed and this screen won't get triggered by the web view
            // the delay / waiting is a hack - this webview may be shared from a child screen's webview and updateData needs to be run after that screen has completed its work currently
            UpdateData();
        }


        /// <summary>
        /// After an update the page may be reloaded, so the data is pushed again; any failure is
        /// ignored so the base call still runs.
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
            // Both properties map to page functions, so a change in either is pushed straight to
            // the script.
            if (e.PropertyName == nameof(ViewModel.Json))
            {
                UpdateData();
            }
            if (e.PropertyName == nameof(ViewModel.IsFirstSyncComplete))
            {
                UpdateFirstSyncComplete();
            }
        }


        public void UpdateData()
        {
            // Returns early when the shared web view has been released, so a late property change
            // does nothing.
            if (WebView == null)
            {
                /// this is fired when the method is accessed by other queues and the all 
                /// webviews may have been released already
                return;
            }
            // Json is inserted unescaped as a script argument, so it must already be a valid
            // JavaScript expression.
            WebView.RunJavaScriptWithLogging($"window.updateData({ViewModel.Json})");
        }


        public void UpdateFirstSyncComplete(object sender = null, EventArgs eventArgs = null)
        {
            if (WebView == null)
            {
                /// this is fired when the method is accessed by other queues and the all 
                /// webviews may have been released already
                return;
            }
            // The bool is serialized to true or false so the script gets a JavaScript literal.
            WebView.RunJavaScriptWithLogging($"window.updateFirstSyncComplete({JsonConvert.SerializeObject(ViewModel.IsFirstSyncComplete)})");
        }


        public override void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            // Any message whose body is not a dictionary is dropped without reaching the base
            // handler.
            if (!(message.Body is NSDictionary body)) return;

            var command = body.ObjectForKey(new NSString("command")); 
            
            // Only "groupSelected" is handled here; every other command still goes to the base
            // handler.
            if (command.ToString() == "groupSelected")
            {
                var group = JsonConvert.DeserializeObject<NonRealmGroupModel>(body.ObjectForKey(new NSString("payload")).ToString());
                ViewModel.ShowProfiles(group);
            }

            base.DidReceiveScriptMessage(userContentController, message);
        }


        protected override void ReleaseDesignerOutlets()
        {
            
        }
    }
}
