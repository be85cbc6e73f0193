/*
 * Shows a survey or test-instruction page from bundled assets in a WebView and connects it to
 * OrganizationSurveyViewModel in both directions. Named commands that the page posts through
 * _nativeBridge reach JsCommandInterface_CommandReceived. That handler runs them on the UI thread
 * and turns them into view-model commands, button changes or draw-listener resets. UpdateData
 * sends ViewModel.Json back to window.updateData when loading finishes and on each Json change.
 * TestState changes swap which WebView is shown.
 */
using System;
using System.ComponentModel;

using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Android.Webkit;
using Android.App;
using Android.Content.PM;

using Newtonsoft.Json;

using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core;

using Ixvabex.Mobile.Droid.Web;
using Ixvabex.Common.Libraries.Extensions;

namespace Ixvabex.Mobile.Droid.Fragments
{
    /// <summary>
    /// Shown inside the fragmentContainer of the TestBackStackViewModel host and added to the back
    /// stack, so Back pops just this fragment.
    /// </summary>
    [MvxFragmentPresentation(typeof(TestBackStackViewModel), Resource.Id.fragmentContainer, true, PopBackStack = MvvmCross.Platforms.Android.Presenters.Attributes.MvxPopBackStack.Pop_Single)]
    public class OrganizationSurveyFragment : TestFragment<OrganizationSurveyViewModel>
    {
        public WebView WebView { get; set; }
        JsCommandInterface JsCommandInterface { get; set; }
        LinearLayout WebViewContainer { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Force phone layout for new tablets
            // https://stackoverflow.com/questions/31795651/force-phone-layout-on-tablet
            if (Resources.GetBoolean(Resource.Boolean.portraitOnly))
            {
                // The orientation lock applies only when the portraitOnly resource is true;
                // otherwise the activity keeps its current orientation.
                if (ViewModel.IsDisplayedPortrait)
                {
                    Activity.RequestedOrientation = ScreenOrientation.Portrait;
                }
                else
                    Activity.RequestedOrientation = ScreenOrientation.Landscape;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // VOMS tests use their own layout, and both layouts must contain the webview id that
            // OnViewCreated looks up.
            if (ViewModel.Test.IsVOMS())
            {
                var view = this.BindingInflate(Resource.Layout.fragment_organizationSurveyVoms, null);
                return view;
            }
            else
            {
                var view = this.BindingInflate(Resource.Layout.fragment_organizationSurvey, null);
                return view;
            }
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            JsCommandInterface = new JsCommandInterface();

            var client = new IxvabexWebViewClient();
            // Sends the view model's data to the page once loading has finished, so data already
            // present reaches the page's scripts.
            client.FinishedLoading += UpdateData;

            // When AppEnvironment.IsImpairment is set, a separate survey page is loaded; otherwise
            // the shared index page is used.
            var url = AppEnvironment.IsImpairment
                ? "file:///android_asset/WebViews/dist/readychecksurvey.html"
                : "file:///android_asset/WebViews/dist/index.html";

            WebView = View.FindViewById<WebView>(Resource.Id.webview);
            WebView.Settings.JavaScriptEnabled = true;
            WebView.SetWebViewClient(client);
            // Exposes JsCommandInterface to page scripts as the global _nativeBridge, which needs
            // JavaScript enabled on the line above.
            WebView.AddJavascriptInterface(JsCommandInterface, "_nativeBridge");
            WebView.LoadUrl(url);
            WebView.SetInitialScale(1);
            WebView.Settings.LoadWithOverviewMode = true;
            WebView.Settings.UseWideViewPort = true;
            JsCommandInterface.CommandReceived += JsCommandInterface_CommandReceived;

            var set = this.CreateBindingSet<OrganizationSurveyFragment, OrganizationSurveyViewModel>();

            // Only non-VOMS surveys drive the toolbar: the title, cancel and next/skip buttons are
            // bound here, and VOMS screens leave them unbound.
            if (!ViewModel.Test.IsVOMS())
            {
                // Hide x button
                SetupToolbarManage(false);
                SaveButton.Text = "Skip";

                set.Bind(TitleTextView).To(vm => vm.Title);
                set.Bind(CancelButton).To(vm => vm.DismissCommand);
                set.Bind(SaveButton).For(p => p.Text).To(vm => vm.NextButtonLabel);
                set.Bind(SaveButton).To(vm => vm.NextCommand);
            }

            set.Apply();

            // Last question -> Take me to the CDC
            if (ViewModel.OrganizationSurvey.OrganizationSurveyId == 6)
            {
                SaveButton.Enabled = false;
                SaveButton.Visibility = ViewStates.Invisible;
                if (ViewModel.NextViewModel != null)
                {
                    SaveButton.Text = "Next";
                }
                else
                {
                    SaveButton.Text = "Done";
                }
            }

            // Sets the initial visibility from the current TestState so that a recreated view
            // matches the test's progress. Later changes arrive through ViewModel_PropertyChanged.
            if (ViewModel.HasVueInstructions)
            {
                if (View != null && TestInstructionsWebView != null)
                {
                    // Small webview and Cancel button shows last so we can click them
                    TestInstructionsWebView.BringToFront();
                    CancelTestBtn.Visibility = ViewStates.Visible;
                    CancelTestBtn.BringToFront();
                }


                if (ViewModel.TestState == TestViewModel.TestStateEnum.TestStarted)
                {
                    WebView.Visibility = ViewStates.Gone;
                }
                else
                {
                    WebView.Visibility = ViewStates.Visible;
                }
            }

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public override void OnDestroyView()
        {
            JsCommandInterface.CommandReceived -= JsCommandInterface_CommandReceived;

            // Unsubscribe from VM's property changing
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            // Call the base at the end  
            base.OnDestroyView();
        }

        protected void JsCommandInterface_CommandReceived(object sender, JsCommand e)
        {
            // Every command is handled on the UI thread, since most of them change views or run
            // view-model commands.
            Activity.RunOnUiThread(() =>
            {
                // Command names are matched exactly in separate ifs, so an unknown name does
                // nothing. The answer JSON is stored unchanged in CompletedJson, and the button
                // label is refreshed to Next or Done.
                if (e.Command == "questionAnswered")
                {
                    var json = e.Payload;

                    ViewModel.CompletedJson = json;

                    if (SaveButton != null)
                        SaveButton.Text = ViewModel.NextViewModel != null ? "Next" : "Done";
                }

                if (e.Command == "triggerDone")
                {
                    ViewModel.NextCommand.Execute();
                }

                // Device answered all questions and pressed next button
                if (e.Command == "allQuestionsAnswered")
                {
                    if (SaveButton != null)
                    {
                        SaveButton.Text = ViewModel.NextViewModel != null ? "Next" : "Done";
                        SaveButton.Enabled = true;
                        SaveButton.Visibility = ViewStates.Visible;
                    }
                }

                // Go to CDC website (last survey question)
                if (e.Command == "goToCdcWebsite")
                {
                    ViewModel.GoToCdcWebsite();
                }
                
                if (e.Command == "beginTest")
                {
					// This forces a new ReactionTestOnDrawListener which resets TrialTime to 0.
					// Without it, continued use of ReactionTestFragment will accumulate and screenshake.
					RefreshOnDrawListeners();
					ViewModel.StartTestCommand.Execute();
                }

                // cancelTest and cancelButton take the same path: draw listeners are removed
                // before the cancel command runs, so frame callbacks stop first.
                if (e.Command == "cancelTest")
                {
                    RemoveOnDrawListeners();
                    ViewModel.CancelTestCommand.Execute();
                }

                // Switches from the measurement instructions to the test instructions view; either
                // view may be absent from the layout, hence the null checks.
                if (e.Command == "okayButton")
                {
                    if (TestInstructionsWebView != null)
                    {
                        TestInstructionsWebView.Visibility = ViewStates.Visible;
                    }
                    if (MeasureInstructionsWebView != null)
                    {
                        MeasureInstructionsWebView.Visibility = ViewStates.Invisible;
                    }
                }

                if (e.Command == "cancelButton")
                {
                    RemoveOnDrawListeners();
                    ViewModel.CancelTestCommand.Execute();
                }

                if (e.Command == "startMetronome")
                {
                    var json = e.Payload;
                    // The payload must be a bare JSON integer; for example, "60" becomes 60 and is
                    // passed on as the starting speed.
                    var startSpeed = JsonConvert.DeserializeObject<int>(json);
                    ViewModel.InitialStartMetronome(startSpeed);
				}

                if (e.Command == "stopMetronome")
                {
                    ViewModel.StopMetronome();
                }
            });
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Json")
            {
                UpdateData();
            }

            if (e.PropertyName == "TestState")
            {
                // TestStarted hides the survey WebView and raises the instructions view and cancel
                // button above it, and TestComplete reverses this. Any other state leaves
                // visibility unchanged.
                if (ViewModel.TestState == TestViewModel.TestStateEnum.TestStarted)
                {
                    WebView.Visibility = ViewStates.Gone;
                    if (TestInstructionsWebView != null)
                    {
                        TestInstructionsWebView.Visibility = ViewStates.Visible;
                        TestInstructionsWebView.BringToFront();
                        if (CancelTestBtn != null)
                        {
                            CancelTestBtn.Visibility = ViewStates.Visible;
                            CancelTestBtn.BringToFront();
                        }
                    }
                }
                else if(ViewModel.TestState == TestViewModel.TestStateEnum.TestComplete)
                {
                    if (TestInstructionsWebView != null)
                    {
                        TestInstructionsWebView.Visibility = ViewStates.Gone;
                        if (CancelTestBtn != null)
                        {
                            CancelTestBtn.Visibility = ViewStates.Gone;
                        }
                        WebView.BringToFront();
                    }
                    WebView.Visibility = ViewStates.Visible;
                }
            }
        }

        void UpdateData(object sender = null, EventArgs eventArgs = null)
        {
            // Returns early until both the WebView and the data exist, for example when the page
            // finishes loading before Json is set. The later Json change notification then makes
            // the call.
            if (WebView == null || string.IsNullOrEmpty(ViewModel.Json))
            {
                return;
            }

            // Json is inserted unquoted as the argument, so it must be a valid JavaScript
            // expression such as an object literal. The callback is null because no result is
            // needed.
            WebView.EvaluateJavascript("window.updateData(" + ViewModel.Json + ")", null);
        }
    }
}
