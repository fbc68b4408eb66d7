using System;
using System.Collections.Generic;
using System.IO;
using CoreLocation;
using Foundation;
using Newtonsoft.Json;

namespace Configuration
{
	/// <summary>
	/// The app's settings by key. The defaults ship with the app as the plain resource
	/// Configuration/Configuration.json beside the program (call buttons, site, call centre, language, texts);
	/// what is set, here or in the phone's Settings, is kept across launches in NSUserDefaults.
	/// </summary>
	public static class Configuration
	{
		static readonly Resource resource = JsonConvert.DeserializeObject<Resource>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Configuration", "Configuration.json")));

		/// <summary>
		/// The call buttons, in ButtonArrangementSate order: left, middle, right.
		/// </summary>
		public static IEnumerable<CallNode> RootNodes
		{
			get { return resource.RootNodes; }
		}

		/// <summary>
		/// The texts by control name and language.
		/// </summary>
		public static Dictionary<string, Dictionary<string, string>> Translations
		{
			get { return resource.Translations; }
		}

		public static string GetSetting(string key)
		{
			var value = NSUserDefaults.StandardUserDefaults.StringForKey(key);
			if (value != null)
				return value;
			resource.Settings.TryGetValue(key, out value);
			// The data container is the app's own data folder unless one is configured.
			if (String.IsNullOrEmpty(value) && key == VELSARA.Core.ConfigurationSettings.SettingsKeyFilePathToLocalDataContainer)
				value = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			return value;
		}

		public static void GetSetting(string key, Action<string, bool> callback)
		{
			var value = GetSetting(key);
			callback(value, value != null);
		}

		public static void SetSetting(string key, string value)
		{
			NSUserDefaults.StandardUserDefaults.SetString(value, key);
		}

		/// <summary>
		/// Reads the settings again, with what the phone's Settings changed meanwhile.
		/// </summary>
		public static void Refresh()
		{
			NSUserDefaults.StandardUserDefaults.Synchronize();
		}

		/// <summary>
		/// The site whose bearing the screen shows.
		/// </summary>
		public static CLLocation GetSiteData()
		{
			return new CLLocation(resource.Site.Latitude, resource.Site.Longitude);
		}

		class Resource
		{
			public Dictionary<string, string> Settings { get; set; }
			public List<CallNode> RootNodes { get; set; }
			public CLLocationCoordinate2D Site { get; set; }
			public Dictionary<string, Dictionary<string, string>> Translations { get; set; }
		}
	}

	/// <summary>
	/// A call button: the name shown and the number it calls.
	/// </summary>
	public class CallNode
	{
		public string Name { get; set; }
		public string Number { get; set; }
	}
}
