using System;
using System.Linq;
using CoreLocation;

namespace VELSARA.Core
{
	public class PositionTracking
	{
		public static PositionTracking Shared { get; } = new PositionTracking();

		public LocationService Location { get; } = new LocationService();
	}

	/// <summary>
	/// The app's location service: the one location manager (LocationManager), the last
	/// position it gave, the bearing to a site, and reverse geocoding.
	/// </summary>
	public class LocationService
	{
		CLLocationManager manager;
		readonly CLGeocoder geocoder = new CLGeocoder();

		public event Action<CLLocation> PositionsChanged;

		public CLLocation Location { get; private set; }

		public CLLocationManager LocationManager
		{
			get { return manager; }
			set
			{
				if (manager != null)
					manager.LocationsUpdated -= OnLocationsUpdated;
				manager = value;
				if (manager != null)
					manager.LocationsUpdated += OnLocationsUpdated;
			}
		}

		void OnLocationsUpdated(object sender, CLLocationsUpdatedEventArgs e)
		{
			Location = e.Locations.LastOrDefault();
			PositionsChanged?.Invoke(Location);
		}

		/// <summary>
		/// The initial bearing of the great circle from the position to the site, in degrees clockwise from north.
		/// </summary>
		public double Bearing(Database.Location from, CLLocation site)
		{
			double lat1 = from.Latitude * Math.PI / 180, lat2 = site.Coordinate.Latitude * Math.PI / 180;
			double dLon = (site.Coordinate.Longitude - from.Longitude) * Math.PI / 180;
			var y = Math.Sin(dLon) * Math.Cos(lat2);
			var x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
			return (Math.Atan2(y, x) * 180 / Math.PI + 360) % 360;
		}

		/// <summary>
		/// Hands the address of the nearest place to the callback (null when there is none).
		/// </summary>
		public void ReverseGeocodeLocationAsync(CLLocation location, Action<string> callback)
		{
			geocoder.ReverseGeocodeLocation(location, (placemarks, error) =>
			{
				if (error != null)
					Console.WriteLine("Reverse geocoding found no address: " + error.Description);
				var place = placemarks?.FirstOrDefault();
				callback(place == null ? null : string.Join(" ", new[] { place.Thoroughfare, place.SubThoroughfare, place.PostalCode, place.Locality }.Where(s => !string.IsNullOrEmpty(s))));
			});
		}
	}
}
