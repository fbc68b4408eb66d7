/*
 * Text row about the stored position. On Setup it reads STORED_LOCATION and, when latitude and
 * longitude are both present, computes the distance from the current position and the last stored
 * time.
 */
using System;
using UIKit;
using Foundation;
using CoreGraphics;
using CoreLocation;
using System.CodeDom.Compiler;

namespace VELSARA
{
	[Register ("SmallTextTableCell")]
	public partial class SmallTextTableCell : UITableViewCell
	{
		//
		// PRIVATE METHODS
		//
		
		void SetupPositionText() {
			NSDictionary dictionary = StuffFunctions.GetDictionary ("STORED_LOCATION");
			// -1 marks that there is no stored position.
			double myDistMeters = -1;
			DateTime myLastTimestamp;
			// The outer check covers a missing dictionary, and the inner one needs both lat and
			// lng.
			if (dictionary != null)
			if ((dictionary.ValueForKey (new NSString ("lat")) != null) &&
				(dictionary.ValueForKey (new NSString ("lng")) != null)) {
				var myLat = Convert.ToDouble (dictionary.ValueForKey (new NSString ("lat")).ToString ());
				var myLng = Convert.ToDouble (dictionary.ValueForKey (new NSString ("lng")).ToString ());
				var storedCLLocation = new CLLocation(myLat, myLng);
				// DistanceFrom gives meters. UIStatics.currentCLLocation must be set, and GetCell
				// in InfoViewController checks this before calling Setup.
				myDistMeters = UIStatics.currentCLLocation.DistanceFrom (storedCLLocation);
				// lastTimestamp is read without a null check, so it must be present whenever lat
				// and lng are. It is parsed as a double and passed to UnixTimeStampToDateTime.
				var interval = double.Parse(dictionary.ValueForKey (new NSString ("lastTimestamp")).ToString());
				myLastTimestamp = StuffFunctions.UnixTimeStampToDateTime(interval);
			}
		}

		//
		// PUBLIC METHODS
		//

		public void Setup(int inputState) {
			SetupPositionText ();
		}

		public void OnGPSEventOccured(NSNotification notification) {
		}

		public override void WillRemoveSubview (UIView uiview)
		{
			NSNotificationCenter.DefaultCenter.RemoveObserver (this, new NSString("GPSEventOccured"), null);
			base.WillRemoveSubview (uiview);
		}
	}

	public partial class SmallTextTableCell : UITableViewCell
	{
		#region Designer Outlets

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
