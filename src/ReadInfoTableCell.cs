/*
 * Information row with a header and a text label. SetupText styles both labels and fills in their
 * text. Setup and the GPS handler then place the text label under the header and size it to its
 * content.
 */
using System.CodeDom.Compiler;
using Foundation;
using UIKit;
using CoreAnimation;
using CoreGraphics;
using ObjCRuntime;

namespace VELSARA
{
	[Register ("ReadInfoTableCell")]
	public partial class ReadInfoTableCell : UITableViewCell
	{
		//
		// PRIVATE METHODS
		//

		private void SetupText(int inputState) {
			// Enable layout mode..
			ContentView.TranslatesAutoresizingMaskIntoConstraints = true;   

			// Fonts and colors...
			labHeader.Font = UIFont.FromName ("DINPro-Regular", labHeader.Font.PointSize);			
			labHeader.TextColor = UIStatics.Blue2Color;
			labLabel.Font = UIFont.FromName ("DINPro-Regular", labLabel.Font.PointSize);			
			labLabel.TextColor = UIStatics.BlackColor;

			// Set text...
			labHeader.Text = "INFORMACE";
			// Setup measures whatever text is set here, so the label height follows it.
			labLabel.Text = "";
		}

		//
		// PUBLIC METHODS
		//
		
		public void Setup(int state) {
			// Resolves the cell's own handle to a UIView, which gives the cell frame used for the
			// label width.
			var uiView = (UIView) Runtime.GetNSObject(Handle);
			// Height is measured from the text SetupText puts in the label.
			SetupText(0);
			// Measured at the label's current width with unbounded height, so the text may wrap to
			// any number of lines.
			var size = UIStringDrawing.StringSize
				(
					labLabel.Text, 
					labLabel.Font, 
					new CGSize(labLabel.Frame.Width, float.MaxValue)
				);
			// Placed 5 points in and just under the header, 10 points narrower than the cell (320
			// gives 310). Sizes are cut to whole numbers.
			labLabel.Frame = new CGRect(
				5, 
				labHeader.Frame.Bottom, 
				(int)(uiView.Frame.Width - 5 * 2), 
				(int)(size.Height)
			);
			labLabel.SetNeedsLayout();
		}

		public void OnGPSEventOccured(NSNotification notification) {
			var uiView = (UIView) Runtime.GetNSObject(Handle);
			// Repeats the same sizing as Setup when a GPS notification arrives.
			SetupText(0);
			var size = UIStringDrawing.StringSize
				(
					labLabel.Text, 
					labLabel.Font, 
					new CGSize(labLabel.Frame.Width, float.MaxValue)
				);
			labLabel.Frame = new CGRect(
				5, 
				labHeader.Frame.Bottom, 
				(int)(uiView.Frame.Width - 5 * 2), 
				(int)(size.Height)
			);
			labLabel.SetNeedsLayout();
		}

		public override void WillRemoveSubview (UIView uiview)
		{
			// Stops delivery of GPSEventOccured to this cell as an observer before the subview is
			// removed.
			NSNotificationCenter.DefaultCenter.RemoveObserver (this, new NSString("GPSEventOccured"), null);
			base.WillRemoveSubview (uiview);
		}
	}

	public partial class ReadInfoTableCell : UITableViewCell
	{
		#region Designer Outlets

		[Outlet]
		private UILabel labHeader {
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
			if (labHeader != null) {
				labHeader.Dispose ();
				labHeader = null;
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
