/*
 * Hosts a profile test page in a web view and maps the page's commands to the view model. The
 * commands cover editing notes, finishing, excluding tests or results, choosing the current test
 * and opening an outside website. A "downloadTest" request goes through ExportTestPdf. The view
 * model saves the PDF and reports a local path, which is previewed through a
 * UIDocumentInteractionController. The tab bar is hidden while this page shows.
 */
using System;
using MvvmCross.Commands;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.iOS.Controllers.Abstract;
using Foundation;
using WebKit;
using UIKit;

namespace Ixvabex.Mobile.iOS.Sports.Controllers
{
    [Register("ProfileTestViewController")]
    [MvxChildPresentation]
    public class ProfileTestViewController : AbstractProfileTestViewController<ProfileTestViewModel>
    {
        public ProfileTestViewController()
        {
        }

        public ProfileTestViewController(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Kept in a field so the interaction controller stays referenced after ExportTestPdf
        /// returns, while its preview is on screen.
        /// </summary>
        private UIDocumentInteractionController documentController;

        public async void ExportTestPdf(DownloadPdfReportRequest request)
        {
            // The success callback gets a local file path. That path is wrapped as a file URL, and
            // the preview is presented from the controller that MyInteractionDelegate returns.
            ViewModel.ExportTestPdf(request, downloadSuccessAction: (path) => {
                var url = NSUrl.FromFilename(path);
                documentController = UIDocumentInteractionController.FromUrl(url);
                documentController.Delegate = new MyInteractionDelegate(this);
                documentController.PresentPreview(true);
            });
        }

        public override void ViewWillAppear(bool animated)
        {
            // Hides the tab bar before the base appearance logic runs, so this child page fills
            // the screen.
            if (TabBarController?.TabBar != null)
            {
                TabBarController.TabBar.Hidden = true;
            }

            base.ViewWillAppear(animated);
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
            // Each command is tested in its own if. A message carries one command string, so at
            // most one branch runs.
            if (cmd == "editNotes")
            {
                ViewModel.EditNotesCommand.Execute(null);
            }
            if (cmd == "doneClicked")
            {
                ViewModel.DoneCommand.Execute();
            }
            if (cmd == "excludeIncludeTest")
            {
                // For a whole test, only shouldExclude is read from the payload.
                UpdateIsExcludedModel data = JsonConvert.DeserializeObject<UpdateIsExcludedModel>(dic.ObjectForKey(new NSString("payload")).ToString());
                ViewModel.UpdateProfileTestIsExcluded(data.shouldExclude);
            }
            if (cmd == "excludeIncludeResults")
            {
                UpdateIsExcludedModel data = JsonConvert.DeserializeObject<UpdateIsExcludedModel>(dic.ObjectForKey(new NSString("payload")).ToString());
                // For results, the same payload model also supplies the result ids and the profile
                // and profile test ids.
                ViewModel.UpdateProfileTestResultsIsExcluded(data.ids, data.shouldExclude, data.profileId, data.profileTestId);
            }
            if (cmd == "downloadTest")
            {
                DownloadPdfReportRequest req = JsonConvert.DeserializeObject<DownloadPdfReportRequest>(dic.ObjectForKey(new NSString("payload")).ToString());
                ExportTestPdf(req);
            }
            if (cmd == "currentTestId")
            {
                // The payload is parsed as a JSON integer, so "5" makes test 5 current.
                var currentTestId = Convert.ToInt32(JsonConvert.DeserializeObject<int>(dic.ObjectForKey(new NSString("payload")).ToString()));
                ViewModel.UpdateCurrentTest(currentTestId);
            }
            if (cmd == "goToCdcWebsite")
            {
                ViewModel.GoToCdcWebsite();
            }
            // Every dictionary message reaches the base handler, including commands this class
            // does not handle.
            base.DidReceiveScriptMessage(userContentController, message);
        }

        protected override void ReleaseDesignerOutlets()
        {
        }
    }
}
