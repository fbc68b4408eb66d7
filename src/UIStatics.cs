using System;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using CoreGraphics;
using CoreLocation;
using Foundation;
using Newtonsoft.Json.Linq;
using UIKit;

namespace VELSARA
{
	/// <summary>
	/// The state that the screens and cells share: colours, the app delegate, the position and heading
	/// that the app delegate's tracking keeps, the newsletter state, the shared toolbar and the network.
	/// </summary>
	public static class UIStatics
	{
		public static UIColor Blue2Color { get { return UIColor.FromRGB (0, 84, 159); } }
		public static UIColor BlackColor { get { return UIColor.Black; } }

		public static AppDelegate myAppDelegate { get { return AppDelegate.current; } }

		// Kept by the app delegate's tracking: the current fix, the metres walked since the start,
		// the heading in radians, and 1 once a heading has come (0 before).
		public static CLLocation currentCLLocation { get; set; }
		public static double totalMeters { get; set; }
		public static double myHeading { get; set; }
		public static int compassArrow { get; set; }

		/// <summary>
		/// The app delegate's newsletterState under the name the info screen uses: 0 once the user
		/// declined the newsletter, otherwise the newsletter row is offered.
		/// </summary>
		public static int newsletterState {
			get { return myAppDelegate.newsletterState; }
			set { myAppDelegate.newsletterState = value; }
		}

		/// <summary>1 when the user allowed the app's notifications (asked at the start).</summary>
		public static int notificationsState { get; set; }

		/// <summary>The info videos from the server, null until the first video cell has downloaded them.</summary>
		public static JArray infoVideos { get; set; }

		public static readonly Reachability myReachability = new Reachability ();

		static MainToolBar toolBar;

		public static MainToolBar mainToolBar {
			get {
				if (toolBar == null) {
					toolBar = new MainToolBar ();
					myAppDelegate.Window.AddSubview (toolBar);
				}
				return toolBar;
			}
		}

		public static void ChangeToolbarItems (SceneInfoToolbarItems items)
		{
			if (items == SceneInfoToolbarItems.rightmost1) {
				// One item, the reception toggle, at the right end.
				mainToolBar.RightmostToolbarItem = new UIBarButtonItem (UIImage.FromFile ("VELSARA/signal25.png"), UIBarButtonItemStyle.Plain, null);
				mainToolBar.Items = new[] { new UIBarButtonItem (UIBarButtonSystemItem.FlexibleSpace), mainToolBar.RightmostToolbarItem };
			}
		}

		public static class Utils
		{
			// The same rules as the member screen's: "jan.novak@example.cz"; an optional "+" with
			// 1 to 9 digits, then 5 to 9 digits, spaces allowed between them.
			static readonly Regex emailRegex = new Regex (@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$");
			static readonly Regex mobileRegex = new Regex (@"^((\s*\+)[0-9]{1,9})?(\s*[0-9]){5,9}$");

			public static bool isValidEmail (string text)
			{
				return (text != null) && emailRegex.IsMatch (text);
			}

			public static bool isValidMobile (string text)
			{
				return (text != null) && mobileRegex.IsMatch (text);
			}
		}
	}

	/// <summary>The item sets of the shared toolbar.</summary>
	public enum SceneInfoToolbarItems
	{
		rightmost1
	}

	/// <summary>The app's shared toolbar, on the window; its items change with the scene.</summary>
	public class MainToolBar : UIToolbar
	{
		public MainToolBar () : base (CGRect.Empty)
		{
		}

		public UIBarButtonItem RightmostToolbarItem { get; set; }
	}

	public enum NetworkStatus
	{
		NotReachable,
		Reachable
	}

	/// <summary>
	/// Whether the app's server (the Info.plist setting "ServerURL") can be reached over the network.
	/// </summary>
	public class Reachability
	{
		public NetworkStatus CurrentReachabilityStatus ()
		{
			var server = new Uri ("" + NSBundle.MainBundle.InfoDictionary["ServerURL"]);
			using (var client = new TcpClient ()) {
				try {
					// A server that does not answer within a second counts as not reachable.
					return client.ConnectAsync (server.Host, server.Port).Wait (1000) ? NetworkStatus.Reachable : NetworkStatus.NotReachable;
				} catch (AggregateException e) {
					Console.WriteLine ("Server not reachable: " + e.InnerException.Message);
					return NetworkStatus.NotReachable;
				}
			}
		}
	}
}
