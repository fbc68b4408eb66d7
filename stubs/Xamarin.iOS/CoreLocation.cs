// Stand-in for iOS's CoreLocation framework: the location manager delivers the positions and headings that are fed
// to it (FeedLocation, FeedHeading), as the simulator's location setting does; the geocoder answers from the places
// that were given to it (AddPlace). Distances are computed for real.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Foundation;

namespace CoreLocation
{
	public enum CLAuthorizationStatus
	{
		NotDetermined = 0,
		Restricted = 1,
		Denied = 2,
		AuthorizedAlways = 3,
		AuthorizedWhenInUse = 4,
	}

	public struct CLLocationCoordinate2D
	{
		public CLLocationCoordinate2D (double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	public static class CLLocationDistance
	{
		public static readonly double MaxDistance = double.MaxValue;
	}

	public class CLLocation : NSObject
	{
		public static readonly double AccuracyNearestTenMeters = 10;

		// As on iOS, a location made from a coordinate alone has no vertical accuracy, course or speed (-1).
		public CLLocation (double latitude, double longitude)
			: this (new CLLocationCoordinate2D (latitude, longitude), 0, 0, -1, -1, -1, null)
		{
		}

		public CLLocation (CLLocationCoordinate2D coordinate, double altitude, double hAccuracy, double vAccuracy, double course, double speed, NSDate timestamp)
		{
			Coordinate = coordinate;
			Altitude = altitude;
			HorizontalAccuracy = hAccuracy;
			VerticalAccuracy = vAccuracy;
			Course = course;
			Speed = speed;
		}

		public CLLocationCoordinate2D Coordinate { get; private set; }
		public double Altitude { get; private set; }
		public double HorizontalAccuracy { get; private set; }
		public double VerticalAccuracy { get; private set; }
		public double Course { get; private set; }
		public double Speed { get; private set; }

		/// <summary>The great-circle distance in metres (haversine, on a sphere of radius 6371000 m).</summary>
		public double DistanceFrom (CLLocation location)
		{
			return Distance (Coordinate, location.Coordinate);
		}

		internal static double Distance (CLLocationCoordinate2D a, CLLocationCoordinate2D b)
		{
			const double radians = Math.PI / 180;
			double dLat = (b.Latitude - a.Latitude) * radians, dLon = (b.Longitude - a.Longitude) * radians;
			double h = Math.Pow (Math.Sin (dLat / 2), 2) + Math.Cos (a.Latitude * radians) * Math.Cos (b.Latitude * radians) * Math.Pow (Math.Sin (dLon / 2), 2);
			return 2 * 6371000 * Math.Asin (Math.Min (1, Math.Sqrt (h)));
		}
	}

	public class CLHeading : NSObject
	{
		internal CLHeading (double trueHeading)
		{
			TrueHeading = trueHeading;
		}

		public double TrueHeading { get; private set; }
	}

	public class CLCircularRegion : NSObject
	{
		readonly CLLocationCoordinate2D center;
		readonly double radius;

		public CLCircularRegion (CLLocationCoordinate2D center, double radius, string identifier)
		{
			this.center = center;
			this.radius = radius;
		}

		public bool Contains (CLLocationCoordinate2D coordinate)
		{
			return DistanceTo (coordinate) <= radius;
		}

		internal double DistanceTo (CLLocationCoordinate2D coordinate)
		{
			return CLLocation.Distance (center, coordinate);
		}
	}

	public class CLLocationsUpdatedEventArgs : EventArgs
	{
		public CLLocationsUpdatedEventArgs (CLLocation[] locations)
		{
			Locations = locations;
		}

		public CLLocation[] Locations { get; private set; }
	}

	public class CLHeadingUpdatedEventArgs : EventArgs
	{
		public CLHeadingUpdatedEventArgs (CLHeading newHeading)
		{
			NewHeading = newHeading;
		}

		public CLHeading NewHeading { get; private set; }
	}

	public class CLLocationManager : NSObject
	{
		static readonly List<CLLocationManager> managers = new List<CLLocationManager> ();
		static CLLocation currentLocation;
		static CLHeading currentHeading;

		// A manager delivers on the run loop of the thread that made it, as on iOS.
		readonly SynchronizationContext runLoop = SynchronizationContext.Current;
		bool updatingLocation, updatingHeading, locationRequested;
		CLHeading lastHeading;

		public CLLocationManager ()
		{
			DesiredAccuracy = -1; // best
			DistanceFilter = -1; // none: every position is delivered
			HeadingFilter = 1;
			lock (managers)
				managers.Add (this);
		}

		public event EventHandler<CLLocationsUpdatedEventArgs> LocationsUpdated;
		public event EventHandler<CLHeadingUpdatedEventArgs> UpdatedHeading;

		public static bool LocationServicesEnabled { get { return true; } }
		public static CLAuthorizationStatus Status { get; private set; } = CLAuthorizationStatus.AuthorizedAlways;

		public bool AllowsBackgroundLocationUpdates { get; set; }
		public double DesiredAccuracy { get; set; }
		public double DistanceFilter { get; set; }
		public double HeadingFilter { get; set; }
		public CLLocation Location { get; private set; }

		/// <summary>Test hook: the phone is at this position now. Every manager that updates (or asked once) gets it.</summary>
		public static void FeedLocation (CLLocation location)
		{
			currentLocation = location;
			foreach (var manager in All ())
				manager.Deliver (location);
		}

		/// <summary>Test hook: the phone points this way now (degrees from true north).</summary>
		public static void FeedHeading (double trueHeading)
		{
			var heading = currentHeading = new CLHeading (trueHeading);
			foreach (var manager in All ())
				manager.Deliver (heading);
		}

		public void RequestWhenInUseAuthorization ()
		{
			if (Status == CLAuthorizationStatus.NotDetermined)
				Allow (CLAuthorizationStatus.AuthorizedWhenInUse);
		}

		public void RequestAlwaysAuthorization ()
		{
			if (Status == CLAuthorizationStatus.NotDetermined || Status == CLAuthorizationStatus.AuthorizedWhenInUse)
				Allow (CLAuthorizationStatus.AuthorizedAlways);
		}

		// iOS asks the user only while the answer is open; the user here allows it.
		static void Allow (CLAuthorizationStatus status)
		{
			Console.WriteLine ("[iOS] location access asked: allowed " + (status == CLAuthorizationStatus.AuthorizedAlways ? "always" : "while using the app"));
			Status = status;
		}

		public void StartUpdatingLocation ()
		{
			updatingLocation = true;
			Deliver (currentLocation);
		}

		public void StopUpdatingLocation ()
		{
			updatingLocation = false;
		}

		public void RequestLocation ()
		{
			locationRequested = true;
			Deliver (currentLocation);
		}

		public void AllowDeferredLocationUpdatesUntil (double distance, double timeout)
		{
		}

		public void StartUpdatingHeading ()
		{
			updatingHeading = true;
			Deliver (currentHeading);
		}

		public void StopUpdatingHeading ()
		{
			updatingHeading = false;
		}

		static CLLocationManager[] All ()
		{
			lock (managers)
				return managers.ToArray ();
		}

		void Post (Action action)
		{
			if (runLoop != null)
				runLoop.Post (_ => action (), null);
			else
				InvokeOnMainThread (action);
		}

		// Only an authorized manager that updates, or asked once, gets a position, and only one that lies at least
		// DistanceFilter from the last one it got.
		void Deliver (CLLocation location)
		{
			if (location == null)
				return;
			Post (() => {
				bool authorized = Status == CLAuthorizationStatus.AuthorizedAlways || Status == CLAuthorizationStatus.AuthorizedWhenInUse;
				if (!authorized || !(updatingLocation || locationRequested))
					return;
				if (!locationRequested && Location != null && DistanceFilter > 0 && location.DistanceFrom (Location) < DistanceFilter)
					return;
				locationRequested = false;
				Location = location;
				LocationsUpdated?.Invoke (this, new CLLocationsUpdatedEventArgs (new[] { location }));
			});
		}

		// A heading is delivered when it differs by at least HeadingFilter degrees from the last one delivered.
		void Deliver (CLHeading heading)
		{
			if (heading == null)
				return;
			Post (() => {
				if (!updatingHeading)
					return;
				if (lastHeading != null && HeadingFilter > 0)
				{
					double turn = Math.Abs (heading.TrueHeading - lastHeading.TrueHeading) % 360;
					if (Math.Min (turn, 360 - turn) < HeadingFilter)
						return;
				}
				lastHeading = heading;
				UpdatedHeading?.Invoke (this, new CLHeadingUpdatedEventArgs (heading));
			});
		}
	}

	public class CLPlacemark : NSObject
	{
		internal CLPlacemark (string thoroughfare, string subThoroughfare, string postalCode, string locality, string[] areasOfInterest)
		{
			Thoroughfare = thoroughfare;
			SubThoroughfare = subThoroughfare;
			PostalCode = postalCode;
			Locality = locality;
			AreasOfInterest = areasOfInterest;
		}

		public string Thoroughfare { get; private set; }
		public string SubThoroughfare { get; private set; }
		public string PostalCode { get; private set; }
		public string Locality { get; private set; }
		public string[] AreasOfInterest { get; private set; }
	}

	public delegate void CLGeocodeCompletionHandler (CLPlacemark[] placemarks, NSError error);

	public class CLGeocoder : NSObject
	{
		static readonly List<Tuple<CLCircularRegion, CLPlacemark>> places = new List<Tuple<CLCircularRegion, CLPlacemark>> ();

		/// <summary>Test hook: a place the geocoder knows, covering the area given (street, house number, postal code, town).</summary>
		public static void AddPlace (CLCircularRegion area, string thoroughfare, string subThoroughfare, string postalCode, string locality, params string[] areasOfInterest)
		{
			lock (places)
				places.Add (Tuple.Create (area, new CLPlacemark (thoroughfare, subThoroughfare, postalCode, locality, areasOfInterest.Length > 0 ? areasOfInterest : null)));
		}

		/// <summary>
		/// Answers with the places whose area holds the location, the nearest first; with none, no placemarks and the
		/// error iOS gives for no result (kCLErrorDomain 8). The answer comes later, on the main thread.
		/// </summary>
		public void ReverseGeocodeLocation (CLLocation location, CLGeocodeCompletionHandler completionHandler)
		{
			CLPlacemark[] found;
			lock (places)
				found = places.Where (p => p.Item1.Contains (location.Coordinate)).OrderBy (p => p.Item1.DistanceTo (location.Coordinate)).Select (p => p.Item2).ToArray ();
			var error = found.Length == 0 ? new NSError (new NSString ("kCLErrorDomain"), 8, null) : null;
			Action answer = () => completionHandler (found.Length == 0 ? null : found, error);
			var runLoop = SynchronizationContext.Current;
			if (runLoop != null)
				runLoop.Post (_ => answer (), null);
			else
				InvokeOnMainThread (answer);
		}
	}
}
