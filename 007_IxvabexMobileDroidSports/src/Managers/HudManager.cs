/*
 * Shows and hides a progress overlay on whichever activity MvvmCross reports as the current top
 * activity, and opens URLs in another app. Both overlay methods do nothing when there is no top
 * activity. They log any exception from AndHUD instead of rethrowing it. GoToApp reports a failed
 * launch to the user through the dialogs it is given.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Acr.UserDialogs;
using AndroidHUD;
using MvvmCross;
using MvvmCross.Platforms.Android;
using Ixvabex.Mobile.Core.Managers;
using System;
using Ixvabex.Mobile.Core;

namespace Ixvabex.Mobile.Droid.Sports.Managers
{
    public class HudManager : Java.Lang.Object, IHudManager
    {
        public void Show(string message, bool allowInteraction = false)
        {
            Activity currentActivity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

            if (currentActivity != null)
            {
                try
                {
                    // With allowInteraction, MaskType.None lets touches reach the screen
                    // underneath; otherwise a black mask covers it.
                    AndHUD.Shared.Show(currentActivity, message, -1, allowInteraction ? MaskType.None : MaskType.Black);
                }
                catch (Exception ex)
                {
                    ex.DebugException();
                }
            }
        }

        public void Dismiss()
        {
            Activity currentActivity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

            if (currentActivity != null)
            {
                try
                {
                    AndHUD.Shared.Dismiss(currentActivity);
                }
                catch (Exception ex)
                {
                    ex.DebugException();
                }
            }
        }

        public void GoToApp(string url, IUserDialogs dialogs)
        {
            try
            {
                var dl = new Intent(Intent.ActionView);
                dl.SetData(Android.Net.Uri.Parse(url));
                // NewTask is required because the activity is started from the application
                // context, not from an activity.
                dl.SetFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(dl);
            }
            catch (Exception ex)
            {
                dialogs.Alert(ex.Message);
                dialogs.Alert(ex.StackTrace);
            }
        }
    }
}
