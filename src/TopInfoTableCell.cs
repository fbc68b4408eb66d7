using System.CodeDom.Compiler;
using CoreAnimation;
using UIKit;
using Foundation;
using CoreGraphics;

namespace VELSARA
{
	[Register ("TopInfoTableCell")]
	public partial class TopInfoTableCell : UITableViewCell
	{
		//
		// PUBLIC METHODS
		//
		
		public void Setup(int state) {
		}
	}

	public partial class TopInfoTableCell : UITableViewCell
	{
		#region Designer Outlets

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		private UIImageView imgImage {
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
