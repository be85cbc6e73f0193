using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;

using Newtonsoft.Json;

using AndroidX.Core.Content;

using MvvmCross;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;

using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;
using Ixvabex.Mobile.Droid.Web;

using Object = Java.Lang.Object;

namespace Ixvabex.Mobile.Droid.Fragments
{
	[MvxFragmentPresentation(typeof(TestBackStackViewModel), "fragmentContainer", true)]
	public abstract class TestFragment<T> : BaseFragment<T> where T : TestViewModel
	{
		protected Button CancelTestBtn { get; set; }
		protected Button BeginTestBtn { get; set; }
		protected RelativeLayout CountdownWrapper { get; set; }
		protected RelativeLayout TopWrapper { get; set; }
		protected TextView CountdownTextView { get; set; }
		protected TextView CountdownDescriptionTextView { get; set; }
		protected ImageView GuideImageView { get; set; }
		protected ImageView GuideTwoImageView { get; set; }
		private List<JsCommandInterface> JsCommandInterfaces { get; set; } = new List<JsCommandInterface>();
		protected ViewTreeObserver.IOnDrawListener OnDrawListener { get; set; }
		protected WebView TestInstructionsWebView { get; set; }
		protected WebView MeasureInstructionsWebView { get; set; }
		public ProgressBar ProgressBar { get; set; }

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Only on devices whose resources request portrait-only is the orientation pinned, and
			// then to whichever orientation this test is displayed in.
			if (Resources.GetBoolean(Resource.Boolean.portraitOnly))
			{
				if (ViewModel.IsDisplayedPortrait)
				{
					Activity.RequestedOrientation = ScreenOrientation.Portrait;
				}
				else
				{
					Activity.RequestedOrientation = ScreenOrientation.Landscape;
				}
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
			return this.BindingInflate(Resource.Layout.fragment_test, null);
		}
		
		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
			if (Context as Android.App.Activity != null && (Context as Android.App.Activity)?.Window is Android.Views.Window window)
			{
				// Keeps the screen awake for the whole test so the device does not lock during a
				// trial.
				window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);
			}

			ProgressBar = View.FindViewById<ProgressBar>(Resource.Id.webviewProgressBar);
			
			// When the trial starts on its own, the progress bar is never shown, so there is no
			// loading spinner.
			if (ProgressBar != null && !ViewModel.ShouldAutoStartTrial)
			{
				ProgressBar.Visibility = ViewStates.Visible;
			}

			// A Balance test without web instructions keeps only the progress bar, so none of the
			// buttons, bindings or handlers below are set up and those fields stay null.
			if (ViewModel.Test == Tests.Balance && !ViewModel.HasVueInstructions)
			{
				return;
			}
			
			CancelTestBtn = View.FindViewById<Button>(Resource.Id.cancelTest);
			TopWrapper = View.FindViewById<RelativeLayout>(Resource.Id.topWrapper);
			BeginTestBtn = View.FindViewById<Button>(Resource.Id.beginTest);
			CountdownWrapper = View.FindViewById<RelativeLayout>(Resource.Id.countdownWrapper);
			CountdownTextView = View.FindViewById<TextView>(Resource.Id.countdown);
			CountdownDescriptionTextView = View.FindViewById<TextView>(Resource.Id.countdownDescription);
			TestInstructionsWebView = View.FindViewById<WebView>(Resource.Id.testInstructionsWebview);
			MeasureInstructionsWebView = View.FindViewById<WebView>(Resource.Id.measureInstructionsWebview);

			if (!ViewModel.HasVueInstructions)
			{
				if (TestInstructionsWebView != null)
				{
					TestInstructionsWebView.Visibility = ViewStates.Gone;
				}

				GuideImageView = View.FindViewById<ImageView>(Resource.Id.guideImage);

				// The guide name is lower-cased because drawable resource names are lower-case.
				// GetIdentifier returns 0 when no drawable matches.
				var resourceId = Resources.GetIdentifier(ViewModel.GuideName.ToLower(), "drawable", Activity.PackageName);
				GuideImageView.SetImageDrawable(ContextCompat.GetDrawable(Activity, resourceId));
				
				if (ViewModel.HasGuideTwo)
				{
					GuideTwoImageView = View.FindViewById<ImageView>(Resource.Id.guideImageTwo);
					var resourceId2 = Resources.GetIdentifier(ViewModel.GuideTwoName.ToLower(), "drawable", Activity.PackageName);
                    
					GuideTwoImageView.SetImageDrawable(ContextCompat.GetDrawable(Activity, resourceId2));
				}
				
				if (ProgressBar != null)
				{
					ProgressBar.Visibility = ViewStates.Gone;
				}
			}
			else
			{
				if (BeginTestBtn != null)
				{
					// With web instructions, the native Begin button stays hidden; the page starts
					// the test through the "beginTest" command.
					BeginTestBtn.Visibility = ViewStates.Invisible;
				}

				var instructionsUrl = "file:///android_asset/WebViews/dist/testinstructions.html";
				if (!ViewModel.ShouldAutoStartTrial && TestInstructionsWebView != null)
				{
					TestInstructionsWebView.Visibility = ViewStates.Visible;
				}

				// The environment data is sent together with the first instructions, because the
				// page needs both before it can render. This call also hides the progress bar.
				LoadWebview(TestInstructionsWebView, instructionsUrl, UpdateInstructionsAndEnvironmentData);
				TestInstructionsWebView?.BringToFront();

				if (ViewModel.HasMeasureInstructions)
				{
					var measureInstructionsUrl = "file:///android_asset/WebViews/dist/measureinstructions.html";
					LoadWebview(MeasureInstructionsWebView, measureInstructionsUrl, UpdateMeasureInstructionsData);
					MeasureInstructionsWebView?.BringToFront();
				}
			}

			var set = this.CreateBindingSet<TestFragment<T>, TestViewModel>();

			set.Bind(CountdownTextView)
				.To(vm => vm.CountdownDisplay);

			// BindHidden with BoolNegation shows the view only while IsCountingDown is true.
			set.Bind(CountdownTextView)
				.For(p => p.BindHidden())
				.To(vm => vm.IsCountingDown)
				.WithConversion("BoolNegation");

			if (CountdownDescriptionTextView != null)
			{
				// The countdown description is shown only for balance and Updrs tests and is
				// removed for every other test.
				if (ViewModel.Test.IsBalance() || ViewModel.Test == Tests.Updrs)
				{
					set.Bind(CountdownDescriptionTextView)
						.For(p => p.BindHidden())
						.To(vm => vm.IsCountingDown)
						.WithConversion("BoolNegation");
				}
				else
				{
					CountdownDescriptionTextView.Visibility = ViewStates.Gone;
				}
			}
			
			set.Bind(CountdownWrapper)
				.For(p => p.BindHidden())
				.To(vm => vm.IsCountingDown)
				.WithConversion("BoolNegation");

			if (!ViewModel.HasVueInstructions)
			{
				set.Bind(GuideImageView)
					.For(p => p.BindHidden())
					.To(vm => vm.ShowInstructions)
					.WithConversion("BoolNegation");

				set.Bind(GuideTwoImageView)
					.For(p => p.BindHidden())
					.To(vm => vm.ShowInstructions)
					.WithConversion("BoolNegation");

				set.Bind(GuideTwoImageView)
					.For(p => p.Alpha)
					.To(vm => vm.GuideTwoOpacity);

				// The Begin button is disabled and made fully transparent (alpha 0) while
				// ButtonsDisabled is true.
				set.Bind(BeginTestBtn)
					.For(p => p.Enabled)
					.To(vm => vm.ButtonsDisabled)
					.WithConversion("BoolNegation");

				set.Bind(BeginTestBtn)
					.For(p => p.Alpha)
					.To(vm => vm.ButtonsDisabled)
					.WithConversion("TrueNumber", 0.0f);
			}
			else
			{
				set.Bind(TestInstructionsWebView)
					.For(p => p.BindHidden())
					.To(vm => vm.ShowInstructions)
					.WithConversion("BoolNegation");
			}
			// No binding takes effect until Apply runs, so every Bind call has to come before it.
			set.Apply();

#if DEBUG
			WebView.SetWebContentsDebuggingEnabled(true);
#endif

			// Gives subclasses the chance to attach their draw listeners before the first
			// interaction.
			RefreshOnDrawListeners();
			if (BeginTestBtn != null)
			{
				BeginTestBtn.Click += BeginTestClicked;
			}

			if (CancelTestBtn != null)
			{
				CancelTestBtn.Click += CancelTestClicked;
			}

			// Unsubscribed in OnDestroyView, so the view model does not keep calling into a
			// destroyed view.
			ViewModel.PropertyChanged += ViewModel_PropertyChanged;
			if (TopWrapper != null)
			{
				TopWrapper.Visibility = ViewStates.Visible;
				TopWrapper.BringToFront();
				TopWrapper.Alpha = float.MaxValue;
			}

			if (CancelTestBtn != null)
			{
				CancelTestBtn.Visibility = ViewStates.Visible;
				CancelTestBtn.BringToFront();
				CancelTestBtn.Alpha = float.MaxValue;
			}

		}
		
		private void LoadWebview(WebView webview, string url, EventHandler onLoadAction)
		{
            var jsCommandInterface = new JsCommandInterface();
            var webViewClient = new IxvabexWebViewClient();
            // Data is pushed only after the page has finished loading, because window.updateData
            // and window.updateEnvironmentData do not exist before then.
            webViewClient.FinishedLoading += onLoadAction;

            webview.Settings.JavaScriptEnabled = true;
            webview.SetWebViewClient(webViewClient);
            // Scale 1 together with overview mode and a wide viewport fits the page to the view
            // width; TextZoom 100 keeps the system font size from rescaling the page.
            webview.SetInitialScale(1);
            webview.Settings.LoadWithOverviewMode = true;
            webview.Settings.UseWideViewPort = true;
            if (webview?.Settings != null)
            {
                webview.Settings.TextZoom = 100;
            }

            // The handler is attached before the page loads, and the interface is kept in
            // JsCommandInterfaces so OnDestroyView can detach it later.
            jsCommandInterface.CommandReceived += JsCommandInterface_CommandReceived;
			webview.LoadUrl(url);
			// Pages reach native code through the global name "_nativeBridge"; the pages and this
			// name must match.
			webview.AddJavascriptInterface(jsCommandInterface, "_nativeBridge");
			JsCommandInterfaces.Add(jsCommandInterface);
		}

		private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "ShowInstructions":

					if (ViewModel.ShowInstructions && !ViewModel.HasVueInstructions)
					{
						BeginTestBtn.BringToFront();
					}

					// Whenever instructions toggle, the Cancel button is shown again and raised
					// above the other views so the user can always leave the test.
					CancelTestBtn.Visibility = ViewStates.Visible;
					CancelTestBtn.BringToFront();

					break;
				case "IsShowingInstructions":
					// Once instructions end, all instruction surfaces become invisible rather than
					// gone, so the layout keeps their space.
					if (!ViewModel.IsShowingInstructions)
					{
						if (BeginTestBtn != null)
						{
							BeginTestBtn.Visibility = ViewStates.Invisible;
						}

						if (TestInstructionsWebView != null)
						{
							TestInstructionsWebView.Visibility = ViewStates.Invisible;
						}

						if (MeasureInstructionsWebView != null)
						{
							MeasureInstructionsWebView.Visibility = ViewStates.Invisible;
						}
					}
					else
					{
						if (ViewModel.HasVueInstructions)
						{
							if (TestInstructionsWebView != null)
							{
								TestInstructionsWebView.Visibility = ViewStates.Visible;
								// Each page is refreshed when it is shown again, so it displays
								// the view model's current instruction data.
								UpdateInstructionsData();
							}

							if (MeasureInstructionsWebView != null)
							{
								MeasureInstructionsWebView.Visibility = ViewStates.Visible;
								UpdateMeasureInstructionsData();
							}
						}
						else if (BeginTestBtn != null)
						{
							BeginTestBtn.Visibility = ViewStates.Visible;
						}
					}

					CancelTestBtn.Visibility = ViewStates.Visible;
					CancelTestBtn.BringToFront();

					break;
				case "IsTestingHudShowing":
					if (ViewModel.IsTestingHudShowing && CancelTestBtn != null)
					{
						CancelTestBtn.Visibility = ViewStates.Visible;
						CancelTestBtn.BringToFront();
					}

					break;
			}
		}

		private void BeginTestClicked(object sender, EventArgs e)
		{
			RefreshOnDrawListeners();
			// Draw listeners are refreshed before the test starts so they are in place for the
			// trial.
			ViewModel.StartTest();
		}

		private void CancelTestClicked(object sender, EventArgs e)
		{
			// Cancelling with web instructions reloads the instruction pages, so they are ready if
			// the user returns from the end-test popup.
			if (ViewModel.Test != Tests.Balance && ViewModel.HasVueInstructions)
			{
				var instructionsUrl = "file:///android_asset/WebViews/dist/testinstructions.html";
				if (!ViewModel.ShouldAutoStartTrial && TestInstructionsWebView != null)
				{
					TestInstructionsWebView.Visibility = ViewStates.Visible;
				}
				LoadWebview(TestInstructionsWebView, instructionsUrl, UpdateInstructionsAndEnvironmentData);
				TestInstructionsWebView?.BringToFront();

				if (ViewModel.HasMeasureInstructions)
				{
					var measureInstructionsUrl = "file:///android_asset/WebViews/dist/measureinstructions.html";
					LoadWebview(MeasureInstructionsWebView, measureInstructionsUrl, UpdateMeasureInstructionsData);
					MeasureInstructionsWebView?.BringToFront();
				}
			}
			// Draw listeners are removed before the end-test popup is shown.
			RemoveOnDrawListeners();
			ViewModel.ShowEndTestPopup();
		}

		public override void OnDestroyView()
		{
			// Each teardown step is guarded so that one failure is only logged and
			// base.OnDestroyView still runs in the finally block.
			try
			{
				if (BeginTestBtn != null)
				{
					BeginTestBtn.Click -= BeginTestClicked;
				}

				if (CancelTestBtn != null)
				{
					CancelTestBtn.Click -= CancelTestClicked;
				}

				RemoveOnDrawListeners();

				if (ViewModel != null)
				{
					ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
				}

				// Walks backwards so that removing the current entry does not shift the entries
				// still to be visited.
				for (int i = JsCommandInterfaces.Count - 1; i >= 0; i--)
				{
					var jsItem = JsCommandInterfaces[i];
					jsItem.CommandReceived -= JsCommandInterface_CommandReceived;
					JsCommandInterfaces.Remove(jsItem);
				}
			}
			catch (Exception ex)
			{
				DebugHelper.DebugException(ex);
			}
			finally
			{
				base.OnDestroyView();
			}
		}

		public void UpdateInstructionsAndEnvironmentData(object sender = null, EventArgs eventArgs = null)
		{
			UpdateEnvironmentDataJson();
			UpdateInstructionsData();

			if (ProgressBar != null)
			{
				ProgressBar.Visibility = ViewStates.Gone;
			}
		}
		
		public void UpdateInstructionsData(object sender = null, EventArgs eventArgs = null)
		{
			if (TestInstructionsWebView == null)
			{
				return;
			}
			// The serialized JSON is inserted directly into the script as the argument literal.
			TestInstructionsWebView.EvaluateJavascript($"window.updateData({JsonConvert.SerializeObject(ViewModel.InstructionsJson)})", null);
		}

		public void UpdateMeasureInstructionsData(object sender = null, EventArgs eventArgs = null)
		{
			if (MeasureInstructionsWebView == null)
			{
				return;
			}
			MeasureInstructionsWebView.EvaluateJavascript($"window.updateData({JsonConvert.SerializeObject(ViewModel.MeasureInstructionsJson)})", null);
		}

		private void UpdateEnvironmentDataJson()
		{
			var mvxIoCProvider = Mvx.IoCProvider;
			var appService = mvxIoCProvider.Resolve<AppService>();
			var org = appService.GetCurrentOrganization();
			var statusBarHeight = 0;
			System.Console.WriteLine("_________STATUS BAR HEIGHT: " + statusBarHeight);
			var orgs = appService.GetAllOrganizations();
			var account = appService.GetCurrentAccount();
			var environmentDataJson = new EnvironmentDataJsonObject
			{
				IsSingleProfileUser = appService.IsSingleProfileUser,
				StatusBarHeightPx = statusBarHeight,
				IsMetric = org?.IsMetric ?? false,
				IsCovidOrg = org?.EnableCovid19Screening ?? false,
				HasMultipleOrgs = orgs.Any() && orgs.Count() > 1,
				IsAssessment = (appService.CurrentBaselineSession?.BaselineSessionTypeId).IsAssessment(),
				AccountTypeId = account?.AccountTypeId,
				IsSafetyCoach = appService.IsSafetyCoach
			};

			var  newDataJson = JsonConvert.SerializeObject(environmentDataJson);

			TestInstructionsWebView?.EvaluateJavascript($"window.updateEnvironmentData({newDataJson})", null);
			MeasureInstructionsWebView?.EvaluateJavascript($"window.updateEnvironmentData({newDataJson})", null);
		}

		protected void JsCommandInterface_CommandReceived(object sender, JsCommand e)
		{
			// Bridge callbacks arrive off the UI thread, so every command is marshalled onto it
			// before touching views or firing view-model commands.
			Activity.RunOnUiThread(() =>
			{
				switch (e.Command)
				{
					case "beginTest":
						RefreshOnDrawListeners();
						ViewModel.StartTestCommand.Execute();
						break;
					case "cancelTest":
						RemoveOnDrawListeners();
						ViewModel.CancelTestCommand.Execute();
						break;
					// "okayButton" hides the measure instructions and leaves the test instructions
					// visible.
					case "okayButton":
						if (TestInstructionsWebView != null)
						{
							TestInstructionsWebView.Visibility = ViewStates.Visible;
						}

						if (MeasureInstructionsWebView != null)
						{
							MeasureInstructionsWebView.Visibility = ViewStates.Invisible;
						}
						break;
					case "cancelButton":
						RemoveOnDrawListeners();
						ViewModel.CancelTestCommand.Execute();
						break;
					case "playTestSound":
						ViewModel.PlaySound(SoundType.Initial);
						break;
					case "resetTimeout":
						ViewModel.ResetTestTimer();
						break;
					case "startMetronome":
						// Metronome requests are ignored once the instructions are no longer
						// showing, so a late page message cannot start a beat during the trial.
						if (!ViewModel.IsShowingInstructions)
						{
							return;
						}

						var payload = e.Payload;
						// The payload is parsed as a bare JSON integer, the target beats per
						// minute; for example, a payload of "60" gives 60.
						var targetBPM = JsonConvert.DeserializeObject<int>(payload);
						ViewModel.InitialStartMetronome(targetBPM);
						break;
					case "stopMetronome":
						ViewModel.StopMetronome();
						break;
					case "reloadInstructions":
						UpdateInstructionsData();
						break;
					case "reloadMeasureInstructions":
						UpdateMeasureInstructionsData();
						break;
				}
			});
		}

		/// <summary>
		/// An empty hook; subclasses override it to attach their draw listeners.
		/// </summary>
		protected virtual void RefreshOnDrawListeners()
		{
		}

		/// <summary>
		/// An empty hook; subclasses override it to detach what RefreshOnDrawListeners attached.
		/// </summary>
		protected virtual void RemoveOnDrawListeners()
		{
		}
	}
}
