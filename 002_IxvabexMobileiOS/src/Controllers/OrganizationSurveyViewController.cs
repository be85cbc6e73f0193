/*
 * Hosts a survey web view, borrowed from a shared holder, inside an MvvmCross child screen and
 * keeps it in step with the view model in both directions. ViewDidAppear takes the web view from
 * the IoC-resolved WebViewHolder when the outlet is empty or disposed. It then sizes the view,
 * registers this controller as the "bridge" script message handler, and pushes data and
 * environment JSON into the page through window.updateData and window.updateEnvironmentData.
 * Messages the page posts back arrive in DidReceiveScriptMessage, which maps each command string
 * to a view model call or a Next button change. ViewWillDisappear undoes this: it removes the
 * handler, disposes the web view and clears the holder, so the next ViewDidAppear starts with a
 * fresh lookup.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Foundation;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Newtonsoft.Json;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Mobile.Core;
using static Ixvabex.Mobile.Core.Constants;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS.Implementations;
using UIKit;
using WebKit;
namespace Ixvabex.Mobile.iOS.Controllers
{
    /// <summary>
    /// 
    /// The controller meant to house survey webview.
    /// </summary>
    [MvxFromStoryboard("OrganizationSurvey")]
    [MvxChildPresentation]
    [Register("OrganizationSurveyViewController")]
    public class OrganizationSurveyViewController : TestViewController<OrganizationSurveyViewModel>, IWKScriptMessageHandler
    {

        #region Outlets

        [Outlet]
        UIActivityIndicatorView LoadingIndicator { get; set; }
        [Outlet]
        UIBarButtonItem CancelButton { get; set; }
        [Outlet]
        IxvabexWKWebView WebView { get; set; }
        [Outlet]
        UIBarButtonItem NextButton { get; set; }

        #endregion
        #region Properties

        /// <summary>
        /// Resolved once in the constructor; ViewDidAppear takes the survey web view from it, and
        /// ViewWillDisappear clears it.
        /// </summary>
        protected WebViewHolder webViewHolder { get; set; }

        public override bool DisablesAutomaticKeyboardDismissal => true;

        #endregion
        #region Constructors

        /// <summary>
        /// Constructor for the OrganizationSurveyViewController
        /// </summary>
        /// <param name="handle">Handle.</param>
        public OrganizationSurveyViewController(IntPtr handle) : base(handle)
        {
            webViewHolder = Mvx.IoCProvider.Resolve<WebViewHolder>();
        }

        #endregion

        #region Lifecycle
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            if (ViewModel.HasVueInstructions)
            {
                CancelTestBtn.Hidden = false;
            }
            else
            {
                CancelTestBtn.Hidden = true;
            }

            var set = this.CreateBindingSet<OrganizationSurveyViewController, OrganizationSurveyViewModel>();
            set.Bind(NavigationItem)
                .For(p => p.Title)
                .To(vm => vm.Title);
            set.Bind(CancelButton)
                .To(vm => vm.DismissCommand);
            set.Bind(NextButton)
                .For(p => p.Title)
                .To(vm => vm.NextButtonLabel);
            set.Bind(NextButton)
                .To(vm => vm.NextCommand);
            set.Apply();

            // For a survey whose id equals 6, Next starts disabled and tinted clear so it cannot
            // be seen; only the page's allQuestionsAnswered message enables it and turns it white.
            // Its title is Next when a following view model exists, otherwise Done.
            if (ViewModel.OrganizationSurvey.OrganizationSurveyId == 6)
            {
                NextButton.Enabled = false;
                NextButton.TintColor = UIColor.Clear;
                if (ViewModel.NextViewModel != null)
                {
                    NextButton.Title = "Next";
                }
                else
                {
                    NextButton.Title = "Done";
                }
            }
            this.View.BringSubviewToFront(CancelTestBtn);
            // Attached here for the first load; ViewDidAppear removes it and adds it again, so
            // repeated appearances keep a single subscription.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public override void ViewDidAppear(bool animated)
        {
            base.ViewDidAppear(animated);

            // Removing before adding leaves exactly one subscription whether the handler is still
            // attached from ViewDidLoad or was detached by ViewWillDisappear, since removing a
            // handler that is not attached does nothing.
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // On a return visit the outlet is null because ViewWillDisappear nulled it, so the
            // holder's survey web view is used instead.
            if (WebView == null)
            {
                WebView = webViewHolder.OrganizationSurveysWebView;
            }

            try
            {
                // A live web view just gets a new navigation delegate carrying
                // UpdateEnvironmentAndData and a callback that resets the main tab view model; a
                // disposed one is first cleared from the holder and fetched again before the same
                // kind of delegate is attached.
                if (!WebView.IsDisposed)
                {
                    WebView.NavigationDelegate = new Base.IxvabexWebViewDelegate(UpdateEnvironmentAndData,
                                                    () =>
                                                    {
                                                        ViewModel.ResetMainTabViewModel();
                                                    }, "OrganizationSurveyWebView", WebView);
                }
                else
                {
                    webViewHolder.ClearOrganizationSurveysWebView();
                    WebView = null;
                    WebView = webViewHolder.OrganizationSurveysWebView;
                    WebView.NavigationDelegate = new Base.IxvabexWebViewDelegate(UpdateEnvironmentAndData,
                                                        () =>
                                                        {
                                                            ViewModel.ResetMainTabViewModel();
                                                        }, "OrganizationSurveyWebView", WebView);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            try
            {
                if (ViewModel.HasVueInstructions)
                {
                    // With Vue instructions, the survey page is hidden while a test is running and
                    // visible in any other state; ViewModel_PropertyChanged applies the same rule
                    // when TestState changes later.
                    if (ViewModel.TestState == TestViewModel.TestStateEnum.TestStarted)
                    {
                        WebView.Hidden = true;
                    }
                    else
                    {
                        WebView.Hidden = false;
                    }
                }
                // The web view comes from a shared holder, so it is detached from any earlier
                // superview before being added on top of this controller's view.
                if (WebView.Superview != null)
                {
                    WebView.RemoveFromSuperview();
                }
                this.View.AddSubview(WebView);
            }
            catch (Exception exc)
            {
                //Added 3/31/2021 when mini-reaction was missing Vue UI causing errors here
                DebugHelper.DebugException(exc);
            }
            // Vue-instruction and VOMS tests fill the whole screen with no automatic safe-area
            // insets. Other surveys leave room for the navigation bar: an 812-point screen with a
            // 44-point bar gives a 768-point-high frame. ViewWillAppear shows the bar only in that
            // second case.
            if (ViewModel.HasVueInstructions || ViewModel.Test.IsVOMS())
            {
                WebView.Frame = new CoreGraphics.CGRect(0, 0, UIScreen.MainScreen.Bounds.Width, UIScreen.MainScreen.Bounds.Height);
                WebView.ScrollView.ContentInsetAdjustmentBehavior = UIScrollViewContentInsetAdjustmentBehavior.Never;
            }
            else
            {
                WebView.Frame = new CoreGraphics.CGRect(0, 0, UIScreen.MainScreen.Bounds.Width, UIScreen.MainScreen.Bounds.Height - NavigationController.NavigationBar.Frame.Height);
            }
            WebView.Alpha = 1;

            try
            {
                // Registers this controller under the name "bridge", so page scripts posting to
                // window.webkit.messageHandlers.bridge reach DidReceiveScriptMessage;
                // ViewWillDisappear removes the same name. A failure here is logged and does not
                // stop the data push below.
                WebView.Configuration.UserContentController.AddScriptMessageHandler(this, "bridge");
            }
            catch (Exception e)
            {
                DebugHelper.DebugException(e);
            }

            UpdateEnvironmentAndData();
        }

        /// <summary>
        /// Builds an EnvironmentDataJsonObject from the current organization, account and app
        /// service flags, serializes it with Json.NET into EnvironmentJson and hands it to the
        /// page's window.updateEnvironmentData. With no current organization, sports profile
        /// properties default to true and every other organization flag defaults to false.
        /// </summary>
        public void UpdateEnvironmentDataJson()
        {

            var appService = Mvx.IoCProvider.Resolve<AppService>();
            Organization org = appService.GetCurrentOrganization();
            var isMetric = org?.IsMetric ?? false;
            bool isCovidScreening = org?.EnableCovid19Screening ?? false;
            bool EnableSportsProfileProperties = org?.EnableSportsProfileProperties ?? true;
            bool isIxvabexVisaEnabled = org?.IsIxvabexVisaEnabled ?? false;
            bool isPatientAccountCreationEnabled = org?.EnablePatientAccountCreation ?? false;

            //Get top safe area
            var pxStatusBarHeight = 20; //Default for iphone8 in portrait mode - height of status bar
            // In portrait the status bar's frame height is used; in any other orientation its
            // frame width is taken instead. The result is sent as StatusBarHeightPx.
            if (InterfaceOrientation == UIInterfaceOrientation.Portrait)
            {
                pxStatusBarHeight = (int)UIApplication.SharedApplication.StatusBarFrame.Size.Height;
            }
            else
            {
                pxStatusBarHeight = (int)UIApplication.SharedApplication.StatusBarFrame.Size.Width;
            }
            var allOrgs = appService.GetAllOrganizations();
            var acct = appService.GetCurrentAccount();
            // HasMultipleOrgs is true only for more than one organization: two give true, while
            // one or none give false. IsAssessment is false when there is no current baseline
            // session, and AccountTypeId is null when there is no current account.
            var enviromentJsonObj = new EnvironmentDataJsonObject
            {
                IsSingleProfileUser = appService.IsSingleProfileUser,
                StatusBarHeightPx = pxStatusBarHeight,
                IsMetric = isMetric,
                IsCovidOrg = isCovidScreening,
                HasMultipleOrgs = allOrgs.Any() && allOrgs.Count() > 1,
                IsAssessment = appService.CurrentBaselineSession?.BaselineSessionTypeId.IsAssessment() ?? false,
                AccountTypeId = acct?.AccountTypeId,
                IsSafetyCoach = appService.IsSafetyCoach,
                EnableSportsProfileProperties = EnableSportsProfileProperties,
                IsIxvabexVisaEnabled = isIxvabexVisaEnabled,
                EnablePatientAccountCreation = isPatientAccountCreationEnabled
            };

            EnvironmentJson = JsonConvert.SerializeObject(enviromentJsonObj);

            // The serialized JSON is spliced in as the literal argument of the call; nothing is
            // sent when WebView is null.
            WebView?.RunJavaScriptWithLogging("window.updateEnvironmentData(" + EnvironmentJson + ")");

        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);

            // The bar is shown only for surveys that are neither Vue-instruction nor VOMS tests,
            // the same split that decides the web view frame in ViewDidAppear.
            if (!ViewModel.HasVueInstructions && !ViewModel.Test.IsVOMS())
            {
                NavigationController?.SetNavigationBarHidden(false, animated);
            }
        }

        /// <summary>
        /// Reacts only to TestState. TestStarted hides the survey page, TestComplete shows it
        /// again, and other states change nothing. In both handled states the cancel test button is
        /// raised above the other subviews when an instructions web view exists.
        /// </summary>
        protected void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Hide WebView if we're measuring
            if (e.PropertyName == nameof(ViewModel.TestState))
            {
                if (ViewModel.TestState == TestViewModel.TestStateEnum.TestStarted)
                {
                    WebView.Hidden = true;
                    if (InstructionsWebView != null)
                    {
                        this.View.BringSubviewToFront(CancelTestBtn);
                    }
                }
                else if (ViewModel.TestState == TestViewModel.TestStateEnum.TestComplete)
                {
                    if (InstructionsWebView != null)
                    {
                        this.View.BringSubviewToFront(CancelTestBtn);
                    }
                    WebView.Hidden = false;
                }
            }
        }

        /// <summary>
        /// Data goes first, then environment. This is the callback handed to the navigation
        /// delegate and also the last step of ViewDidAppear.
        /// </summary>
        protected void UpdateEnvironmentAndData()
        {
            UpdateData();
            UpdateEnvironmentDataJson();
        }

        protected void UpdateData()
        {
            if (WebView == null) return;
            // ViewModel.Json is inserted verbatim as the argument to window.updateData, so it has
            // to be a valid JavaScript expression such as a JSON object.
            var jsString = "window.updateData(" + ViewModel.Json + ")";
            WebView.RunJavaScriptWithLogging(jsString);
        }


        public void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            // Only dictionary bodies are handled, and anything else is dropped. The "command"
            // entry selects the action, and each branch below compares against that single string.
            if (!(message.Body is NSDictionary body))
            {
                return;
            }

            var command = body.ObjectForKey(new NSString("command")).ToString();
            if (command == "beginTest")
            {
                ViewModel.StartTestCommand.Execute();
            }
            if (command == "cancelTest")
            {
                ViewModel.CancelTestCommand.Execute();
            }
            if (command == "okayButton")
            {
                // If either instructions web view is missing, okayButton loads the Vue
                // instructions web views. It then shows the instructions view, hides the measure
                // instructions view and records that the latter should stay hidden.
                if (InstructionsWebView == null || MeasureInstructionsWebView == null)
                {
                    LoadVueInstructionsWebview();
                }

                if (InstructionsWebView != null)
                {
                    InstructionsWebView.Hidden = false;
                }
                if (MeasureInstructionsWebView != null)
                {
                    MeasureInstructionsWebView.Hidden = true;
                }
                MeasureInstructionsShouldBeHidden = true;
            }
            if (command == "cancelButton")
            {
                ViewModel.CancelTestCommand.Execute();
            }
            if (command == "questionAnswered")
            {
                // The payload is stored as a string in CompletedJson without parsing; the Next
                // title is refreshed, but the button's enabled state is left as it was.
                var payload = body.ObjectForKey(new NSString("payload")).ToString();
                ViewModel.CompletedJson = payload;
                NextButton.Title = ViewModel.NextViewModel != null ? "Next" : "Done";
            }
            if (command == "allQuestionsAnswered")
            {
                NextButton.Title = ViewModel.NextViewModel != null ? "Next" : "Done";
                NextButton.Enabled = true;
                NextButton.TintColor = UIColor.White;
            }
            //fired when the user clicks "done" on the last question
            if (command == "triggerDone")
            {
                ViewModel.NextCommand.Execute();
            }
            if (command == "goToCdcWebsite")
            {
                ViewModel.GoToCdcWebsite();
            }

            if(command == "startMetronome")
            {
                // The payload is parsed as a JSON integer: a payload of 60 starts the metronome at
                // 60 beats per minute.
                var beatsPerMinute = JsonConvert.DeserializeObject<int>(body.ObjectForKey(new NSString("payload")).ToString());
                ViewModel.InitialStartMetronome(beatsPerMinute);
            }

            if(command == "stopMetronome")
            {
                ViewModel.StopMetronome();
            }
        }

        public override void ViewWillDisappear(bool animated)
        {
            try
            {
                // Reload sits in its own try, so an exception there is only printed and the
                // handler removal and disposal below still run.
                try
                {
                    WebView.Reload();
                }
                catch (Exception e) { Console.WriteLine(e); }
                if (WebView != null)
                {
                    // Pairs with the registration in ViewDidAppear, so a later appearance can
                    // register the "bridge" name again.
                    WebView.Configuration.UserContentController.RemoveScriptMessageHandler("bridge");
                }
                if (WebView != null)
                {
                    // ReleaseDesignerOutlets has an empty body in this class. The web view is then
                    // disposed, the outlet set to null and the holder cleared, which leaves
                    // ViewDidAppear to fetch a web view from the holder next time.
                    ReleaseDesignerOutlets();
                    WebView?.Dispose();
                    WebView = null;
                    webViewHolder.ClearOrganizationSurveysWebView();
                }
                if (ViewModel != null)
                {
                    // Detached here; ViewDidAppear attaches it again when the screen returns.
                    ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                }
            }
            catch (Exception exc)
            {
                DebugHelper.DebugException(exc);
            }
            base.ViewWillDisappear(animated);
        }
        #endregion

        #region Orientation

        /// <summary>
        /// Autorotation is allowed, but both the supported mask and the preferred orientation are
        /// portrait only, so the screen stays upright. The status bar stays visible, which matches
        /// the status bar height sent to the page.
        /// </summary>
        public override bool ShouldAutorotate()
        {
            return true;
        }

        public override bool PrefersStatusBarHidden()
        {
            return false;
        }

        public override UIInterfaceOrientationMask GetSupportedInterfaceOrientations()
        {
            return UIInterfaceOrientationMask.Portrait;
        }

        public override UIInterfaceOrientation PreferredInterfaceOrientationForPresentation()
        {
            return UIInterfaceOrientation.Portrait;
        }

        #endregion
        protected override void ReleaseDesignerOutlets()
        {
        }
    }
}
