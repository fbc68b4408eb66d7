// Stand-in for iOS's MapKit framework: a map view that tells when it has drawn what it shows; map points are
// computed for real.
using System;
using System.Threading;
using CoreGraphics;
using CoreLocation;
using UIKit;

namespace MapKit
{
	/// <summary>A point of the Web Mercator world, 268435456 points wide and high, as MapKit projects it.</summary>
	public struct MKMapPoint
	{
		const double WorldSize = 268435456;

		public double X { get; set; }
		public double Y { get; set; }

		public static MKMapPoint FromCoordinate (CLLocationCoordinate2D coordinate)
		{
			double sin = Math.Sin (coordinate.Latitude * Math.PI / 180);
			return new MKMapPoint {
				X = (coordinate.Longitude + 180) / 360 * WorldSize,
				Y = (0.5 - Math.Log ((1 + sin) / (1 - sin)) / (4 * Math.PI)) * WorldSize,
			};
		}
	}

	public struct MKCoordinateRegion
	{
		public static MKCoordinateRegion FromDistance (CLLocationCoordinate2D center, double latitudinalMeters, double longitudinalMeters) => default;
	}

	public class MKDidFinishRenderingMapEventArgs : EventArgs
	{
	}

	public class MKMapView : UIView
	{
		public MKMapView (CGRect frame) : base (frame)
		{
			Render ();
		}

		public event EventHandler<MKDidFinishRenderingMapEventArgs> DidFinishRenderingMap;

		public void SetRegion (MKCoordinateRegion region, bool animated) => Render ();

		public void SetCenterCoordinate (CLLocationCoordinate2D coordinate, bool animated) => Render ();

		// The map draws on the main loop once it is made or moved, and then tells that it has finished.
		void Render ()
		{
			var runLoop = SynchronizationContext.Current;
			if (runLoop != null)
				runLoop.Post (_ => DidFinishRenderingMap?.Invoke (this, new MKDidFinishRenderingMapEventArgs ()), null);
		}
	}
}
