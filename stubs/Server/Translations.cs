// Stand-in for the translation server: answers the texts it holds for each app version by key.
using System.Collections.Generic;

namespace VELSARA.Server
{
	static class Translations
	{
		public static void Map (StubServer s)
		{
			var texts = new Dictionary<string, Dictionary<string, string>> {
				["12.0.0.0"] = new Dictionary<string, string> {
					["NewsSubscribmsg"] = "Thank you! You will get the VELSARA newsletter from now on.",
				},
			};
			s.Map ("GET", "/translation", (body, query) => {
				Dictionary<string, string> version;
				string label;
				if (!texts.TryGetValue (query ("version") ?? "", out version) || !version.TryGetValue (query ("key") ?? "", out label))
					throw new StubServer.Refused (404, "no text for " + query ("key") + " in version " + query ("version"));
				return new { label = label };
			});
		}
	}
}
