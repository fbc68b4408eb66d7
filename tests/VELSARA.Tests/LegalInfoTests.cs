/*
 * Launches the app, selects the fourth tab and checks the legal screen on the main thread: its
 * label and text, a text view scrolled to the top, a link button that opens one URL, and a back
 * button that returns to the first tab.
 */
using System.Reflection;
using MobnathCore;
using UIKit;
using Xunit;

namespace VELSARA.Tests
{
	public class LegalInfoTests
	{
		[Fact]
		public void TheLegalTabShowsItsTextsFromTheTopOpensItsLinkAndGoesHome ()
		{
			var app = AppHost.Launch ();
			AppHost.OnMain (() => {
				// Set to true before the tab is selected, so the Assert.False below shows that
				// opening the screen clears it.
				UserdataStore.PutBool ("DefaultMobileRegistrationScreen", true);
				var tabs = (UITabBarController)app.Window.RootViewController;
				tabs.SelectedIndex = 3;
				var screen = (LegalInfoViewController)((UINavigationController)tabs.SelectedViewController).TopViewController;
				// Reads a non-public outlet property by reflection; a renamed outlet makes
				// GetProperty return null and the call throw.
				T Get<T> (string outlet) => (T)typeof (LegalInfoViewController).GetProperty (outlet, BindingFlags.Instance | BindingFlags.NonPublic).GetValue (screen);

				Assert.False (UserdataStore.GetBool ("DefaultMobileRegistrationScreen"));
				Assert.Equal ("Legal information", Get<UILabel> ("labInfo").Text);
				var text = Get<UITextView> ("txtInfo");
				Assert.StartsWith ("The terms of use", text.Text);
				Assert.Equal (0, (double)text.ContentOffset.Y);
				var link = Get<UIButton> ("btnLink");
				Assert.Equal ("TERMS AND PRIVACY", link.Title (UIControlState.Normal));

				link.SendActionForControlEvents (UIControlEvent.TouchUpInside);
				Assert.Equal ("https://velsara.example/legal", Assert.Single (UIApplication.SharedApplication.OpenedUrls));

				Get<UIButton> ("btnBack").SendActionForControlEvents (UIControlEvent.TouchUpInside);
				Assert.Equal (0, (int)tabs.SelectedIndex);
			});
		}
	}
}
