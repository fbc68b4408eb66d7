// Stand-in for the TORDAVAN position proxy. It checks the key and PIN of each request from the app, hands out the
// 4-digit response numbers, keeps the emergency calls' positions and the tracked positions it is sent under them, and
// answers from what it keeps. The alarm central reads the calls with their positions, and decides where the QuadaTo
// calls go.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace VELSARA.Server
{
	static class Proxy
	{
		// The app's account (its Info.plist holds the same key and PIN) and the alarm central's number.
		const string Key = "VELSARA-APP-01";
		const string Pin = "4711";
		const string AlarmCentralNumber = "70112112";

		public static void Map (StubServer s)
		{
			var random = new Random ();
			string callsStatus = "NotDecided";
			string lastResponse = null;
			var calls = new Dictionary<string, JObject> ();

			s.Map ("POST", "/proxy/alarmcentral", (body, query) => {
				Check (body);
				return new { number = AlarmCentralNumber };
			});
			s.Map ("POST", "/proxy/callsstatus", (body, query) => {
				Check (body);
				return new { status = callsStatus };
			});
			s.Map ("POST", "/proxy/response", (body, query) => {
				Check (body);
				lastResponse = random.Next (1000, 10000).ToString ();
				return new { response = lastResponse };
			});
			s.Map ("POST", "/proxy/emergency", (body, query) => {
				Check (body);
				var response = (string)body["response"];
				if (response == null || response != lastResponse)
					return new { accepted = false };
				body["tracked"] = 0;
				calls[response] = body;
				Console.WriteLine ("Proxy: emergency call " + body["emergencyNumber"] + " from " + body["latitude"] + ", " + body["longitude"] + " (response " + response + ")");
				return new { accepted = true };
			});
			s.Map ("POST", "/proxy/track", (body, query) => {
				Check (body);
				JObject call;
				if (!calls.TryGetValue ((string)body["response"] ?? "", out call))
					return new { accepted = false };
				call["latitude"] = body["latitude"];
				call["longitude"] = body["longitude"];
				call["tracked"] = (int)call["tracked"] + 1;
				return new { accepted = true };
			});

			// The alarm central's side.
			s.Map ("GET", "/proxy/calls", (body, query) => new JArray (calls.Values.Select (c => c.DeepClone ())));
			s.Map ("POST", "/proxy/callsstatus/decide", (body, query) => {
				callsStatus = (string)body["status"];
				return new { status = callsStatus };
			});
		}

		static void Check (JObject body)
		{
			if ((string)body["key"] != Key || (string)body["pin"] != Pin)
				throw new StubServer.Refused (403, "wrong key or PIN");
		}
	}
}
