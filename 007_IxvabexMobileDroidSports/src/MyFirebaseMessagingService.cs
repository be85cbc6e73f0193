/*
 * Turns each incoming Firebase message into a local notification that opens MainTabActivity. Title
 * and body start from the message's notification part. Data entries named NotificationTitle and
 * NotificationBody override them, and every data entry is copied onto the launch intent as an
 * extra. The pending intent request code and the notification id are both fixed at 100. As a
 * result, a newer message replaces the shown notification, and UpdateCurrent replaces the earlier
 * intent extras.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Firebase.Messaging;
using Plugin.FirebasePushNotification;
using Ixvabex.Mobile.Droid.Activities;
using System.Collections.Generic;

namespace Ixvabex.Mobile.Droid.Sports
{
    /// <summary>
    /// Not exported, so other apps cannot start it; it is reached through the messaging event
    /// filter.
    /// </summary>
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        public override void OnMessageReceived(RemoteMessage message)
        {
            // A message without a notification part yields null title and body, which later fall
            // back to the default texts unless the data supplies them.
            string notificationTitle = message?.GetNotification()?.Title;
            string notificationBody = message?.GetNotification()?.Body;

            SendNotification(notificationTitle, notificationBody, message?.Data);
        }

        void SendNotification(string messageTitle, string messageBody, IDictionary<string, string> messageData)
        {
            var intent = new Intent(this, typeof(MainTabActivity));

            // ClearTop makes an existing MainTabActivity come forward with the activities above it
            // removed, instead of stacking a new copy.
            intent.AddFlags(ActivityFlags.ClearTop);

            foreach ( var data in messageData.Keys)
            {
                intent.PutExtra(data, messageData[data]);

                // For example, data holding NotificationTitle = "Practice moved" shows that title
                // even if the notification part had a different one.
                if (data == "NotificationTitle")
                {
                    messageTitle = messageData[data];
                }
                else if (data == "NotificationBody")
                {
                    messageBody = messageData[data];
                }
            }


            PendingIntent pendingIntent = null;
            // Deal with FLAG_IMMUTABLE/FLAG_MUTABLE
            if ((int)Build.VERSION.SdkInt >= 31)
            {
                // From API 31 a mutability flag must be given; below that OneShot lets the pending
                // intent fire only once.
                pendingIntent = PendingIntent.GetActivity(this, 100, intent,
                                    PendingIntentFlags.Mutable | PendingIntentFlags.UpdateCurrent);
            }
            else
            {
                pendingIntent = PendingIntent.GetActivity(this, 100, intent,
                                PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent);
            }

            // Posted on the my_notification_channel channel id; the defaults below apply when no
            // title or body was found.
            var notificationBuilderNative = new NotificationCompat.Builder(this, "my_notification_channel")
                                             .SetSmallIcon(Resource.Drawable.ic_osta_notification_torch)
                                             .SetColor(ContextCompat.GetColor(this, Resource.Color.notificationc_small))
                                             .SetContentTitle(messageTitle ?? "Ixvabex Alert")
                                             .SetContentText(messageBody ?? "Don't forget to take your Ixvabex Covid-19 symptom screening!")
                                             .SetAutoCancel(true)
                                             .SetTimeoutAfter(21600000) // 6 hours
                                             .SetContentIntent(pendingIntent);

            var notificationManager = NotificationManagerCompat.From(this);
            notificationManager.Notify(100, notificationBuilderNative.Build());
        }

    }

}
