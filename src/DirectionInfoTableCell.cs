using System;
using CoreGraphics;
using UIKit;
using Foundation;
using CoreLocation;
using ObjCRuntime;

namespace VELSARA
{
	[Register ("DirectionInfoTableCell")]
	public partial class DirectionInfoTableCell : UITableViewCell
	{
		//
		// PUBLIC METHODS
		//

		public void Setup(int state) {
			// Observers...
			NSNotificationCenter.DefaultCenter.AddObserver ((NSString)"GPSEventOccured", OnGPSEventOccured);
			// Both GPS notifications are observed by block, so the later RemoveObserver calls with
			// this cell as observer do not match these registrations.
			NSNotificationCenter.DefaultCenter.AddObserver ((NSString)"GPSHeadingEventOccured", OnGPSHeadingEventOccured);
		}

		public void OnGPSEventOccured(NSNotification notification) {
			// A positive compassArrow means heading data is usable; it picks which of the two
			// fallback icons shows.
			bool headingAvailable = (UIStatics.compassArrow > 0);
			imgCheck.Hidden = !(googleDirection.checkpoint > 0);
			if (!imgCheck.Hidden) {
				imgCheck.Image = UIImage.FromFile ("VELSARA/check.png");	
				imgCheck.SetNeedsDisplay();
			}
			// At most one of check, compass and location icons is visible: check when a checkpoint
			// is set, otherwise compass or location depending on heading.
			imgTemp2.Hidden = !((googleDirection.checkpoint == 0) && headingAvailable);
			if (!imgTemp2.Hidden) {
				imgTemp2.Image = UIImage.FromFile ("VELSARA/compassNeedH.png");	
				imgTemp2.SetNeedsDisplay();
			}
			imgTemp.Hidden = !((googleDirection.checkpoint == 0) && !headingAvailable);
			if (!imgTemp.Hidden) {
				imgTemp.Image = UIImage.FromFile ("VELSARA/locationIcon.png");	
				imgTemp.SetNeedsDisplay();
			}
			// Redraws the arrows on every position update, not only on heading changes.
			ShowDirection();
		}

		public void OnGPSHeadingEventOccured(NSNotification notification) {
			// A hidden direction view means the cell is being removed, so heading updates are
			// ignored.
			if (imgImage.Hidden)
				return;
			ShowDirection();
		}

		void ShowDirection() {
			if (imgImage.Hidden)
				return;

			// Locations come from the userInfo of a notification looked up by key, not from the
			// notification passed in.
			NSDictionary dictionary = ((NSNotification) NSNotificationCenter.DefaultCenter.ValueForKey (new NSString("ObjectFromKey"))).UserInfo;

			// Get..
			CLLocation storedCLLocation0 = (CLLocation) dictionary.ObjectForKey(new NSString("storedCLLocation0"));
			CLLocation storedCLLocation1 = (CLLocation) dictionary.ObjectForKey(new NSString("storedCLLocation1"));
			CLLocation currentCLLocation = (CLLocation) dictionary.ObjectForKey(new NSString("currentCLLocation"));
			// Needs both a stored and a current fix; storedCLLocation1 is used below but is not
			// checked here.
			if (storedCLLocation0 == null)
				return;
			if (currentCLLocation == null)
				return;

			// Remove subviews...
			while (imgImage.Subviews.Length > 0)
				imgImage.Subviews[0].RemoveFromSuperview();

			// Angles stay 0 unless a route has been fetched and no checkpoint is reached.
			double depAngle = 0.0;
			double angle = 0.0;
			double deviceAngle = 0.0;
			if ((googleDirection.checkpoint == 0) && (googleDirection.gotDirections == 1)) {
				if (googleDirection.numSteps > 0) {
					// Atan2 of longitude then latitude difference gives a bearing from north,
					// clockwise; for example dLng 1 and dLat 1 give 45 degrees. Coordinates are
					// narrowed to float first.
					depAngle = Math.Atan2 ((float)(googleDirection.depLng - storedCLLocation1.Coordinate.Longitude), (float)(googleDirection.depLat - storedCLLocation1.Coordinate.Latitude)).ToDegrees();
					angle = Math.Atan2 ((float)(googleDirection.lng - storedCLLocation1.Coordinate.Longitude), (float)(googleDirection.lat - storedCLLocation1.Coordinate.Latitude)).ToDegrees();
					if (googleDirection.compassArrow > 0) {
						// Converts heading from radians to degrees; for example PI/2 becomes 90.
						deviceAngle = googleDirection.myHeading * 360.0 / (2.0 * Math.PI);	
					}

					// Draw direction..
					var drawDirection0 = new NSA113_DrawDirection2(imgImage, new CGSize(50, 50), "VELSARA/arrowLine.png", depAngle, deviceAngle, false, true);
					// Two layers are drawn: a line toward the departure point and an arrow toward
					// the target, each offset by the device heading.
					var drawDirection1 = new NSA113_DrawDirection2(imgImage, new CGSize(50, 50), "VELSARA/arrowUp.png", angle, deviceAngle, false, (UIStatics.compassArrow > 0));
				}
			}
		}
	
	
		//
		// LIFECYCLE METHODS
		//

		public override void WillRemoveSubview (UIView uiview)
		{
			// Removing only this observer name; other cells use the same names.
			NSNotificationCenter.DefaultCenter.RemoveObserver (this, new NSString("GPSEventOccured"), null);
			NSNotificationCenter.DefaultCenter.RemoveObserver (this, new NSString("GPSHeadingEventOccured"), null);
			// Hiding imgImage here also stops pending heading updates from drawing.
			imgTemp.Hidden = true;
			imgTemp2.Hidden = true;
			imgCheck.Hidden = true;
			imgImage.Hidden = true;
			base.WillRemoveSubview (uiview);
		}
		
		public override void Draw (CGRect rect)
		{
			base.Draw (rect);
		}
	}

	public partial class DirectionInfoTableCell : UITableViewCell
	{
		#region Designer Outlets

		[Outlet]
		private UIImageView imgCheck {
			get;
			set;
		}

		[Outlet]
		private UIImageView imgImage {
			get;
			set;
		}

		[Outlet]
		private UIImageView imgTemp {
			get;
			set;
		}

		[Outlet]
		private UIImageView imgTemp2 {
			get;
			set;
		}

		[Outlet]
		private UILabel labLabel {
			get;
			set;
		}

		void ReleaseDesignerOutlets ()
		{
			if (imgCheck != null) {
				imgCheck.Dispose ();
				imgCheck = null;
			}

			if (imgImage != null) {
				imgImage.Dispose ();
				imgImage = null;
			}

			if (imgTemp != null) {
				imgTemp.Dispose ();
				imgTemp = null;
			}

			if (imgTemp2 != null) {
				imgTemp2.Dispose ();
				imgTemp2 = null;
			}

			if (labLabel != null) {
				labLabel.Dispose ();
				labLabel = null;
			}
		}
		#endregion
	}
}
