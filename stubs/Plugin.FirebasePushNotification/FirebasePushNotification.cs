// Stand-in for Plugin.FirebasePushNotification (not served here): no push service; the token comes
// from the IXVABEX_PUSH_TOKEN setting and nothing raises the events.
using System;
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    public delegate void FirebasePushNotificationTokenEventHandler(object source, FirebasePushNotificationTokenEventArgs e);

    public delegate void FirebasePushNotificationDataEventHandler(object source, FirebasePushNotificationDataEventArgs e);

    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    public interface IFirebasePushNotification
    {
        string Token { get; }

        event FirebasePushNotificationTokenEventHandler OnTokenRefresh;

        event FirebasePushNotificationDataEventHandler OnNotificationReceived;

        void Subscribe(string topic);

        void RegisterForPushNotifications();
    }

    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current { get; } = new FirebasePushNotificationStandIn();
    }

    internal class FirebasePushNotificationStandIn : IFirebasePushNotification
    {
        public string Token => Environment.GetEnvironmentVariable("IXVABEX_PUSH_TOKEN") ?? string.Empty;

        public event FirebasePushNotificationTokenEventHandler OnTokenRefresh;

        public event FirebasePushNotificationDataEventHandler OnNotificationReceived;

        /// <summary>
        /// Does nothing here; the plugin subscribes the device to that messaging topic.
        /// </summary>
        public void Subscribe(string topic)
        {
        }

        /// <summary>
        /// Does nothing here; the plugin registers the app for remote notifications.
        /// </summary>
        public void RegisterForPushNotifications()
        {
        }
    }

    // The platform layers pass their own notification options, tokens, errors and messages.
    public static class FirebasePushNotificationManager
    {
        public static string DefaultNotificationChannelId { get; set; }

        public static string DefaultNotificationChannelName { get; set; }

        public static object CurrentNotificationPresentationOption { get; set; }

        /// <summary>
        /// These three are empty here; on iOS the plugin hands the token, the failure and the
        /// message on to Firebase Messaging.
        /// </summary>
        public static void DidRegisterRemoteNotifications(object deviceToken)
        {
        }

        public static void RemoteNotificationRegistrationFailed(object error)
        {
        }

        public static void DidReceiveMessage(object data)
        {
        }
    }

    // Base of the Android app's messaging service; there is no Firebase service here.
    public class PNFirebaseMessagingService
    {
    }
}
