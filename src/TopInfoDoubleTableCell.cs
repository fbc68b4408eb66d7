/*
 * Top info row with an image and a label from the storyboard. Setup has no work, so the cell shows
 * exactly what the storyboard gives it, and ReleaseDesignerOutlets disposes both outlets.
 */
using CoreAnimation;
using UIKit;
using Foundation;
using CoreGraphics;

namespace VELSARA
{
	[Register ("TopInfoDoubleTableCell")]
	public partial class TopInfoDoubleTableCell : UITableViewCell
	{
		//
		// PUBLIC METHODS
		//
		
		public void Setup(int state) {
		}
	}

	public partial class TopInfoDoubleTableCell : UITableViewCell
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
		}
		#endregion
	}
}
