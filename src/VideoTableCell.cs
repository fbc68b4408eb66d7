/*
 * Video row. Setup starts VELSARA_DownloadInfoVideos while UIStatics.infoVideos is still null and
 * VELSARA_LoadInfoVideos otherwise, and hands either one the image view and the title label to
 * fill.
 */
using System.CodeDom.Compiler;
using Foundation;
using UIKit;

namespace VELSARA
{
	[Register ("VideoTableCell")]
	public partial class VideoTableCell : UITableViewCell
	{
		//
		// PUBLIC METHODS
		//
		
		public void Setup () {
			// Related
			if (UIStatics.infoVideos == null) {
				// Prvni stazeni
				new VELSARA_DownloadInfoVideos (imgVideoImage, labVideoTitle);			
			} else {
				// Nalezene na poradi
				new VELSARA_LoadInfoVideos (imgVideoImage, labVideoTitle);
			}
		}
	}

	public partial class VideoTableCell : UITableViewCell
	{
		#region Designer Outlets

		[Outlet]
		private UIImageView imgVideoImage {
			get;
			set;
		}

		[Outlet]
		private UILabel labVideoTitle {
			get;
			set;
		}

		/// <summary>
		/// Disposes and nulls each outlet that is set, so a second call does nothing.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (imgVideoImage != null) {
				imgVideoImage.Dispose ();
				imgVideoImage = null;
			}

			if (labVideoTitle != null) {
				labVideoTitle.Dispose ();
				labVideoTitle = null;
			}
		}
		#endregion
	}
}
