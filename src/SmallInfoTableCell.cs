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

		public void Setup(int inputState) {
			// Observers...
			NSNotificationCenter.DefaultCenter.AddObserver ((NSString)"GPSEventOccured", OnGPSEventOccured);
			NSNotificationCenter.DefaultCenter.AddObserver ((NSString)"TimePassedOccured", OnTimePassedOccured);
		}

		public void OnGPSEventOccured(NSNotification notification) {
			if (labLabelFlash.Hidden == false) {
				// Shows total metres as a whole number; 1234.7 displays as 1234.
				labLabelFlash.Text  = Convert.ToString ((long)(UIStatics.totalMeters));
				labLabelFlash.SetNeedsDisplay ();
			}
			// Turns the icon only when heading is available; otherwise it keeps its last rotation.
			if ((imgImage.Hidden == false) && (UIStatics.compassArrow > 0)) {
				// Rotation expects radians, so myHeading is treated as radians here.
				imgImage.Transform = CGAffineTransform.MakeRotation((float)UIStatics.myHeading);
				imgImage.SetNeedsDisplay();
			}
		}

		public void OnTimePassedOccured(NSNotification notification) {

		}

		public override void WillRemoveSubview (UIView uiview)
		{
			NSNotificationCenter.DefaultCenter.RemoveObserver (this, new NSString("GPSEventOccured"), null);
			NSNotificationCenter.DefaultCenter.RemoveObserver (this, new NSString("TimePassedOccured"), null);
			// Hiding the views makes any later update a no-op on this removed cell.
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
