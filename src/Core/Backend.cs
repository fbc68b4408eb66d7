using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using VELSARA.Core.Communication;

namespace VELSARA.Core
{
	/// <summary>The client of the newsletter server.</summary>
	public class Backend
	{
		/// <summary>
		/// Registers the e-mail address or mobile number for the newsletter. The answer is the server's
		/// reply; null when the server refuses the address or cannot be reached.
		/// </summary>
		public async Task<string> RegNewsletter (string email)
		{
			try {
				var reply = await new CxHttpClient ().PostAsync<JObject> ("/newsletter", new { email = email });
				return (string)reply["message"];
			} catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException) {
				LoggerMgr.Warning ("Newsletter registration failed: " + e.Message);
			}
			return null;
		}
	}
}
