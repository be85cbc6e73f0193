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

        public CGRect(double x, double y, double width, double height)
        {
            Location = new CGPoint((nfloat)x, (nfloat)y);
            Size = new CGSize((nfloat)width, (nfloat)height);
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
        public bool MasksToBounds { get; set; }

        /// <summary>
        /// Does nothing here. On iOS the layer is inserted into the sublayers at that index.
        /// </summary>
        public void InsertSublayer(CALayer layer, int index)
        {
        }
    }

    public class CAGradientLayer : CALayer
    {
        public CGColor[] Colors { get; set; }
        public NSNumber[] Locations { get; set; }
    }

    public class CADisplayLink : NSObject
    {
        /// <summary>
        /// The action is dropped, and AddToRunLoop and Invalidate are empty, so nothing runs. On
        /// iOS, once added to a run loop, the link calls the action on each screen refresh.
        /// </summary>
        public static CADisplayLink Create(Action action)
        {
            return new CADisplayLink();
        }

        public nint PreferredFramesPerSecond { get; set; }
        public double Timestamp { get; set; }

        public void AddToRunLoop(NSRunLoop runloop, NSRunLoopMode mode)
        {
        }

        public void Invalidate()
        {
        }
    }
}
