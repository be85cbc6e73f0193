/*
 * Shows the profile screen as a local HTML page in a web view, turns commands posted by that page
 * into view-model calls, and opens the PDF reports it asks for. For each navigation request, the
 * presenter's choice of host container depends on a value carried in that request. Once the view
 * exists, the toolbar's save button becomes an Actions button bound to the view model, and the
 * cancel button is either hidden or turned into a Back button. A PDF export first stores its
 * request in a field, then has the view model build the file, copies it into shared media storage
 * on API 29 and later, and opens it through an app chooser. A permission result runs the same
 * export again with the stored request.
 */
using System;
using System.IO;
using Acr.UserDialogs;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Plugin.Visibility;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Abstract;
using Ixvabex.Mobile.Droid.Web;
using Xamarin.Essentials;
using Ixvabex.Mobile.Core.ViewModels;
using MvvmCross.Platforms.Android.Presenters.Attributes;
namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
    /// <summary>
    /// This attribute gives the default host; PresentationAttribute below supplies the host
    /// actually used for each request.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainTabViewModel), Resource.Id.fragmentContainer)]
    public class ProfileFragment : AbstractProfileFragment<ProfileViewModel>, IMvxOverridePresentationAttribute
    {
        /// <summary>
        /// Holds the last export request so the permission callback can repeat the export; it stays
        /// null until ExportTestPdf runs.
        /// </summary>
        private DownloadPdfReportRequest _pdfRequest;
        public ProfileFragment()
        {
            // Points the inherited web view at a page bundled in the app's assets.
            WebViewUrl = "file:///android_asset/WebViews/dist/swaynewprofile.html";
        }

        /// <summary>
        /// When PresentationValues holds BackStackViewModel = "MainTabViewModel", the fragment goes
        /// into the main tab container; a null request, missing values, a missing key or any other
        /// value falls back to ProfileBackStackViewModel.
        /// </summary>
        public MvxBasePresentationAttribute PresentationAttribute(MvxViewModelRequest request)
        {
            if (request?.PresentationValues != null && request.PresentationValues.ContainsKey("BackStackViewModel") && request.PresentationValues["BackStackViewModel"] == "MainTabViewModel")
            {
                return new MvxFragmentPresentationAttribute(typeof(MainTabViewModel), Resource.Id.fragmentContainer);
            }
            return new MvxFragmentPresentationAttribute(typeof(ProfileBackStackViewModel), Resource.Id.fragmentContainer);
        }
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            SetupToolbarManage(false);
            // The save button is relabelled Actions, and its click is bound to ShowActionsCommand
            // below rather than to saving.
            this.SaveButton.Text = "Actions";

            // A single-profile user gets no cancel button; other users get a Back button that
            // forwards to the activity's back handling, and both paths do nothing when the layout
            // has no cancel button.
            if (App.IsSingleProfileUser)
            {
                if (CancelButton != null)
                {
                    CancelButton.Visibility = ViewStates.Gone;
                }

            }
            else
            {
                if (CancelButton != null)
                {
                    CancelButton.Text = "Back";
                    this.CancelButton.Click += (sender, e) =>
                    {
                        Activity.OnBackPressed();
                    };
                }
            }

            var set = this.CreateBindingSet<ProfileFragment, ProfileViewModel>();
            set.Bind(SaveButton).To(vm => vm.ShowActionsCommand);
            set.Apply();
        }

        protected override void AdjustImageSizing()
        {
            // There is nothing to size when the new visualizations are off or the profile has no
            // tests.
            if (!ViewModel.EnableNewTestViewVisualizations || ViewModel.ProfileTests.Count == 0)
            {
                return;
            }
            var height = ViewModel.GetNewWebViewHeight() + 10;
        }

        /// <summary>
        /// Handles the page's downloadTest command; below API level 29 (Android 10) the user sees
        /// an alert and no export runs, though the request has already been stored.
        /// </summary>
        public void ExportTestPdf(DownloadPdfReportRequest request)
        {
            _pdfRequest = request;

            if ((int)Build.VERSION.SdkInt < 29)
            {
                var dialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
                dialogs.Alert("This feature not supported on Android Version 9 (Pie) and earlier.");

                return;
            }

            DoExportTestPdf();
        }

        void DoExportTestPdf()
        {
            // The view model builds the PDF and passes its local file path to this callback, where
            // the file is published and opened.
            ViewModel.ExportTestPdf(_pdfRequest, (path) =>
            {
                Android.Net.Uri contentUriValue;
                // On API 29 and later, a new MediaStore entry is inserted under external storage
                // with the file's name and PDF type, and the local bytes are copied into it, so
                // the viewer opens the returned content URI instead of the private path.
                if ((int)Build.VERSION.SdkInt >= 29)
                {
                    Java.IO.File pdfFile = new Java.IO.File(path);
                    ContentResolver resolver = Context.ContentResolver;

                    ContentValues contentValues = new ContentValues();
                    contentValues.Put(MediaStore.IMediaColumns.DisplayName, pdfFile.Name);
                    contentValues.Put(MediaStore.IMediaColumns.MimeType, "application/pdf");
                    contentUriValue = resolver.Insert(MediaStore.Files.GetContentUri("external"), contentValues);

                    using (var stream = resolver.OpenOutputStream(contentUriValue))
                    {
                        // The whole file is read into memory before it is written, so memory use
                        // grows with the size of the report.
                        stream.Write(System.IO.File.ReadAllBytes(path));
                    }
                }
                else
                {
                    // This branch is reached only through OnRequestPermissionsResult, which skips
                    // the version check; the plain path is then parsed as the URI.
                    contentUriValue = Android.Net.Uri.Parse(path);
                }

                Intent intent = new Intent(Intent.ActionView);


                intent.SetDataAndType(contentUriValue, "application/pdf");
                intent.SetFlags(ActivityFlags.NoHistory);
                // SetFlags replaces the flag set rather than adding to it, so the intent leaves
                // here carrying GrantReadUriPermission, which lets the chosen viewer read the
                // content URI.
                intent.SetFlags(ActivityFlags.GrantReadUriPermission);


                // The chooser, titled Open Report, lets the user pick a PDF viewer each time.
                var intentChooser = Intent.CreateChooser(intent, "Open Report");

                StartActivity(intentChooser);
            });
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // The result goes to Xamarin.Essentials and the base class first; the export then runs
            // again whatever the request code or grant outcome, and with no stored request the
            // view model receives null.
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            DoExportTestPdf();
        }

        /// <summary>
        /// Commands arrive as name and string payload pairs; each name is tested on its own, and
        /// unknown names fall through with no effect.
        /// </summary>
        protected override void OnJsCommandReceived(object sender, JsCommand e)
        {
                if (e.Command == "takeTest")
                {
                    ViewModel.BeginTestingProcessCommand.Execute();
                }
                if (e.Command == "sessionCode")
                {
                    ViewModel.TakeBaselineSessionCommand.Execute();
                }
                if (e.Command == "showTest")
                {
                    var newPayload = e.Payload;
                // The raw payload string is converted directly, so "42" opens test 42, and a
                // non-numeric payload throws FormatException.
                var testId = Convert.ToInt32(newPayload);
                    ViewModel.ShowProfileTest(testId);
                }

                if (e.Command == "showTestFlagPopup")
                {
                    ViewModel.ShowFlaggedTestDialogCommand.Execute();
                }

                if (e.Command == "downloadTest")
                {
                    var newPayload = e.Payload;
                    // The payload must be a JSON object shaped like DownloadPdfReportRequest.
                    var modelIn = JsonConvert.DeserializeObject<DownloadPdfReportRequest>(newPayload);
                    ExportTestPdf(modelIn);
                }

                if (e.Command == "adjustBaselineStartDate")
                {
                    var newPayload = e.Payload;
                    // The payload is a JSON date string; only its DateTime part, with the offset
                    // dropped, reaches the view model.
                    var modelIn = JsonConvert.DeserializeObject<DateTimeOffset>(newPayload);
                    // Only exceptions thrown by the view model are caught and discarded; a
                    // malformed payload still throws from the parse above.
                    try {
                        ViewModel.AdjustBaselineStartDate(modelIn.DateTime);
                    }
                    catch (Exception) { }
                }

                if (e.Command == "goToEvent")
                {
                    var newPayload = e.Payload;
                    // Unlike showTest, this payload is parsed as JSON, so a payload of 7 goes to
                    // event 7.
                    var cleanString = JsonConvert.DeserializeObject<int>(newPayload);
                    var modelIn = cleanString;
                    ViewModel.GoToEvent(modelIn);
                }
        }

        /// <summary>
        /// Publishes and opens a PDF at the given path with the same steps as the export callback.
        /// </summary>
        void OpenFile(string path)
        {
            Android.Net.Uri contentUriValue;
            if ((int)Build.VERSION.SdkInt >= 29)
            {
                Java.IO.File pdfFile = new Java.IO.File(path);
                ContentResolver resolver = Context.ContentResolver;

                ContentValues contentValues = new ContentValues();
                contentValues.Put(MediaStore.IMediaColumns.DisplayName, pdfFile.Name);
                contentValues.Put(MediaStore.IMediaColumns.MimeType, "application/pdf");
                contentUriValue = resolver.Insert(MediaStore.Files.GetContentUri("external"), contentValues);

                using (var stream = resolver.OpenOutputStream(contentUriValue))
                {
                    stream.Write(System.IO.File.ReadAllBytes(path));
                }
            }
            else
            {
                contentUriValue = Android.Net.Uri.Parse(path);
            }

            Intent intent = new Intent(Intent.ActionView);


            intent.SetDataAndType(contentUriValue, "application/pdf");
            intent.SetFlags(ActivityFlags.NoHistory);
            intent.SetFlags(ActivityFlags.GrantReadUriPermission);


            var intentChooser = Intent.CreateChooser(intent, "Open Report");

            StartActivity(intentChooser);
        }
    }
}
