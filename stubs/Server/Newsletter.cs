// Stand-in for the newsletter server: keeps the registered e-mail addresses and mobile numbers, refuses a
// malformed one, and prints the confirmation it would send.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace VELSARA.Server
{
	static class Newsletter
	{
		static readonly Regex email = new Regex (@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$");
		static readonly Regex mobile = new Regex (@"^((\s*\+)[0-9]{1,9})?(\s*[0-9]){5,9}$");

		public static void Map (StubServer s)
		{
			var registered = new HashSet<string> ();
			s.Map ("POST", "/newsletter", (body, query) => {
				var address = ((string)body["email"] ?? "").Trim ();
				if (!(address.Contains ("@") ? email : mobile).IsMatch (address))
					throw new StubServer.Refused (400, "malformed address: \"" + address + "\"");
				bool added = registered.Add (address);
				if (added)
					Console.WriteLine ("Newsletter confirmation to " + address);
				return new { email = address, message = (added ? "Registered for the newsletter: " : "Already registered for the newsletter: ") + address };
			});
		}
	}
}
