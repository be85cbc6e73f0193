/*
 * Runs the profile page in a web view taken from a shared holder. Its presentation is chosen at
 * run time: a "My Profile" tab for single-profile users, a pushed child otherwise. On each
 * appearance it resolves the holder and loads the web view. It pins the view to the edges and
 * subscribes to view model changes. Then it pushes environment data and Json into the page. Page
 * commands are routed to view model calls and commands. Baseline adjustment results and report
 * requests go back to the page through JavaScript. The controller is locked to portrait and
 * reloads its page when it disappears.
 */
using System;
using System.ComponentModel;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS.Extensions;
using UIKit;
using Xamarin.Essentials;
using Foundation;
using WebKit;
using Ixvabex.Mobile.iOS.Implementations;
using Ixvabex.Mobile.Core.IoC.Entities;

namespace Ixvabex.Mobile.iOS.Sports.Controllers {
    [Register("ProfileViewController")]
    public class ProfileViewController : BaseWebViewController<ProfileViewModel>, IMvxOverridePresentationAttribute {
        public ProfileViewController()
        {
            try
            {
                // Both constructors take the profile web view from the holder. A failure is
                // swallowed and leaves WebView unset.
                WebView = webViewHolder.ProfileWebView;
            } catch (Exception ex)
            {

            }
        }

        public ProfileViewController(IntPtr handle) : base(handle)
        {
            try
            {
                WebView = webViewHolder.ProfileWebView;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Resolves AppService at presentation time. Single-profile users get a tab wrapped in a
        /// navigation controller; everyone else gets a child presentation on the current navigation
        /// stack.
        /// </summary>
        public MvxBasePresentationAttribute PresentationAttribute(MvxViewModelRequest request)
        {
            if (Mvx.IoCProvider.Resolve<AppService>().IsSingleProfileUser)
            {
                var tabBar = TabBarItem;
                return new MvxTabPresentationAttribute()
                {
                    WrapInNavigationController = true,
                    TabName = "My Profile",
                    TabIconName = "ProfilesIcon"
                };
            } else
            {
                return new MvxChildPresentationAttribute();
            }
        }

        [Outlet]
        public UIBarButtonItem ActionsButton { get; set; }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // The tab bar is visible only in the single-profile case, where this page is itself a
            // tab.
            if (App.IsSingleProfileUser)
            {
                if (TabBarController?.TabBar != null)
                {
                    TabBarController.TabBar.Hidden = false;
                }
            } else
            {
                if (TabBarController?.TabBar != null)
                {
                    TabBarController.TabBar.Hidden = true;
                }
            }


            var set = this.CreateBindingSet<ProfileViewController, ProfileViewModel>();

            set.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);
            // Binds the storyboard outlet to the command. The right bar items are then replaced by
            // a code-built "Actions" button that runs the same command.
            set.Bind(ActionsButton).To(vm => vm.ShowActionsCommand);

            set.Apply();

            this.NavigationItem.SetRightBarButtonItems(new[] {
                new UIBarButtonItem("Actions", UIBarButtonItemStyle.Plain, ((sender, args) => {
                    ViewModel.ShowActionsCommand.Execute();
                }))
            }, true);
        }

        public override void ViewDidAppear(bool animated)
        {
            base.ViewDidAppear(animated);

            this.ForceOrientation();
        }

        public async override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);

            if (App.IsSingleProfileUser)
            {
                if (TabBarController?.TabBar != null)
                {
                    TabBarController.TabBar.Hidden = false;
                }
            }
            else
            {
                if (TabBarController?.TabBar != null)
                {
                    TabBarController.TabBar.Hidden = true;
                }
            }
            NavigationController.SetNavigationBarHidden(false, true);

            
            try
            {
                if (webViewHolder == null)
                {
                    webViewHolder = Mvx.IoCProvider.Resolve<WebViewHolder>();
                }
            }
            catch (Exception ex) { }

            // UpdateEnvironmentAndData is passed as the load callback, and it is also called
            // directly at the end of this method.
            LoadWebView(() => { return webViewHolder.ProfileWebView; }, UpdateEnvironmentAndData);


            WebView.ScrollView.ShowsHorizontalScrollIndicator = false;

            // Autoresizing constraints must be off for the anchor constraints below to take
            // effect. These pin the web view to all four edges of the view.
            WebView.TranslatesAutoresizingMaskIntoConstraints = false;
            WebView.LeadingAnchor.ConstraintEqualTo(View.LeadingAnchor).Active = true;
            WebView.TopAnchor.ConstraintEqualTo(View.TopAnchor).Active = true;
            WebView.TrailingAnchor.ConstraintEqualTo(View.TrailingAnchor).Active = true;
            WebView.BottomAnchor.ConstraintEqualTo(View.BottomAnchor).Active = true;

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;


            this.ForceOrientation();

            UpdateEnvironmentAndData();

        }

        /// <summary>
        /// Sends environment data, then profile data, and only then hides the activity indicator.
        /// </summary>
        void UpdateEnvironmentAndData()
        {
            UpdateEnvironmentDataJson();
            UpdateData();

            ActivityIndicator.Hidden = true;
        }

        protected void UpdateData()
        {
            // Skips the call when there is no Json or no web view, so the page never receives
            // window.updateData() with an empty argument.
            if (String.IsNullOrEmpty(ViewModel.Json)
                || WebView == null)
                return;

            WebView.RunJavaScriptWithLogging($"window.updateData({ViewModel.Json})");
        }

        protected void UpdateAccountProfiles()
        {
            // Uses the same guard for the account profiles list, which goes to a separate page
            // function.
            if (String.IsNullOrEmpty(ViewModel.AccountProfilesJson)
                || WebView == null)
                return;

            WebView.RunJavaScriptWithLogging($"window.updateAccountProfiles({ViewModel.AccountProfilesJson})");
        }

        private UIDocumentInteractionController documentController;

        public void ExportTestPdf(DownloadPdfReportRequest request)
        {
            ViewModel.ExportTestPdf(request, downloadSuccessAction: (path) => {
                var url = NSUrl.FromFilename(path);
                documentController = UIDocumentInteractionController.FromUrl(url);
                // MyInteractionDelegate picks the navigation controller, when there is one, as the
                // host for the PDF preview.
                documentController.Delegate = new MyInteractionDelegate(this);
                documentController.PresentPreview(true);
            });
        }
        public override void
            DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            var dic = message.Body as NSDictionary;
            if (dic == null)
            {
                return;
            }
            var cmd = dic.ObjectForKey(new NSString("command")).ToString();
            if (cmd == "takeTest")
            {
                ViewModel.BeginTestingProcessCommand.Execute();
            }
            // "sessionCode" and "enterCode" both start the baseline session command.
            if (cmd == "sessionCode")
            {
                ViewModel.TakeBaselineSessionCommand.Execute();
            }
            if (cmd == "showTest")
            {
                // Unlike the other numeric payloads, this one is converted straight from its text,
                // so "17" opens profile test 17.
                var id = System.Convert.ToInt32(dic.ObjectForKey(new NSString("payload")).ToString());
                ViewModel.ShowProfileTest(id);
            }
            if (cmd == "downloadTest")
            {
                DownloadPdfReportRequest req = JsonConvert.DeserializeObject<DownloadPdfReportRequest>(dic.ObjectForKey(new NSString("payload")).ToString());
                ExportTestPdf(req);
            }
            if (cmd == "adjustBaselineStartDate")
            {
                // The payload is a JSON date string. Only its DateTime part, the clock time
                // without the offset, is passed on. Any exception from the adjustment is caught
                // and ignored.
                var payload = JsonConvert.DeserializeObject<DateTimeOffset>(dic.ObjectForKey(new NSString("payload")).ToString());
                try
                {
                    ViewModel.AdjustBaselineStartDate(payload.DateTime);
                }
                catch (Exception e)
                {

                }
            }
            if (cmd == "showTestFlagPopup")
            {
                ViewModel.ShowFlaggedTestDialogCommand.Execute();
            }
            if (cmd == "goToEvent")
            {
                var eventId = JsonConvert.DeserializeObject<int>(dic.ObjectForKey(new NSString("payload")).ToString());
                ViewModel.GoToEvent(eventId);
            }
            if(cmd == "enterCode")
            {
                ViewModel.TakeBaselineSessionCommand.Execute();
            }
            if (cmd == "shareProfile")
            {
                ViewModel.GoToShareProfile();
            }
            if (cmd == "takeCodeTest")
            {
                // The session code is passed as the raw payload text, with no JSON parsing.
                var sessionCode = dic.ObjectForKey(new NSString("payload")).ToString();
                ViewModel.TakeCodeTest(sessionCode);
            }
            base.DidReceiveScriptMessage(userContentController, message);
        }

        public void TestClicked(int profileTestId)
        {
            for (int i = 0; i < ViewModel.ProfileTests.Count; i++)
            {
                var id = ViewModel.ProfileTests[i].Id;
            }
        }

        protected override void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Json")
            {
                UpdateData();
            }
            // The bool is serialized as true or false, so the page receives
            // window.adjustBaselineComplete(true) or window.adjustBaselineComplete(false).
            if (e.PropertyName == "SuccessfulBaselineUpdate")
            {
                var stringValue = JsonConvert.SerializeObject(ViewModel.SuccessfulBaselineUpdate);
                if (ViewModel.SuccessfulBaselineUpdate)
                {
                    WebView?.RunJavaScriptWithLogging($"window.adjustBaselineComplete({stringValue})");
                }
                else
                {
                    WebView?.RunJavaScriptWithLogging($"window.adjustBaselineComplete({stringValue})");
                }
            }
            // A change to this property asks the page to build its report.
            if (e.PropertyName == "DownloadPdfCommand")
            {
                WebView?.RunJavaScriptWithLogging($"window.createReport()");
            }
        }
        public override void DidRotate(UIInterfaceOrientation fromInterfaceOrientation)
        {
            // Stretches every subview to the view's bounds, then reports the rotation to the base
            // class as coming from portrait.
            foreach (UIView sub in this.View.Subviews)
            {
                sub.Frame = this.View.Bounds;
            }
            base.DidRotate(UIInterfaceOrientation.Portrait);
        }

        public override UIInterfaceOrientationMask GetSupportedInterfaceOrientations()
        {
            // Portrait is the only supported orientation, matching the preferred orientation
            // below.
            var supportedOrientation = UIInterfaceOrientationMask.Portrait;

            return supportedOrientation;
        }

        public override UIInterfaceOrientation PreferredInterfaceOrientationForPresentation()
        {
            return UIInterfaceOrientation.Portrait;
        }

        public override bool ShouldAutorotate()
        {
            return true;
        }

        public override void ViewDidDisappear(bool animated)
        {

            try
            {
                // Reloads the page on disappearance; any exception from the reload is ignored.
                WebView?.Reload();
            }
            catch (Exception e)
            {

            }
            base.ViewDidDisappear(animated);
        }

        public override void ViewDidUnload()
        {
            base.ViewDidUnload();
        }

        protected override void ReleaseDesignerOutlets()
        {
            
        }

    }
    /// <summary>
    /// Tells a document interaction controller which view controller hosts its preview.
    /// </summary>
    public class MyInteractionDelegate : UIDocumentInteractionControllerDelegate
    {
        private UIViewController parent;

        public MyInteractionDelegate(UIViewController controller)
        {
            parent = controller;
        }

        public override UIViewController ViewControllerForPreview(UIDocumentInteractionController controller)
        {
            // Prefers the parent's navigation controller so the preview appears in its stack;
            // without one, the parent itself is used.
            if (parent.NavigationController != null)
                return parent.NavigationController;
            else
                return parent;
        }

    }
}
