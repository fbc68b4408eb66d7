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
			/// 0 is the only value that enables row navigation in RowSelected.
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
				// Row 2 leads to the change-PIN screen when a positive pin is stored, and skips
				// the rest.
				if (indexPath.Row == 2) {
					// Anything but PIN
					if ((dictionary != null) && (Convert.ToInt32 (dictionary.ValueForKey (new NSString ("pin"))?.ToString ()) > 0)) {
						myController.PerformSegue ("SceneInfoChangePin", this);
						return;
					}
				}
				// Go..
				if (newsletterState == 0) {
					// With the newsletter off, rows 2 to 11 switch to the first tab, but only when
					// a location is stored.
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
				// Runs on every path except the PIN segue, which returns before it.
				tableView.DeselectRow (indexPath, true);
			}
		}

		//
		// PRIVATE METHODS
		//
		
		void SetupObservers() {
			// Removing first keeps a second call from registering the handlers twice.
			NSNotificationCenter.DefaultCenter.RemoveObserver (this, new NSString("NewsletterNoThankyouHasClicked"), null);
			NSNotificationCenter.DefaultCenter.RemoveObserver (this, new NSString("LocationStoredHasChanged"), null);
			NSNotificationCenter.DefaultCenter.AddObserver (
				(NSString)"NewsletterNoThankyouHasClicked", 
				new Action<NSNotification>(HandleNewsletterNoThankyouOccured)
			);
			NSNotificationCenter.DefaultCenter.AddObserver (
				(NSString)"LocationStoredHasChanged", 
				new Action<NSNotification>(HandleLocationStoredChangeOccured)
			);
		}

		void SetupTable() {
			// The source copies newsletterState when created, so a state change needs a new
			// source, as the handlers below do.
			myTableView.Source = new InfoTableViewSource(this, UIStatics.newsletterState);
			myTableView.RowHeight = UITableView.AutomaticDimension;
			myTableView.EstimatedRowHeight = 65f;
		}

		void SetupHeader() {
			btnReceptionToggle.SetImage(UIImage.FromFile("VELSARA/signalColored25.png"), UIControlState.Selected);
			btnReceptionToggle.SetImage(UIImage.FromFile("VELSARA/signal25.png"), UIControlState.Normal);
		}

		void SetupToolbarItems() {
			UIStatics.ChangeToolbarItems (SceneInfoToolbarItems.rightmost1);
			// Adds a handler each time this runs; repeated calls toggle reception more than once
			// per tap.
			UIStatics.mainToolBar.RightmostToolbarItem.Clicked += (object s, EventArgs e) => { OnReceptionToggleClicked(null); };
		}
		
		[Action("OnReceptionToggleClicked:")]
		void OnReceptionToggleClicked(NSObject sender) {
			if (btnReceptionToggle.Hidden == false)
				btnReceptionToggle.Selected = !btnReceptionToggle.Selected;
		
			if (myTableView.Hidden == false)
				myTableView.ReloadData();
			
			// Sets a shared flag that other screens read to reload.
			StuffStatics.reload = 1;
		}

		public void HandleNewsletterNoThankyouOccured(NSNotification notification) {
			Console.WriteLine("Handling reload of TableView for Info");
			// Choosing no thanks hides the newsletter state for good until it is changed
			// elsewhere.
			UIStatics.newsletterState = 0;
			StoreNewsletterStatus ();
			// Load new...
			myTableView.Source = new InfoTableViewSource(this, UIStatics.newsletterState);
			myTableView.ReloadData();
		}

		public void HandleLocationStoredChangeOccured(NSNotification notification) {
			LocationStoredStatus.ReloadData ();
			if (UIStatics.notificationsState == 1) {
				var unUserNotificationCenter = UNUserNotificationCenter.Current;
	            // Delivered notifications are cleared only when notifications are enabled, since
	            // they may refer to the old location.
	            unUserNotificationCenter.RemoveAllDeliveredNotifications ();
            }
			Console.WriteLine("Handling reload of TableView for Info");
			myTableView.Source = new InfoTableViewSource(this, UIStatics.newsletterState);
			myTableView.ReloadData();
		}

		async void DoPerformRegNewsletter(string email) {
			var hud = StuffFunctions.ShowIndicator("VELSARA/statusIcon.png");
			// With no network the indicator is hidden and nothing is sent or shown.
			if (UIStatics.myReachability.CurrentReachabilityStatus() == NetworkStatus.NotReachable) {
				hud.Hide(true);
			} else {
				// Registration runs off the main thread; the code after await continues on the UI
				// context.
				int status = await Task<int>.Factory.StartNew(() => StuffStatics.doPerformRegNewsletter(email));
				// 1 is the only success code; any other result shows the alert.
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
		}

		void StoreNewsletterStatus() {
		}

		//
		// LIFECYCLE METHODS
		//

		public override void ViewDidLoad() {
			base.ViewDidLoad();
			SetupToolbarItems ();
			SetupTable ();
			SetupHeader ();
			SetupObservers ();
		}
		
		public override void ViewDidAppear(bool animated) {
			base.ViewDidAppear(animated);
		}

		public override void ViewWillDisappear (bool animated)
		{
			// Matches the removals in SetupObservers; the screen stops reacting while hidden.
			NSNotificationCenter.DefaultCenter.RemoveObserver (this, new NSString("NewsletterNoThankyouHasClicked"), null);
			NSNotificationCenter.DefaultCenter.RemoveObserver (this, new NSString("LocationStoredHasChanged"), null);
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
