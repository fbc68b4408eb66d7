using System.Collections.Generic;

namespace VELSARA.Core
{
	public static class Setup
	{
		/// <summary>
		/// The texts by control name and language, as the app's configuration ships them.
		/// </summary>
		public static Dictionary<string, Dictionary<string, string>> translations
		{
			get { return global::Configuration.Configuration.Translations; }
		}
	}

	public static class StringExtensions
	{
		/// <summary>
		/// The text in the configured language, or the string itself when there is none.
		/// </summary>
		public static string TranslatedString(this string s)
		{
			string text = null;
			if (Setup.translations.TryGetValue(s, out var texts))
				texts.TryGetValue(global::Configuration.Configuration.GetSetting(ConfigurationSettings.SettingsKeyLanguage), out text);
			return text ?? s;
		}
	}
}
