using CoreAnimation;
using UIKit;
using Foundation;
using CoreGraphics;
using System.CodeDom.Compiler;

namespace VELSARA
{
	[Register ("TopInfoSpinnerTableCell")]
	public partial class TopInfoSpinnerTableCell : UITableViewCell
	{
		//
		// PUBLIC METHODS
		//
		public void Setup(int state) {
		}
    }

	public partial class TopInfoSpinnerTableCell : UITableViewCell
	{
		#region Designer Outlets

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		private UIActivityIndicatorView actActivityAndicator {
			get;
			set;
		}

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		private UILabel labLabel {
			get;
			set;
		}

		void ReleaseDesignerOutlets ()
		{
			if (actActivityAndicator != null) {
				actActivityAndicator.Dispose ();
				actActivityAndicator = null;
			}

			if (labLabel != null) {
				labLabel.Dispose ();
				labLabel = null;
			}
		}
		#endregion
	}
}
