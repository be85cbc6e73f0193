/*
 * Shows sync options, with the last-sync text and the sync command bound to the view model. A
 * separate button lets the user preview the view model's unsynced test JSON as a temporary text
 * file. That button's visibility follows UnsyncedTestJson through a PropertyChanged handler and is
 * hidden when the JSON is null or empty.
 */
using System;
using System.ComponentModel;
using System.IO;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Controllers.Base;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxFromStoryboard("SyncOptions")]
    [MvxChildPresentation]
    [Register("SyncViewController")]
    public class SyncViewController : BaseViewController<SyncOptionsViewModel>
    {
        [Outlet]
        UIButton FullSyncButton { get; set; }

        [Outlet]
        UILabel LastSyncLabel { get; set; }

        [Outlet]
        UIButton SyncButton { get; set; }

        [Outlet]
        UIButton ShowUnsyncedTestsButton { get; set; }

        [Outlet]
        UITextView UnsyncedTestsJson { get; set; }

        /// <summary>
        /// Held in a field rather than a local, so the preview controller stays referenced after
        /// DownloadUnsyncedTestFile returns.
        /// </summary>
        UIDocumentInteractionController documentInteractionController;

        public SyncViewController(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            var bindingSet = this.CreateBindingSet<SyncViewController, SyncOptionsViewModel>();
            bindingSet.Bind(LastSyncLabel).To(vm => vm.SyncDateDisplay);
            bindingSet.Bind(SyncButton).To(vm => vm.PerformSyncCommand);
            bindingSet.Apply();

            // This button is wired by hand with AddTarget rather than bound. The raw JSON text
            // view starts hidden, and nothing else in this controller shows it.
            ShowUnsyncedTestsButton.AddTarget(DownloadUnsyncedTestFile, UIControlEvent.TouchUpInside);
            UnsyncedTestsJson.Hidden = true;

            // Subscribed after the bindings are applied; the handler reacts only to
            // UnsyncedTestJson changes.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public void DownloadUnsyncedTestFile(object sender, EventArgs e)
        {
            // With no JSON the view model shows its dialog and no file is written.
            if (string.IsNullOrEmpty(ViewModel.UnsyncedTestJson))
            {
                ViewModel.ShowNoSyncedTestsDialog();
                return;
            }

            var messageContent = ViewModel.UnsyncedTestJson;
            string fileName = "testResultsFromBaseline.txt";
            // The file name is fixed, so each tap overwrites the previous file in the temp
            // directory with the current JSON.
            var path = Path.Combine(Path.GetTempPath(), fileName);
            File.WriteAllText(path, messageContent);
            documentInteractionController = new UIDocumentInteractionController()
            {
                Name = fileName,
                Url = NSUrl.FromFilename(path),
                Delegate = new DocInteractionC(this),
            };
            try
            {
                // PresentPreview is animated. Any exception from it is caught and ignored, so a
                // failed preview leaves the file on disk and shows no error.
                documentInteractionController.PresentPreview(true);
            }
            catch (Exception)
            {
                // just eat this, I don't know how to detect wether we are on iphone or ipad.
            }
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.UnsyncedTestJson))
            {
                if (!string.IsNullOrEmpty(ViewModel.UnsyncedTestJson))
                {
                    ShowUnsyncedTestsButton.Hidden = false;
                }
                else
                {
                    ShowUnsyncedTestsButton.Hidden = true;
                }
            }
        }

        protected override void ReleaseDesignerOutlets()
        {
        }
    }
}
