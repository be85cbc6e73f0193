/*
 * Hosts a profile-test web page in a shared web view and keeps the page in step with its view
 * model. ViewDidLoad binds the view model's JsonChanged interaction and adds an Actions button.
 * ViewWillAppear sets up the navigation bar, loads the web view from the holder, pins it to the
 * screen edges and subscribes to PropertyChanged. Each JsonChanged request, and the load callback,
 * pushes the view model's Json into the page through window.updateData. On disappearing, the web
 * view is reloaded, disposed and cleared from the holder, and the controller now visible under the
 * window's root gets its appearance calls run again.
 */
#nullable enable

using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Binding.BindingContext;
using Ixvabex.Mobile.iOS.Implementations;
using Ixvabex.Mobile.iOS.Extensions;
using MvvmCross.Views;
using UIKit;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Foundation;
using WebKit;
using System;
using Ixvabex.Mobile.iOS.Controllers.Base;
using MvvmCross.Commands;

namespace Ixvabex.Mobile.iOS.Controllers.Abstract
{
    /// <summary>
    /// The constraint on T lets ViewModel expose the test members used here, such as Json,
    /// IsHeaderOrange, IsAfterTest and the Done and ShowActions commands.
    /// </summary>
    public abstract class AbstractProfileTestViewController<T> : BaseWebViewController<T> where T : AbstractProfileTestViewModel
    {
        private string LastTitle { get; set; }

        private IMvxInteraction _jsonChanged;
        public IMvxInteraction JsonChanged
        {
            get => _jsonChanged;
            set
            {
                // Unhooking the old interaction before hooking the new one means a rebind leaves
                // only the current interaction calling JsonChangedRequested.
                if (_jsonChanged != null)
                {
                    _jsonChanged.Requested -= JsonChangedRequested;
                }

                _jsonChanged = value;
                _jsonChanged.Requested += JsonChangedRequested;
            }
        }

        protected AbstractProfileTestViewController() : base()
        { 
            // Takes the web view from the base class's holder, so WebView is already set before
            // ViewDidLoad runs.
            WebView = webViewHolder.ProfileTestWebView;
        }

        protected AbstractProfileTestViewController(IntPtr handle) : base(handle)
        {
            WebView = webViewHolder.ProfileTestWebView;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Hides the tab bar while this screen is shown inside a tab bar controller.
            if (TabBarController?.TabBar is not null)
            {
                TabBarController.TabBar.Hidden = true;
            }

            // ViewDidDisappear sets WebView to null, so a view that loads again fetches it from
            // the holder.
            if (WebView is null)
            {
                WebView = webViewHolder.ProfileTestWebView;
            }

            // When the view model reports it should close immediately, no binding or Actions
            // button is set up.
            if (ViewModel.ShouldCloseImmediately())
            {
                return;
            }

            //bindings
            var bindingSet = this.CreateBindingSet<AbstractProfileTestViewController<T>, AbstractProfileTestViewModel>();

            // OneWay pushes the view model's interaction into the JsonChanged setter, which
            // subscribes the handler.
            bindingSet.Bind(this).For(view => view.JsonChanged).To(vm => vm.JsonChanged).OneWay();

            bindingSet.Apply();

            //setting nav bar items
            NavigationItem.SetRightBarButtonItems(new UIBarButtonItem[] {
              new UIBarButtonItem("Actions", UIBarButtonItemStyle.Plain, (sender, args) => {ViewModel.ShowActionsCommand.Execute(); }),
             }, true);
        }

        /// <summary>
        /// Builds a two-line title view: a bold 20pt title at y -2 over a 14pt subtitle at y 18,
        /// inside a 30pt-high container as wide as the wider label.
        /// </summary>
        public UIView SetTitle(string title, string subtitle, bool isEventTest)
        {
            var titleLabel = new UILabel(new CoreGraphics.CGRect(0f, -2f, 0f, 0f))
            {
                TextColor =

             UIColor.White,
                Font = UIFont.BoldSystemFontOfSize(20f),
                Text = title
            };


            titleLabel.SizeToFit();

            var subtitleLabel = new UILabel(new CoreGraphics.CGRect(0f, 18f, 0f, 0f))
            {
                BackgroundColor = UIColor.Clear,
                TextColor = UIColor.White,
                Font = UIFont.SystemFontOfSize(14f),
                Text = subtitle
            };


            subtitleLabel.SizeToFit();

            var titleView = new UIView(new CoreGraphics.CGRect(0, 0, Math.Max((double)titleLabel.Frame.Size.Width, (double)subtitleLabel.Frame.Size.Width), 30))
            {

            };

            titleView.AddSubview(titleLabel);
            titleView.AddSubview(subtitleLabel);

            // The narrower label is moved right by half the width difference to centre it. For a
            // 100pt title and a 60pt subtitle, widthDiff is -40, so the subtitle starts at x 20.
            var widthDiff = subtitleLabel.Frame.Size.Width - titleLabel.Frame.Size.Width;


            if (widthDiff < 0)
            {
                var x = widthDiff / 2;
                subtitleLabel.Frame = new CoreGraphics.CGRect(Math.Abs(x), subtitleLabel.Frame.Y, subtitleLabel.Frame.Width, subtitleLabel.Frame.Height);
                return titleView;
            }


            var x2 = widthDiff / 2;
            titleLabel.Frame = new CoreGraphics.CGRect(

 Math.Abs(x2), titleLabel.Frame.Y, titleLabel.Frame.Width, titleLabel.Frame.Height);

            return titleView;
        }

        public void UpdateNavigationBar()
        {
            // The bar's shadow image is built from the primary color, or from the event color when
            // IsHeaderOrange is true.
            if (!ViewModel.IsHeaderOrange)
            {
                NavigationController.NavigationBar.ShadowImage = UIColor.Clear.FromHexString(ColorSettings.Instance.PrimaryColorHex).AsPtImage(3); ;
                return;
            }

            NavigationController.NavigationBar.ShadowImage = UIColor.Clear.FromHexString(ColorSettings.Instance.EventColorHex).AsPtImage(3); ;
        }

        public override void ViewWillAppear(bool animated)
        {
            this.ForceOrientation();


            // Screens that close immediately still call base but skip the navigation bar and web
            // view setup.
            if (ViewModel.ShouldCloseImmediately())
            {
                base.ViewWillAppear(animated);
                return;
            }

            //nav bar stuff
            if (ViewModel.IsAfterTest)
            {
                // After a test, sports builds show the bar with a Done button in place of Back,
                // and other builds hide the bar.
                if (AppEnvironment.IsSports)
                {
                    NavigationController.SetNavigationBarHidden(false, true);
                    NavigationItem.HidesBackButton = true;
                    //setting nav bar items
                    NavigationItem.SetLeftBarButtonItems(new UIBarButtonItem[] {
                    new UIBarButtonItem("Done", UIBarButtonItemStyle.Plain, (sender, args) => { ViewModel.DoneCommand.Execute(); }),
                    }, true);

                    UpdateNavigationBar();
                }
                else
                {
                    NavigationController.SetNavigationBarHidden(true, true);
                }
            }
            else
            {
                // During a test the bar and its back button are shown.
                NavigationController.SetNavigationBarHidden(false, true);

                NavigationItem.HidesBackButton = false;
                UpdateNavigationBar();
            }

            try
            {
                // The holder is resolved from the IoC container only if it is missing, and a
                // failing resolution is ignored.
                if (webViewHolder is null)
                {
                    webViewHolder = Mvx.IoCProvider.Resolve<WebViewHolder>();
                }
            }
            catch (Exception)
            {
            }



            // The getter is passed rather than the view itself, so the holder's current web view
            // is read when LoadWebView runs. UpdateEnvironmentAndData is given as the callback.
            LoadWebView(() => webViewHolder.ProfileTestWebView, UpdateEnvironmentAndData, false);

            // Turning off autoresizing-mask constraints lets the four anchors below pin the web
            // view to all edges of the view.
            WebView.TranslatesAutoresizingMaskIntoConstraints = false;
            //Constraint
            WebView.LeadingAnchor.ConstraintEqualTo(this.View.LeadingAnchor).Active = true;
            WebView.TopAnchor.ConstraintEqualTo(this.View.TopAnchor).Active = true;
            WebView.TrailingAnchor.ConstraintEqualTo(this.View.TrailingAnchor).Active = true;
            WebView.BottomAnchor.ConstraintEqualTo(this.View.BottomAnchor).Active = true;

            WebView.ScrollView.ShowsHorizontalScrollIndicator = false;
            WebView.ScrollView.ShowsVerticalScrollIndicator = false;


            // The handler below receives this subscription's property changes.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            base.ViewWillAppear(animated);
        }

        /// <summary>
        /// Rotation is allowed, but GetSupportedInterfaceOrientations limits it to portrait.
        /// </summary>
        public override bool ShouldAutorotate()
        {
            return true;
        }

        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Property names are compared as literal strings, so renaming these view model
            // properties stops the updates.
            if (e.PropertyName == "Title" || e.PropertyName == "SubTitle" || e.PropertyName == "IsHeaderOrange")
            {
                UpdateNavigationBar();
            }

            // Changes named after the edit and PDF commands call window.editTest and
            // window.createReport in the page.
            if (e.PropertyName == "EditTestCommand")
            {
                WebView.RunJavaScriptWithLogging("window.editTest()");
            }

            if (e.PropertyName == "DownloadPdfCommand")
            {
                WebView.RunJavaScriptWithLogging("window.createReport()");
            }
        }

        void UpdateEnvironmentAndData()
        {
            // The environment JSON is sent before the data, and the activity indicator is hidden
            // once both calls have been made.
            UpdateEnvironmentDataJson();
            UpdateData();
            ActivityIndicator.Hidden = true;
        }

        void UpdateData()
        {
            if (WebView is null)
            {
                return;
            }

            // Json is put into the script text as is, so it must be a valid JavaScript expression
            // such as a JSON object. With no web view, this does nothing.
            WebView.RunJavaScriptWithLogging($"window.updateData({ViewModel.Json})");
        }

        private void JsonChangedRequested(object sender, EventArgs eventArgs)
        {
            // Each interaction request repeats the same environment and data push as the initial
            // load.
            UpdateEnvironmentAndData();
        }

        public override void ViewWillDisappear(bool animated)
        {
            try
            {
                // Any exception from Reload is ignored, so the shadow reset and base call still
                // run.
                WebView.Reload();
            }
            catch (Exception)
            {
            }

            // Resetting the shadow to the primary color stops the event color carrying over to the
            // next screen.
            NavigationController.NavigationBar.ShadowImage = UIColor.Clear.FromHexString(ColorSettings.Instance.PrimaryColorHex).AsPtImage(3);

            base.ViewWillDisappear(animated);
        }

        public override void ViewDidDisappear(bool animated)
        {
            try
            {
                // Outlets are released and the web view is disposed, then the holder clears its
                // copy, so the next ViewDidLoad or ViewWillAppear takes the web view from the
                // holder again.
                if (WebView != null)
                {
                    ReleaseDesignerOutlets();

                    WebView?.Dispose();
                    WebView = null;
                    webViewHolder.ClearProfileTestWebView();
                }

                // The controller now visible under the window's root tab bar controller has its
                // appearance calls replayed. Profile view models and
                // BaselineProcedureViewController always get both calls.
                if (UIApplication.SharedApplication.KeyWindow.RootViewController is MainTabBarController mainTabBarController)
                {
                    if (mainTabBarController?.VisibleUIViewController is IMvxView { ViewModel: AbstractProfileViewModel } ||
                        mainTabBarController?.VisibleUIViewController is BaselineProcedureViewController)
                    {
                        mainTabBarController?.VisibleUIViewController.ViewWillAppear(true);
                        mainTabBarController?.VisibleUIViewController.ViewDidAppear(true);
                    }
                    else
                    {
                        // Other controllers are reached through dynamic and get the calls only
                        // when their ViewWillAppearCalled is false. A controller without that
                        // member throws at runtime, and the outer catch ignores it.
                        dynamic visibleController = mainTabBarController?.VisibleUIViewController;
                        if (visibleController != null)
                        {
                            if (!visibleController.ViewWillAppearCalled)
                            {
                                visibleController.ViewWillAppear(true);
                                visibleController.ViewDidAppear(true);
                            }
                        }
                    }
                }
                else if (UIApplication.SharedApplication.KeyWindow.RootViewController is BaseNavController navCont)
                {
                    // When the root is a BaseNavController instead, the same rules apply to its
                    // visible view controller.
                    if (navCont?.VisibleViewController is IMvxView { ViewModel: AbstractProfileViewModel } ||
                        navCont?.VisibleViewController is BaselineProcedureViewController)
                    {
                        navCont?.VisibleViewController.ViewWillAppear(true);
                        navCont?.VisibleViewController.ViewDidAppear(true);
                    }
                    else
                    {
                        dynamic visibleController = navCont?.VisibleViewController;
                        if (visibleController != null)
                        {
                            if (!visibleController.ViewWillAppearCalled)
                            {
                                visibleController.ViewWillAppear(true);
                                visibleController.ViewDidAppear(true);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            base.ViewDidDisappear(animated);
        }

        /// <summary>
        /// The screen is presented in portrait and supports only portrait.
        /// </summary>
        public override UIInterfaceOrientationMask GetSupportedInterfaceOrientations()
        {
            return UIInterfaceOrientationMask.Portrait;
        }

        public override UIInterfaceOrientation PreferredInterfaceOrientationForPresentation()
        {
            return UIInterfaceOrientation.Portrait;
        }

        private void CloseImmediateclicked(object sender, EventArgs args)
        {
            ViewModel.DoneCommand.Execute();
        }

        private IxvabexWKWebView GetWebview()
        {
            return webViewHolder.ProfileTestWebView;
        }
    }
}
