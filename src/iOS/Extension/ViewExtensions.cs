/*
 * Adds UIView helpers; MakeCircleView rounds a view into a bordered circle.
 */
using UIKit;
using CoreGraphics;
using CoreAnimation;
using Foundation;
using VELSARA;
using ObjCRuntime;

namespace VELSARA.iOS.Extension
{
    public static class ViewExtensions
    {
        public static void MakeCircleView(this UIView view, float borderWith, UIColor lineColor)
        {
            var layer = view.Layer;

            // The corner radius is half the height, which gives a circle only for square frames.
            // For example, a 40×40 view gets radius 20. It uses the frame at the time of the call
            // and does not follow later resizing.
            layer.CornerRadius = view.Frame.Height / 2;
            layer.BorderWidth = borderWith;

            // Clips content and subviews to the rounded corners.
            layer.MasksToBounds = true;
            layer.BorderColor = lineColor.CGColor;
        }




        public static void MakeColorFilter(this UIView view, int colorHexValue, float alpha)
        {

        }
    }
}
