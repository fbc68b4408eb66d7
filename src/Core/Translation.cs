using System;
using System.Net.Http;
using System.Threading.Tasks;
using MobnathCore;
using VELSARA.Core.Communication;

namespace VELSARA.Core
{
	/// <summary>
	/// The app's texts: those shipped with the app (the strings resource that I18n reads) and those the
	/// translation server holds for an app version.
	/// </summary>
	public class Translation
	{
		/// <summary>The shipped text under the key; the key itself when there is none.</summary>
		public static string GetLabel (string key)
		{
			return I18n.Get (key, true);
		}

		/// <summary>
		/// Asks the translation server for the key's text for that app version. When the server cannot
		/// answer, the shipped text stands in for it.
		/// </summary>
		public async Task<TranslationResult> GetTranslation (string key, string version)
		{
			try {
				return await new CxHttpClient ().GetAsync<TranslationResult> ("/translation?key=" + Uri.EscapeDataString (key) + "&version=" + Uri.EscapeDataString (version));
			} catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException) {
				LoggerMgr.Warning ("Translation of " + key + " failed: " + e.Message);
			}
			return new TranslationResult { label = GetLabel (key) };
		}
	}

	/// <summary>The translation server's answer: the key's text.</summary>
	public class TranslationResult
	{
		public string label { get; set; }
	}
}
