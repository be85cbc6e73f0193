/*
 * Provides Android device services. Five sound resources are loaded into a SoundPool at
 * construction and played scaled to the current music volume. Touch input on the top activity's
 * window can be blocked or restored. The system brightness can be read, and per-window brightness
 * can be set. The manager also reports the device id and a downloads folder path, and forwards the
 * remaining IDeviceManager members explicitly to BaseDeviceManager. Every activity-dependent call
 * resolves the current top activity through MvvmCross IoC at call time. Failures in those calls
 * are logged or sent to App Center rather than thrown.
 */
using System;
using System.Threading.Tasks;
using Android;
using Android.Content;
using Android.Content.PM;
using Android.Hardware;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using MvvmCross.Platforms.Android;
using Xamarin.Essentials;
using Application = Android.App.Application;

using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Managers;

namespace Ixvabex.Mobile.Droid.Implementations.Managers
{
    public class DeviceManager : BaseDeviceManager, IDeviceManager
    {
        /// <summary>
        /// Caches the last applied touch state, starting at true, so ToggleTouchEnabled can skip
        /// changes that would reapply the same flags.
        /// </summary>
        private bool IsTouchEnabled { get; set; } = true;
        private SoundPool SoundPool { get; }
        private int CountdownTickSoundId { get; }
        private int CountdownEndSoundId { get; }
        private int TestPingSoundId { get; }
        private int TestFinishedSoundId { get; }
        private int TinkSoundId { get; }

        public DeviceManager()
        {
            // Allows up to 10 simultaneous streams on the music stream and keeps each id returned
            // by Load. Loading is asynchronous, so a Play issued right after construction may find
            // the sample not ready yet.
            SoundPool = new SoundPool(10, Stream.Music, 0);
            CountdownTickSoundId = SoundPool.Load(Application.Context, Resource.Raw.CountdownTick, 1);
            CountdownEndSoundId = SoundPool.Load(Application.Context, Resource.Raw.CountdownEnd, 1);
            TestPingSoundId = SoundPool.Load(Application.Context, Resource.Raw.TestPing, 1);
            TestFinishedSoundId = SoundPool.Load(Application.Context, Resource.Raw.TestFinished, 1);
            TinkSoundId = SoundPool.Load(Application.Context, Resource.Raw.Tink, 1);
        }

        #region Properties

        public string DeviceId => Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
        public string DeviceNotificationId => "";

        #endregion


        #region Methods

        public void PlaySound(SoundType soundType)
        {
            // -1 marks a SoundType without a sound here, which makes the method return without
            // playing anything.
            int soundId = -1;
            switch (soundType)
            {
                case SoundType.CountdownTick:
                    soundId = CountdownTickSoundId;
                    break;
                case SoundType.CountdownEnd:
                    soundId = CountdownEndSoundId;
                    break;
                case SoundType.TestPing:
                    soundId = TestPingSoundId;
                    break;
                case SoundType.TestFinished:
                    soundId = TestFinishedSoundId;
                    break;
                case SoundType.Tink:
                    soundId = TinkSoundId;
                    break;
            }

            if (soundId == -1)
            {
                return;
            }

            AudioManager audioManager = (AudioManager)Application.Context.GetSystemService(Context.AudioService);
            float actualVolume = (float)audioManager.GetStreamVolume(Stream.Music);
            float maxVolume = (float)audioManager.GetStreamMaxVolume(Stream.Music);
            // Scales playback by the current music volume. For example, a volume of 6 out of a
            // maximum of 15 plays at 0.4 on both channels, with priority 1, no loop and normal
            // rate.
            float volume = actualVolume / maxVolume;
            SoundPool.Play(soundId, volume, volume, 1, 0, 1f);
        }

        public void ToggleTouchEnabled(bool isEnabled)
        {
            try
            {
                // While KeepScreenOn is set, or if reading it throws, any request to disable touch
                // is turned into enable.
                if (DeviceDisplay.KeepScreenOn)
                {
                    isEnabled = true;
                }
            }
            catch (Exception)
            {
                isEnabled = true;
            }

            // The cached state is only updated inside the main-thread callback. So two calls made
            // before that callback runs can both get past this check.
            if (IsTouchEnabled == isEnabled)
            {
                return;
            }

            // Window flags are changed on the main thread, which owns the activity window.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Android.App.Activity activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
                    Android.Views.Window window = activity.Window;
                    if (isEnabled)
                    {
                        window.ClearFlags(WindowManagerFlags.NotFocusable); // -> enable touches again
                    }
                    else
                    {
                        // Setting NotFocusable on the window is what stops touches from reaching
                        // it. Clearing the flag above restores them.
                        window.SetFlags(WindowManagerFlags.NotFocusable, WindowManagerFlags.NotFocusable); // -> disable touches
                    }

                    // The cache is updated only after the flags were applied. If an exception
                    // occurs, it keeps its old value, so the next call tries again.
                    IsTouchEnabled = isEnabled;
                }
                catch (Exception ex)
                {
                    DebugHelper.DebugException(ex, false);
                }
            });
        }

        public float GetBrightness()
        {
            try
            {
                Android.App.Activity activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
                // Reads the system-wide brightness setting as an integer and returns it as a
                // float. If anything fails, the error is tracked and 1.0 is returned instead.
                var brightnessLevel = Android.Provider.Settings.System.GetInt(activity.ContentResolver, Android.Provider.Settings.System.ScreenBrightness);
                return brightnessLevel;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return 1.0f;
        }

        public void SetBrightness(float brightness)
        {
            try
            {
                Android.App.Activity activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
                Android.Views.Window window = activity.Window;
                // Copying the current attributes keeps the other window parameters, and only
                // brightness changes. Assigning the copy back to Attributes is what applies it.
                WindowManagerLayoutParams lp = new WindowManagerLayoutParams();
                lp.CopyFrom(window.Attributes);
                lp.ScreenBrightness = brightness;
                window.Attributes = lp;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Below Android 10, the path is built from the external storage root plus the Downloads
        /// directory name. From Android 10 on, the Personal special folder is used instead.
        /// </summary>
        public string DownloadsFolder =>
            Build.VERSION.SdkInt < BuildVersionCodes.Q ?
                $"{Android.OS.Environment.ExternalStorageDirectory?.AbsolutePath}/{Android.OS.Environment.DirectoryDownloads}" :
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        /// <summary>
        /// The explicit interface members forward straight to the base class implementations.
        /// </summary>
        string IDeviceManager.Platform => base.Platform;
        string IDeviceManager.OsVersion => base.OsVersion;
        string IDeviceManager.Manufacturer => base.Manufacturer;
        string IDeviceManager.Model => base.Model;
        string IDeviceManager.AppVersion => base.AppVersion;
        string IDeviceManager.AppBuild => base.AppBuild;
        string IDeviceManager.DeviceName => base.DeviceName;
        void IDeviceManager.Vibrate() => base.Vibrate();
        Task IDeviceManager.TurnOnFlashlight() => base.TurnOnFlashlight();
        Task IDeviceManager.TurnOffFlashlight() => base.TurnOffFlashlight();

        #endregion
    }
}
