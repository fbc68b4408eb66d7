using System;
using CoreGraphics;
using UIKit;

namespace VELSARA
{
	/// <summary>
	/// The route from the current position to the stored location, as NSA113_GetDirections last fetched
	/// it: its departure, the end of its first step (the next point) and its number of steps.
	/// </summary>
	public static class googleDirection
	{
		public static int gotDirections { get; set; }
		/// <summary>1 when the stored location was within the app's check distance.</summary>
		public static int checkpoint { get; set; }
		public static int numSteps { get; set; }
		public static double depLat { get; set; }
		public static double depLng { get; set; }
		public static double lat { get; set; }
		public static double lng { get; set; }

		// The compass state has one holder, UIStatics, which the tracking keeps.
		public static int compassArrow { get { return UIStatics.compassArrow; } }
		public static double myHeading { get { return UIStatics.myHeading; } }
	}

	/// <summary>
	/// Draws an arrow image into the view given: centred at the size given, turned by the angle (degrees,
	/// clockwise from north) less the device's heading.
	/// </summary>
	public class NSA113_DrawDirection2
	{
		/// <param name="fill">Whether the image fills the whole view instead of the size given.</param>
		/// <param name="turnWithDevice">Whether the device's heading is taken off the angle.</param>
		public NSA113_DrawDirection2 (UIImageView view, CGSize size, string imageName, double angle, double deviceAngle, bool fill, bool turnWithDevice)
		{
			var bounds = view.Bounds;
			var arrow = new UIImageView (UIImage.FromFile (imageName));
			arrow.Frame = fill ? bounds : new CGRect ((bounds.Width - size.Width) / 2, (bounds.Height - size.Height) / 2, size.Width, size.Height);
			double turn = turnWithDevice ? angle - deviceAngle : angle;
			arrow.Transform = CGAffineTransform.MakeRotation ((nfloat)(turn * Math.PI / 180.0));
			view.AddSubview (arrow);
		}
	}
}
