/*
 * Selects the app's first tab and pops that tab's navigation stack back to its root screen.
 */
using UIKit;

namespace MobnathCore
{
	public static class xamApp
	{
		public static void DisplayGeneralHome ()
		{
			var tabs = (UITabBarController)UIApplication.SharedApplication.Delegate.Window.RootViewController;
			tabs.SelectedIndex = 0;
			((UINavigationController)tabs.ViewControllers[0]).PopToRootViewController (true);
		}
	}
}
