using System;
using Foundation;
using UIKit;
using System.CodeDom.Compiler;

namespace VELSARA
{
	[Register ("TabTableCell")]
	public partial class TabTableCell : UITableViewCell
	{
		//
		// PRIVATE METHODS
		//
		
		[Action ("OnSegmentedControlValueChanged:")]
		[GeneratedCode ("iOS Designer", "1.0")]
		void OnSegmentedControlValueChanged (UISegmentedControl sender)
		{
			// Move to correct TAB
			var location = StuffFunctions.GetDictionary ("STORED_LOCATION");
			var tabController = (MyTabBarController) UIStatics.myAppDelegate.Window.RootViewController;
			if (location != null)
				tabController.SelectedIndex = 0;
		}
		
		//
		// PUBLIC METHODS
		//

		public void Setup(int state) {
			// Setup callbacks
			segSegmentedControl.ValueChanged += (object s, EventArgs e) => { OnSegmentedControlValueChanged(segSegmentedControl); };
		}
	}

	public partial class TabTableCell : UITableViewCell
	{
		#region Designer Outlets

		[Outlet]
		private UISegmentedControl segSegmentedControl {
			get;
			set;
		}

		void ReleaseDesignerOutlets ()
		{
			if (segSegmentedControl != null) {
				segSegmentedControl.Dispose ();
				segSegmentedControl = null;
			}
		}
		#endregion
	}
}
