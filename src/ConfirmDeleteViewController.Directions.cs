/*
 * Fills googleDirection with the first step of a route from the current position to the stored
 * location. The route comes as JSON from the app's server through CxHttpClient.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UIKit;
using VELSARA.Core.Communication;

namespace VELSARA
{
	public partial class ConfirmDeleteViewController
	{
		/// <summary>
		/// Fetches the route from the current position to the stored location from the directions server
		/// into googleDirection; the direction cell draws it at the next position.
		/// </summary>
		async void NSA113_GetDirections ()
		{
			var from = UIStatics.currentCLLocation;
			var to = LocationStoredStatus.storedCLLocation;
			// Reset first, so a missing position or a failed request leaves gotDirections at 0.
			googleDirection.gotDirections = 0;
			if ((from == null) || (to == null))
				return;
			// With a limit of 50 m, a distance of 30 m gives checkpoint 1 and one of 80 m gives 0.
			googleDirection.checkpoint = (from.DistanceFrom (to) < UIStatics.myAppDelegate.whenToShowCheckAsDirectionLessThanMeters) ? 1 : 0;
			try {
				// The invariant culture keeps the decimal point in the coordinates under a Czech
				// or other comma locale.
				var route = await new CxHttpClient ().GetAsync<JObject> (string.Format (CultureInfo.InvariantCulture,
					"/directions?origin={0},{1}&destination={2},{3}",
					from.Coordinate.Latitude, from.Coordinate.Longitude, to.Coordinate.Latitude, to.Coordinate.Longitude));
				var steps = (JArray)route["steps"];
				googleDirection.numSteps = steps.Count;
				if (steps.Count > 0) {
					googleDirection.depLat = (double)steps[0]["start"]["lat"];
					googleDirection.depLng = (double)steps[0]["start"]["lng"];
					googleDirection.lat = (double)steps[0]["end"]["lat"];
					googleDirection.lng = (double)steps[0]["end"]["lng"];
				}
				// Set only after the steps were read.
				googleDirection.gotDirections = 1;
			} catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException) {
				new UIAlertView ("Trasu nelze načíst", e.Message, null, "OK", null).Show ();
			}
		}
	}
}
