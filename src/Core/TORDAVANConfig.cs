using System;
using System.Collections.Generic;
using System.Globalization;
using Foundation;

namespace VELSARA.Core
{
	/// <summary>
	/// The app's texts and constants, the settings shipped in Info.plist, and the user's settings and flags, which are
	/// kept across launches in NSUserDefaults.
	/// </summary>
	public class TORDAVANConfig
	{
		public const string TXT_EMRGENCY_CALLS_BY_QUADATO_INFO = "Emergency calls by QuadaTo";
		public const string TXT_EMRGENCY_CALLS_BY_QUADATO_CHANGE = "Change";
		public const string TXT_EMRGENCY_CALLS_BY_QUADATO_CANCEL = "Cancel";
		public const string TXT_ADDRESSBOOK_PERMISSION = "VELSARA needs your contacts to store the emergency numbers";
		public const string TXT_COMMON_MSG_OK = "OK";
		public const string TXT_UNKNOWN = "Unknown";
		public const string TXT_WELCOME_TITLE = "Welcome to VELSARA";
		public const string TXT_WELCOME_MESSAGE = "Your position is sent along with your emergency call.";

		/// <summary>The call-mode texts of the main screen, by the status the position proxy gives.</summary>
		public static readonly Dictionary<QuadaToCallsStatus, string> TXT_QUADATO_CALLS = new Dictionary<QuadaToCallsStatus, string>
		{
			{ QuadaToCallsStatus.NotDecided, "Emergency calls go to the number shown" },
			{ QuadaToCallsStatus.CallsPolice113AndAmbulance, "Emergency calls go to the police (113) and ambulance" },
			{ QuadaToCallsStatus.CallsAlarmCentral, "Emergency calls go to the alarm central" },
		};

		public const int UNKNOWN_LOCATION_TEXT_ID = 1;

		public static readonly Dictionary<int, string> TEXTS_BY_ID = new Dictionary<int, string>
		{
			{ UNKNOWN_LOCATION_TEXT_ID, "Unknown location" },
		};

		public const string EMERGENCY_TYPE_110 = "110";
		public const string EMERGENCY_TYPE_112 = "112";
		public const string EMERGENCY_TYPE_113 = "113";

		/// <summary>The number called, and stored as the custom emergency number, until the user sets another.</summary>
		public const string CALL_NUMBER_IF_CUSTOM_NOT_CONFIGURED = "113";
		public const string TORDAVAN_PROXY_ALARM_CENTRAL_TEST_NODE_NUMBER = "208006969";

		public const int TORDAVAN_REQUEST_TIMEOUT_IN_SECONDS = 30;
		public const int TORDAVAN_REQUEST_RETRIES = 3;

		/// <summary>The missing positions in a row that the GPS may have before it counts as not working.</summary>
		public const int MISSING_CONSEQUTIVE_GPS_POSITION_ATTEMPTS_ACCEPTABLE = 20;
		/// <summary>The side of the map region, in metres, that the startup zoom shows.</summary>
		public const double MAP_ZOOM_WITH_OVERLAY_ON = 500;

		static readonly TORDAVANConfig instance = new TORDAVANConfig();

		public static TORDAVANConfig Instance
		{
			get { return instance; }
		}

		/// <summary>The Info.plist setting of that key, null when it is not there.</summary>
		public static string Setting(string key)
		{
			var value = NSBundle.MainBundle.InfoDictionary[key];
			return value == null ? null : value.ToString();
		}

		public static bool BoolSetting(string key)
		{
			var value = Setting(key);
			return value != null && (value.Equals("1") || value.Equals("true", StringComparison.OrdinalIgnoreCase));
		}

		public static int IntSetting(string key)
		{
			return int.Parse(Setting(key), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The latch of one emergency call at a time; it holds only while a call is set up, so it is not kept.
		/// </summary>
		public bool EmergencyCallInCommitted { get; set; }

		public string CustomEmergencyNumber
		{
			get { return Defaults.StringForKey("CustomEmergencyNumber") ?? CALL_NUMBER_IF_CUSTOM_NOT_CONFIGURED; }
			set { Defaults.SetString(value, "CustomEmergencyNumber"); }
		}

		/// <summary>The custom emergency number that the last change replaced.</summary>
		public string EarlierAssignedCustomEmergencyNumber
		{
			get { return Defaults.StringForKey("EarlierAssignedCustomEmergencyNumber"); }
			set { Defaults.SetString(value, "EarlierAssignedCustomEmergencyNumber"); }
		}

		public bool WelcomeMessageShown
		{
			get { return Defaults.BoolForKey("WelcomeMessageShown"); }
			set { Defaults.SetBool(value, "WelcomeMessageShown"); }
		}

		public bool HasUsedTheAppBefore
		{
			get { return Defaults.BoolForKey("HasUsedTheAppBefore"); }
			set { Defaults.SetBool(value, "HasUsedTheAppBefore"); }
		}

		/// <summary>The language of the phone's user interface (two letters).</summary>
		public string LanguagePreference
		{
			get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName; }
		}

		static NSUserDefaults Defaults
		{
			get { return NSUserDefaults.StandardUserDefaults; }
		}
	}
}
