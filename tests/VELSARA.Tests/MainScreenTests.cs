/*
 * Drives the first tab's main screen against a StubServer that is started per test and stopped in
 * Dispose. Each test launches the app through Launch, which passes the server URL and extra
 * key/value pairs and then stores the main controller found under the first tab. Started adds the
 * first-launch path: it answers the welcome alert and waits for the call buttons. Outlets are read
 * by reflection and fixes and places are fed to CoreLocation. The proxy's recorded calls and the
 * address book are then checked; the constructor empties the address book, so every test starts
 * with no contacts.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using AddressBook;
using CoreLocation;
using CoreTelephony;
using Foundation;
using MapKit;
using Newtonsoft.Json.Linq;
using UIKit;
using VELSARA.Core;
using VELSARA.Server;
using Xunit;

namespace VELSARA.Tests
{
	/// <summary>The main screen (first tab) with the position proxy's stand-in.</summary>
	public class MainScreenTests : IDisposable
	{
		/// <summary>
		/// Launch pair that turns on the NRDB layout; tests launched without it see the classic
		/// layout.
		/// </summary>
		static readonly (string, string) Nrdb = ("NRDBVersion", "true");
		/// <summary>
		/// The URL the tests expect to open instead of tel:113 when the proxy refuses the call or
		/// cannot be reached.
		/// </summary>
		const string AlarmCentral = "tel:70112112";
		/// <summary>
		/// Port 0 is passed to Start; server.Url carries the address actually used, for both the
		/// app and the tests' own HTTP calls.
		/// </summary>
		readonly StubServer server = StubServer.Start (0);
		MainViewController main;

		public MainScreenTests ()
		{
			// The out error is discarded; every person is removed so that Contacts sees only
			// entries the app adds during this test.
			var book = ABAddressBook.Create (out _);
			foreach (var person in book.GetPeople ())
				book.Remove (person);
		}

		public void Dispose () => server.Stop ();

		/// <summary>
		/// With keepData false the launch starts with no stored data and the welcome shows; with
		/// true the previous launch's data stays. The controller is found as tab bar, first tab's
		/// navigation controller, then its root.
		/// </summary>
		void Launch (bool keepData, params (string, string)[] info)
		{
			var app = AppHost.Launch (keepData, server.Url, info);
			main = AppHost.OnMain (() => (MainViewController)((UINavigationController)((UITabBarController)app.Window.RootViewController).ViewControllers [0]).ViewControllers [0]);
		}

		// A first launch: the welcome message is answered, and the proxy's answer shows the call buttons.
		void Started (params (string, string)[] info)
		{
			Launch (false, info);
			AppHost.OnMain (() => ((UIAlertController)main.PresentedViewController).Tap (0));
			AppHost.WaitFor (() => !Get<UIView> ("nrdbCallButtonsContainer").Hidden);
		}

		/// <summary>
		/// Tries a non-public instance property first and falls back to a field of that name; if
		/// neither exists, GetField returns null and the call throws. Lookup uses the owner's
		/// runtime type, which does not return private members declared only on a base class.
		/// </summary>
		static T Get<T> (object owner, string name)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
			var property = owner.GetType ().GetProperty (name, flags);
			return (T)(property != null ? property.GetValue (owner) : owner.GetType ().GetField (name, flags).GetValue (owner));
		}

		T Get<T> (string name) => Get<T> (main, name);

		string Title (string button) => Get<UIButton> (button).Title (UIControlState.Normal);

		/// <summary>
		/// Defaults to TouchUpInside; the info-over test sends TouchDown itself.
		/// </summary>
		void Tap (string button, UIControlEvent e = UIControlEvent.TouchUpInside) => AppHost.OnMain (() => Get<UIButton> (button).SendActionForControlEvents (e));

		static void Feed (double latitude, double longitude) => CLLocationManager.FeedLocation (new CLLocation (latitude, longitude));

		static bool Opened (string url) => UIApplication.SharedApplication.OpenedUrls.Contains (url);

		/// <summary>
		/// Blocks on .Result for the JSON list of calls recorded at /proxy/calls; each call fetches
		/// a fresh copy, so the tracking loop sees new data every round.
		/// </summary>
		JArray Calls () => JArray.Parse (new HttpClient ().GetStringAsync (server.Url + "/proxy/calls").Result);

		/// <summary>
		/// Returns the first phone value of every contact with that first name, in the order
		/// GetPeople returns them.
		/// </summary>
		static string[] Contacts (string name) =>
			ABAddressBook.Create (out _).GetPeople ().Where (p => p.FirstName == name).Select (p => p.GetPhones ().GetValues () [0]).ToArray ();

		/// <summary>
		/// The house number is always "1" and the street doubles as the region's identifier; the
		/// tests expect a fix inside the radius (in metres) to show as "street i postalCode town".
		/// </summary>
		static void AddPlace (double latitude, double longitude, double radius, string street, string postalCode, string town) =>
			CLGeocoder.AddPlace (new CLCircularRegion (new CLLocationCoordinate2D (latitude, longitude), radius, street), street, "1", postalCode, town);

		[Fact]
		public void TheWelcomeShowsOnceAndTheScreenStartsAfterIt ()
		{
			Launch (false);
			AppHost.OnMain (() => {
				var welcome = (UIAlertController)main.PresentedViewController;
				Assert.Equal (TORDAVANConfig.TXT_WELCOME_TITLE, welcome.Title);
				Assert.Equal ((nfloat)1, Get<UIImageView> ("imgLocationOn").Alpha);
				welcome.Tap (0);
				Assert.Equal ((nfloat)0, Get<UIImageView> ("imgLocationOn").Alpha);
			});
			// The first fix shows with five decimals: 55.1 is expected as "55.10000".
			Feed (55.1, 12.1);
			AppHost.WaitFor (() => Get<UILabel> ("labLocationNorth").Text == "55.10000");

			// Relaunch keeping data: the welcome is not presented again, and after a fix the image
			// is back at alpha 1.
			Launch (true);
			AppHost.OnMain (() => Assert.Null (main.PresentedViewController));
			Feed (55.2, 12.2);
			AppHost.WaitFor (() => Get<UILabel> ("labLocationEast").Text == "12.20000" && Get<UIImageView> ("imgLocationOn").Alpha == 1);
		}

		[Fact]
		public void AfterTheProxysAnswerTheClassicScreenShowsItsOverlaysAndTheAddressGlows ()
		{
			Started ();
			// Classic layout: the top overlay shows, the bottom one is opaque and the single call
			// button stays hidden. The address colour is compared as CGColor; the ?. gives null,
			// and so false, while no title colour is set.
			AppHost.WaitFor (() => !Get<UIView> ("viewOverMapTop").Hidden && Get<UIView> ("viewOverMapBottom").Alpha == 1 && Get<UIButton> ("btnCall").Hidden
				&& Colors.RedE1.CGColor.Equals (Get<UIButton> ("btnAddress").TitleColor (UIControlState.Normal)?.CGColor));
		}

		[Fact]
		public void TheNrdbScreenShowsTheCallModeAndFollowsTheCustomNumber ()
		{
			Started (Nrdb);
			// Before any decision the proxy reports NotDecided and btnInfoOver is disabled.
			AppHost.WaitFor (() => Get<UILabel> ("labNRDBInfo").Text == TORDAVANConfig.TXT_QUADATO_CALLS [QuadaToCallsStatus.NotDecided] && !Get<UIButton> ("btnInfoOver").Enabled);

			// The decide endpoint changes the status the StubServer reports; the relaunch then
			// shows the new mode, with the info-over button enabled and the map shown instead of
			// the top overlay.
			new HttpClient ().PostAsync (server.Url + "/proxy/callsstatus/decide", new StringContent ("{\"status\":\"CallsPolice113AndAmbulance\"}")).Wait ();
			Launch (true, Nrdb);
			AppHost.WaitFor (() => Get<UILabel> ("labNRDBInfo").Text == TORDAVANConfig.TXT_QUADATO_CALLS [QuadaToCallsStatus.CallsPolice113AndAmbulance]
				&& Get<UIButton> ("btnInfoOver").Enabled && Get<UIView> ("viewOverMapTop").Hidden && !Get<UIView> ("vieMapContainer").Hidden);
			// Changing the config's custom number is expected to update the label without a
			// relaunch.
			AppHost.OnMain (() => TORDAVANConfig.Instance.CustomEmergencyNumber = "22334455");
			AppHost.WaitFor (() => Get<UILabel> ("labUserDefinedNumber").Text == "22334455");
			// The poll sleeps off the main thread, so a tap never waits for it.
			Assert.All (Enumerable.Range (0, 25), _ => {
				// 25 rounds of 50 ms cover about 1.25 s; each round times an empty OnMain call,
				// and a round over 300 ms means the main thread was busy.
				System.Threading.Thread.Sleep (50);
				var watch = System.Diagnostics.Stopwatch.StartNew ();
				AppHost.OnMain (() => { });
				Assert.InRange (watch.ElapsedMilliseconds, 0, 300);
			});
		}

		[Fact]
		public void ClassicButtonsCallTheirNumberAndASecondTapWhileACallIsSetUpIsIgnored ()
		{
			Started ();
			AppHost.OnMain (() => {
				// Two taps in one main-thread block, so the second lands while the first call is
				// still being set up; only one tel:112 may open.
				Get<UIButton> ("btn112Call").SendActionForControlEvents (UIControlEvent.TouchUpInside);
				Get<UIButton> ("btn112Call").SendActionForControlEvents (UIControlEvent.TouchUpInside);
			});
			Tap ("btn110Call");
			Tap ("btn113Call");
			// OpenedUrls lists the URLs opened since launch in order, so this exact array also
			// rules out a second tel:112.
			AppHost.OnMain (() => Assert.Equal (new[] { "tel:112", "tel:110", "tel:113" }, UIApplication.SharedApplication.OpenedUrls));
		}

		[Fact]
		public void AnNrdbCallSendsThePositionToTheProxyBeforeCalling ()
		{
			Started (Nrdb);
			Feed (55.6761, 12.5683);
			Tap ("btn113Call");
			AppHost.WaitFor (() => Opened ("tel:113"));
			// Single: exactly one call reached the proxy, carrying the number without "tel:" and
			// the fed latitude.
			var call = (JObject)Calls ().Single ();
			Assert.Equal ("113", (string)call ["emergencyNumber"]);
			Assert.Equal (55.6761, (double)call ["latitude"]);
			// The call also stores the alarm central's number under the emergency contact name.
			Assert.Equal (new[] { "70112112" }, Contacts (PersonController.EMERGENCY_CONTACT_NAME));
		}

		[Theory]
		[InlineData (true)]
		[InlineData (false)]
		public void WhenTheProxyRefusesOrCannotBeReachedTheAlarmCentralIsCalled (bool refuse)
		{
			Started (Nrdb);
			Feed (55.3, 12.3);
			// With refuse true, a different PIN is written into the main bundle's info dictionary
			// so the proxy refuses; with false, the server is stopped so the request fails. In
			// both cases tel:113 must not open.
			if (refuse)
				AppHost.OnMain (() => NSBundle.MainBundle.InfoDictionary.SetValueForKey (new NSString ("0000"), new NSString ("TORDAVANProxyPIN")));
			else
				server.Stop ();
			Tap ("btn113Call");
			AppHost.WaitFor (() => Opened (AlarmCentral));
			AppHost.OnMain (() => Assert.False (Opened ("tel:113")));
		}

		[Fact]
		public void PositionsShowAndTheirAddressIsLookedUpAgainOnlyAfterAMove ()
		{
			// 200 m around Clemens Bro; 10.0, 10.0 lies outside every added place, so no address
			// is found and the button is disabled.
			AddPlace (56.1572, 10.2107, 200, "Clemens Bro", "8000", "Aarhus C");
			Started ();
			Feed (10.0, 10.0);
			AppHost.WaitFor (() => Title ("btnAddress") == "Unknown location" && !Get<UIButton> ("btnAddress").Enabled);
			Feed (56.1572, 10.2107);
			AppHost.WaitFor (() => Get<UILabel> ("labLocationNorth").Text == "56.15720" && Title ("btnAddress") == "Clemens Bro i 8000 Aarhus C" && Get<UIButton> ("btnAddress").Enabled);

			// The 5 m place is 0.0001° (about 11 m) north of the first fix. The address stays the
			// same after this small move, so no new lookup is made.
			AddPlace (56.1573, 10.2107, 5, "Aaboulevarden", "8000", "Aarhus C");
			Feed (56.1573, 10.2107);
			AppHost.WaitFor (() => Get<UILabel> ("labLocationNorth").Text == "56.15730");
			AppHost.OnMain (() => Assert.Equal ("Clemens Bro i 8000 Aarhus C", Title ("btnAddress")));
			// 56.16 is 0.0028° (about 310 m) north of the first fix, outside its 200 m region;
			// this move must bring a new lookup.
			AddPlace (56.16, 10.2107, 50, "Mejlgade", "8000", "Aarhus C");
			Feed (56.16, 10.2107);
			AppHost.WaitFor (() => Title ("btnAddress") == "Mejlgade i 8000 Aarhus C");
		}

		[Fact]
		public void TheDisconnectAfterAnEmergencyCallTracksInEmergencyMode ()
		{
			// The extra pair sets the emergency tracking interval to 1 s, which the disconnect
			// below is expected to apply to NetComm.
			Started (Nrdb, ("TrackingSendIntervalSecEmergencyCall", "1"));
			Feed (55.4, 12.4);
			Tap ("btn113Call");
			AppHost.WaitFor (() => Opened ("tel:113"));
			AppHost.OnMain (() => {
				// Runs a full collection first; the assertions below hold only if the call-state
				// handler survives it.
				GC.Collect ();
				GC.WaitForPendingFinalizers ();
				CTCallCenter.FeedCall (CTCall.StateDisconnected);
				Assert.Equal (1, AppDelegate.NetComm.TrackingSendIntervalSec);
				Assert.Equal (PositionType.Emergency, Get<int> ("positionType"));
			});
			Feed (55.41, 12.4);
			// Polls the proxy for up to 3 s until the first call carries the new latitude and a
			// tracked count above zero; the assert fails once the deadline passes.
			var until = DateTime.UtcNow.AddSeconds (3);
			while (!((double)Calls () [0] ["latitude"] == 55.41 && (int)Calls () [0] ["tracked"] > 0)) {
				Assert.True (DateTime.UtcNow < until, "No tracked position came");
				System.Threading.Thread.Sleep (50);
			}
		}

		[Fact]
		public void TheInfoOverAlertLeadsToTheSettingsWhoseNumberTheNextCallStores ()
		{
			Started (Nrdb);
			AppHost.OnMain (() => {
				// TouchDown alone turns the custom-number label red; TouchUpInside then presents
				// the info alert, whose first action pushes the settings screen.
				Get<UIButton> ("btnInfoOver").SendActionForControlEvents (UIControlEvent.TouchDown);
				Assert.Equal (Colors.RedE1.CGColor, Get<UILabel> ("labUserDefinedNumber").TextColor.CGColor);
				Get<UIButton> ("btnInfoOver").SendActionForControlEvents (UIControlEvent.TouchUpInside);
				var alert = (UIAlertController)main.PresentedViewController;
				Assert.Equal (TORDAVANConfig.TXT_EMRGENCY_CALLS_BY_QUADATO_INFO, alert.Title);
				alert.Tap (0);
				var settings = (TORDAVANSettingsWithNRDBViewController)main.NavigationController.TopViewController;
				Assert.Equal ("113", Get<UITextField> (settings, "txtCustomEmergencyNumber").Text);
				Get<UITextField> (settings, "txtCustomEmergencyNumber").Text = "22334455";
				// The settings view has exactly one direct UIButton; tapping it saves and pops
				// back to main, keeping the previous number 113 as
				// EarlierAssignedCustomEmergencyNumber.
				settings.View.Subviews.OfType<UIButton> ().Single ().SendActionForControlEvents (UIControlEvent.TouchUpInside);
				Assert.Same (main, main.NavigationController.TopViewController);
				Assert.Equal ("113", TORDAVANConfig.Instance.EarlierAssignedCustomEmergencyNumber);
			});
			Feed (55.5, 12.5);
			Tap ("btn113Call");
			AppHost.WaitFor (() => Opened ("tel:113"));
			// The next NRDB call adds the new number to the emergency contact, after the alarm
			// central's.
			Assert.Equal (new[] { "70112112", "22334455" }, Contacts (PersonController.EMERGENCY_CONTACT_NAME));
		}

		[Fact]
		public void TheButtonsOpenTheNrdbPageTheHintsTheSettingsAndTheRegisterScreen ()
		{
			Started (Nrdb);
			AppHost.OnMain (() => {
				var navigation = main.NavigationController;
				// Each button pushes onto the same navigation controller and hands main to the
				// pushed screen; the hints' only button pops itself, and the settings screen is
				// popped here before the register button is tapped.
				Get<UIButton> ("btnNRDBInfo").SendActionForControlEvents (UIControlEvent.TouchUpInside);
				Assert.True (Opened ("https://velsara.example/nrdb"));
				Get<UIButton> ("btnInfo").SendActionForControlEvents (UIControlEvent.TouchUpInside);
				var hints = Assert.IsType<WalkTroughViewController> (navigation.TopViewController);
				Assert.Same (main, hints.HomeViewController);
				hints.View.Subviews.OfType<UIButton> ().Single ().SendActionForControlEvents (UIControlEvent.TouchUpInside);
				Get<UIButton> ("btnSettings").SendActionForControlEvents (UIControlEvent.TouchUpInside);
				Assert.Same (main, Assert.IsType<TORDAVANSettingsWithNRDBViewController> (navigation.TopViewController).TopVC);
				navigation.PopViewController (false);
				Get<UIButton> ("btnRegisterMobile").SendActionForControlEvents (UIControlEvent.TouchUpInside);
				Assert.Same (main, Assert.IsType<RegisterMobileController> (navigation.TopViewController).TopVC);
			});
		}

		[Fact]
		public void BackgroundAndForegroundRestartTheGpsAndTheAddressAndActivationConnectsTheAddressBook ()
		{
			// 500 m around 20.001, 20.0; the fix 20.0, 20.0 lies 0.001° (about 111 m) south of it,
			// so it is inside.
			AddPlace (20.001, 20.0, 500, "Main Street", "1000", "Town");
			Started ();
			// No map view after the first launch; the relaunch with kept data is expected to add
			// one and to store the test-node contact.
			AppHost.OnMain (() => Assert.DoesNotContain (main.View.Subviews, v => v is MKMapView));
			Launch (true);
			AppHost.WaitFor (() => main.View.Subviews.Any (v => v is MKMapView));
			Assert.Equal (new[] { TORDAVANConfig.TORDAVAN_PROXY_ALARM_CENTRAL_TEST_NODE_NUMBER }, Contacts (PersonController.TEST_NODE_CONTACT_NAME));
			Feed (20.0, 20.0);
			AppHost.WaitFor (() => Title ("btnAddress") == "Main Street i 1000 Town");

			// Centred on the current fix with 50 m radius; only a fresh lookup after returning to
			// the foreground can show this street.
			AddPlace (20.0, 20.0, 50, "Side Street", "1000", "Town");
			AppHost.OnMain (() => {
				// Set to 1, so that reading 0.0 after EnterBackground shows that backgrounding
				// reset it; locationManager is also expected to be released.
				NetworkComm.TORDAVANProxyRequestTimeLimit = 1;
				UIApplication.SharedApplication.EnterBackground ();
				Assert.Equal (0.0, NetworkComm.TORDAVANProxyRequestTimeLimit);
				Assert.Null (Get<CLLocationManager> ("locationManager"));
				UIApplication.SharedApplication.EnterForeground ();
				// A second return is handled once too: the observers are not added again.
				var output = new System.IO.StringWriter ();
				var stdout = Console.Out;
				// Captures the console for one more background/foreground cycle; splitting on the
				// message gives 2 parts when it was written exactly once.
				Console.SetOut (output);
				UIApplication.SharedApplication.EnterBackground ();
				UIApplication.SharedApplication.EnterForeground ();
				Console.SetOut (stdout);
				Assert.Equal (2, output.ToString ().Split ("Entered Foreground occurred").Length);
			});
			AppHost.WaitFor (() => Title ("btnAddress") == "Side Street i 1000 Town");

			// A third launch keeping data leaves no test-node contact.
			Launch (true);
			AppHost.WaitFor (() => main.View.Subviews.Any (v => v is MKMapView));
			Assert.Empty (Contacts (PersonController.TEST_NODE_CONTACT_NAME));
		}
	}
}
