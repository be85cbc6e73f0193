/*
 * Exposes device and app details and a few hardware actions through Xamarin.Essentials, as an
 * abstract base class. Version, model and build are read on each access, while Platform and
 * Manufacturer are captured once when the instance is constructed. The flashlight methods log any
 * exception instead of throwing, so callers can await them without handling failures.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.Core.Managers
{
    public abstract class BaseDeviceManager
    {
        public string OsVersion => DeviceInfo.VersionString;

        public string Model => DeviceInfo.Model;

        public string AppVersion => AppInfo.VersionString;

        public string AppBuild => AppInfo.BuildString;

        /// <summary>
        /// Joins manufacturer and model, and falls back to the platform name when either is null.
        /// </summary>
        public string DeviceName
        {
            get
            {
                var manufacturer = Manufacturer;
                var model = Model;

                if (model != null && manufacturer != null)
                    return $"{manufacturer} {model}";

                return Platform;
            }
        }

        public void Vibrate() => Vibration.Vibrate();

        public async Task TurnOnFlashlight()
        {
            try
            {
                await Flashlight.TurnOnAsync();
            }
            catch (Exception ex)
            {
                DebugHelper.DebugException(ex, true);
            }
        }

        public async Task TurnOffFlashlight()
        {
            try
            {
                await Flashlight.TurnOffAsync();
            }
            catch (Exception ex)
            {
                DebugHelper.DebugException(ex, true);
            }
        }

        public string Platform { get; } = DeviceInfo.Platform.ToString();

        public string Manufacturer { get; } = DeviceInfo.Manufacturer;
    }
}
