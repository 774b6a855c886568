// Stand-in (macOS frameworks): CoreAnimation's layers, which keep what is set on them and draw nothing.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CoreGraphics;
using Foundation;

namespace CoreAnimation
{
    public class CALayer : NSObject
    {
        readonly List<CALayer> _sublayers = new List<CALayer>();
        CALayer _superlayer;

        public CGColor BackgroundColor { get; set; }

        public CGColor BorderColor { get; set; }

        public NFloat BorderWidth { get; set; }

        public NFloat CornerRadius { get; set; }

        public bool MasksToBounds { get; set; }

        public NFloat ZPosition { get; set; }

        public CGRect Frame { get; set; }

        public CGRect Bounds { get; set; }

        public CGPoint Position { get; set; }

        public void AddSublayer(CALayer layer)
        {
            // Unlike CoreAnimation, which first removes a layer from its old superlayer, this stub
            // adds it without detaching it from there.
            _sublayers.Add(layer);
            layer._superlayer = this;
        }

        public void RemoveFromSuperLayer()
        {
            _superlayer?._sublayers.Remove(this);
            _superlayer = null;
        }
    }

    public class CAShapeLayer : CALayer
    {
        public CGPath Path { get; set; }

        public CGColor FillColor { get; set; }

        public CGColor StrokeColor { get; set; }

        public NFloat LineWidth { get; set; } = 1;

        public NFloat StrokeStart { get; set; }

        public NFloat StrokeEnd { get; set; } = 1;
    }
}
