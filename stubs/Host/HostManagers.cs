// Stands in for the phone's platform layer: the device, HUD and share managers of a console.
using System;
using System.IO;
using Acr.UserDialogs;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Managers;

namespace Ixvabex.Host
{
    /// <summary>
    /// Id and name come from IXVABEX_DEVICE_ID and IXVABEX_DEVICE_NAME; sounds print.
    /// </summary>
    public class HostDeviceManager : BaseDeviceManager, IDeviceManager
    {
        private float _brightness = 1;

        public string DeviceId => Environment.GetEnvironmentVariable("IXVABEX_DEVICE_ID") ?? "host-device-1";

        public new string DeviceName => Environment.GetEnvironmentVariable("IXVABEX_DEVICE_NAME") ?? base.DeviceName;

        public string DeviceNotificationId => "";

        public string DownloadsFolder
        {
            get
            {
                var folder = Path.Combine(Environment.GetEnvironmentVariable("IXVABEX_DATA_DIR") ?? Path.GetTempPath(), "Downloads");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public void PlaySound(SoundType soundType) => Console.WriteLine($"[sound] {soundType}");

        public void ToggleTouchEnabled(bool isEnabled)
        {
        }

        public float GetBrightness() => _brightness;

        public void SetBrightness(float factor) => _brightness = factor;
    }

    public class HostHudManager : IHudManager
    {
        public void Show(string message, bool allowInteraction = false) => Console.WriteLine($"[hud] {message}");

        public void Dismiss()
        {
        }

        public void GoToApp(string url, IUserDialogs dialogs) => Console.WriteLine($"[hud] open {url}");
    }

    public class HostShareManager : IShareManager
    {
        public void ShareFile(string filePath, string mimeType) => Console.WriteLine($"[share] {filePath} ({mimeType})");
    }
}
