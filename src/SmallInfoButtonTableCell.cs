using System;
using CoreAnimation;
using UIKit;
using Foundation;
using CoreGraphics;
using System.CodeDom.Compiler;

namespace VELSARA
{
	[Register ("SmallInfoButtonTableCell")]
	public partial class SmallInfoButtonTableCell : UITableViewCell
	{
		//
		// PRIVATE METHODS
		//

		[Action("OnButtonClicked:")]
		private void OnButtonClicked(NSObject sender) {
		}
		
		//
		// PUBLIC METHODS
		//

		EventHandler buttonHandler;

		public void Setup(int state) {
			// Tapping passes null as sender, so the action must not rely on it. A reused cell that
			// is set up again keeps its one handler.
			if (buttonHandler == null) {
				buttonHandler = (object s, EventArgs e) => { OnButtonClicked(null); };
				btnButton.TouchUpInside += buttonHandler;
			}
		}
	}

	public partial class SmallInfoButtonTableCell : UITableViewCell
	{
		#region Designer Outlets

		[Outlet]
		private UIButton btnButton {
			get;
			set;
		}

		[Outlet]
		private UIImageView imgImage {
			get;
			set;
		}

		void ReleaseDesignerOutlets ()
		{
			if (btnButton != null) {
				btnButton.Dispose ();
				btnButton = null;
			}

			if (imgImage != null) {
				imgImage.Dispose ();
				imgImage = null;
			}
		}
		#endregion
	}
}
