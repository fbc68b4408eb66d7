using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using CoreLocation;
using Foundation;
using MBProgressHUD;
using Newtonsoft.Json.Linq;
using UIKit;
using VELSARA.Core.Communication;

namespace VELSARA
{
	public static class StuffFunctions
	{
		/// <summary>The dictionary kept under this name across launches, null when there is none.</summary>
		public static NSDictionary GetDictionary (string name)
		{
			return NSUserDefaults.StandardUserDefaults.DictionaryForKey (name);
		}

		public static DateTime UnixTimeStampToDateTime (double unixTimeStamp)
		{
			return DateTimeOffset.FromUnixTimeMilliseconds ((long)(unixTimeStamp * 1000)).LocalDateTime;
		}

		/// <summary>Shows a progress indicator with the image given over the app's window; the caller hides it.</summary>
		public static MTMBProgressHUD ShowIndicator (string imageName)
		{
			var window = UIStatics.myAppDelegate.Window;
			var hud = new MTMBProgressHUD (window) {
				Mode = MBProgressHUDMode.CustomView,
				CustomView = new UIImageView (UIImage.FromFile (imageName)),
				RemoveFromSuperViewOnHide = true
			};
			window.AddSubview (hud);
			hud.Show (true);
			return hud;
		}

		public static double ToDegrees (this double radians)
		{
			return radians * 180.0 / Math.PI;
		}

		/// <summary>The app's blue button: white title on the blue of the headers.</summary>
		public static void StripeBlue (this UIButton button)
		{
			button.BackgroundColor = UIStatics.Blue2Color;
			button.SetTitleColor (UIColor.White, UIControlState.Normal);
		}
	}

	public static class StuffStatics
	{
		/// <summary>Set to 1 when the reception toggle changed, for the screens that reload on it.</summary>
		public static int reload { get; set; }

		public static bool isEmpty (string text)
		{
			return string.IsNullOrEmpty (text);
		}

		/// <summary>
		/// Registers the address with the newsletter server: 1 when it is registered, 0 when the server
		/// refuses it or cannot be reached.
		/// </summary>
		public static int doPerformRegNewsletter (string email)
		{
			try {
				var reply = new CxHttpClient ().PostAsync<JObject> ("/newsletter", new { email = email }).GetAwaiter ().GetResult ();
				Console.WriteLine ("Newsletter: " + reply["message"]);
				return 1;
			} catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException) {
				Console.WriteLine ("Newsletter registration failed: " + e.Message);
				return 0;
			}
		}
	}

	/// <summary>A dictionary that the app keeps under its name across launches (in NSUserDefaults).</summary>
	public class StuffDictionary
	{
		readonly string name;
		readonly bool synchronize;

		/// <param name="synchronize">Whether a change is written to the store at once.</param>
		public StuffDictionary (string name, bool synchronize)
		{
			this.name = name;
			this.synchronize = synchronize;
		}

		/// <summary>Removes the dictionary: GetDictionary finds none afterwards.</summary>
		public void Reset ()
		{
			NSUserDefaults.StandardUserDefaults.RemoveObject (name);
			if (synchronize)
				NSUserDefaults.StandardUserDefaults.Synchronize ();
		}
	}

	/// <summary>The stored location (STORED_LOCATION) as a position, as the tracking and the directions use it.</summary>
	public static class LocationStoredStatus
	{
		/// <summary>Null when no location is stored.</summary>
		public static CLLocation storedCLLocation { get; private set; }

		/// <summary>Reads the stored location again, after it changed.</summary>
		public static void ReloadData ()
		{
			var dictionary = StuffFunctions.GetDictionary ("STORED_LOCATION");
			storedCLLocation = null;
			if (dictionary != null)
				storedCLLocation = new CLLocation (
					Convert.ToDouble (dictionary.ValueForKey (new NSString ("lat")).ToString ()),
					Convert.ToDouble (dictionary.ValueForKey (new NSString ("lng")).ToString ()));
			UIStatics.myAppDelegate.storedLocation = (storedCLLocation != null);
		}
	}
}
