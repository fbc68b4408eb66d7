/*
 * Tests the second tab's TORDAVAN113 screen and reads its results from the static StateManager and
 * PositionTracking.Shared. Open feeds a 0, 0 fix, launches the app, writes setting pairs to
 * NSUserDefaults and selects the tab; outlets are then read by reflection and buttons are tapped
 * on the main thread. Feed pushes fixes into CLLocationManager and by default waits until tracking
 * holds the new latitude. The scene-of-accident tests check both the JSON file under the local
 * data container and the ClosedPositioModel table in the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AVFoundation;
using CoreLocation;
using CoreTelephony;
using Foundation;
using Newtonsoft.Json;
using UIKit;
using UserNotifications;
using VELSARA.Core;
using VELSARA.Core.Storage;
using Xunit;

namespace VELSARA.Tests
{
	public class TORDAVAN113Tests
	{
		// Launches the app and selects the second tab, the TORDAVAN113 screen; settings are made first, as in the phone's Settings.
		static TORDAVAN113ViewController Open (params string[] settings)
		{
			// No wait here, as no launched app yet reports the position.
			Feed (0, 0, wait: false);
			var app = AppHost.Launch ();
			return AppHost.OnMain (() => {
				// Settings come as key, value pairs: index i is the key and i + 1 the value, so
				// Open("k", "v") calls SetString("v", "k").
				for (int i = 0; i < settings.Length; i += 2)
					NSUserDefaults.StandardUserDefaults.SetString (settings [i + 1], settings [i]);
				var tabs = (MyTabBarController)app.Window.RootViewController;
				tabs.SelectedIndex = 1;
				return (TORDAVAN113ViewController)((UINavigationController)tabs.SelectedViewController).TopViewController;
			});
		}

		static T Outlet<T> (TORDAVAN113ViewController vc, string name) =>
			(T)typeof (TORDAVAN113ViewController).GetProperty (name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue (vc);

		static void Post (string name) => AppHost.OnMain (() => NSNotificationCenter.DefaultCenter.PostNotificationName (name, null));

		static void Tap (TORDAVAN113ViewController vc, string button) =>
			AppHost.OnMain (() => Outlet<UIButton> (vc, button).SendActionForControlEvents (UIControlEvent.TouchUpInside));

		// Fixes are 5 m accurate unless told: one at the 1 m target that has not moved stops the updates.
		static void Feed (double latitude, double longitude, double accuracy = 5, bool wait = true)
		{
			// Altitude 0, horizontal and vertical accuracy both equal to accuracy, course and
			// speed 0, timestamped now.
			CLLocationManager.FeedLocation (new CLLocation (new CLLocationCoordinate2D (latitude, longitude), 0, accuracy, accuracy, 0, 0, (NSDate)DateTime.Now));
			if (wait)
				AppHost.WaitFor (() => PositionTracking.Shared.Location.Location?.Coordinate.Latitude == latitude);
		}

		/// <summary>
		/// Built from the configured data-container setting, so a container set through Open moves
		/// the file too.
		/// </summary>
		static string StoreFile => Path.Combine (global::Configuration.Configuration.GetSetting (ConfigurationSettings.SettingsKeyFilePathToLocalDataContainer), ProjectConstants.FilePathSceneOfAccidentPositionFile);

		/// <summary>
		/// Throws if the file does not exist; Json.NET gives null for an empty file.
		/// </summary>
		static List<ClosedPositioModel> Stored () => JsonConvert.DeserializeObject<List<ClosedPositioModel>> (File.ReadAllText (StoreFile));

		/// <summary>
		/// Opens a separate connection and closes it in finally, even when the count throws.
		/// </summary>
		static int DatabaseRows ()
		{
			var db = new Connection (DocumentStorage.DatabasePath);
			try {
				return db.Table<ClosedPositioModel> ().Count;
			} finally {
				db.Close ();
			}
		}

		[Fact]
		public void CallButtonsShowTheConfiguredNumbersAndCallTheTappedOne ()
		{
			var vc = Open ();
			AppHost.OnMain (() => {
				Assert.Equal ("Fire", Outlet<UILabel> (vc, "labCallLeftInfo").Text);
				Assert.Equal ("112", Outlet<UILabel> (vc, "labCallMiddleNumber").Text);
				Assert.Equal ("Ambulance", Outlet<UILabel> (vc, "labCallRightInfo").Text);
				Assert.False (Outlet<UIView> (vc, "viewCallArea").Hidden);
			});
			Tap (vc, "btnCallRight");
			Tap (vc, "btnCallLeft");
			// Right opens 113 and left opens 110, while the middle label shows 112.
			Assert.Equal (new[] { "tel:113", "tel:110" }, UIApplication.SharedApplication.OpenedUrls);

			// A device that cannot place calls hides the call area when the carrier is checked.
			UIApplication.SharedApplication.CanPlaceCalls = false;
			CTTelephonyNetworkInfo.FeedCarrier ("Telenor", "242", "01");
			AppHost.WaitFor (() => Outlet<UIView> (vc, "viewCallArea").Hidden);
		}

		[Fact]
		public void FlashlightFlashesTheTorchFor400Ms ()
		{
			var vc = Open ();
			var torch = AVCaptureDevice.DefaultDeviceWithMediaType (AVMediaType.Video);
			// The button image's Description, for example "UIImage Light_Active"; null while no
			// image is set.
			string Image () => Outlet<UIButton> (vc, "imgFlash").ImageForState (UIControlState.Normal)?.Description;
			string Setting () => global::Configuration.Configuration.GetSetting (ConfigurationSettings.SettingsKeyIsFlashlightActive);
			Tap (vc, "imgFlash");
			AppHost.OnMain (() => {
				Assert.Equal (AVCaptureTorchMode.On, torch.TorchMode);
				Assert.Equal ("UIImage Light_Active", Image ());
				Assert.Equal ("True", Setting ());
				Assert.True (StateManager.IsFlashOn);
			});
			// Up to 2000 ms for the torch to go off after the 400 ms flash; the image, the setting
			// and StateManager.IsFlashOn then go back as well.
			AppHost.WaitFor (() => torch.TorchMode == AVCaptureTorchMode.Off, 2000);
			AppHost.OnMain (() => Assert.Equal ("UIImage Light_Passiv", Image ()));
			Assert.Equal ("False", Setting ());
			Assert.False (StateManager.IsFlashOn);
		}

		// Opens the map with the navigation bar's map button; the returned action taps the map's button of that title.
		static Action<string> OpenMap (TORDAVAN113ViewController vc)
		{
			var map = AppHost.OnMain (() => {
				vc.NavigationItem.LeftBarButtonItem.Tap ();
				return (MapViewController)vc.NavigationController.TopViewController;
			});
			// The map shares the screen's StateManager.MapCamera object.
			Assert.Same (StateManager.MapCamera, map.MapCamera);
			// The returned action searches the map's direct subviews for a button with that title
			// each time it runs.
			return title => AppHost.OnMain (() => map.View.Subviews.OfType<UIButton> ().Single (b => b.Title (UIControlState.Normal) == title)
				.SendActionForControlEvents (UIControlEvent.TouchUpInside));
		}

		[Fact]
		public void SceneOfAccidentPositionsAreStoredLoadedAndDeleted ()
		{
			var vc = Open ();
			Feed (59.0, 10.0);
			var tap = OpenMap (vc);
			tap ("Scene of accident");
			Assert.Equal (LeftState.SceneOfAccident, StateManager.LeftSideState);
			tap ("Store location");
			// The row shows the fix as plain numbers: 59.0, 10.0 becomes "Stored location 59, 10".
			AppHost.OnMain (() => Assert.Equal ("Stored location 59, 10", Outlet<UITableView> (vc, "myTableView").VisibleCells.Last ().TextLabel.Text));
			// Each "Remove location" tap here is followed by one more entry in the file and one
			// more row in the table, and the marker is cleared.
			tap ("Remove location");
			Assert.Single (Stored ());
			Assert.Equal (1, DatabaseRows ());
			Assert.Null (StateManager.MapCamera.Marker);
			Feed (59.001, 10.0);
			tap ("Remove location");
			var stored = Stored ();
			Assert.Equal (2, stored.Count);
			// Timestamps are Unix seconds held as strings; each must lie within the last 60 s.
			var now = UnixTimeStampUtility.ConvertToTimestamp (DateTime.Now);
			Assert.All (stored, p => Assert.InRange (double.Parse (p.timestamp), now - 60, now));
			Assert.Equal (2, DatabaseRows ());

			// The scene button loads the stored list: the next position continues its session.
			File.WriteAllText (StoreFile, JsonConvert.SerializeObject (new[] { new ClosedPositioModel { sessionId = 7, userName = "ann" } }));
			tap ("Scene of accident");
			tap ("Remove location");
			Assert.Equal (new[] { 7, 7 }, Stored ().Select (p => p.sessionId));

			// Deleting removes the file and empties the table.
			tap ("Delete stored locations");
			Assert.False (File.Exists (StoreFile));
			Assert.Equal (0, DatabaseRows ());

			// With the scene state on, a move outside the marker's region moves the marker.
			Feed (59.002, 10.0);
			Feed (59.003, 10.0);
			AppHost.WaitFor (() => StateManager.MapCamera.Marker?.Latitude == 59.003);
			tap ("My position");
			Assert.Equal (LeftState.MyPosition, StateManager.LeftSideState);
		}

		[Fact]
		public void SceneOfAccidentStoreMakesAMissingFolderAndKeepsTheListOnAnEmptyFile ()
		{
			// A fresh temporary path whose folders do not exist yet, so the store has to create
			// them; Open also sets the user name written with each entry.
			var container = Path.Combine (Path.GetTempPath (), "velsara-test-" + Guid.NewGuid ().ToString ("N"), "container");
			var tap = OpenMap (Open (ConfigurationSettings.SettingsKeyFilePathToLocalDataContainer, container, ConfigurationSettings.SettingsKeyUsername, "bob"));
			Feed (58.0, 9.0);
			tap ("Scene of accident");
			tap ("Remove location");
			Assert.Equal ("bob", Assert.Single (Stored ()).userName);
			Assert.Equal (1, DatabaseRows ());

			// An empty file is read back as no list, yet the next store still leaves 2 entries in
			// the file.
			File.WriteAllText (StoreFile, "");
			tap ("Scene of accident");
			tap ("Remove location");
			Assert.Equal (2, Stored ().Count);
		}

		[Fact]
		public void RemindersAreScheduledWithNotificationsAcceptedAndAnEmergencyNumber ()
		{
			// Clears pending requests so the reminder found below comes from this launch.
			UNUserNotificationCenter.Current.RemoveAllPendingNotificationRequests ();
			Open (ConfigurationSettings.SettingsKeyNotificationAccepted, "True", ConfigurationSettings.SettingsKeyPhoneNumberEmergency, "113");
			UNNotificationRequest[] Pending () {
				UNNotificationRequest[] requests = null;
				UNUserNotificationCenter.Current.GetPendingNotificationRequests (r => requests = r);
				// Keeps only requests with the warning-call-centre identifier.
				return requests.Where (r => r.Identifier == ProjectConstants.NotificationLocalIdentifierWarningCallCenter).ToArray ();
			}
			AppHost.WaitFor (() => UIApplication.SharedApplication.ScheduledLocalNotifications.Length == 1);
			var request = Assert.Single (Pending ());
			var legacy = UIApplication.SharedApplication.ScheduledLocalNotifications [0];
			Assert.Equal ("Reminder: Remember to contact the 113 emergency centre", legacy.AlertTitle + ": " + legacy.AlertBody);

			// The next check replaces the pending reminder.
			Post ("UIApplicationDidBecomeActiveNotification");
			AppHost.WaitFor (() => UIApplication.SharedApplication.ScheduledLocalNotifications.Length == 2);
			Assert.NotSame (request, Assert.Single (Pending ()));
		}

		[Fact]
		public void TrackingGivesTheSiteBearingTheCarrierAndTheCallState ()
		{
			Open ();
			CTTelephonyNetworkInfo.FeedCarrier ("Telia", "242", "02");
			// (No heading is fed: a heading fed once stays with the phone, and the info screen's tests expect none.)
			Feed (58.5, 10.7522);
			// PoiHeading 0 here and 180 after the move to 60.5 fit the site at latitude 59.9139
			// checked below, which lies north of the first fix and south of the second.
			Assert.Equal (0, StateManager.PoiHeading, 6);
			// Not moved, with no valid altitude (vertical accuracy -1): the updates go on, so the next fix comes.
			CLLocationManager.FeedLocation (new CLLocation (new CLLocationCoordinate2D (58.5, 10.7522), 0, 5, -1, 0, 0, (NSDate)DateTime.Now));
			// A 100 m place around the next fix, so its address is found; the text joins street,
			// number, postal code and town with spaces.
			CLGeocoder.AddPlace (new CLCircularRegion (new CLLocationCoordinate2D (60.5, 10.7522), 100, "x"), "Storgata", "1", "2815", "Gjøvik");
			Feed (60.5, 10.7522);
			Assert.Equal (180, StateManager.PoiHeading, 6);
			AppHost.WaitFor (() => StateManager.NLCurrentAddress == "Storgata 1 2815 Gjøvik");
			Assert.Equal (59.9139, StateManager.MapCamera.Target.Latitude);
			Assert.Equal (new[] { "Telia", "242", "02" }, new[] { StateManager.CarrierName, StateManager.CarrierMCC, StateManager.CarrierMNC });

			// Runs a full collection first; the call states below reach StateManager only if its
			// handler survives it.
			GC.Collect ();
			GC.WaitForPendingFinalizers ();
			// Dialing and Connected count as being in a call; Disconnected does not.
			CTCallCenter.FeedCall (CTCall.StateDialing);
			Assert.True (StateManager.IsInCall);
			CTCallCenter.FeedCall (CTCall.StateDisconnected);
			Assert.False (StateManager.IsInCall);
			CTCallCenter.FeedCall (CTCall.StateConnected);
			Assert.True (StateManager.IsInCall);

			// Standing still (compared with the previous fix) at the accuracy target stops the updates.
			Feed (60.5, 10.7522, 0.5);
			// Fed without waiting: the 0.5 m fix at the same spot has stopped the updates, so the
			// latitude stays 60.5.
			Feed (61, 10, wait: false);
			AppHost.OnMain (() => Assert.Equal (60.5, PositionTracking.Shared.Location.Location.Coordinate.Latitude));
		}

		[Fact]
		public void WithNoCarrierYetTheLoadingHudShowsUntilTheCarrierComes ()
		{
			// With the carrier removed the HUD shows on opening; feeding a carrier after a
			// collection has to hide it.
			CTTelephonyNetworkInfo.RemoveCarrier ();
			var vc = Open ();
			bool Loading () => vc.View.Subviews.OfType<MBProgressHUD.MTMBProgressHUD> ().Any ();
			AppHost.WaitFor (Loading);
			GC.Collect ();
			GC.WaitForPendingFinalizers ();
			CTTelephonyNetworkInfo.FeedCarrier ("Telia", "242", "02");
			AppHost.WaitFor (() => !Loading ());
		}

		[Fact]
		public void BecomingActiveChecksTheSettingsAgain ()
		{
			var vc = Open ();
			AppHost.OnMain (() => Assert.False (Outlet<UIButton> (vc, "btnCallMiddle").Selected));
			// Setting the emergency number to 112 and posting did-become-active selects the middle
			// button without a relaunch.
			AppHost.OnMain (() => NSUserDefaults.StandardUserDefaults.SetString ("112", ConfigurationSettings.SettingsKeyPhoneNumberEmergency));
			Post ("UIApplicationDidBecomeActiveNotification");
			AppHost.OnMain (() => Assert.True (Outlet<UIButton> (vc, "btnCallMiddle").Selected));
		}
	}
}
