/*
 * Button row whose Setup hooks OnButtonClicked to the button's TouchDown event. A tap only writes
 * a line to the console, and it fires as soon as the finger goes down, before it lifts.
 */
using System;
using System.CodeDom.Compiler;
using Foundation;
using UIKit;
using CoreGraphics;

namespace VELSARA
{
	[Register ("ButtonTableCell")]
	public partial class ButtonTableCell : UITableViewCell
	{
		//
		// PRIVATE METHODS
		//

		private void OnButtonClicked(object sender, EventArgs e) {
			Console.WriteLine("Extern cell clicked!");
		}

		//
		// PUBLIC METHODS
		//
	
		public void Setup(int state) {
			// A reused cell that is set up again keeps its one subscription.
			btnButton.TouchDown -= OnButtonClicked;
			btnButton.TouchDown += OnButtonClicked;
		}
	}

	public partial class ButtonTableCell : UITableViewCell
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

		/// <summary>
		/// Disposes each outlet that is set and then nulls it, so a second call does nothing.
		/// </summary>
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
