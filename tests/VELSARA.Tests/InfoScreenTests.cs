/*
 * Drives the app's Info tab, tab 2, against a StubServer that is started for each test and stopped
 * in Dispose. Controls are found by reflection through non-public properties named like outlets,
 * and they are worked by sending control events on the main thread through AppHost. Positions and
 * headings are fed through CLLocationManager, and alerts are read from UIAlertView.Shown.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CoreLocation;
using Foundation;
using MBProgressHUD;
using UIKit;
using VELSARA.Server;
using Xunit;

namespace VELSARA.Tests
{
	public class InfoScreenTests : IDisposable
	{
		readonly StubServer server = StubServer.Start (0);

		public void Dispose () => server.Stop ();

		/// <summary>A launch is a new process: the app's shared state starts afresh.</summary>
		AppDelegate Launch (bool keepData = false)
		{
			// Each static, non-readonly, non-public field of these types is reset to its default,
			// either a zeroed value type or null; readonly fields are skipped.
			foreach (var type in new[] { typeof (UIStatics), typeof (googleDirection), typeof (LocationStoredStatus) })
				foreach (var field in type.GetFields (BindingFlags.Static | BindingFlags.NonPublic).Where (f => !f.IsInitOnly))
					field.SetValue (null, field.FieldType.IsValueType ? Activator.CreateInstance (field.FieldType) : null);
			return AppHost.Launch (keepData, server.Url);
		}

		/// <summary>Launches with a location stored in an earlier run (50.08, 14.42) and the newsletter declined, the phone at here.</summary>
		void LaunchStored (string pin, CLLocation here)
		{
			Launch ();
			AppHost.OnMain (() => {
				var stored = new NSMutableDictionary ();
				foreach (var (key, value) in new[] { ("lat", "50.08"), ("lng", "14.42"), ("lastTimestamp", "1700000000"), ("pin", pin) })
					stored.SetValueForKey (new NSString (value), new NSString (key));
				NSUserDefaults.StandardUserDefaults.SetValueForKey (stored, new NSString ("STORED_LOCATION"));
				NSUserDefaults.StandardUserDefaults.SetInt (0, "newsletterState");
			});
			// The Info tab opens before the first position has come in.
			CLLocationManager.FeedLocation (null);
			Launch (true);
			ShowInfo ();
			CLLocationManager.FeedLocation (here);
			AppHost.WaitFor (() => UIStatics.currentCLLocation == here);
		}

		static UITabBarController Tabs => (UITabBarController)AppDelegate.current.Window.RootViewController;

		/// <summary>Selects the Info tab and returns its screen once its rows are there.</summary>
		static InfoViewController ShowInfo ()
		{
			var info = AppHost.OnMain (() => {
				Tabs.SelectedIndex = 2;
				return (InfoViewController)((UINavigationController)Tabs.SelectedViewController).TopViewController;
			});
			AppHost.WaitFor (() => Table (info).VisibleCells.Length > 0);
			return info;
		}

		static UITableView Table (InfoViewController info) => Outlet<UITableView> (info, "myTableView");

		static T Cell<T> (InfoViewController info) => Table (info).VisibleCells.OfType<T> ().Single ();

		static T Outlet<T> (object owner, string name) =>
			(T)owner.GetType ().GetProperty (name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue (owner);

		static void Tap (object owner, string control, UIControlEvent e = UIControlEvent.TouchUpInside) =>
			AppHost.OnMain (() => Outlet<UIControl> (owner, control).SendActionForControlEvents (e));

		/// <summary>
		/// Calls the table source directly for a row in section 0, with no touch and no hop to the
		/// main thread, so every caller wraps it in OnMain.
		/// </summary>
		static void Select (InfoViewController info, int row) => Table (info).Source.RowSelected (Table (info), NSIndexPath.FromRowSection (row, 0));

		/// <summary>
		/// Setting Text from code does not send EditingChanged, so the event is sent by hand for
		/// the cell to react to the new text.
		/// </summary>
		static void Type (NewsletterTableCell cell, string text) => AppHost.OnMain (() => {
			Outlet<UITextField> (cell, "txtEmailOrMobile").Text = text;
			Outlet<UITextField> (cell, "txtEmailOrMobile").SendActionForControlEvents (UIControlEvent.EditingChanged);
		});

		static bool Alerted (string title) => UIAlertView.Shown.Any (a => a.Title == title);

		[Fact]
		public void WithAStoredLocationRowsAndTheTabCellSwitchToTheFirstTabAndTheToggleFlips ()
		{
			// The phone is 0.001 degrees, about 111 m, north of the stored 50.08, 14.42, and the
			// pin is 0.
			LaunchStored ("0", new CLLocation (50.081, 14.42));
			var info = ShowInfo ();
			AppHost.OnMain (() => {
				Assert.Equal (12, Table (info).VisibleCells.Length);
				// Rows 2 and 11 must each switch to the first tab; tab 2 is selected again before
				// each row so that the change can be seen.
				foreach (var row in new[] { 2, 11 }) {
					Tabs.SelectedIndex = 2;
					Select (info, row);
					Assert.Equal (0, (int)Tabs.SelectedIndex);
				}
				Tabs.SelectedIndex = 2;
			});
			Tap (Cell<TabTableCell> (info), "segSegmentedControl", UIControlEvent.ValueChanged);
			AppHost.OnMain (() => {
				Assert.Equal (0, (int)Tabs.SelectedIndex);
				Tabs.SelectedIndex = 2;
				var toggle = Outlet<UIButton> (info, "btnReceptionToggle");
				var before = Cell<VideoTableCell> (info);
				// Turning the toggle on must replace the video cell with a new instance and raise
				// the reload counter to 1; the toolbar's rightmost item turns the toggle off
				// again.
				toggle.SendActionForControlEvents (UIControlEvent.TouchUpInside);
				Assert.True (toggle.Selected);
				Assert.NotSame (before, Cell<VideoTableCell> (info));
				Assert.Equal (1, StuffStatics.reload);
				UIStatics.mainToolBar.RightmostToolbarItem.Tap ();
				Assert.False (toggle.Selected);
			});
		}

		[Fact]
		public async Task NewsletterSendsOnlyACompleteValidAddressAndNoThanksIsKept ()
		{
			Launch ();
			var info = ShowInfo ();
			var cell = AppHost.OnMain (() => Cell<NewsletterTableCell> (info));
			var send = Outlet<UIButton> (cell, "btnSend");
			// This address counts as incomplete, so Send stays disabled.
			Type (cell, "jan@novak");
			Assert.False (send.Enabled);
			foreach (var entry in new[] { "+420 777 123 456", "jan.novak@example.cz" }) {
				Type (cell, entry);
				Assert.True (send.Enabled);
				Tap (cell, "btnSend");
				AppHost.WaitFor (() => !AppDelegate.current.Window.Subviews.OfType<MTMBProgressHUD> ().Any ());
				// Posting the same entry straight to the server must answer Already registered,
				// which shows that the app's request reached it with this exact value; the phone
				// number goes under the email key too.
				var reply = await new HttpClient ().PostAsync (server.Url + "/newsletter", new StringContent ("{\"email\":\"" + entry + "\"}"));
				Assert.Contains ("Already registered", await reply.Content.ReadAsStringAsync ());
			}

			// No thanks must bring the table back to 12 rows and set newsletterState to 0, and the
			// choice must still hold after a relaunch that keeps data.
			Tap (cell, "btnNoThanks");
			AppHost.WaitFor (() => Table (info).VisibleCells.Length == 12 && UIStatics.newsletterState == 0);
			Launch (true);
			Assert.Equal (12, Table (ShowInfo ()).VisibleCells.Length);
		}

		[Fact]
		public void AnAddressTheServerRefusesAlertsAndWithoutNetworkNothingIsSent ()
		{
			Launch ();
			var info = ShowInfo ();
			var cell = AppHost.OnMain (() => Cell<NewsletterTableCell> (info));
			Type (cell, "jan@novak");
			Tap (cell, "btnSend");
			AppHost.WaitFor (() => Alerted ("Funkce není povolena"));
			AppHost.OnMain (() => UIAlertView.Shown.Clear ());
			// With the server gone, the second send must show neither a progress HUD nor an alert,
			// checked right after the tap.
			server.Stop ();
			Type (cell, "jan.novak@example.cz");
			Tap (cell, "btnSend");
			AppHost.OnMain (() => {
				Assert.Empty (AppDelegate.current.Window.Subviews.OfType<MTMBProgressHUD> ());
				Assert.Empty (UIAlertView.Shown);
			});
		}

		[Fact]
		public void RowTwoWithAPinOpensTheRemovalWhichFetchesTheRouteOncePerTapAndRemovesTheLocation ()
		{
			// The phone is 0.01 degrees, about 1.1 km, south of the stored point and 0.001 degrees
			// west of it, and a pin is set.
			LaunchStored ("1234", new CLLocation (50.07, 14.419));
			var info = ShowInfo ();
			var confirm = AppHost.OnMain (() => {
				// With a pin, row 2 keeps tab 2 and presents the removal screen, instead of
				// switching tabs as it does with pin 0.
				Select (info, 2);
				Assert.Equal (2, (int)Tabs.SelectedIndex);
				return Assert.IsType<ConfirmDeleteViewController> (info.PresentedViewController);
			});
			Tap (confirm, "btnReceptionToggle");
			AppHost.WaitFor (() => googleDirection.gotDirections == 1);
			Assert.Equal (2, googleDirection.numSteps);
			Assert.Equal ((50.07, 14.419, 50.08, 14.419), (googleDirection.depLat, googleDirection.depLng, googleDirection.lat, googleDirection.lng));
			Assert.Equal (0, googleDirection.checkpoint);

			// Appearing again adds no second handler: with the server gone, one tap gives one failure.
			AppHost.OnMain (() => confirm.ViewDidAppear (false));
			server.Stop ();
			Tap (confirm, "btnReceptionToggle");
			AppHost.WaitFor (() => Alerted ("Trasu nelze načíst"));
			// The pause gives any second handler time to raise its own alert before exactly one
			// alert is counted.
			Thread.Sleep (300);
			Assert.Equal (1, AppHost.OnMain (() => UIAlertView.Shown.Count));

			Tap (confirm, "btnRemoveStoredPosition");
			AppHost.OnMain (() => {
				Assert.Null (StuffFunctions.GetDictionary ("STORED_LOCATION"));
				Assert.Null (info.PresentedViewController);
			});
			// Once the location is gone, the table is back to 12 rows and selecting row 3 keeps
			// tab 2.
			AppHost.WaitFor (() => Table (info).VisibleCells.Length == 12);
			AppHost.OnMain (() => {
				Select (info, 3);
				Assert.Equal (2, (int)Tabs.SelectedIndex);
			});
		}

		[Fact]
		public void PositionsAndHeadingsUpdateTheSmallInfoAndDirectionCells ()
		{
			LaunchStored ("1", new CLLocation (50.07, 14.42));
			var info = ShowInfo ();
			double before = UIStatics.totalMeters;
			CLLocationManager.FeedLocation (new CLLocation (50.071, 14.42));
			var small = AppHost.OnMain (() => Cell<SmallInfoTableCell> (info));
			AppHost.WaitFor (() => Outlet<UILabel> (small, "labLabelFlash").Text == ((long)UIStatics.totalMeters).ToString ());
			// Moving 0.001 degrees of latitude is about 111 m, so the total must grow by 110 to
			// 112.
			Assert.InRange (UIStatics.totalMeters - before, 110, 112);
			var direction = AppHost.OnMain (() => Cell<DirectionInfoTableCell> (info));
			Func<string, bool> shown = name => !Outlet<UIImageView> (direction, name).Hidden;
			Assert.True (AppHost.OnMain (() => shown ("imgTemp") && !shown ("imgTemp2") && !shown ("imgCheck")));

			// A heading turns the small cell's icon and shows the compass; with a route, two arrows point the way.
			CLLocationManager.FeedHeading (90);
			CLLocationManager.FeedLocation (new CLLocation (50.072, 14.42));
			// Transform.yx is the sine of the rotation angle, so a value above 0.99 means a turn
			// of about a quarter, matching the 90 degree heading.
			AppHost.WaitFor (() => Outlet<UIImageView> (small, "imgImage").Transform.yx > 0.99);
			Assert.True (AppHost.OnMain (() => shown ("imgTemp2") && !shown ("imgTemp") && !shown ("imgCheck")));
			var confirm = AppHost.OnMain (() => { Select (info, 2); return info.PresentedViewController; });
			Tap (confirm, "btnReceptionToggle");
			AppHost.WaitFor (() => googleDirection.gotDirections == 1);
			CLLocationManager.FeedLocation (new CLLocation (50.0721, 14.42));
			AppHost.WaitFor (() => Outlet<UIImageView> (direction, "imgImage").Subviews.Length == 2);
			// The phone points east, just north of the departure: the line turns right to it, the arrow left to the next point.
			var arrows = AppHost.OnMain (() => Outlet<UIImageView> (direction, "imgImage").Subviews);
			// Rounded sines of 1 and -1 mean quarter turns in opposite directions.
			Assert.Equal ((1.0, -1.0), (Math.Round ((double)arrows[0].Transform.yx), Math.Round ((double)arrows[1].Transform.yx)));

			// Near the stored location the check shows.
			CLLocationManager.FeedLocation (new CLLocation (50.0801, 14.42));
			Tap (confirm, "btnReceptionToggle");
			AppHost.WaitFor (() => googleDirection.gotDirections == 1 && googleDirection.checkpoint == 1);
			// This fix is 0.00005 degrees, about 6 m, from the stored location.
			CLLocationManager.FeedLocation (new CLLocation (50.08005, 14.42));
			AppHost.WaitFor (() => shown ("imgCheck") && !shown ("imgTemp2"));
		}

		[Fact]
		public void TheFirstVideoCellDownloadsTheVideosAndTheNextUsesTheLoadedList ()
		{
			Launch ();
			var info = ShowInfo ();
			// The first video cell fills its title from the server's video list.
			AppHost.WaitFor (() => Outlet<UILabel> (Cell<VideoTableCell> (info), "labVideoTitle").Text == "Jak volat tísňovou linku");
			// With the server stopped, the new video cell made by the toggle must still show the
			// same title and image, so it takes them from the list already loaded.
			server.Stop ();
			Tap (info, "btnReceptionToggle");
			AppHost.OnMain (() => {
				var cell = Cell<VideoTableCell> (info);
				Assert.Equal ("Jak volat tísňovou linku", Outlet<UILabel> (cell, "labVideoTitle").Text);
				Assert.Equal ("UIImage VELSARA/videoCall.png", Outlet<UIImageView> (cell, "imgVideoImage").Image.ToString ());
			});
		}
	}
}
