// Stand-in for Xamarin.iOS CoreGraphics and CoreAnimation (not served here): plain geometry, colour and layer types the iOS views use.
using System;
using Foundation;

namespace CoreGraphics
{
    public struct CGPoint
    {
        public CGPoint(nfloat x, nfloat y)
        {
            X = x;
            Y = y;
        }

        public static readonly CGPoint Empty = new CGPoint();
        public nfloat X { get; set; }
        public nfloat Y { get; set; }
    }

    public struct CGSize
    {
        public CGSize(nfloat width, nfloat height)
        {
            Width = width;
            Height = height;
        }

        public static readonly CGSize Empty = new CGSize();
        public nfloat Width { get; set; }
        public nfloat Height { get; set; }
    }

    public struct CGRect
    {
        public CGRect(nfloat x, nfloat y, nfloat width, nfloat height)
        {
            Location = new CGPoint(x, y);
            Size = new CGSize(width, height);
        }

        public CGRect(CGPoint location, CGSize size)
        {
            Location = location;
            Size = size;
        }

        public static readonly CGRect Empty = new CGRect();
        public CGPoint Location { get; set; }
        public CGSize Size { get; set; }
        public nfloat X => Location.X;
        public nfloat Y => Location.Y;
        public nfloat Width => Size.Width;
        public nfloat Height => Size.Height;
        public nfloat Left => X;
        public nfloat Top => Y;
        public nfloat Right => X + Width;
        public nfloat Bottom => Y + Height;
        public nfloat GetMidX() => X + Width / 2;
        public nfloat GetMidY() => Y + Height / 2;
        public nfloat GetMaxX() => X + Width;
        public nfloat GetMaxY() => Y + Height;
    }

    public struct CGAffineTransform
    {
        public static CGAffineTransform MakeIdentity()
        {
            return new CGAffineTransform();
        }

        public static CGAffineTransform MakeRotation(nfloat angle)
        {
            return new CGAffineTransform();
        }

        public static CGAffineTransform MakeScale(nfloat sx, nfloat sy)
        {
            return new CGAffineTransform();
        }
    }

    public class CGColor : NSObject
    {
    }

    public class CGImage : NSObject
    {
    }
}

namespace CoreAnimation
{
    using CoreGraphics;

    public class CALayer : NSObject
    {
        public CGRect Frame { get; set; }
        public nfloat CornerRadius { get; set; }
        public nfloat BorderWidth { get; set; }
        public CGColor BorderColor { get; set; }
        public CGColor BackgroundColor { get; set; }
        public CGColor ShadowColor { get; set; }
        public CGSize ShadowOffset { get; set; }
        public float ShadowOpacity { get; set; }
        public nfloat ShadowRadius { get; set; }
        public bool MasksToBounds { get; set; }

        public void InsertSublayer(CALayer layer, int index)
        {
        }

        public void AddSublayer(CALayer layer)
        {
        }

        public void RemoveFromSuperLayer()
        {
        }
    }

    public class CAGradientLayer : CALayer
    {
        public CGColor[] Colors { get; set; }
        public NSNumber[] Locations { get; set; }
        public CGPoint StartPoint { get; set; }
        public CGPoint EndPoint { get; set; }
    }

    public class CADisplayLink : NSObject
    {
        public static CADisplayLink Create(Action action)
        {
            return new CADisplayLink();
        }

        public nint PreferredFramesPerSecond { get; set; }
        public double Timestamp { get; set; }
        public double TargetTimestamp { get; set; }
        public double Duration { get; set; }
        public bool Paused { get; set; }

        public void AddToRunLoop(NSRunLoop runloop, NSRunLoopMode mode)
        {
        }

        public void RemoveFromRunLoop(NSRunLoop runloop, NSRunLoopMode mode)
        {
        }

        public void Invalidate()
        {
        }
    }
}
