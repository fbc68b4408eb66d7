using UIKit;

namespace VELSARA.Core
{
	/// <summary>Shows alerts with an OK button on the screen in front.</summary>
	public static class AlertMgr
	{
		public static void ShowCustomAlert (string message)
		{
			var alert = UIAlertController.Create (null, message, UIAlertControllerStyle.Alert);
			alert.AddAction (UIAlertAction.Create (Translation.GetLabel ("common_ok"), UIAlertActionStyle.Default, null));
			// As on the phone, an alert stays in front of the window while the screens under it change.
			var front = UIApplication.SharedApplication.KeyWindow.RootViewController;
			while (front.PresentedViewController != null)
				front = front.PresentedViewController;
			front.PresentViewController (alert, true, null);
		}

		/// <summary>The alert for a request that failed.</summary>
		public static void ShowAlertError ()
		{
			ShowCustomAlert (Translation.GetLabel ("common_error_msg"));
		}
	}
}
