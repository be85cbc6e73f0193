// Stand-in for Plugin.LocalNotifications (not served here): a shown notification is printed with
// its time and kept until cancelled.
using System;
using System.Collections.Generic;
using Plugin.LocalNotifications.Abstractions;

namespace Plugin.LocalNotifications.Abstractions
{
    public interface ILocalNotifications
    {
        void Show(string title, string body, int id, DateTime notifyTime);

        void Cancel(int id);
    }
}

namespace Plugin.LocalNotifications
{
    public static class CrossLocalNotifications
    {
        public static ILocalNotifications Current { get; } = new LocalNotificationsImplementation();
    }

    public class LocalNotificationsImplementation : ILocalNotifications
    {
        private readonly Dictionary<int, string> _scheduled = new Dictionary<int, string>();

        // Set by the Android layer; there is no icon on a console.
        public static int NotificationIconId { get; set; }

        public void Show(string title, string body, int id, DateTime notifyTime)
        {
            var text = $"[Notification {id} at {notifyTime:yyyy-MM-dd HH:mm}] {title}: {body}";
            lock (_scheduled)
            {
                _scheduled[id] = text;
            }
            Console.WriteLine(text);
        }

        public void Cancel(int id)
        {
            lock (_scheduled)
            {
                _scheduled.Remove(id);
            }
        }
    }
}

namespace Plugin.LocalNotifications.InAppNotifications
{
    // The Android layer imports this namespace but uses nothing from it.
    internal static class NamespaceMarker
    {
    }
}
