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
			Front (UIApplication.SharedApplication.KeyWindow.RootViewController).PresentViewController (alert, true, null);
		}

		/// <summary>The alert for a request that failed.</summary>
		public static void ShowAlertError ()
		{
			ShowCustomAlert (Translation.GetLabel ("common_error_msg"));
		}

		static UIViewController Front (UIViewController controller)
		{
			if (controller.PresentedViewController != null)
				return Front (controller.PresentedViewController);
			if (controller is UITabBarController)
				return Front (((UITabBarController)controller).SelectedViewController);
			if (controller is UINavigationController)
				return Front (((UINavigationController)controller).TopViewController);
			return controller;
		}
	}
}
