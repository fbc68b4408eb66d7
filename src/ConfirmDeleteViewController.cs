/*
 * Confirms removal of the stored location. The remove button clears the STORED_LOCATION stuff
 * dictionary, announces the change and closes the view without animation. ViewDidLoad styles the
 * remove button and the header, and hooks the reception toggle to NSA113_GetDirections.
 */
using System;
using CoreGraphics;
using UIKit;
using Foundation;
using CoreLocation;
using MessageUI;

namespace VELSARA
{
	[Register ("ConfirmDeleteViewController")]
	public partial class ConfirmDeleteViewController : UIViewController
	{
		//
		// PUBLIC METHODS
		//

		[Action("OnRemoveStoredPosition:")]
		private void OnRemoveStoredPosition(NSObject sender) {
			// Remove save location..
			StuffDictionary storedLocationStuff = new StuffDictionary("STORED_LOCATION", true);
			// The clearing must come before the post: notifications are delivered synchronously,
			// and InfoViewController reloads LocationStoredStatus and rebuilds its table as soon
			// as this one arrives.
			storedLocationStuff.Reset();
			NSNotificationCenter.DefaultCenter.PostNotificationName("LocationStoredHasChanged", this, null);

			// Close...
			DismissViewController(false, null);
		}

		// lifecycle
		public override void ViewDidLoad() {
			base.ViewDidLoad();
			// Setup runs once, so the reception handler is added once.
			SetupView();
		}

		public override void ViewDidAppear(bool animated) {
			base.ViewDidAppear(animated);
		}

		//
		// PRIVATE METHODS
		//

		void SetupView() {
			// Stripes...
			btnRemoveStoredPosition.StripeBlue();

			// Style header...
			labHeader.Font = UIFont.FromName ("DINPro-Regular", labHeader.Font.PointSize);	
			// Keeps the header's storyboard point size and only swaps the font face and colour.
			labHeader.TextColor = UIStatics.Blue2Color;	

			// Buttons..
			btnReceptionToggle.TouchUpInside += (object s, EventArgs b) => { this.NSA113_GetDirections(); };
		}
	}

	public partial class ConfirmDeleteViewController : UIViewController
	{
		#region Designer Outlets

		[Outlet]
		private UIButton btnReceptionToggle {
			get;
			set;
		}

		[Outlet]
		private UIButton btnRemoveStoredPosition {
			get;
			set;
		}

		[Outlet]
		private UILabel labHeader {
			get;
			set;
		}

		/// <summary>
		/// Disposes and nulls each outlet that is set, so calling it again does nothing.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (btnReceptionToggle != null) {
				btnReceptionToggle.Dispose ();
				btnReceptionToggle = null;
			}

			if (btnRemoveStoredPosition != null) {
				btnRemoveStoredPosition.Dispose ();
				btnRemoveStoredPosition = null;
			}

			if (labHeader != null) {
				labHeader.Dispose ();
				labHeader = null;
			}
		}
		#endregion
	}
}
