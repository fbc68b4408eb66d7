/*
 * Small info row that follows GPS updates. Setup registers block observers for position and time
 * events. A position event shows the total distance in labLabelFlash and rotates imgImage by the
 * heading. WillRemoveSubview drops the registrations and hides both views.
 */
using System;
using CoreAnimation;
using UIKit;
using Foundation;
using CoreGraphics;
using System.CodeDom.Compiler;

namespace VELSARA
{
	[Register ("SmallInfoTableCell")]
	public partial class SmallInfoTableCell : UITableViewCell
	{
		//
		// PUBLIC METHODS
		//

		NSObject gpsObserver, timePassedObserver;

		public void Setup(int inputState) {
			// Observers... The tokens are kept, so a cell set up again keeps its one registration
			// and WillRemoveSubview removes them.
			gpsObserver = gpsObserver ?? NSNotificationCenter.DefaultCenter.AddObserver ((NSString)"GPSEventOccured", OnGPSEventOccured);
			timePassedObserver = timePassedObserver ?? NSNotificationCenter.DefaultCenter.AddObserver ((NSString)"TimePassedOccured", OnTimePassedOccured);
		}

		public void OnGPSEventOccured(NSNotification notification) {
			if (labLabelFlash.Hidden == false) {
				// Shows whole meters, truncated, so 1234.9 shows as 1234. A hidden label is not
				// updated.
				labLabelFlash.Text  = Convert.ToString ((long)(UIStatics.totalMeters));
				labLabelFlash.SetNeedsDisplay ();
			}
			if ((imgImage.Hidden == false) && (UIStatics.compassArrow > 0)) {
				// The heading goes to MakeRotation as radians, and only while a compass arrow is
				// active (compassArrow > 0).
				imgImage.Transform = CGAffineTransform.MakeRotation((float)UIStatics.myHeading);
				imgImage.SetNeedsDisplay();
			}
		}

		public void OnTimePassedOccured(NSNotification notification) {

		}

		public override void WillRemoveSubview (UIView uiview)
		{
			if (gpsObserver != null)
				NSNotificationCenter.DefaultCenter.RemoveObserver (gpsObserver, new NSString("GPSEventOccured"), null);
			if (timePassedObserver != null)
				NSNotificationCenter.DefaultCenter.RemoveObserver (timePassedObserver, new NSString("TimePassedOccured"), null);
			// Nulling the tokens lets the next Setup register again.
			gpsObserver = timePassedObserver = null;
			// Once hidden, these views are skipped by OnGPSEventOccured.
			if (labLabelFlash.Hidden == false)
				labLabelFlash.Hidden = true;
			if (imgImage.Hidden == false)
				imgImage.Hidden = true;
			base.WillRemoveSubview (uiview);
		}
	}

	public partial class SmallInfoTableCell : UITableViewCell
	{
		#region Designer Outlets

		[Outlet]
		private UIImageView imgImage {
			get;
			set;
		}

		[Outlet]
		private UILabel labLabel {
			get;
			set;
		}

		[Outlet]
		private UILabel labLabelFlash {
			get;
			set;
		}

		void ReleaseDesignerOutlets ()
		{
			if (imgImage != null) {
				imgImage.Dispose ();
				imgImage = null;
			}

			if (labLabel != null) {
				labLabel.Dispose ();
				labLabel = null;
			}

			if (labLabelFlash != null) {
				labLabelFlash.Dispose ();
				labLabelFlash = null;
			}
		}
		#endregion
	}
}
