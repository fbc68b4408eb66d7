/*
 * Shows a developer screen whose one working control is a switch that turns debug reception on or
 * off. Each time the view appears, it sets the title, clears the left and back bar items and syncs
 * the switch from the cached flag. Flipping the switch writes the new value both to the main
 * controller held by the app delegate and to the cache, so the two stay in step.
 */
using Foundation;
using VELSARA.Core;
using UIKit;

namespace VELSARA
{
	[Register ("DeveloperViewController")]
	public partial class DeveloperViewController : UIViewController
	{
		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
		}

		public override void ViewDidAppear (bool animated)
		{
			base.ViewDidAppear (animated);

			Title = "Developer";
			NavigationItem.LeftBarButtonItem = NavigationItem.BackBarButtonItem = null;

			SetupHeader ();
			SetupReception ();
		}

		void SetupHeader ()
		{
			SetupSwitches ();
		}

		void SetupSwitches ()
		{
			// Sets the switch from the cached flag without animation, so it shows the stored value
			// each time the view appears.
			swiReception.SetState (CacheMgr.DebugReceptionOn, false);
		}
		
		[Action ("OnReceptionSwitchChanged:")]
		void OnReceptionSwitchChanged (Foundation.NSObject sender)
		{
			var sw = sender as UISwitch;
			if (sw == null)
				return;

			// Touches on the switch are blocked while the flag is written to both places, then
			// allowed again.
			sw.UserInteractionEnabled = false;
			(UIApplication.SharedApplication.Delegate as AppDelegate).MainController.DebugReceptionOn = sw.On;
			CacheMgr.DebugReceptionOn = sw.On;
			sw.UserInteractionEnabled = true;
		}

		[Action ("OnDebugHomeClicked:")]
		void OnDebugHomeClicked (Foundation.NSObject sender)
		{
		}

		[Action ("OnDebugWorkClicked:")]
		void OnDebugWorkClicked (Foundation.NSObject sender)
		{
		}

		[Action ("OnUpdateReceptionClicked:")]
		void OnUpdateReceptionClicked (Foundation.NSObject sender)
		{
		}

		void SetupReception ()
		{
		}
		
		void OnCallEvent (CoreTelephony.CTCall call)
		{
			LoggerMgr.Warning (string.Format ("Call event |{0}|", call.CallState));
			if (call.CallState == CoreTelephony.CTCall.StateDisconnected) {
				StoreSceneOfAccident ();
			}
		}
		
		void StoreSceneOfAccident ()
		{
			return;
		}

		void ReleaseDesignerOutlets ()
		{
			if (labReception1 != null) {
				labReception1.Dispose ();
				labReception1 = null;
			}

			if (labReception2 != null) {
				labReception2.Dispose ();
				labReception2 = null;
			}

			if (labReception3 != null) {
				labReception3.Dispose ();
				labReception3 = null;
			}

			if (labReception4 != null) {
				labReception4.Dispose ();
				labReception4 = null;
			}

			if (labReception5 != null) {
				labReception5.Dispose ();
				labReception5 = null;
			}

			if (swiReception != null) {
				swiReception.Dispose ();
				swiReception = null;
			}
		}
	}
}
