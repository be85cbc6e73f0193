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
        public double Pitch { get; set; }
        public double Roll { get; set; }
        public double Yaw { get; set; }
    }

    public class CMDeviceMotion : CMLogItem
    {
        public CMAcceleration UserAcceleration { get; set; }
        public CMAcceleration Gravity { get; set; }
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
        public bool AccelerometerAvailable => false;
        public bool GyroAvailable => false;
        public bool DeviceMotionAvailable => false;
        public bool AccelerometerActive { get; private set; }
        public bool GyroActive { get; private set; }
        public bool DeviceMotionActive { get; private set; }

        public void StartAccelerometerUpdates(NSOperationQueue queue, CMAccelerometerHandler handler)
        {
            AccelerometerActive = true;
        }

        public void StartGyroUpdates(NSOperationQueue queue, CMGyroHandler handler)
        {
            GyroActive = true;
        }

        public void StartDeviceMotionUpdates(CMAttitudeReferenceFrame referenceFrame, NSOperationQueue queue, CMDeviceMotionHandler handler)
        {
            DeviceMotionActive = true;
        }

        public void StopAccelerometerUpdates()
        {
            AccelerometerActive = false;
        }

        public void StopGyroUpdates()
        {
            GyroActive = false;
        }

        public void StopDeviceMotionUpdates()
        {
            DeviceMotionActive = false;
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

        public NSError SetActive(bool beActive)
        {
            return null;
        }
    }

    public class AVAudioPlayer : NSObject
    {
        public static AVAudioPlayer FromUrl(NSUrl url)
        {
            return new AVAudioPlayer();
        }

        public float Volume { get; set; } = 1;

        public bool PrepareToPlay()
        {
            return true;
        }

        public bool Play()
        {
            return true;
        }

        public void Stop()
        {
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

        public void Pause()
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

    public interface IUNUserNotificationCenterDelegate
    {
    }

    public class UNUserNotificationCenter : NSObject
    {
        public static UNUserNotificationCenter Current { get; } = new UNUserNotificationCenter();

        public IUNUserNotificationCenterDelegate Delegate { get; set; }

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
        public string FcmToken { get; set; }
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
        public static DispatchQueue MainQueue { get; } = new DispatchQueue();

        public void DispatchAsync(Action action)
        {
            action?.Invoke();
        }
    }
}

namespace SDWebImage
{
    public class SDImageCache : NSObject
    {
    }
}
