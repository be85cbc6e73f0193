/*
 * Shows a single profile test's page in a web view and passes commands posted by that page to the
 * view model on the UI thread. PDF export works as on the profile screen: the request is stored in
 * a field, the view model builds the file, and on API 29 and later the file is copied into shared
 * media storage and opened through a chooser. A permission result runs the export again with
 * whichever request was stored last.
 */
using System;
using System.IO;
using Acr.UserDialogs;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Abstract;
using Ixvabex.Mobile.Droid.Sports.Fragments;
using Ixvabex.Mobile.Droid.Web;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
    [MvxFragmentPresentation(typeof(ProfileTestBackStackViewModel), Resource.Id.fragmentContainer)]
    public class ProfileTestFragment : AbstractProfileTestFragment<ProfileTestViewModel>
    {
        /// <summary>
        /// Holds the last export request so the permission callback can repeat the export; it is
        /// null before any downloadTest command arrives.
        /// </summary>
        private DownloadPdfReportRequest _pdfRequest;
        public ProfileTestFragment()
        {
        }

        /// <summary>
        /// Below API 29 (Android 10) the user sees only an alert, although the request is stored
        /// even then.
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
            // Once the PDF exists, the view model hands back a local file path, and everything
            // below runs in that callback.
            ViewModel.ExportTestPdf(_pdfRequest, (path) =>
            {
                Android.Net.Uri contentUriValue;
                // From API 29, a MediaStore row is inserted in external storage with the file's
                // name and PDF type, and the local bytes are copied through the content URI it
                // returns; the viewer opens that URI.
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
                    // This branch is reachable only through OnRequestPermissionsResult, which
                    // skips the version check; the plain path is then treated as the URI.
                    contentUriValue = Android.Net.Uri.Parse(path);
                }

                Intent intent = new Intent(Intent.ActionView);


                intent.SetDataAndType(contentUriValue, "application/pdf");
                intent.SetFlags(ActivityFlags.NoHistory);
                // SetFlags overwrites rather than adds, so only the read-permission grant remains
                // on the intent, which lets the viewer open the content URI.
                intent.SetFlags(ActivityFlags.GrantReadUriPermission);


                var intentChooser = Intent.CreateChooser(intent, "Open Report");

                StartActivity(intentChooser);
            });
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // The result goes to Xamarin.Essentials and the base class, and then the export runs
            // again whatever the request code or grant outcome; with no stored request the view
            // model receives null.
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            DoExportTestPdf();
        }

        protected override void JsCommandInterface_CommandReceived(object sender, JsCommand e)
        {

            // Handling is posted to the activity's UI thread, and when the fragment has no
            // activity the command is silently dropped.
            Activity?.RunOnUiThread(() =>
            {
                if (e.Command == "editNotes")
                {
                    ViewModel.EditNotesCommand.Execute();
                }
                // Both exclude commands parse the same UpdateIsExcludedModel: excludeIncludeTest
                // uses only shouldExclude for the whole test, while excludeIncludeResults also
                // passes the result ids and the profile and profile test ids.
                if (e.Command == "excludeIncludeTest")
                {
                    var newPayload = e.Payload;
                    var modelIn = JsonConvert.DeserializeObject<UpdateIsExcludedModel>(newPayload);
                    ViewModel.UpdateProfileTestIsExcluded(modelIn.shouldExclude);
                }
                if (e.Command == "excludeIncludeResults")
                {
                    var newPayload = e.Payload;
                    var modelIn = JsonConvert.DeserializeObject<UpdateIsExcludedModel>(newPayload);
                    ViewModel.UpdateProfileTestResultsIsExcluded(modelIn.ids, modelIn.shouldExclude, modelIn.profileId, modelIn.profileTestId);
                }

                if (e.Command == "downloadTest")
                {
                    var newPayload = e.Payload;
                    var modelIn = JsonConvert.DeserializeObject<DownloadPdfReportRequest>(newPayload);
                    ExportTestPdf(modelIn);
                }
                if (e.Command == "currentTestId")
                {
                    var newPayload = e.Payload;
                    // The payload is parsed as a JSON integer, so 15 selects test 15, and the
                    // Convert.ToInt32 that follows leaves the value unchanged.
                    var cleanString = JsonConvert.DeserializeObject<int>(newPayload);
                    var modelIn = Convert.ToInt32(cleanString);
                    ViewModel.UpdateCurrentTest(modelIn);
                }
                if (e.Command == "goToCdcWebsite")
                {
                    ViewModel.GoToCdcWebsite();
                }
            });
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
