/*
 * Runs the baseline procedure in a web view held by a WebViewHolder, which is resolved from the
 * MvvmCross container when missing. On each appearance, and whenever the Json property changes,
 * the view model's Json is pushed into the page through window.updateData. If the web view is
 * gone, it is cleared and loaded again first. The page sends commands back as script messages,
 * which map to view model commands or to exporting the current test blueprint as a text file shown
 * in a document preview. The screen stays in landscape, and the cancel button title follows the
 * current language.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using Foundation;
using Microsoft.AppCenter.Analytics;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using Ixvabex.Mobile.iOS.Controllers.Base;
using static Ixvabex.Mobile.Core.Constants;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Implementations;
using Ixvabex.Mobile.iOS.Extensions;
using UIKit;
using WebKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
	/// <summary>
	/// Baseline procedure view controller.
	/// </summary>
	[Register("BaselineProcedureViewController")]
	public class BaselineProcedureViewController : BaseWebViewController<BaselineProcedureViewModel>
	{
		/// <summary>
		/// get or set the cancel button
		/// </summary>
		public UIBarButtonItem CancelButton { get; set; }

		/// <summary>
		/// Held in a field rather than a local, so the document controller stays referenced while
		/// its preview is on screen.
		/// </summary>
		private UIDocumentInteractionController recoveryDocumentController;

		public BaselineProcedureViewController()
        {
			try
			{
				WebView = webViewHolder.BaselineProcedureWebView;
			}
			catch (Exception e)
			{
			}
		}


		/// <summary>
		/// Setup the baseline procedure view controller.
		/// </summary>
		/// <param name="handle">Handle.</param>
		public BaselineProcedureViewController(IntPtr handle) : base(handle)
		{
			
			try
			{
				WebView = webViewHolder.BaselineProcedureWebView;
			}
			catch (Exception e)
			{
			}
		}

		/// <summary>
		/// Initialize view
		/// </summary>
		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			// ViewDidLoad takes the holder's web view again, in case the constructors could not.
			WebView = webViewHolder.BaselineProcedureWebView;

			var set = this.CreateBindingSet<BaselineProcedureViewController, BaselineProcedureViewModel>();
			set.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);

			// An existing button is reused. Otherwise one is created that is labelled from the
			// view model and runs DismissCommand. Either way, it replaces the left bar items.
			CancelButton = CancelButton ?? new UIBarButtonItem(ViewModel.CancelButtonLabel, UIBarButtonItemStyle.Plain, (sender, args) => { ViewModel.DismissCommand.Execute(); });

			NavigationItem.SetLeftBarButtonItems(new[] { CancelButton }, true);

			set.Apply();
		}

		public void DownloadCurrentTestFile()
		{
			// The click is logged before the null check, so it is tracked even when there is no
			// blueprint. The profileId falls back to an empty value when any link in the chain is
			// null.
			Analytics.TrackEvent("TestRecoveryDownloadClicked", new Dictionary<string, string> { { "profileId", ViewModel?.ExpeditedTestBlueprint?.TestData?.ProfileId.ToString() ?? "" } });

			if (ViewModel?.ExpeditedTestBlueprint == null)
			{
				return;
			}

			string ixvabexFileContents = ViewModel.ExpeditedTestBlueprint.GetJson();
			

			string fileName = "IxvabexTestRecoveryFile.txt";
			// The file is written to the temp directory under a fixed name, so each export
			// overwrites the previous one.
			string testRecoveryFile = Path.Combine(Path.GetTempPath(), fileName);
			File.WriteAllText(testRecoveryFile, ixvabexFileContents);

			// DocInteractionC gives the preview this controller and its view as the presenter.
			recoveryDocumentController = new UIDocumentInteractionController
			{
				Name = fileName,
				Url = NSUrl.FromFilename(testRecoveryFile),
				Delegate = new DocInteractionC(this)
			};

			try
			{
				recoveryDocumentController.PresentPreview(animated: true);
			}catch(Exception e)
			{
			}
		}

		public override void ViewWillAppear(bool animated)
		{
			this.ForceOrientation();

			base.ViewWillAppear(animated);

			ViewModel.PropertyChanged += ViewModel_PropertyChanged;

			try
			{
                if (webViewHolder == null)
                {
                    webViewHolder = Mvx.IoCProvider.Resolve<WebViewHolder>();
                }
            }
            catch (Exception e)
			{
			}

			// UpdateData is passed to LoadWebView as its callback and is also run right away
			// below.
			LoadWebView(() => webViewHolder.BaselineProcedureWebView, UpdateData);

            UpdateData();
		}

		public override void ViewDidAppear(bool animated)
		{
			base.ViewDidAppear(animated);

			UpdateData();
		}

		public void UpdateData()
		{
			// When WebView is null, the holder's web view is cleared and loaded again before any
			// data is sent.
			if (WebView == null)
            {
				try
				{
					if (webViewHolder == null)
					{
						webViewHolder = Mvx.IoCProvider.Resolve<WebViewHolder>();
					}
				}
				catch(Exception e)
				{
				}
				webViewHolder.ClearBaselineProcedureWebView();
				LoadWebView(() => webViewHolder.BaselineProcedureWebView, UpdateData);
			}
			
			if ( View != null )
			{
				// The web view is sized to fill the view before data is pushed.
				WebView.Frame = View.Bounds;
			}

			// Json is inserted as a literal script argument. For example, Json {"step":1} runs
			// window.updateData({"step":1}).
			WebView.RunJavaScriptWithLogging($"window.updateData({ViewModel.Json})");
		}

		protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only Json and CurrentLanguage changes are handled; other properties are ignored
			// here.
			if (e.PropertyName == "Json")
			{
                UpdateData();
			}

			if (e.PropertyName == "CurrentLanguage" && CancelButton != null)
			{
				CancelButton.Title = ViewModel.CancelButtonLabel;
			}
		}

		public override void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
		{
			var body = message.Body as NSDictionary;
			if (body == null)
			{
				return;
			}

			// The command is read from the "command" key of the message body. Unknown commands
			// match no branch and only reach the base call.
			var command = body.ObjectForKey(new NSString("command")).ToString();
			if (command == "nextButton")
			{
				ViewModel.ShowNextCommand.Execute();
			}
			else if (command == "cancelButton")
			{
				ViewModel.DismissCommand.Execute();
			}
			else if (command == "hardwareVerification")
			{
				ViewModel.HardwareVerificationCommand.Execute();
			}
			else if(command == "downloadRecoveryFile")
			{
				DownloadCurrentTestFile();
			}
			else if(command == "retrySync")
			{
				ViewModel.RetryTestUpload();
            }

			// The base handler runs after every command, handled or not.
			base.DidReceiveScriptMessage(userContentController, message);
		}

		public MvvmCross.Presenters.Attributes.MvxBasePresentationAttribute PresentationAttribute(MvvmCross.ViewModels.MvxViewModelRequest request)
		{
			// A modal presentation wrapped in a navigation controller is used only when the
			// TransitionModeKey value contains "Modal". For example, "Modal" gives a modal screen,
			// while missing values or a missing key give a child presentation.
			if (request.PresentationValues != null && request.PresentationValues.ContainsKey("TransitionModeKey") && request.PresentationValues["TransitionModeKey"].Contains("Modal"))
			{
				return new MvxModalPresentationAttribute
				{
					WrapInNavigationController = true
				};
			}

			return new MvxChildPresentationAttribute();
		}

		public override void DidRotate(UIInterfaceOrientation fromInterfaceOrientation)
		{
			// After rotation, every direct subview is resized to the view's new bounds.
			foreach (var subView in View.Subviews)
				subView.Frame = View.Bounds;
			base.DidRotate(fromInterfaceOrientation);
		}

		public override UIInterfaceOrientationMask GetSupportedInterfaceOrientations()
		{
			return UIInterfaceOrientationMask.Landscape;
		}

		public override UIInterfaceOrientation PreferredInterfaceOrientationForPresentation()
		{
			return UIInterfaceOrientation.LandscapeLeft;
		}

        public override void ViewDidDisappear(bool animated)
        {
			try
			{
                // The page is reloaded when the screen leaves; a null WebView skips this.
                WebView?.Reload();
            }
			catch (Exception e)
			{
			}
            base.ViewDidDisappear(animated);
        }

        public override bool ShouldAutorotate()
        {
            return true;
        }

		protected override void ReleaseDesignerOutlets()
		{
		}
    }

    /// <summary>
    /// A document interaction delegate that returns the given controller and its view as the parent
    /// for the file preview.
    /// </summary>
    public class DocInteractionC : UIDocumentInteractionControllerDelegate
    {
        readonly UIViewController m_oParentViewController;
        public DocInteractionC(UIViewController controller) => m_oParentViewController = controller;
        public override UIViewController ViewControllerForPreview (UIDocumentInteractionController controller) => m_oParentViewController;
        public override UIView ViewForPreview (UIDocumentInteractionController controller) => m_oParentViewController.View;
    }
}
