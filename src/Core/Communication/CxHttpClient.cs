using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Foundation;
using Newtonsoft.Json;

namespace VELSARA.Core.Communication
{
	/// <summary>
	/// The app's HTTP client: JSON over HTTP to the server whose address is the Info.plist setting "ServerURL".
	/// A server that cannot be reached, or that answers with an error status, comes back as an exception.
	/// </summary>
	public class CxHttpClient
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds (10) };

		public string BaseUrl { get; private set; }

		public CxHttpClient () : this ("" + NSBundle.MainBundle.InfoDictionary["ServerURL"])
		{
		}

		public CxHttpClient (string baseUrl)
		{
			BaseUrl = baseUrl.TrimEnd ('/');
		}

		public async Task<T> GetAsync<T> (string path)
		{
			var response = await http.GetAsync (BaseUrl + path);
			return await Read<T> (response);
		}

		public async Task<T> PostAsync<T> (string path, object body)
		{
			var content = new StringContent (JsonConvert.SerializeObject (body), Encoding.UTF8, "application/json");
			var response = await http.PostAsync (BaseUrl + path, content);
			return await Read<T> (response);
		}

		static async Task<T> Read<T> (HttpResponseMessage response)
		{
			var text = await response.Content.ReadAsStringAsync ();
			if (!response.IsSuccessStatusCode)
				throw new HttpRequestException ((int)response.StatusCode + ": " + text);
			return JsonConvert.DeserializeObject<T> (text);
		}
	}
}
