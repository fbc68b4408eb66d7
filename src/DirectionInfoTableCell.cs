/*
 * Shows the way to a destination inside a table cell and keeps it current from GPS notifications.
 * Setup registers block observers for position and heading events. A position event picks one of
 * three status images from googleDirection.checkpoint and from whether a heading is available.
 * Both kinds of event then call ShowDirection, which reads the stored and current CLLocations from
 * the notification's userInfo and draws two arrows into imgImage. WillRemoveSubview drops the
 * registrations and hides every image.
 */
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

		NSObject gpsObserver, gpsHeadingObserver;

		public void Setup(int state) {
			// Observers... Both GPS notifications are observed by block; the tokens are kept, so a
			// cell set up again keeps its one registration and WillRemoveSubview removes them.
			gpsObserver = gpsObserver ?? NSNotificationCenter.DefaultCenter.AddObserver ((NSString)"GPSEventOccured", OnGPSEventOccured);
			gpsHeadingObserver = gpsHeadingObserver ?? NSNotificationCenter.DefaultCenter.AddObserver ((NSString)"GPSHeadingEventOccured", OnGPSHeadingEventOccured);
		}

		public void OnGPSEventOccured(NSNotification notification) {
			// A heading counts as available when UIStatics.compassArrow is positive. At most one
			// image below is shown: the check for checkpoint > 0, the compass for checkpoint 0
			// with a heading, and the location icon for checkpoint 0 without one. A negative
			// checkpoint hides all three.
			bool headingAvailable = (UIStatics.compassArrow > 0);
			imgCheck.Hidden = !(googleDirection.checkpoint > 0);
			if (!imgCheck.Hidden) {
				imgCheck.Image = UIImage.FromFile ("VELSARA/check.png");	
				imgCheck.SetNeedsDisplay();
			}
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
			ShowDirection(notification);
		}

		/// <summary>
		/// Heading events skip the status images and only redraw the arrows, and only while
		/// imgImage is visible.
		/// </summary>
		public void OnGPSHeadingEventOccured(NSNotification notification) {
			if (imgImage.Hidden)
				return;
			ShowDirection(notification);
		}

		void ShowDirection(NSNotification notification) {
			if (imgImage.Hidden)
				return;

			// Locations come from the userInfo of the notification passed in.
			NSDictionary dictionary = notification.UserInfo;

			// Get..
			CLLocation storedCLLocation0 = (CLLocation) dictionary.ObjectForKey(new NSString("storedCLLocation0"));
			CLLocation storedCLLocation1 = (CLLocation) dictionary.ObjectForKey(new NSString("storedCLLocation1"));
			CLLocation currentCLLocation = (CLLocation) dictionary.ObjectForKey(new NSString("currentCLLocation"));
			// Needs the stored location, the tracked position (for the bearing below) and a current fix.
			if (storedCLLocation0 == null)
				return;
			if (storedCLLocation1 == null)
				return;
			if (currentCLLocation == null)
				return;

			// Remove subviews...
			while (imgImage.Subviews.Length > 0)
				imgImage.Subviews[0].RemoveFromSuperview();

			double depAngle = 0.0;
			double angle = 0.0;
			double deviceAngle = 0.0;
			// Arrows are drawn only at checkpoint 0, with gotDirections == 1 and at least one
			// step. Otherwise imgImage stays empty after the clearing above.
			if ((googleDirection.checkpoint == 0) && (googleDirection.gotDirections == 1)) {
				if (googleDirection.numSteps > 0) {
					// Bearings are taken from the tracked position. Atan2 takes the longitude
					// difference as y and the latitude difference as x, so 0 points along rising
					// latitude; differences of 1 and 1 give atan2(1, 1) = π/4 before ToDegrees.
					// depAngle aims at depLat/depLng, angle at lat/lng.
					depAngle = Math.Atan2 ((float)(googleDirection.depLng - storedCLLocation1.Coordinate.Longitude), (float)(googleDirection.depLat - storedCLLocation1.Coordinate.Latitude)).ToDegrees();
					angle = Math.Atan2 ((float)(googleDirection.lng - storedCLLocation1.Coordinate.Longitude), (float)(googleDirection.lat - storedCLLocation1.Coordinate.Latitude)).ToDegrees();
					if (googleDirection.compassArrow > 0) {
						// Turns myHeading from radians into degrees, so π/2 gives 90. The value
						// stays 0 when googleDirection.compassArrow is not positive.
						deviceAngle = googleDirection.myHeading * 360.0 / (2.0 * Math.PI);	
					}

					// Draw direction..
					new NSA113_DrawDirection2(imgImage, new CGSize(50, 50), "VELSARA/arrowLine.png", depAngle, deviceAngle, false, true);
					new NSA113_DrawDirection2(imgImage, new CGSize(50, 50), "VELSARA/arrowUp.png", angle, deviceAngle, false, (UIStatics.compassArrow > 0));
				}
			}
		}
	
	
		//
		// LIFECYCLE METHODS
		//

		public override void WillRemoveSubview (UIView uiview)
		{
			// Removing only this cell's registrations; other cells use the same names.
			if (gpsObserver != null)
				NSNotificationCenter.DefaultCenter.RemoveObserver (gpsObserver, new NSString("GPSEventOccured"), null);
			if (gpsHeadingObserver != null)
				NSNotificationCenter.DefaultCenter.RemoveObserver (gpsHeadingObserver, new NSString("GPSHeadingEventOccured"), null);
			// UIKit calls this whenever a subview is about to leave the cell. Nulling the tokens
			// lets a later Setup register again.
			gpsObserver = gpsHeadingObserver = null;
			imgTemp.Hidden = true;
			imgTemp2.Hidden = true;
			imgCheck.Hidden = true;
			// With imgImage hidden, ShowDirection and the heading handler return at once until it
			// is shown again.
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
