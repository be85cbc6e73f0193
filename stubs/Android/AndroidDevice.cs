// Stand-in for Mono.Android's Android.Hardware, Android.Media and Android.Util (not served here): plain types the managers compile against. No sensor here sends events.
using System;
using System.Collections.Generic;

namespace Android.Hardware
{
    /// <summary>
    /// Sensor, sound and audio types the managers compile against. GetDefaultSensor hands back a
    /// new Sensor for any type, where Android returns null when the device has no such sensor.
    /// </summary>
    public enum SensorType
    {
        Accelerometer = 1,
        Gyroscope = 4,
        LinearAcceleration = 10,
        RotationVector = 11
    }

    public enum SensorDelay
    {
        Fastest = 0,
        Game = 1,
        Ui = 2,
        Normal = 3
    }

    public enum SensorStatus
    {
        NoContact = -1,
        Unreliable = 0,
        AccuracyLow = 1,
        AccuracyMedium = 2,
        AccuracyHigh = 3
    }

    public class Sensor : Java.Lang.Object
    {
        public Sensor(SensorType type)
        {
            Type = type;
        }

        public SensorType Type { get; }
    }

    public class SensorEvent : Java.Lang.Object
    {
        public Sensor Sensor { get; set; }

        public long Timestamp { get; set; }

        public SensorStatus Accuracy { get; set; }

        public IList<float> Values { get; set; } = new List<float>();
    }

    public interface ISensorEventListener
    {
        void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy);

        void OnSensorChanged(SensorEvent e);
    }

    public class SensorManager : Java.Lang.Object
    {
        public Sensor GetDefaultSensor(SensorType type) => new Sensor(type);

        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay rateUs) => true;

        public void UnregisterListener(ISensorEventListener listener, Sensor sensor)
        {
        }

        /// <summary>
        /// Rotation vector (x, y, z[, w]) to quaternion (w, x, y, z).
        /// </summary>
        public static void GetQuaternionFromVector(float[] q, float[] rv)
        {
            float w;
            if (rv.Length >= 4)
            {
                w = rv[3];
            }
            else
            {
                w = 1 - rv[0] * rv[0] - rv[1] * rv[1] - rv[2] * rv[2];
                w = w > 0 ? (float)Math.Sqrt(w) : 0;
            }
            q[0] = w;
            q[1] = rv[0];
            q[2] = rv[1];
            q[3] = rv[2];
        }
    }
}

namespace Android.Media
{
    public enum Stream
    {
        Music = 3
    }

    public class SoundPool : Java.Lang.Object
    {
        private int _nextId;

        public SoundPool(int maxStreams, Stream streamType, int srcQuality)
        {
        }

        public int Load(Android.Content.Context context, int resId, int priority) => ++_nextId;

        public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate) => soundID;
    }

    public class AudioManager : Java.Lang.Object
    {
        /// <summary>
        /// Fixed at 10 of 10, so the volume always reads as full here.
        /// </summary>
        public int GetStreamVolume(Stream streamType) => 10;

        public int GetStreamMaxVolume(Stream streamType) => 10;
    }
}

namespace Android.Util
{
    internal static class NamespaceMarker
    {
    }
}
