/*
 * Hosts one test screen. It shows either native guide images with a begin button or shared Vue web
 * views that receive instruction, measure-instruction and environment JSON through window
 * functions and send commands back through a "bridge" script message handler. ViewDidLoad builds
 * the MvvmCross bindings, and ViewWillAppear and ViewDidAppear attach the web views. ViewModel
 * property changes toggle which views are visible. ViewWillDisappear unregisters the bridge,
 * releases outlets and clears the shared holder. ViewDidDisappear re-runs appearance on the root's
 * visible controller and, for listed test kinds, drops this controller from the navigation stack.
 * Orientation is repeatedly forced from ViewModel.IsDisplayedPortrait.
 */
using System;
using System.ComponentModel;
using System.Linq;
using WebKit;
using CoreGraphics;
using Foundation;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using MvvmCross.Platforms.Ios.Views;
using MvvmCross;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixvabex.Common.Libraries;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS.Controllers.Test;
using Ixvabex.Mobile.iOS.Extensions;
using Ixvabex.Mobile.iOS.Implementations;
using MvvmCross.Views;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Mobile.iOS.Views;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    /// <summary>
    /// Created from the "Main" storyboard and generic over any TestViewModel subtype. It registers
    /// itself as the WKScriptMessageHandler for messages the instruction pages post.
    /// </summary>
    [MvxFromStoryboard("Main")]
    public class TestViewController<T> : BaseViewController<T>, IWKScriptMessageHandler where T : TestViewModel
    {
        /// <summary>
        /// The web views are taken from this holder in LoadVueInstructionsWebview and cleared on it
        /// in ViewWillDisappear, rather than being created by this controller.
        /// </summary>
        protected WebViewHolder webViewHolder { get; set; }

        /// <summary>
        /// Holds the last environment JSON built by UpdateEnvironmentDataJson, the same text passed
        /// to window.updateEnvironmentData.
        /// </summary>
        public string EnvironmentJson { get; set; }

        /// <summary>
        /// Set by the "okayButton" bridge message so later loads and appearances keep the
        /// measure-instructions view hidden and detached. It is reset to false in ViewDidLoad and
        /// in each ViewWillAppear.
        /// </summary>
        public bool MeasureInstructionsShouldBeHidden { get; set; }

        /// <summary>
        /// The handle constructor is the one used when the controller is instantiated from the
        /// storyboard. The holder is resolved here, before any lifecycle method runs.
        /// </summary>
        public TestViewController(IntPtr handle) : base(handle)
        {
            webViewHolder = Mvx.IoCProvider.Resolve<WebViewHolder>();
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // Starting false means the measure-instructions view is eligible to show until the
            // page sends "okayButton".
            MeasureInstructionsShouldBeHidden = false;

            // Maps the view model's flag to exactly two orientations: Portrait when true and
            // LandscapeRight otherwise. The same expression is repeated after most layout-changing
            // steps.
            this.ForceOrientation(ViewModel.IsDisplayedPortrait ? UIInterfaceOrientation.Portrait : UIInterfaceOrientation.LandscapeRight);

            // The early return also skips creating and applying the binding set, so SynaptoSetup
            // without Vue instructions gets no countdown or command bindings at all.
            if (ViewModel.Test == Tests.SynaptoSetup)
            {
                //Don't set up the image or begin test button. We never need them for this view
                if (ViewModel.HasVueInstructions == false)
                    return;
            }


            // Native path: only when there are no Vue instructions are the bundled guide images
            // loaded by name and the begin button shown.
            if (ViewModel.HasVueInstructions == false)
            {
                //Set our test image
                if (TestImageView != null)
                    TestImageView.Image = UIImage.FromBundle(ViewModel.GuideName);

                //Set our begin test button visibility
                if (BeginTestBtn != null)
                    BeginTestBtn.Hidden = false;

                // The second guide image is set only when the outlet exists and the view model
                // reports a second guide.
                if (TestTwoImageView != null && ViewModel.HasGuideTwo)
                {
                    //Set our test image
                    TestTwoImageView.Image = UIImage.FromBundle(ViewModel.GuideTwoName);

                    if (AppEnvironment.IsSports)
                        TestTwoImageView.BackgroundColor = UIColor.Clear.FromHexString(ColorSettings.Instance.ViewBackgroundColorHex);
                }
            }
            else
            {
                // When the trial starts automatically, the web view is not loaded here.
                // ViewDidAppear applies the same check.
                if (ViewModel.ShouldAutoStartTrial == false)
                    LoadVueInstructionsWebview();
            }

            // Button colours depend on the app flavour. A flavour that is neither sports nor
            // impairment keeps the storyboard colours.
            if (BeginTestBtn != null)
            {
                if (AppEnvironment.IsSports)
                    BeginTestBtn.BackgroundColor = Utils.SportsButtonBackground;
                else if (AppEnvironment.IsImpairment)
                {
                    BeginTestBtn.BackgroundColor = Utils.WorkforceButtonBackground;
                    BeginTestBtn.TintColor = Utils.WorkforceButtonTint;
                }
            }


            // Bindings declared on the set take effect only when Apply is called at the end of the
            // method.
            var set = this.CreateBindingSet<TestViewController<T>, T>();
            if (BeginTestBtn != null)
            {
                // The button is enabled while ButtonsDisabled is false. Its alpha comes from the
                // same property through the "TrueNumber" converter, given 0f as its parameter.
                set.Bind(BeginTestBtn).For(v => v.Enabled).To(vm => vm.ButtonsDisabled).WithConversion("BoolNegation");
                set.Bind(BeginTestBtn).For(v => v.Alpha).To(vm => vm.ButtonsDisabled).WithConversion("TrueNumber", 0f);
                set.Bind(BeginTestBtn).To(vm => vm.StartTestCommand);
            }

            // Cancel is wired as a plain event handler, not a command binding, so
            // CancelButtonClicked can reload the instruction pages before the command runs.
            if (CancelTestBtn != null)
                CancelTestBtn.AddTarget(CancelButtonClicked, UIControlEvent.TouchUpInside);

            // The countdown label, overlay and description all use BoolNegation on IsCountingDown,
            // so they are visible only while a countdown is running.
            set.Bind(CountdownLabel).To(vm => vm.CountdownDisplay);
            set.Bind(CountdownLabel).For(p => p.Hidden).To(vm => vm.IsCountingDown).WithConversion("BoolNegation");
            set.Bind(CountdownOverlayView).For(p => p.Hidden).To(vm => vm.IsCountingDown).WithConversion("BoolNegation");

            if (CountdownDescriptionLabel != null)
            {
                set.Bind(CountdownDescriptionLabel).For(p => p.Hidden).To(vm => vm.IsCountingDown).WithConversion("BoolNegation");
                set.Bind(CountdownDescriptionLabel).For(p => p.Text).To(vm => vm.PlaceDeviceAgainstChestText);
            }


            // ShowInstructions controls visibility of the guide images on the native path, or of
            // the instructions web view on the Vue path.
            if (!ViewModel.HasVueInstructions)
            {
                set.Bind(TestImageView).For(p => p.Hidden).To(vm => vm.ShowInstructions).WithConversion("BoolNegation");
                if (ViewModel.HasGuideTwo)
                {
                    set.Bind(TestTwoImageView).For(p => p.Hidden).To(vm => vm.ShowInstructions).WithConversion("BoolNegation");
                    // The second guide's alpha follows GuideTwoOpacity directly, without a
                    // converter.
                    set.Bind(TestTwoImageView).For(p => p.Alpha).To(vm => vm.GuideTwoOpacity);
                }
            }
            else
            {
                // On the Vue path the native images stay hidden regardless of ShowInstructions.
                if (TestImageView != null)
                    TestImageView.Hidden = true;
                if (TestTwoImageView != null)
                    TestTwoImageView.Hidden = true;

                if (InstructionsWebView != null)
                {
                    set.Bind(InstructionsWebView).For(p => p.Hidden).To(vm => vm.ShowInstructions).WithConversion("BoolNegation");
                }
            }

            set.Apply();
        }

        /// <summary>
        /// On cancel with Vue instructions, outside SynaptoSetup, the pages are reattached and
        /// refreshed before the command runs. The cancel button is raised above each web view so it
        /// remains tappable.
        /// </summary>
        public void CancelButtonClicked(object sender, EventArgs e)
        {
            if (ViewModel.Test != Tests.SynaptoSetup && ViewModel.HasVueInstructions)
            {
                LoadVueInstructionsWebview();

                if (InstructionsWebView != null)
                {
                    InstructionsWebView.Hidden = false;
                    UpdateInstructionsData();
                    if (CancelTestBtn != null)
                        View.BringSubviewToFront(CancelTestBtn);
                }
                if (MeasureInstructionsWebView != null)
                {
                    MeasureInstructionsWebView.Hidden = false;
                    UpdateMeasureInstructionsData();
                    if (CancelTestBtn != null)
                        View.BringSubviewToFront(CancelTestBtn);
                }
            }

            // ExecuteAsync is not awaited, so this handler returns before the cancel command
            // finishes.
            ViewModel.CancelTestCommand.ExecuteAsync();
        }

        public override void ViewWillAppear(bool animated)
        {
            // The navigation bar stays visible only for an OrganizationSurveyViewModel without Vue
            // instructions. Every other case hides it.
            if (!(ViewModel is OrganizationSurveyViewModel) || ViewModel.HasVueInstructions)
                NavigationController?.SetNavigationBarHidden(true, animated);
            MeasureInstructionsShouldBeHidden = false;
            ((MvxNotifyPropertyChanged)ViewModel).PropertyChanged += ViewModel_PropertyChanged;
            // The begin button starts hidden on each appearance. It is shown again only when
            // IsShowingInstructions becomes true on the native path.
            if (BeginTestBtn != null)
                BeginTestBtn.Hidden = true;
            base.ViewWillAppear(animated);
            this.ForceOrientation(ViewModel.IsDisplayedPortrait ? UIInterfaceOrientation.Portrait : UIInterfaceOrientation.LandscapeRight);
        }

        public override void ViewDidAppear(bool animated)
        {
            base.ViewDidAppear(animated);
            // Reattaches the instruction pages each time the screen appears, because
            // ViewWillDisappear detached and released them.
            if (ViewModel.HasVueInstructions)
            {
                if (ViewModel.ShouldAutoStartTrial == false)
                {
                    LoadVueInstructionsWebview();


                    InstructionsWebView.Hidden = false;
                    View.BringSubviewToFront(InstructionsWebView);

                    // The measure page is raised above the instructions page, so it is seen first
                    // until "okayButton" hides it.
                    if (ViewModel.HasMeasureInstructions && !MeasureInstructionsShouldBeHidden)
                    {
                        MeasureInstructionsWebView.Hidden = false;
                        View.BringSubviewToFront(MeasureInstructionsWebView);
                    }
                }

                // Runs after the web views are raised, so the cancel button ends up above them.
                if (CancelTestBtn != null)
                    View.BringSubviewToFront(CancelTestBtn);
            }

            this.ForceOrientation(ViewModel.IsDisplayedPortrait ? UIInterfaceOrientation.Portrait : UIInterfaceOrientation.LandscapeRight);
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only three property names are handled. Any other change is ignored.
            switch (e.PropertyName)
            {
                case nameof(ViewModel.IsDialogShowing):
                    // Re-forcing orientation after a dialog closes restores the test's
                    // orientation, which the dialog may have changed.
                    if (ViewModel.IsDialogShowing == false)
                        this.ForceOrientation(ViewModel.IsDisplayedPortrait ? UIInterfaceOrientation.Portrait : UIInterfaceOrientation.LandscapeRight);
                    break;
                case nameof(ViewModel.IsShowingInstructions):
                    // When instructions close, every instruction element is hidden, both the
                    // native ones and the web views.
                    if (ViewModel.IsShowingInstructions == false)
                    {
                        if (TestTwoImageView != null)
                            TestTwoImageView.Hidden = true;

                        if (TestImageView != null)
                            TestImageView.Hidden = true;

                        if (BeginTestBtn != null)
                            BeginTestBtn.Hidden = true;

                        if (InstructionsWebView != null)
                        {
                            InstructionsWebView.Hidden = true;
                        }
                        if (MeasureInstructionsWebView != null)
                        {
                            MeasureInstructionsWebView.Hidden = true;
                        }
                    }
                    else
                    {
                        // Reopening instructions reloads the Vue pages and pushes fresh data, or
                        // simply unhides the native images and begin button.
                        if (ViewModel.HasVueInstructions)
                        {
                            LoadVueInstructionsWebview();

                            if (InstructionsWebView != null)
                            {
                                InstructionsWebView.Hidden = false;
                                UpdateInstructionsData();
                                if (CancelTestBtn != null)
                                    View.BringSubviewToFront(CancelTestBtn);
                            }
                            if (MeasureInstructionsWebView != null)
                            {
                                MeasureInstructionsWebView.Hidden = false;
                                UpdateMeasureInstructionsData();
                                if (CancelTestBtn != null)
                                    View.BringSubviewToFront(CancelTestBtn);
                            }
                        }
                        else
                        {
                            if (TestTwoImageView != null)
                                TestTwoImageView.Hidden = false;

                            if (TestImageView != null)
                                TestImageView.Hidden = false;

                            if (BeginTestBtn != null)
                                BeginTestBtn.Hidden = false;
                        }
                    }
                    break;
                case nameof(ViewModel.IsTestingHudShowing):
                    // The cancel button is shown and raised only when the HUD appears. Hiding the
                    // HUD leaves it as it is.
                    if (ViewModel.IsTestingHudShowing && CancelTestBtn != null)
                    {
                        CancelTestBtn.Hidden = false;
                        View.BringSubviewToFront(CancelTestBtn);
                    }
                    break;
            }
        }

        /// <summary>
        /// Passed as the page-loaded callback for the instructions web view in
        /// LoadVueInstructionsWebview. Environment data is sent before instruction data, and
        /// measure data is sent only when that view exists.
        /// </summary>
        public void UpdateInstructionsAndEnvironmentData()
        {
            UpdateEnvironmentDataJson();
            UpdateInstructionsData();

            if (MeasureInstructionsWebView != null)
                UpdateMeasureInstructionsData();
        }

        public void UpdateInstructionsData()
        {
            // Does nothing until an instructions web view has been assigned.
            if (InstructionsWebView == null)
                return;

            if (View != null)
                InstructionsWebView.Frame = View.Bounds;

            // The view model value is serialized to JSON and inlined as the argument of
            // window.updateData. Whatever it holds, including a string, arrives in the page as a
            // JavaScript literal.
            string json = JsonConvert.SerializeObject(ViewModel.InstructionsJson);
            InstructionsWebView.RunJavaScriptWithLogging($"window.updateData({json})");
            this.ForceOrientation(ViewModel.IsDisplayedPortrait ? UIInterfaceOrientation.Portrait : UIInterfaceOrientation.LandscapeRight);
        }
        /// <summary>
        /// Mirrors UpdateInstructionsData for the measure-instructions page, but does not force
        /// orientation afterwards.
        /// </summary>
        public void UpdateMeasureInstructionsData()
        {
            if (MeasureInstructionsWebView == null)
                return;

            if (View != null)
                MeasureInstructionsWebView.Frame = View.Bounds;

            string json = JsonConvert.SerializeObject(ViewModel.MeasureInstructionsJson);
            MeasureInstructionsWebView.RunJavaScriptWithLogging($"window.updateData({json})");
        }

        /// <summary>
        /// Collects organization, account and session flags plus the status bar size into one
        /// object, then sends it to both pages through window.updateEnvironmentData.
        /// </summary>
        private void UpdateEnvironmentDataJson()
        {
            var service = Mvx.IoCProvider.Resolve<AppService>();
            var currentOrg = service.GetCurrentOrganization();
            // Comparing the nullable results with true makes each flag false when there is no
            // current organization.
            var isMetric = currentOrg?.IsMetric == true;
            var isCovidOrg = currentOrg?.EnableCovid19Screening == true;
            bool isIxvabexVisaOrg = currentOrg?.IsIxvabexVisaEnabled == true;
            bool ixvabexPatient = currentOrg?.EnablePatientAccountCreation == true;

            // Unlike the flags above, this one defaults to true when there is no organization or
            // the value is null.
            bool ixvabexSportsProfileProperties = currentOrg?.EnableSportsProfileProperties ?? true;

            // The 20 is replaced in both branches. In landscape the frame's width is read instead
            // of its height, so a 390×44 portrait frame gives 44.
            var statusHeight = 20;

            if (this.InterfaceOrientation == UIInterfaceOrientation.Portrait)
            {
                statusHeight = (int)UIApplication.SharedApplication.StatusBarFrame.Size.Height;
            }
            else
            {
                statusHeight = (int)UIApplication.SharedApplication.StatusBarFrame.Size.Width;
            }

            var allOrganizations = service.GetAllOrganizations();
            var currentAccount = service.GetCurrentAccount();
            var environmentJsonObject = new EnvironmentDataJsonObject
            {
                IsSingleProfileUser = service.IsSingleProfileUser,
                StatusBarHeightPx = statusHeight,
                IsMetric = isMetric,
                IsCovidOrg = isCovidOrg,
                HasMultipleOrgs = allOrganizations.Any() && allOrganizations.Count() > 1,
                IsAssessment = (service.CurrentBaselineSession?.BaselineSessionTypeId).IsAssessment(),
                AccountTypeId = currentAccount?.AccountTypeId,
                IsSafetyCoach = service.IsSafetyCoach,
                EnableSportsProfileProperties = ixvabexSportsProfileProperties,
                IsIxvabexVisaEnabled = isIxvabexVisaOrg,
                EnablePatientAccountCreation = ixvabexPatient,
                LanguageCode = service.CurrentLanguageCode
            };

            EnvironmentJson = JsonConvert.SerializeObject(environmentJsonObject);

            // The null-conditional calls skip whichever web view is not currently assigned.
            InstructionsWebView?.RunJavaScriptWithLogging($"window.updateEnvironmentData({EnvironmentJson})");
            MeasureInstructionsWebView?.RunJavaScriptWithLogging($"window.updateEnvironmentData({EnvironmentJson})");
            this.ForceOrientation(ViewModel.IsDisplayedPortrait ? UIInterfaceOrientation.Portrait : UIInterfaceOrientation.LandscapeRight);
        }


        /// <summary>
        /// Undoes what LoadVueInstructionsWebview set up: the bridge registration, the outlets and
        /// the holder's references. Any exception is logged, and base.ViewWillDisappear still runs.
        /// </summary>
        public override void ViewWillDisappear(bool animated)
        {
            try
            {
                //This is needed to reconnect the web view when the user returns to this controller
                if (InstructionsWebView != null)
                    InstructionsWebView.Configuration.UserContentController.RemoveScriptMessageHandler("bridge");

                // Removing the "bridge" handler keeps the user content controller from holding on
                // to this controller after it leaves.
                if (MeasureInstructionsWebView != null)
                    MeasureInstructionsWebView.Configuration.UserContentController.RemoveScriptMessageHandler("bridge");

                if (InstructionsWebView != null)
                {
                    // Captured before release because ReleaseDesignerOutlets sets the property to
                    // null, and the holder decision below depends on it.
                    bool hadMeasureView = MeasureInstructionsWebView != null;
                    // ReleaseDesignerOutlets disposes and nulls every outlet, both web views
                    // included, so after this call the web view checks below see null, and the
                    // holder is cleared here for each web view that was live.
                    ReleaseDesignerOutlets();

                    InstructionsWebView?.Dispose();
                    InstructionsWebView = null;
                    webViewHolder.ClearTestInstructionsWebView();
                    if (hadMeasureView)
                        webViewHolder.ClearMeasureInstructionsWebView();
                }
                // Reached with a live view only when there is a measure view but no instructions
                // view.
                if (MeasureInstructionsWebView != null)
                {
                    ReleaseDesignerOutlets();

                    MeasureInstructionsWebView?.Dispose();
                    MeasureInstructionsWebView = null;
                    webViewHolder.ClearMeasureInstructionsWebView();
                }

                // Detaches the handler attached in ViewWillAppear.
                if (ViewModel != null)
                    ((MvxNotifyPropertyChanged)ViewModel).PropertyChanged -= ViewModel_PropertyChanged;
            }
            catch (Exception ex)
            {
                DebugHelper.DebugException(ex);
            }

            base.ViewWillDisappear(animated);
        }

        /// <summary>
        /// Any web view among the direct subviews is resized to the rotated bounds. The environment
        /// data is then resent, because the status bar measurement depends on orientation. Failures
        /// there are ignored.
        /// </summary>
        public override void DidRotate(UIInterfaceOrientation fromInterfaceOrientation)
        {
            foreach (UIView v in View.Subviews)
            {
                if (v is WKWebView || v is UIWebView)
                    v.Frame = View.Bounds;
            }

            try
            {
                UpdateEnvironmentDataJson();
            }
            catch (Exception)
            {
                //Error updating the environment data on rotate
            }

            base.DidRotate(fromInterfaceOrientation);
        }

        public override UIInterfaceOrientationMask GetSupportedInterfaceOrientations()
        {
            // A null view model, or a false flag, both give LandscapeRight.
            if (ViewModel?.IsDisplayedPortrait != true)
                return UIInterfaceOrientationMask.LandscapeRight;

            return UIInterfaceOrientationMask.Portrait;
        }

        /// <summary>
        /// Uses the same rule as GetSupportedInterfaceOrientations, so the presentation orientation
        /// is always one of the supported ones.
        /// </summary>
        public override UIInterfaceOrientation PreferredInterfaceOrientationForPresentation()
        {
            if (ViewModel?.IsDisplayedPortrait != true)
                return UIInterfaceOrientation.LandscapeRight;

            return UIInterfaceOrientation.Portrait;
        }

        public override bool ShouldAutorotate()
        {
            return true;
        }

        public override bool PrefersStatusBarHidden()
        {
            return true;
        }

        /// <summary>
        /// Handles posts from either page. The body must be a dictionary with a "command" entry.
        /// Non-dictionary bodies are ignored. The checks are separate ifs on fixed strings, so at
        /// most one of them matches a given command.
        /// </summary>
        public void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {

            var JSMessageBody = message.Body as NSDictionary;

            if (JSMessageBody == null)
                return;

            string messageString = JSMessageBody.ObjectForKey(new NSString("command")).ToString();


            if (messageString == "beginTest")
                ViewModel.StartTestCommand.Execute();

            if (messageString == "cancelTest")
                ViewModel.CancelTestCommand.Execute();

            // Dismisses the measure page: both views are loaded if either is missing, the
            // instructions page is shown, and the flag keeps later loads from bringing the measure
            // page back.
            if (messageString == "okayButton")
            {
                if (InstructionsWebView == null || MeasureInstructionsWebView == null)
                    LoadVueInstructionsWebview();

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

            if (messageString == "cancelButton")
                ViewModel.CancelTestCommand.Execute();

            if (messageString == "playTestSound")
                ViewModel.PlaySound(SoundType.Initial);

            if (messageString == "resetTimeout")
                ViewModel.ResetTestTimer();

            if (messageString == "startMetronome")
            {
                // Metronome starts are ignored unless instructions are showing.
                if (!ViewModel.IsShowingInstructions) return;

                // The "payload" entry is read as text and parsed as an integer, so a payload of
                // "60" starts the metronome at 60.
                var bpm = JsonConvert.DeserializeObject<int>(JSMessageBody.ObjectForKey(new NSString("payload")).ToString());
                ViewModel.InitialStartMetronome(bpm);
            }

            if (messageString == "stopMetronome")
                ViewModel.StopMetronome();

            if (messageString == "reloadInstructions")
                UpdateInstructionsData();
            if (messageString == " ")
                UpdateMeasureInstructionsData();
        }

        /// <summary>
        /// Hides the native guide elements, then adopts the holder's shared web views, configures
        /// them full-screen, registers this controller for "bridge" messages, adds them to this
        /// view and pushes instruction and environment data.
        /// </summary>
        public void LoadVueInstructionsWebview()
        {
            if (TestImageView != null)
                TestImageView.Hidden = true;
            if (BeginTestBtn != null)
                BeginTestBtn.Hidden = true;
            if (TestTwoImageView != null)
                TestTwoImageView.Hidden = true;

            // Replaces the storyboard outlet with the shared instance from the holder. The rest of
            // the method assumes the holder returns a non-null view.
            InstructionsWebView = webViewHolder.TestInstructionsWebview;
            // The delegate receives UpdateInstructionsAndEnvironmentData and a reset of the main
            // tab view model as callbacks, together with a label and the web view itself.
            InstructionsWebView.NavigationDelegate = new IxvabexWebViewDelegate(UpdateInstructionsAndEnvironmentData, () => { ViewModel.ResetMainTabViewModel(); }, "TestInstructionsWebView", InstructionsWebView);
            InstructionsWebView.ScrollView.ContentInsetAdjustmentBehavior = UIScrollViewContentInsetAdjustmentBehavior.Never;
            // Frames use the main screen bounds here. UpdateInstructionsData later resizes to the
            // view's bounds.
            InstructionsWebView.Frame = new CGRect(0, 0, UIScreen.MainScreen.Bounds.Width, UIScreen.MainScreen.Bounds.Height);
            InstructionsWebView.Alpha = 1;

            // When measure instructions apply, the instructions page is hidden so the measure page
            // is what the user sees first.
            if (ViewModel.HasMeasureInstructions && !MeasureInstructionsShouldBeHidden)
            {
                MeasureInstructionsWebView = webViewHolder.MeasureInstructionsWebview;
                MeasureInstructionsWebView.NavigationDelegate = new IxvabexWebViewDelegate(() => { UpdateMeasureInstructionsData(); }, () => { ViewModel.ResetMainTabViewModel(); }, "MeasureInstructionsWebView", MeasureInstructionsWebView);
                InstructionsWebView.Hidden = true;
                MeasureInstructionsWebView.ScrollView.ContentInsetAdjustmentBehavior = UIScrollViewContentInsetAdjustmentBehavior.Never;
                MeasureInstructionsWebView.Frame = new CGRect(0, 0, UIScreen.MainScreen.Bounds.Width, UIScreen.MainScreen.Bounds.Height);
                MeasureInstructionsWebView.Alpha = 1;
                UpdateMeasureInstructionsData();
            }

            try
            {
                // The old registration is removed before adding, because WKUserContentController
                // rejects a second handler under a name that is already registered.
                InstructionsWebView.Configuration.UserContentController.RemoveScriptMessageHandler("bridge");
                InstructionsWebView.Configuration.UserContentController.AddScriptMessageHandler(this, "bridge");

                if (MeasureInstructionsWebView != null)
                {
                    MeasureInstructionsWebView.Configuration.UserContentController.RemoveScriptMessageHandler("bridge");
                    MeasureInstructionsWebView.Configuration.UserContentController.AddScriptMessageHandler(this, "bridge");
                }

                //This is needed to reconnect the web view when the user returns to this controller
                if (InstructionsWebView?.Superview != null)
                    InstructionsWebView.RemoveFromSuperview();

                // Added after any earlier superview is detached, so the shared view is shown in
                // this controller's hierarchy.
                View.AddSubview(InstructionsWebView);

                // Repeats the measure conditions so a view that "okayButton" has hidden is not
                // attached again.
                if (ViewModel.HasMeasureInstructions && MeasureInstructionsWebView != null && !MeasureInstructionsShouldBeHidden)
                {
                    //This is needed to reconnect the web view when the user returns to this controller
                    if (MeasureInstructionsWebView?.Superview != null)
                        MeasureInstructionsWebView.RemoveFromSuperview();

                    View.AddSubview(MeasureInstructionsWebView);
                    MeasureInstructionsWebView.Hidden = false;
                    View.BringSubviewToFront(MeasureInstructionsWebView);

                    UpdateMeasureInstructionsData();
                }
            }
            catch (Exception ex)
            {
                DebugHelper.DebugException(ex);
            }

            // Runs after the try block, so data is pushed even if registering or attaching threw.
            UpdateInstructionsData();
            UpdateEnvironmentDataJson();
        }



        /// <summary>
        /// Cleans up or reloads the pages, then makes the visible controller under the app's root
        /// run its appearance methods again. For the listed test kinds it also removes this
        /// controller from its navigation stack. Each stage logs its own exceptions.
        /// </summary>
        public override void ViewDidDisappear(bool animated)
        {
            try
            {
                // Cobalt4c disposes its instructions view. Every other test reloads both pages
                // instead.
                if (ViewModel?.Test == Tests.Cobalt4c)
                {
                    if (InstructionsWebView != null)
                    {
                        InstructionsWebView?.Dispose();
                        InstructionsWebView = null;
                    }
                }
                else
                {
                    MeasureInstructionsWebView?.Reload();
                    InstructionsWebView?.Reload();
                }

                // Only a MainTabBarController or a BaseNavController root is handled. Any other
                // root skips this re-appearance step.
                if (UIApplication.SharedApplication.KeyWindow.RootViewController is MainTabBarController)
                {
                    MainTabBarController tabVC = (MainTabBarController)UIApplication.SharedApplication.KeyWindow.RootViewController;

                    // Profile screens and baseline procedure screens always get ViewWillAppear and
                    // ViewDidAppear again.
                    if (tabVC?.VisibleUIViewController is IMvxView { ViewModel: AbstractProfileViewModel } || tabVC?.VisibleUIViewController is BaselineProcedureViewController)
                    {
                        tabVC?.VisibleUIViewController.ViewWillAppear(true);
                        tabVC?.VisibleUIViewController.ViewDidAppear(true);
                    }
                    else if (!(tabVC?.VisibleUIViewController is BaselineProcedureViewController))
                    {
                        // Other controllers are reached through dynamic and re-appear only if
                        // ViewWillAppearCalled is false. A controller without that member throws
                        // at runtime, and the surrounding catch logs it.
                        dynamic visibleController = tabVC?.VisibleUIViewController;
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
                else if (UIApplication.SharedApplication.KeyWindow.RootViewController is BaseNavController)
                {
                    BaseNavController baseNav = (BaseNavController)UIApplication.SharedApplication.KeyWindow.RootViewController;
                    if (baseNav?.VisibleViewController is IMvxView { ViewModel: AbstractProfileViewModel } || baseNav?.VisibleViewController is BaselineProcedureViewController)
                    {
                        baseNav?.VisibleViewController.ViewWillAppear(true);
                        baseNav?.VisibleViewController.ViewDidAppear(true);
                    }
                    else if (!(baseNav?.VisibleViewController is BaselineProcedureViewController))
                    {
                        dynamic visibleController = baseNav?.VisibleViewController;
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
            catch (Exception ex)
            {
                DebugHelper.DebugException(ex);
            }

            try
            {
                // For these test kinds the controller is removed from the navigation stack after
                // it disappears, so going back skips it.
                if (ViewModel?.Test != null &&
                    (ViewModel.Test.IsReaction() ||
                    ViewModel.Test.IsInspectionTime() ||
                    ViewModel.Test.IsImpulseControl() ||
                    ViewModel.Test.IsBalance() ||
                    ViewModel.Test.IsCobaltArmsExtended() ||
                    ViewModel.Test.IsCobaltHeadRotation() ||
                    ViewModel.Test == Tests.FingerFlex ||
                    ViewModel.Test.IsFunctionalSquat() ||
                    ViewModel.Test == Tests.SynaptoSetup ||
                    ViewModel.Test.IsTandemGait() ||
                    ViewModel.Test.IsOrganizationSurvey() ||
                    ViewModel.Test.IsVOMS()))
                {
                    if (NavigationController != null)
                    {
                        var viewControllers = NavigationController.ViewControllers;
                        // The stack is rebuilt without this controller only when it is actually
                        // present.
                        if (viewControllers != null && viewControllers.Any() && viewControllers.Contains(this))
                        {
                            NavigationController.ViewControllers = viewControllers.Where(c => c != this).ToArray();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.DebugException(ex);
            }

            base.ViewDidDisappear(animated);
        }

        public override UIStatusBarStyle PreferredStatusBarStyle()
        {
            return UIStatusBarStyle.DarkContent;
        }

        /// <summary>
        /// Bound to StartTestCommand. It is hidden and shown both by the lifecycle methods and by
        /// the instruction state.
        /// </summary>
        [Outlet]
        protected AppButton BeginTestBtn { get; set; }

        [Outlet]
        public UIButton CancelTestBtn { get; set; }

        [Outlet]
        UILabel CountdownLabel { get; set; }
        [Outlet]
        UILabel CountdownDescriptionLabel { get; set; }

        [Outlet]
        UIView CountdownOverlayView { get; set; }

        [Outlet]
        protected UIImageView TestImageView { get; set; }

        [Outlet]
        protected UIImageView TestTwoImageView { get; set; }

        /// <summary>
        /// Starts as the storyboard outlet and is replaced by the holder's shared view in
        /// LoadVueInstructionsWebview.
        /// </summary>
        [Outlet]
        protected IxvabexWKWebView InstructionsWebView { get; set; }

        [Outlet]
        protected IxvabexWKWebView MeasureInstructionsWebView { get; set; }

        /// <summary>
        /// Disposes each listed outlet and sets it to null. Image views release their images first.
        /// Every later null check on these outlets then skips the released views.
        /// </summary>
        protected override void ReleaseDesignerOutlets()
        {
            if (BeginTestBtn != null)
            {
                BeginTestBtn.Dispose();
                BeginTestBtn = null;
            }
            if (CancelTestBtn != null)
            {
                CancelTestBtn.Dispose();
                CancelTestBtn = null;
            }
            if (CountdownLabel != null)
            {
                CountdownLabel.Dispose();
                CountdownLabel = null;
            }
            if (CountdownOverlayView != null)
            {
                CountdownOverlayView.Dispose();
                CountdownOverlayView = null;
            }
            if (TestImageView != null)
            {
                if (TestImageView.Image != null)
                {
                    TestImageView.Image.Dispose();
                    TestImageView.Image = null;
                }
                TestImageView.Dispose();

                TestImageView = null;
            }
            if (TestTwoImageView != null)
            {
                if (TestTwoImageView.Image != null)
                {
                    TestTwoImageView.Image.Dispose();
                    TestTwoImageView.Image = null;
                }
                TestTwoImageView?.Dispose();
                TestTwoImageView = null;
            }
            if (InstructionsWebView != null)
            {
                InstructionsWebView?.Dispose();
                InstructionsWebView = null;
            }
            if (MeasureInstructionsWebView != null)
            {
                MeasureInstructionsWebView?.Dispose();
                MeasureInstructionsWebView = null;
            }
        }
    }
}
