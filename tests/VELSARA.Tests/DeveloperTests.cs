/*
 * Checks that the developer tab's switch sets the reception flag on both the main controller and
 * CacheMgr, and that an On setting survives a relaunch that keeps data.
 */
using UIKit;
using VELSARA.Core;
using Xunit;

namespace VELSARA.Tests
{
	public class DeveloperTests
	{
		static UISwitch ShowDeveloperTab (AppDelegate app)
		{
			return AppHost.OnMain (() => {
				var tabs = (UITabBarController)app.Window.RootViewController;
				tabs.SelectedIndex = 0;
				tabs.SelectedIndex = 4;
				var screen = ((UINavigationController)tabs.SelectedViewController).TopViewController;
				return (UISwitch)System.Array.Find (screen.View.Subviews, v => v is UISwitch);
			});
		}

		[Fact]
		public void ReceptionSwitchSetsTheMainScreenAndTheCachedFlag ()
		{
			var app = AppHost.Launch ();
			var reception = ShowDeveloperTab (app);
			Assert.False (reception.On);
			AppHost.OnMain (() => {
				reception.On = true;
				reception.SendActionForControlEvents (UIControlEvent.ValueChanged);
				Assert.True (app.MainController.DebugReceptionOn);
				Assert.True (CacheMgr.DebugReceptionOn);
				CacheMgr.DebugReceptionOn = false;
			});
			// Only the cached flag was cleared, yet showing the tab again must show the switch
			// off.
			Assert.False (ShowDeveloperTab (app).On);

			AppHost.OnMain (() => {
				reception.On = true;
				reception.SendActionForControlEvents (UIControlEvent.ValueChanged);
			});
			// Because data is kept, the switch state set just before must be read back on the new
			// launch.
			app = AppHost.Launch (keepData: true);
			Assert.True (ShowDeveloperTab (app).On);
			Assert.True (AppHost.OnMain (() => app.MainController.DebugReceptionOn));
		}
	}
}
