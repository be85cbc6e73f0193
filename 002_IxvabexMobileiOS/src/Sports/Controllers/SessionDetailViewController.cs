/*
 * Shows a session's detail page in a shared web view and keeps it in step with
 * SessionDetailViewModel. The view is taken from WebViewHolder's SessionDetailWebView;
 * ViewWillAppear resolves the holder if needed, passes LoadWebView a lookup of that view with
 * UpdateAllData as its callback, and then pushes ViewModel.Json. Each JSON property of the view
 * model has its own page function, called when that property changes. Page messages select a
 * profile, update a notification setting, or exclude and include test results. On disappearance
 * the view is reloaded rather than disposed, and it is not removed from the holder here.
 */
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS.Extensions;
using Ixvabex.Mobile.iOS.Implementations;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.iOS.Sports.Controllers
{
    [MvxChildPresentation]
    [Register(nameof(SessionDetailViewController))]
    public class SessionDetailViewController : BaseWebViewController<SessionDetailViewModel>
	{
		#region Constructors

		public SessionDetailViewController()
		{
			try
			{
				// Assigned without a null check; if webViewHolder is not set yet, the exception is
				// swallowed and ViewDidLoad tries again.
				WebView = webViewHolder.SessionDetailWebView;
			}
			catch (Exception e)
			{
				//do nothing
			}
		}

		public SessionDetailViewController(IntPtr handle) : base(handle)
		{
			try
			{
				WebView = webViewHolder.SessionDetailWebView;
			}
			catch (Exception e)
			{
				//do nothing
			}
		}

		#endregion

		#region Override Methods
		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			if (TabBarController?.TabBar != null)
			{
				TabBarController.TabBar.Hidden = false;
			}

			if (WebView == null)
			{
				WebView = webViewHolder.SessionDetailWebView;
			}

			var set = this.CreateBindingSet<SessionDetailViewController, SessionDetailViewModel>();

			set.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);

			// Single-profile users get no back button and no Actions button; everyone else gets
			// Actions, which runs ShowActionsCommand.
			if (App.IsSingleProfileUser) 
			{
				NavigationItem.HidesBackButton = true;
			}
			else 
			{
				NavigationItem.SetRightBarButtonItem(new UIKit.UIBarButtonItem("Actions", UIKit.UIBarButtonItemStyle.Done, (sender, args) => {
					ViewModel.ShowActionsCommand.Execute();
				}) , false);
			}

			set.Apply();
		}

		public override void ViewWillAppear(bool animated)
		{
			NavigationController.SetNavigationBarHidden(false, true);

			if (TabBarController?.TabBar != null)
			{
				TabBarController.TabBar.Hidden = false;
			}

			this.ForceOrientation();

			ViewModel.PropertyChanged += ViewModel_PropertyChanged;

			base.ViewWillAppear(animated);

			// Blocks the calling thread for about 20 ms after the base appearance work.
			Task.Delay(20).Wait();

			// On each appearance the right button is cleared again for single-profile users,
			// removing any Actions item set earlier.
			if (App.IsSingleProfileUser) 
			{
				NavigationItem.SetRightBarButtonItem(null, true);
			}

			try
			{
				if (webViewHolder == null)
				{
					webViewHolder = MvvmCross.Mvx.IoCProvider.Resolve<WebViewHolder>();
				}
			}
			catch (Exception e)
			{
				// do nothing
			}

			// UpdateAllData, the callback, sends only SessionJson, while the direct call below
			// sends the general Json.
			LoadWebView(() => webViewHolder.SessionDetailWebView, UpdateAllData);

			UpdateData();
		}

		public override async void ViewDidAppear(bool animated)
		{
			base.ViewDidAppear(animated);

			// On the first launch after this app version is installed, Json is pushed once more
			// after the view has appeared.
			if (VersionTracking.IsFirstLaunchForCurrentVersion)
			{
				UpdateData();
			}
		}

		protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Each JSON property maps to one page function; for example, a change to SessionJson
			// runs window.updateSession with its value. Properties not listed are ignored.
			if (e.PropertyName == nameof(ViewModel.Json))
			{
				UpdateData();
			}
			else if (e.PropertyName == nameof(ViewModel.SessionJson))
			{
				UpdateSessionData();
			}
			else if (e.PropertyName == nameof(ViewModel.OriginalProfilesJson))
			{
				UpdateOriginalProfilesData();
			}
			else if (e.PropertyName == nameof(ViewModel.OriginalProfileAveragesJson))
			{
				UpdateOriginalProfileAveragesData();
			}
			else if (e.PropertyName == nameof(ViewModel.UpdateProfilesJson))
			{
				UpdateProfilesData();
			}
			else if (e.PropertyName == nameof(ViewModel.UsersJson))
			{
				UpdateUsers();
			}
			else if (e.PropertyName == nameof(ViewModel.EditNotificationsCommand))
            {
				// A change notification named after EditNotificationsCommand is treated as a
				// request to open the page's notifications dialog, and no data is passed.
				WebView.RunJavaScriptWithLogging("window.openNotificationsDialog()");
			}
		}

		public void UpdateData()
		{
			if (WebView == null)
			{
				return;
			}

			// Like the other Update methods, it does nothing without a web view and inserts the
			// JSON unquoted, so a null value yields an empty argument list.
			WebView.RunJavaScriptWithLogging($"window.updateData({ViewModel.Json})");
		}

		public void UpdateUsers()
		{
			if (WebView == null)
			{
				return;
			}

			WebView.RunJavaScriptWithLogging($"window.updateUsers({ViewModel.UsersJson})");
		}

		public void UpdateSessionData()
		{
			if (WebView == null)
			{
				return;
			}

			WebView.RunJavaScriptWithLogging($"window.updateSession({ViewModel.SessionJson})");
		}

		/// <summary>
		/// The optional sender and event-args parameters let this serve as an event handler as well
		/// as a direct call.
		/// </summary>
		public void UpdateOriginalProfilesData(object sender = null, EventArgs eventArgs = null)
		{
			if (WebView == null)
			{
				return;
			}

			WebView.RunJavaScriptWithLogging($"window.updateOriginalProfiles({ViewModel.OriginalProfilesJson})");
		}

		public void UpdateOriginalProfileAveragesData(object sender = null, EventArgs eventArgs = null)
		{
			if (WebView == null)
			{
				return;
			}

			WebView.RunJavaScriptWithLogging($"window.updateOriginalProfileAverages({ViewModel.OriginalProfileAveragesJson})");
		}

		public void UpdateProfilesData(object sender = null, EventArgs eventArgs = null)
		{
			if (WebView == null)
			{
				return;
			}

			WebView.RunJavaScriptWithLogging($"window.updateProfiles({ViewModel.UpdateProfilesJson})");
		}

		public void UpdateAllData()
		{
			if (WebView == null)
			{
				return;
			}

			// Sends only SessionJson, making the same call as UpdateSessionData.
			WebView.RunJavaScriptWithLogging($"window.updateSession({ViewModel.SessionJson})");
		}

		public override void DidReceiveScriptMessage(WebKit.WKUserContentController userContentController, WebKit.WKScriptMessage message)
		{
			if (!(message.Body is Foundation.NSDictionary messageBody))
			{
				return;
			}

			var command = messageBody.ObjectForKey(new Foundation.NSString("command")).ToString();

			if (command == "profileSelected")
			{
				// The payload is parsed as an int, so a payload of 42 opens profile 42; a
				// non-numeric payload makes DeserializeObject throw.
				var id = JsonConvert.DeserializeObject<int>(messageBody.ObjectForKey(new Foundation.NSString("payload")).ToString());
				ViewModel.ShowProfile(id);
			}

			if (command == "updateBaselineSessionAccountNotification")
			{
				var model = JsonConvert.DeserializeObject<BaselineSessionAccountNotificationModel>(messageBody.ObjectForKey(new Foundation.NSString("payload")).ToString());

				ViewModel.UpdateBaselineSessionAccountNotification(model);
			}

			if (command == "excludeIncludeResults")
			{
				var model = JsonConvert.DeserializeObject<UpdateIsExcludedModel>(messageBody.ObjectForKey(new Foundation.NSString("payload")).ToString());
				// The parsed model supplies the result ids, the exclude flag, the profile id and
				// the profile-test id, passed in that order.
				ViewModel.UpdateProfileTestResultsIsExcluded(model.ids, model.shouldExclude, model.profileId, model.profileTestId);
			}

			base.DidReceiveScriptMessage(userContentController, message);
		}

		public override void ViewDidDisappear(bool animated)
		{
			try
			{
				if (WebView != null)
				{
					// The view is reloaded instead of disposed, so it stays assigned to this
					// controller; failures are ignored and the base call still runs.
					WebView.Reload();
				}
			}
			catch (Exception e)
			{
				//do nothing
			}

			base.ViewDidDisappear(animated);
		}

		protected override void ReleaseDesignerOutlets()
		{
			
		}

		#endregion
	}
}
