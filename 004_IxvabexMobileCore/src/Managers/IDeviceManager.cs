/*
 * Platform layer for device facts and hardware actions. It exposes read-only identity and version
 * strings, vibration, and turning the flashlight on and off as tasks. It also plays sounds chosen
 * by SoundType, enables or disables touch, reads and sets screen brightness as a float factor, and
 * gives a downloads folder path.
 */
using System.Threading.Tasks;
using Ixvabex.Mobile.Core.Enums;

namespace Ixvabex.Mobile.Core.Managers
{
    public interface IDeviceManager
    {
        string Platform { get; }

        string OsVersion { get; }

        string Manufacturer { get; }

        string Model { get; }

        string AppVersion { get; }

        string AppBuild { get; }

        string DeviceId { get; }

        string DeviceName { get; }

        string DeviceNotificationId { get; }

        void Vibrate();

        Task TurnOnFlashlight();

        Task TurnOffFlashlight();

        void PlaySound(SoundType soundType);

        void ToggleTouchEnabled(bool isEnabled);

        float GetBrightness();

        void SetBrightness(float factor);

        string DownloadsFolder { get; }
    }
}
