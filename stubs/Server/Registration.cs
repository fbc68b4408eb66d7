// Stand-in for the mobile-registration server: keeps each install's number under its passphrase, makes a PIN for it
// and prints the SMS that would carry the PIN; checks the PIN, stops the PIN delivery, deletes the number.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace VELSARA.Server
{
	static class Registration
	{
		class Entry
		{
			public string Number;
			public string Pin;
		}

		public static void Map (StubServer s)
		{
			var entries = new Dictionary<string, Entry> ();
			Func<JObject, string> passphrase = body => {
				var key = (string)body["passphrase"];
				if (string.IsNullOrEmpty (key))
					throw new StubServer.Refused (401, "NoPassphrase");
				return key;
			};
			Func<JObject, Entry> pending = body => {
				Entry entry;
				if (!entries.TryGetValue (passphrase (body), out entry) || entry.Pin == null)
					throw new StubServer.Refused (404, "NoPinRequested");
				return entry;
			};

			s.Map ("POST", "/registration/number", (body, query) => {
				var key = passphrase (body);
				var number = ((string)body["number"] ?? "").Replace (" ", "");
				if (!Regex.IsMatch (number, @"^\+?[0-9]{5,15}$"))
					throw new StubServer.Refused (400, "InvalidNumber");
				var entry = new Entry { Number = number, Pin = RandomNumberGenerator.GetInt32 (10000).ToString ("D4") };
				entries[key] = entry;
				Console.WriteLine ("SMS to " + number + ": Your registration PIN is " + entry.Pin);
				return new { number };
			});
			s.Map ("POST", "/registration/pin", (body, query) => {
				var entry = pending (body);
				if ((string)body["pin"] != entry.Pin)
					throw new StubServer.Refused (403, "WrongPin");
				return new { number = entry.Number };
			});
			s.Map ("POST", "/registration/unregister", (body, query) => {
				var entry = pending (body);
				entry.Pin = null;
				Console.WriteLine ("No more PIN calls or SMS to " + entry.Number);
				return new { number = entry.Number };
			});
			s.Map ("POST", "/registration/delete", (body, query) => {
				return new { deleted = entries.Remove (passphrase (body)) };
			});
		}
	}
}
