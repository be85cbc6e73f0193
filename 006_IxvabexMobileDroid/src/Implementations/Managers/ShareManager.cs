/*
 * Shares a file by opening a system chooser titled "Sharing Options". The chooser wraps a send
 * intent carrying the given MIME type and the path parsed as a URI.
 */
using System;
using Android;
using Android.Content;
using Android.Content.PM;
using Android.Net;

using Ixvabex.Mobile.Core.Managers;

using Application = Android.App.Application;

namespace Ixvabex.Mobile.Droid.Implementations.Managers
{
    public class ShareManager : IShareManager
    {
        public void ShareFile(string filePath, string mimeType)
        {
            Intent sendIntent = new Intent(Intent.ActionSend);
            sendIntent.SetType(mimeType);
            Android.Net.Uri file = Android.Net.Uri.Parse(filePath);
            sendIntent.PutExtra(Intent.ExtraStream, file);

            Intent shareIntent = Intent.CreateChooser(sendIntent, "Sharing Options");
            // NewTask is needed because the chooser is started from the application context rather
            // than from an activity.
            shareIntent.AddFlags(ActivityFlags.NewTask);

            Application.Context.StartActivity(shareIntent);
        }
    }
}
