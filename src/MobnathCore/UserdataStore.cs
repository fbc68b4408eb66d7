using Foundation;

namespace MobnathCore
{
	/// <summary>
	/// The app's flags by key, kept in the user defaults across launches.
	/// </summary>
	public static class UserdataStore
	{
		public static bool GetBool (string key)
		{
			return NSUserDefaults.StandardUserDefaults.BoolForKey (key);
		}

		public static void PutBool (string key, bool value)
		{
			NSUserDefaults.StandardUserDefaults.SetBool (value, key);
		}
	}
}
