/*
 * Presents the session list as a tab labelled Codes, with its page in a shared web view from
 * WebViewHolder. The storyboard creates the controller through the handle constructor, which tries
 * to take SessionsWebView. ViewWillAppear resolves the holder if needed, hands LoadWebView a
 * lookup of that view with UpdateData as its callback, and pushes ViewModel.Json. Later changes to
 * Json or SessionsJson are forwarded to matching page functions. Page messages open a session or
 * start creating a group or individual session.
 */
using System;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.iOS.Extensions;
using Ixvabex.Mobile.iOS.Implementations;
using UIKit;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.iOS.Sports.Controllers
{
	[MvxTabPresentation(WrapInNavigationController = true, TabIconName = "SessionsIcon", TabName = "Codes")]
	[MvxFromStoryboard("Sessions")]
	[Register(nameof(SessionsViewController))]
	public class SessionsViewController : BaseWebViewController<SessionsViewModel>
	{
		#region Constructors

		public SessionsViewController(IntPtr handle) : base(handle)
		{
			// If webViewHolder is not set yet, the exception is swallowed and ViewDidLoad tries
			// the lookup again.
			try
			{
				WebView = webViewHolder.SessionsWebView;
			}
			catch (Exception e)
			{
				// do nothing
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
				WebView = webViewHolder.SessionsWebView;
			}

			var set = this.CreateBindingSet<SessionsViewController, SessionsViewModel>();

			set.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);

			// Actions is added for every user here and removed in ViewWillAppear for
			// single-profile users.
			NavigationItem.SetRightBarButtonItems(new UIBarButtonItem[] {
				new UIBarButtonItem("Actions", UIBarButtonItemStyle.Plain, (sender, args) => {
					ViewModel.ShowActionsCommand.Execute();
				})
			}, true);

			set.Apply();
		}

		public override void ViewWillAppear(bool animated)
		{
			this.ForceOrientation();

			if (TabBarController?.TabBar != null)
			{
				TabBarController.TabBar.Hidden = false;
			}

			ViewModel.PropertyChanged += ViewModel_PropertyChanged;

			base.ViewWillAppear(animated);

			// Blocks the calling thread for about 20 ms before the Actions check and the data
			// push.
			Task.Delay(20).Wait();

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

			LoadWebView(() => webViewHolder.SessionsWebView, UpdateData);

			UpdateData();
		}

		public override async void ViewDidAppear(bool animated)
		{
			base.ViewDidAppear(animated);

			// Json is pushed again after appearance on the first launch of the current app
			// version.
			if (VersionTracking.IsFirstLaunchForCurrentVersion)
			{
				UpdateData();
			}
		}

		protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Json goes to window.updateData and SessionsJson to window.updateSessions; other
			// changes are ignored.
			if (e.PropertyName == nameof(ViewModel.Json))
			{
				UpdateData();
			}
			else if (e.PropertyName == nameof(ViewModel.SessionsJson))
			{
				UpdateSessionsData();
			}
		}

		public void UpdateData()
		{
			if (WebView == null)
			{
				return;
			}

			// Json is inserted as an unquoted literal, so a null Json becomes window.updateData().
			WebView.RunJavaScriptWithLogging($"window.updateData({ViewModel.Json})");
		}

		public void UpdateSessionsData(object sender = null, EventArgs eventArgs = null)
		{
			if (WebView == null)
			{
				return;
			}

			WebView.RunJavaScriptWithLogging($"window.updateSessions({ViewModel.SessionsJson})");
		}

		public override void DidReceiveScriptMessage(WebKit.WKUserContentController userContentController, WebKit.WKScriptMessage message)
		{
			if (!(message.Body is Foundation.NSDictionary messageBody))
			{
				return;
			}

			var command = messageBody.ObjectForKey(new Foundation.NSString("command")).ToString();

			if (command == "sessionSelected")
			{
				// The payload is a JSON session object that is deserialized into SessionModel and
				// handed to ShowSession.
				var model = JsonConvert.DeserializeObject<SessionModel>(messageBody.ObjectForKey(new Foundation.NSString("payload")).ToString());
				ViewModel.ShowSession(model);
			}

			// The create commands carry no payload; only the command name is read.
			if (command == "createGroupSession")
			{
				ViewModel.CreateGroupSession();
			}

			if (command == "createIndividualSession")
			{
				ViewModel.CreateIndividualSession();
			}

			// Every dictionary message reaches the base handler, including unrecognised ones.
			base.DidReceiveScriptMessage(userContentController, message);
		}

		/// <summary>
		/// Empty in this controller, so no outlets are released.
		/// </summary>
		protected override void ReleaseDesignerOutlets()
		{
			
		}

		#endregion
	}
}
