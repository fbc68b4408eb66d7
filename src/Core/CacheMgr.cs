using Foundation;

namespace VELSARA.Core
{
	/// <summary>The flags and values the app keeps across launches (in NSUserDefaults).</summary>
	public static class CacheMgr
	{
		/// <summary>The developer screen's simulated reception.</summary>
		public static bool DebugReceptionOn
		{
			get { return Defaults.BoolForKey ("DebugReceptionOn"); }
			set { Defaults.SetBool (value, "DebugReceptionOn"); }
		}

		/// <summary>Whether the member introduction may be offered without a login; true until the user declines it.</summary>
		public static bool AllowIntroductionWhenNoLogin
		{
			get { return Defaults.ValueForKey (new NSString ("AllowIntroductionWhenNoLogin")) == null || Defaults.BoolForKey ("AllowIntroductionWhenNoLogin"); }
			set { Defaults.SetBool (value, "AllowIntroductionWhenNoLogin"); }
		}

		/// <summary>The e-mail address or mobile number registered for the newsletter.</summary>
		public static string EmailSubscription
		{
			get { return Defaults.StringForKey ("EmailSubscription"); }
			set { Defaults.SetString (value, "EmailSubscription"); }
		}

		/// <summary>How the screen that opened the member screen wants it shown.</summary>
		public static PointDetails SnapshotInitiatorPointDetails
		{
			get
			{
				var dismiss = Defaults.ValueForKey (new NSString ("SnapshotInitiatorShowDismissNow"));
				return new PointDetails {
					Caller = Defaults.StringForKey ("SnapshotInitiatorCaller"),
					ShowDismissNow = dismiss == null ? (bool?)null : Defaults.BoolForKey ("SnapshotInitiatorShowDismissNow")
				};
			}
		}

		static NSUserDefaults Defaults
		{
			get { return NSUserDefaults.StandardUserDefaults; }
		}
	}

	/// <summary>
	/// The screen that opened the member screen (Caller; none when the user opened it) and its wish for the
	/// "ask me later" button (ShowDismissNow: true hides it; none when it has none).
	/// </summary>
	public class PointDetails
	{
		public string Caller { get; set; }
		public bool? ShowDismissNow { get; set; }
	}
}
