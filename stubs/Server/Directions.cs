// Stand-in for the directions server: a walking route from an origin to a destination ("lat,lng" each),
// first along the meridian to the destination's latitude, then along the parallel to the destination.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace VELSARA.Server
{
	static class Directions
	{
		public static void Map (StubServer s)
		{
			s.Map ("GET", "/directions", (body, query) => {
				var from = Point (query ("origin"));
				var to = Point (query ("destination"));
				var corner = new[] { to[0], from[1] };
				var steps = new List<object> ();
				foreach (var leg in new[] { new[] { from, corner }, new[] { corner, to } })
					if ((leg[0][0] != leg[1][0]) || (leg[0][1] != leg[1][1]))
						steps.Add (new { start = new { lat = leg[0][0], lng = leg[0][1] }, end = new { lat = leg[1][0], lng = leg[1][1] } });
				return new { steps = steps };
			});
		}

		static double[] Point (string text)
		{
			var parts = (text ?? "").Split (',');
			double lat, lng;
			if ((parts.Length != 2) || !double.TryParse (parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
				|| !double.TryParse (parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lng))
				throw new StubServer.Refused (400, "a point is \"lat,lng\", not \"" + text + "\"");
			return new[] { lat, lng };
		}
	}
}
