/*
 * Video info row with a single label outlet. Setup does nothing, and ReleaseDesignerOutlets
 * disposes and clears the label if it is set.
 */
using System.CodeDom.Compiler;
using Foundation;
using UIKit;

namespace VELSARA
{
	[Register ("VideoInfoTableCell")]
	public partial class VideoInfoTableCell : UITableViewCell
	{
		//
		// PUBLIC METHODS
		//

		public void Setup () {
		}
	}
	
	public partial class VideoInfoTableCell : UITableViewCell
	{
		#region Designer Outlets

		[Outlet]
		private UILabel labLabel {
			get;
			set;
		}

		void ReleaseDesignerOutlets ()
		{
			if (labLabel != null) {
				labLabel.Dispose ();
				labLabel = null;
			}
		}
		#endregion
	}
}
