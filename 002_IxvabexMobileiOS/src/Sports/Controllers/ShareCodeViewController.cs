/*
 * Shows a modal screen, wrapped in a navigation controller, that hosts a web view taken from a
 * shared holder and feeds it the view model's Json. The constructors and ViewDidLoad choose the
 * holder's ShareCodeWebView, bind the navigation title and add a Cancel button and a share button
 * that run the view model's commands. Each time the view appears, the controller subscribes to
 * property changes, resolves the holder if needed, hands the web view and UpdateData to
 * LoadWebView, and pushes the data. A later change to Json pushes it again through UpdateData.
 */
using CoreGraphics;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.ViewModels;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.iOS.Controllers.Base;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using UIKit;
using WebKit;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.iOS.Sports.Controllers
{
    [MvxModalPresentation(WrapInNavigationController = true)]
    [Register("ShareCodeViewController")]
    public class ShareCodeViewController : BaseWebViewController<ShareCodeViewModel>
    {
        /// <summary>
        /// If reading the holder throws here, WebView stays unset and ViewDidLoad tries again.
        /// </summary>
        public ShareCodeViewController()
        {
            try
            {
                WebView = webViewHolder.ShareCodeWebView;
            }
            catch (Exception) { }
        }
        /// <summary>
        /// This constructor reads the holder without a guard, so any exception reaches the caller.
        /// </summary>
        public ShareCodeViewController(IntPtr handle) : base(handle)
        {
            WebView = webViewHolder.ShareCodeWebView;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // The tab bar is only touched when a tab bar controller hosts this screen.
            if (TabBarController?.TabBar != null)
            {
                TabBarController.TabBar.Hidden = false;
            }
            // Fallback for when the constructor could not assign the web view.
            if (WebView == null)
            {
                WebView = webViewHolder.ShareCodeWebView;
            }

            // The binding keeps the navigation title in step with the view model's Title.
            var set = this.CreateBindingSet<ShareCodeViewController, ShareCodeViewModel>();
            set.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);
            set.Apply();

            this.NavigationItem.HidesBackButton = false;
            NavigationItem.SetLeftBarButtonItems(
                new[] {
                    new UIBarButtonItem("Cancel", UIBarButtonItemStyle.Plain, (sender, args) =>
                    {
                        ViewModel.DismissCommand.Execute();
                    })
                },
                true);

            // ViewWillAppear removes this share button for single-profile users.
            NavigationItem.SetRightBarButtonItems(
                new[] {
                    new UIBarButtonItem(UIBarButtonSystemItem.Action, (sender, args) =>
                    {
                        ViewModel.ShareCodeLinkCommand.Execute();
                    })
                },
                true);
        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);
            if (TabBarController?.TabBar != null)
            {
                TabBarController.TabBar.Hidden = false;
            }
            Task.Delay(20).Wait();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            if (App.IsSingleProfileUser)
                NavigationItem.SetRightBarButtonItem(null, true);

            try
            {
                // The holder has to exist before the LoadWebView factory below reads
                // ShareCodeWebView from it.
                if (webViewHolder == null)
                    webViewHolder = MvvmCross.Mvx.IoCProvider.Resolve<iOS.Implementations.WebViewHolder>();
            }
            catch (Exception) { }
            // LoadWebView receives a factory for the shared web view and UpdateData as its
            // callback; the direct call after it pushes data right away as well.
            LoadWebView(() =>
            {
                return webViewHolder.ShareCodeWebView;
            }, UpdateData);
            UpdateData();
        }

        public override async void ViewDidAppear(bool animated)
        {
            var isFirstLaunch = VersionTracking.IsFirstLaunchForCurrentVersion;

            UpdateData();

            base.ViewDidAppear(animated);
        }

        /// <summary>
        /// Only a change to Json pushes data; all other property changes are ignored.
        /// </summary>
        protected override void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.Json))
            {
                UpdateData();
            }
        }

        /// <summary>
        /// Json is pasted into the script unquoted, so it must be a valid JavaScript expression:
        /// Json {"n":1} gives window.updateData({"n":1}). Nothing is sent while WebView is null.
        /// </summary>
        public void UpdateData()
        {
            if (WebView == null) return;
            WebView.RunJavaScriptWithLogging("window.updateData(" + ViewModel.Json + ")");
        }

        public override void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            // Only dictionary message bodies are read, and only their "command" entry is looked
            // up.
            if (message.Body is NSDictionary dictionary)
            {
                var command = dictionary.ObjectForKey(new NSString("command")).ToString();
            }
        }

        protected override void ReleaseDesignerOutlets() { }
    }
}
