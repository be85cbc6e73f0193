// Stand-in for Xamarin.iOS CoreMotion, AVFoundation, AVKit, UserNotifications, Firebase iOS and the namespaces the iOS views only import (not served here): plain types, no device behind them.
using System;
using Foundation;
using UIKit;

namespace CoreMotion
{
    public enum CMAttitudeReferenceFrame { XArbitraryZVertical = 1, XArbitraryCorrectedZVertical = 2, XMagneticNorthZVertical = 4, XTrueNorthZVertical = 8 }
    public enum CMMagneticFieldCalibrationAccuracy { Uncalibrated = -1, Low = 0, Medium = 1, High = 2 }

    public struct CMAcceleration
    {
        public double X;
        public double Y;
        public double Z;
    }

    public struct CMRotationRate
    {
        public double x;
        public double y;
        public double z;
    }

    public struct CMQuaternion
    {
        public double x;
        public double y;
        public double z;
        public double w;
    }

    public struct CMCalibratedMagneticField
    {
        public CMMagneticFieldCalibrationAccuracy Accuracy;
    }

    public class CMLogItem : NSObject
    {
        public double Timestamp { get; set; }
    }

    public class CMAccelerometerData : CMLogItem
    {
        public CMAcceleration Acceleration { get; set; }
    }

    public class CMGyroData : CMLogItem
    {
        public CMRotationRate RotationRate { get; set; }
    }

    public class CMAttitude : NSObject
    {
        public CMQuaternion Quaternion { get; set; }
    }

    public class CMDeviceMotion : CMLogItem
    {
        public CMAcceleration UserAcceleration { get; set; }
        public CMRotationRate RotationRate { get; set; }
        public CMAttitude Attitude { get; set; } = new CMAttitude();
        public CMCalibratedMagneticField MagneticField { get; set; }
    }

    public delegate void CMAccelerometerHandler(CMAccelerometerData data, NSError error);
    public delegate void CMGyroHandler(CMGyroData gyroData, NSError error);
    public delegate void CMDeviceMotionHandler(CMDeviceMotion motion, NSError error);

    public class CMMotionManager : NSObject
    {
        public double AccelerometerUpdateInterval { get; set; }
        public double GyroUpdateInterval { get; set; }
        public double DeviceMotionUpdateInterval { get; set; }

        /// <summary>
        /// None of the Start methods ever calls its handler in this stub, so no motion readings
        /// arrive, whereas Core Motion delivers them at the set interval.
        /// </summary>
        public void StartAccelerometerUpdates(NSOperationQueue queue, CMAccelerometerHandler handler)
        {
        }

        public void StartGyroUpdates(NSOperationQueue queue, CMGyroHandler handler)
        {
        }

        public void StartDeviceMotionUpdates(CMAttitudeReferenceFrame referenceFrame, NSOperationQueue queue, CMDeviceMotionHandler handler)
        {
        }

        public void StopAccelerometerUpdates()
        {
        }

        public void StopGyroUpdates()
        {
        }

        public void StopDeviceMotionUpdates()
        {
        }
    }
}

namespace AVFoundation
{
    public enum AVAudioSessionCategory { Ambient, SoloAmbient, Playback, Record, PlayAndRecord }

    public class AVAudioSession : NSObject
    {
        private static readonly AVAudioSession _instance = new AVAudioSession();

        public static AVAudioSession SharedInstance()
        {
            return _instance;
        }

        public NSError SetCategory(AVAudioSessionCategory category)
        {
            return null;
        }
    }

    public class AVAudioPlayer : NSObject
    {
        /// <summary>
        /// The URL is never read here, so a player is returned even for a missing file, and Play
        /// reports success with no sound.
        /// </summary>
        public static AVAudioPlayer FromUrl(NSUrl url)
        {
            return new AVAudioPlayer();
        }

        public bool PrepareToPlay()
        {
            return true;
        }

        public bool Play()
        {
            return true;
        }
    }

    public class AVPlayer : NSObject
    {
        public AVPlayer(NSUrl url)
        {
        }

        public void Play()
        {
        }
    }
}

namespace AVKit
{
    using AVFoundation;

    public class AVPlayerViewController : UIViewController
    {
        public AVPlayer Player { get; set; }
    }
}

namespace UserNotifications
{
    [Flags]
    public enum UNAuthorizationOptions : ulong { None = 0, Badge = 1, Sound = 2, Alert = 4 }

    [Flags]
    public enum UNNotificationPresentationOptions : ulong { None = 0, Badge = 1, Sound = 2, Alert = 4 }

    public class UNUserNotificationCenter : NSObject
    {
        public static UNUserNotificationCenter Current { get; } = new UNUserNotificationCenter();

        /// <summary>
        /// Reports "not granted" at once without asking, whereas iOS prompts the user and reports
        /// the choice later.
        /// </summary>
        public void RequestAuthorization(UNAuthorizationOptions options, Action<bool, NSError> completionHandler)
        {
            completionHandler?.Invoke(false, null);
        }
    }
}

namespace Firebase.Core
{
    public static class App
    {
        public static void Configure()
        {
        }
    }
}

namespace Firebase.CloudMessaging
{
    public class Messaging : NSObject
    {
        public static Messaging SharedInstance { get; } = new Messaging();

        public bool ShouldEstablishDirectChannel { get; set; }
    }
}

namespace ObjCRuntime
{
    public class Selector
    {
        public Selector(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace JavaScriptCore
{
    public class JSContext : NSObject
    {
    }
}

namespace CoreFoundation
{
    public class DispatchQueue : NSObject
    {
    }
}

namespace SDWebImage
{
    public class SDImageCache : NSObject
    {
    }
}
