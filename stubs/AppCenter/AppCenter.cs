// Stand-in for Microsoft.AppCenter (not served here): nothing is sent or recorded off the device.
using System;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// Unlike App Center, Start ignores its arguments, only setting Configured; other members store
    /// nothing.
    /// </summary>
    public static class AppCenter
    {
        public static bool Configured { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            Configured = true;
        }

        public static void SetUserId(string userId)
        {
        }

        public static void SetCustomProperties(CustomProperties customProperties)
        {
        }
    }

    public class CustomProperties
    {
        public CustomProperties Set(string key, string value) => this;

        public CustomProperties Set(string key, bool value) => this;

        public CustomProperties Set(string key, int value) => this;

        public CustomProperties Set(string key, long value) => this;

        public CustomProperties Set(string key, double value) => this;

        public CustomProperties Set(string key, DateTime value) => this;
    }
}
