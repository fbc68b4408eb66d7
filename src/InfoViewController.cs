/*
 * Drives the info screen: a table whose rows come from a fixed list of prototype cells, plus a
 * reception toggle in the header and the toolbar. InfoTableViewSource keeps the newsletter state
 * it was built with. That state decides whether the last row exists and whether row taps switch
 * tabs, so each state change builds a new source and reloads. Notifications from cells and other
 * screens reach the controller through block observers that are registered on each appearance. The
 * newsletter state lives in UIStatics and is persisted in user defaults.
 */
using System;
using System.CodeDom.Compiler;
using System.Threading.Tasks;
using UIKit;
using CoreAnimation;
using Foundation;
using CoreGraphics;
using CoreLocation;
using MapKit;
using MessageUI;
using UserNotifications;

namespace VELSARA
{
	[Register ("InfoViewController")]
	public partial class InfoViewController : UIViewController
	{
		//
		// TABLE SOURCE
		//

		public class InfoTableViewSource : UITableViewSource {
			//
			// PRIVATE FIELDS
			//

			InfoViewController myController;
			/// <summary>
			/// Fixed at construction. The controller replaces the whole source instead of changing
			/// this value.
			/// </summary>
			int newsletterState;

			//
			// PUBLIC CONSTRUCTORS
			//

			public InfoTableViewSource (InfoViewController controller, int inputNewsletterState) 
			{
				myController = controller;
				newsletterState = inputNewsletterState;
			}
			
			//
			// PUBLIC METHODS
			//

			public override void RowSelected (UITableView tableView, NSIndexPath indexPath)
			{
				// Cannot select if not location in STORED_LOCATION
				NSDictionary dictionary = StuffFunctions.GetDictionary ("STORED_LOCATION");
				// Row 2 with a stored pin above 0 goes to the pin change scene and returns before
				// deselecting. A missing pin converts from null to 0 and falls through.
				if (indexPath.Row == 2) {
					// Anything but PIN
					if ((dictionary != null) && (Convert.ToInt32 (dictionary.ValueForKey (new NSString ("pin"))?.ToString ()) > 0)) {
						myController.PerformSegue ("SceneInfoChangePin", this);
						return;
					}
				}
				// Go..
				if (newsletterState == 0) {
					// Only with newsletter state 0 do rows 2 to 11 jump to the first tab, and only
					// when a stored location exists. For example, row 5 with a location selects
					// tab 0, while row 0, row 1 or the newsletter row does nothing.
					switch ((int) indexPath.Row) {
						case 2:
						case 3:
						case 4:
						case 5:
						case 6:
						case 7:
						case 8:
						case 9:
						case 10:
						case 11:
							if (dictionary == null)
								break;
							(UIStatics.myAppDelegate.Window.RootViewController as MyTabBarController).SelectedIndex = 0;
							break;
					}
				}
				tableView.DeselectRow (indexPath, true);
			}

			// The storyboard's prototype cells in the order RowSelected expects: two top rows, rows 2 to
			// 11, then the newsletter row while the newsletter state is not 0.
			static readonly string[] cellIdentifiers = {
				"TopInfoTableCell", "TabTableCell", "SmallTextTableCell", "DirectionInfoTableCell",
				"SmallInfoTableCell", "TopInfoDoubleTableCell", "TopInfoSpinnerTableCell", "SmallInfoButtonTableCell",
				"ReadInfoTableCell", "ButtonTableCell", "VideoTableCell", "VideoInfoTableCell", "NewsletterTableCell"
			};

			public override nint RowsInSection (UITableView tableview, nint section)
			{
				// There are 13 identifiers. State 0 gives 12 rows and drops the newsletter row,
				// which sits last; any other state gives all 13.
				return (newsletterState == 0) ? cellIdentifiers.Length - 1 : cellIdentifiers.Length;
			}

			public override UITableViewCell GetCell (UITableView tableView, NSIndexPath indexPath)
			{
				// The row number indexes the identifier list directly, so the list order must
				// match RowSelected and RowsInSection.
				var cell = tableView.DequeueReusableCell (cellIdentifiers[indexPath.Row]);
				// Type patterns route each cell to its own Setup. A null or unlisted cell matches
				// no case and is returned as it is.
				switch (cell) {
					case TopInfoTableCell c: c.Setup (newsletterState); break;
					case TabTableCell c: c.Setup (newsletterState); break;
					// SmallTextTableCell needs a position before it is set up (its own comment says so).
					case SmallTextTableCell c: if (UIStatics.currentCLLocation != null) c.Setup (newsletterState); break;
					case DirectionInfoTableCell c: c.Setup (newsletterState); break;
					case SmallInfoTableCell c: c.Setup (newsletterState); break;
					case TopInfoDoubleTableCell c: c.Setup (newsletterState); break;
					case TopInfoSpinnerTableCell c: c.Setup (newsletterState); break;
					case SmallInfoButtonTableCell c: c.Setup (newsletterState); break;
					case ReadInfoTableCell c: c.Setup (newsletterState); break;
					case ButtonTableCell c: c.Setup (newsletterState); break;
					case VideoTableCell c: c.Setup (); break;
					case VideoInfoTableCell c: c.Setup (); break;
					case NewsletterTableCell c: c.Setup (); break;
				}
				return cell;
			}
		}

		//
		// PRIVATE METHODS
		//
		
		// The observers are blocks: they are removed by the tokens AddObserver returns.
		NSObject noThankyouObserver, locationStoredObserver, newsletterSendObserver;

		/// <summary>
		/// Old tokens are removed before new ones are added, so repeated appearances never stack
		/// handlers.
		/// </summary>
		void SetupObservers() {
			if (noThankyouObserver != null)
				NSNotificationCenter.DefaultCenter.RemoveObserver (noThankyouObserver, new NSString("NewsletterNoThankyouHasClicked"), null);
			if (locationStoredObserver != null)
				NSNotificationCenter.DefaultCenter.RemoveObserver (locationStoredObserver, new NSString("LocationStoredHasChanged"), null);
			if (newsletterSendObserver != null)
				NSNotificationCenter.DefaultCenter.RemoveObserver (newsletterSendObserver, new NSString("NewsletterSendHasClicked"), null);
			noThankyouObserver = NSNotificationCenter.DefaultCenter.AddObserver (
				(NSString)"NewsletterNoThankyouHasClicked", 
				new Action<NSNotification>(HandleNewsletterNoThankyouOccured)
			);
			locationStoredObserver = NSNotificationCenter.DefaultCenter.AddObserver (
				(NSString)"LocationStoredHasChanged", 
				new Action<NSNotification>(HandleLocationStoredChangeOccured)
			);
			newsletterSendObserver = NSNotificationCenter.DefaultCenter.AddObserver (
				(NSString)"NewsletterSendHasClicked", 
				new Action<NSNotification>(HandleNewsletterSendOccured)
			);
		}

		void SetupTable() {
			// The source captures the current state, so LoadNewsletterStatus has to run first, as
			// ViewDidLoad orders it.
			myTableView.Source = new InfoTableViewSource(this, UIStatics.newsletterState);
			myTableView.RowHeight = UITableView.AutomaticDimension;
			// Rows size themselves from their constraints, and 65 points is only the estimate used
			// before layout.
			myTableView.EstimatedRowHeight = 65f;
		}

		void SetupHeader() {
			// The toggle's Selected flag chooses between the coloured image (selected) and the
			// plain one (normal).
			btnReceptionToggle.SetImage(UIImage.FromFile("VELSARA/signalColored25.png"), UIControlState.Selected);
			btnReceptionToggle.SetImage(UIImage.FromFile("VELSARA/signal25.png"), UIControlState.Normal);
		}

		void SetupToolbarItems() {
			UIStatics.ChangeToolbarItems (SceneInfoToolbarItems.rightmost1);
			// Added once from ViewDidLoad. The toolbar item acts like the header toggle and passes
			// a null sender.
			UIStatics.mainToolBar.RightmostToolbarItem.Clicked += (object s, EventArgs e) => { OnReceptionToggleClicked(null); };
		}
		
		[Action("OnReceptionToggleClicked:")]
		void OnReceptionToggleClicked(NSObject sender) {
			// Each step acts only on views that are visible. The reload flag is set whatever their
			// state.
			if (btnReceptionToggle.Hidden == false)
				btnReceptionToggle.Selected = !btnReceptionToggle.Selected;
		
			if (myTableView.Hidden == false)
				myTableView.ReloadData();
			
			StuffStatics.reload = 1;
		}

		public void HandleNewsletterNoThankyouOccured(NSNotification notification) {
			Console.WriteLine("Handling reload of TableView for Info");
			// Declining sets state 0 and persists it, so the fresh source drops the newsletter row
			// and lets rows 2 to 11 switch tabs.
			UIStatics.newsletterState = 0;
			StoreNewsletterStatus ();
			// Load new...
			myTableView.Source = new InfoTableViewSource(this, UIStatics.newsletterState);
			myTableView.ReloadData();
		}

		public void HandleLocationStoredChangeOccured(NSNotification notification) {
			// LocationStoredStatus reloads before the table is rebuilt. Delivered notifications
			// are cleared only when notificationsState is 1.
			LocationStoredStatus.ReloadData ();
			if (UIStatics.notificationsState == 1) {
				var unUserNotificationCenter = UNUserNotificationCenter.Current;
	            unUserNotificationCenter.RemoveAllDeliveredNotifications ();
            }
			Console.WriteLine("Handling reload of TableView for Info");
			myTableView.Source = new InfoTableViewSource(this, UIStatics.newsletterState);
			myTableView.ReloadData();
		}

		public void HandleNewsletterSendOccured(NSNotification notification) {
			// Reads the email key that NewsletterTableCell puts into the userInfo when it posts.
			DoPerformRegNewsletter (notification.UserInfo.ValueForKey (new NSString ("email")).ToString ());
		}

		async void DoPerformRegNewsletter(string email) {
			var hud = StuffFunctions.ShowIndicator("VELSARA/statusIcon.png");
			// With no network the indicator is hidden and nothing is sent.
			if (UIStatics.myReachability.CurrentReachabilityStatus() == NetworkStatus.NotReachable) {
				hud.Hide(true);
			} else {
				// The registration call runs on a task started by StartNew. Status 1 persists the
				// current newsletter state; any other value shows an alert. The indicator is
				// hidden in both cases.
				int status = await Task<int>.Factory.StartNew(() => StuffStatics.doPerformRegNewsletter(email));
				if (status == 1) {
					StoreNewsletterStatus();
				} else {
					UIAlertView alert = new UIAlertView("Funkce není povolena", "", null, "OK", null);
					alert.Show();
				}
				hud.Hide(true);
			}
		}
		
		void LoadNewsletterStatus() {
			// Until the user declines it, the newsletter row is offered (state 1).
			var stored = NSUserDefaults.StandardUserDefaults.ValueForKey (new NSString ("newsletterState"));
			// A missing key gives 1. A stored value is converted through its string form, so a
			// stored 0 reads back as 0.
			UIStatics.newsletterState = (stored == null) ? 1 : Convert.ToInt32 (stored.ToString ());
		}

		void StoreNewsletterStatus() {
			NSUserDefaults.StandardUserDefaults.SetInt (UIStatics.newsletterState, "newsletterState");
			// Synchronize writes the defaults out at once.
			NSUserDefaults.StandardUserDefaults.Synchronize ();
		}

		//
		// LIFECYCLE METHODS
		//

		public override void ViewDidLoad() {
			base.ViewDidLoad();
			// The state has to be loaded before SetupTable builds the source from it.
			LoadNewsletterStatus ();
			SetupToolbarItems ();
			SetupTable ();
			SetupHeader ();
		}
		
		public override void ViewDidAppear(bool animated) {
			base.ViewDidAppear(animated);
			// On every appearance, as ViewWillDisappear removes two of them.
			SetupObservers ();
		}

		public override void ViewWillDisappear (bool animated)
		{
			// The tokens stay set, so the next SetupObservers removes them again before adding new
			// ones.
			NSNotificationCenter.DefaultCenter.RemoveObserver (noThankyouObserver, new NSString("NewsletterNoThankyouHasClicked"), null);
			NSNotificationCenter.DefaultCenter.RemoveObserver (locationStoredObserver, new NSString("LocationStoredHasChanged"), null);
			base.ViewWillDisappear (animated);
		}

		public override void ViewDidDisappear (bool animated)
		{
			base.ViewDidDisappear (animated);
		}
	}

	public partial class InfoViewController : UIViewController
	{
		#region Designer Outlets

		[Outlet]
		private UIButton btnReceptionToggle {
			get;
			set;
		}

		[Outlet]
		private UITableView myTableView {
			get;
			set;
		}

		void ReleaseDesignerOutlets ()
		{
			if (btnReceptionToggle != null) {
				btnReceptionToggle.Dispose ();
				btnReceptionToggle = null;
			}

			if (myTableView != null) {
				myTableView.Dispose ();
				myTableView = null;
			}
		}
		#endregion
	}
}
