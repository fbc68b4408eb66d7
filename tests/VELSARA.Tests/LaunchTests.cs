/*
 * Checks the launch result: a MyTabBarController with five tabs, each holding a single navigation
 * screen, plus the version that was read and the activation flag. It also checks that a repeated
 * FinishedLaunching returns early, and then checks the layer settings made by MakeCircleView.
 */
using CoreGraphics;
using UIKit;
using VELSARA.iOS.Extension;
using Xunit;

namespace VELSARA.Tests
{
	public class LaunchTests
	{
		[Fact]
		public void LaunchShowsTheTabBarWithFiveNavigationTabs ()
		{
			var app = AppHost.Launch ();
			AppHost.OnMain (() => {
				Assert.Same (UIApplication.SharedApplication.Delegate, app);
				var tabs = Assert.IsType<MyTabBarController> (app.Window.RootViewController);
				Assert.Equal (5, tabs.ViewControllers.Length);
				Assert.All (tabs.ViewControllers, tab => Assert.Single (Assert.IsType<UINavigationController> (tab).ViewControllers));
				Assert.Equal ("1.0.0", app.version);
				Assert.True (app.appActicatedOccured);

				// A second call returns early: the version is not read again.
				app.version = null;
				app.FinishedLaunching (UIApplication.SharedApplication);
				Assert.Null (app.version);
			});
			// Each Launch builds a new delegate rather than reusing the stopped one.
			var again = AppHost.Launch ();
			Assert.NotNull (again);
			Assert.NotSame (app, again);
		}

		[Fact]
		public void MakeCircleViewRoundsByHalfTheHeight ()
		{
			var view = new UIView (new CGRect (0, 0, 100, 40));
			view.MakeCircleView (2f, UIColor.Red);
			// Half of the 40 point height gives 20; the width of 100 plays no part.
			Assert.Equal ((nfloat)20, view.Layer.CornerRadius);
			Assert.Equal ((nfloat)2, view.Layer.BorderWidth);
			Assert.Equal (UIColor.Red.CGColor, view.Layer.BorderColor);
			Assert.True (view.Layer.MasksToBounds);
		}
	}
}
