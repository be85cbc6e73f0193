/*
 * Provides iOS device services: sounds from bundled .caf files, turning touch off and on for the
 * topmost presented view, screen brightness with idle-timer control, and a documents-folder path.
 * PlaySound maps a SoundType to a file name, builds a new prepared player on each call and keeps
 * it in a property for that sound. ToggleTouchEnabled runs on the main thread and records the last
 * applied state in IsTouchEnabled, so a repeated request for the same state does nothing.
 */
using System;

using AVFoundation;
using Foundation;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Managers;
using UIKit;
using Vibration = Xamarin.Essentials.Vibration;
using DeviceDisplay = Xamarin.Essentials.DeviceDisplay;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.iOS.Implementations.Managers
{
    public class DeviceManager : BaseDeviceManager, IDeviceManager
    {
        /// <summary>
        /// Storing each player in a property keeps the last one created for that sound referenced
        /// after PlaySound returns, while it plays.
        /// </summary>
        AVAudioPlayer CountdownTickPlayer { get; set; }

        AVAudioPlayer CountdownEndPlayer { get; set; }

        AVAudioPlayer TestPingPlayer { get; set; }

        AVAudioPlayer TestFinishedPlayer { get; set; }

        AVAudioPlayer TinkPlayer { get; set; }

        AVAudioPlayer MetronomePlayer { get; set; }

        public string DeviceId => UIDevice.CurrentDevice.IdentifierForVendor.ToString();

        /// <summary>
        /// Always an empty string on this platform.
        /// </summary>
        public string DeviceNotificationId => "";
        public void PlaySound(SoundType soundType)
        {
            AVAudioPlayer player = null;

            // A SoundType value that is not listed leaves player null, and nothing plays.
            switch (soundType)
            {
                case SoundType.CountdownTick:
                    player = CountdownTickPlayer = GetPlayer("CountdownTick");
                    break;

                case SoundType.CountdownEnd:
                    player = CountdownEndPlayer = GetPlayer("CountdownEnd");
                    break;

                case SoundType.TestPing:
                    player = TestPingPlayer = GetPlayer("TestPing");
                    break;

                case SoundType.TestFinished:
                    player = TestFinishedPlayer = GetPlayer("TestFinished");
                    break;

                case SoundType.Tink:
                    player = TinkPlayer = GetPlayer("Tink");
                    break;

                case SoundType.Metronome:
                    player = MetronomePlayer = GetPlayer("Metronome");
                    break;
            }

            if (player == null) return;

            player.Play();
        }

        AVAudioPlayer GetPlayer(string fileName)
        {
            // Loads Sounds/<name>.caf from the main bundle, so "Tink" becomes Sounds/Tink.caf. The
            // player is prepared before it is returned, to cut the delay when Play is called.
            var avPlayer = AVAudioPlayer.FromUrl(NSUrl.CreateFileUrl(NSBundle.MainBundle.PathForResource("Sounds/" + fileName, "caf"), null));

            avPlayer.PrepareToPlay();

            return avPlayer;
        }

        private bool IsTouchEnabled { get; set; } = true;

        public void ToggleTouchEnabled(bool isEnabled)
        {
            UIApplication.SharedApplication.InvokeOnMainThread(() =>
            {
                try
                {
                    // While KeepScreenOn is set, or if reading it throws, the request becomes
                    // "enable", so touch can't be turned off in those states.
                    if (DeviceDisplay.KeepScreenOn)
                    {
                        isEnabled = true;
                    }
                }
                catch (Exception)
                {
                    isEnabled = true;
                }

                // Stops here when the requested state matches the last state applied.
                if (IsTouchEnabled == isEnabled) return;

                try
                {
                    var viewcontroller = UIApplication.SharedApplication.KeyWindow.RootViewController;

                    // Walks up to the topmost presented controller so the change applies to the
                    // view that is on screen.
                    while (viewcontroller.PresentedViewController != null)
                    {
                        viewcontroller = viewcontroller.PresentedViewController;
                    }

                    if (viewcontroller != null)
                        viewcontroller.View.UserInteractionEnabled = isEnabled;

                    // Recorded only after the view changes; if any step above throws, the old
                    // state stays and the next call tries again.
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
            return (float)UIScreen.MainScreen.Brightness;
        }

        public void SetBrightness(float brightness)
        {
            try
            {
                // 1f = full brightness. Disable idle timer
                if (brightness == 1)
                {
                    UIApplication.SharedApplication.IdleTimerDisabled = true;
                }
                else
                {
                    UIApplication.SharedApplication.IdleTimerDisabled = false;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                // The two steps catch errors separately, so a failure on the idle timer still lets
                // the brightness be set.
                UIScreen.MainScreen.Brightness = brightness;
            }
            catch (Exception)
            {
            }
        }

        public string DownloadsFolder
        {
            get
            {
                // On iOS, MyDocuments maps to the app's Documents directory.
                return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
        }
    }
}
