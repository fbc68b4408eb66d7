/*
 * Tests the member screen opened by the main controller's btnMember: an entry is checked, sent to
 * a StubServer and stored, or the offer is postponed or turned down. Every screen action runs
 * through AppHost.OnMain. The helpers find the screen's only text field and its buttons by title
 * among its direct subviews. Alert reads the alert presented on the window's root and dismisses it
 * with its first action.
 */
using System.Linq;
using UIKit;
using VELSARA.Core;
using VELSARA.Server;
using Xunit;

namespace VELSARA.Tests
{
	public class MemberTests
	{
		/// <summary>
		/// The cast expects the member screen to be on top of the navigation stack right after the
		/// tap returns.
		/// </summary>
		static MemberViewController OpenMember (AppDelegate app)
		{
			return AppHost.OnMain (() => {
				app.MainController.btnMember.SendActionForControlEvents (UIControlEvent.TouchUpInside);
				return (MemberViewController)app.MainController.NavigationController.TopViewController;
			});
		}

		static void Tap (UIViewController screen, string title)
		{
			// Single with a title match throws if no button, or more than one, carries that title.
			AppHost.OnMain (() => screen.View.Subviews.OfType<UIButton> ().Single (b => b.Title (UIControlState.Normal) == title).SendActionForControlEvents (UIControlEvent.TouchUpInside));
		}

		static UITextField Field (UIViewController screen)
		{
			return AppHost.OnMain (() => screen.View.Subviews.OfType<UITextField> ().Single ());
		}

		/// <summary>The message of the alert in front, which is then tapped away.</summary>
		static string Alert (AppDelegate app)
		{
			// The message is returned after the tap, so the caller gets the text of the alert it
			// just dismissed.
			return AppHost.OnMain (() => {
				var alert = (UIAlertController)app.Window.RootViewController.PresentedViewController;
				alert.Tap (0);
				return alert.Message;
			});
		}

		[Fact]
		public void RegisterChecksTheEntryThenSubscribesAndCloses ()
		{
			var app = AppHost.Launch (serverUrl: StubServer.Start (0).Url);
			var member = OpenMember (app);
			var field = Field (member);
			Tap (member, "Register");
			Assert.Equal ("Please enter your e-mail address or mobile number.", Alert (app));
			// "a@b" is refused as an e-mail address and "0123" as a mobile number; each refusal
			// empties the field.
			foreach (var (entry, kind) in new[] { ("a@b", "email address"), ("0123", "mobile number") }) {
				AppHost.OnMain (() => field.Text = entry);
				Tap (member, "Register");
				Assert.StartsWith ("The " + kind + " is invalid.", Alert (app));
				Assert.Equal ("", field.Text);
			}

			// "+44 1234567" passes the check; success pops back to main, shows the thank-you
			// alert, hides btnMember, stores the entry as EmailSubscription and leaves no progress
			// HUD.
			AppHost.OnMain (() => field.Text = "+44 1234567");
			Tap (member, "Register");
			AppHost.WaitFor (() => app.MainController.NavigationController.TopViewController == app.MainController);
			Assert.Equal ("Thank you! You will get the VELSARA newsletter from now on.", Alert (app));
			AppHost.OnMain (() => {
				Assert.True (app.MainController.btnMember.Hidden);
				Assert.Equal ("+44 1234567", CacheMgr.EmailSubscription);
				Assert.DoesNotContain (member.View.Subviews, v => v is MBProgressHUD.MTMBProgressHUD);
			});
		}

		[Fact]
		public void RefusedRegistrationShowsTheErrorAndStays ()
		{
			// A server started and then stopped gives a URL whose requests fail, so the generic
			// error shows, the screen stays and nothing is stored.
			var server = StubServer.Start (0);
			server.Stop ();
			var app = AppHost.Launch (serverUrl: server.Url);
			var member = OpenMember (app);
			AppHost.OnMain (() => Field (member).Text = "+44 1234567");
			Tap (member, "Register");
			AppHost.WaitFor (() => app.Window.RootViewController.PresentedViewController != null);
			Assert.Equal ("Something went wrong. Please try again later.", Alert (app));
			AppHost.OnMain (() => {
				Assert.Same (member, app.MainController.NavigationController.TopViewController);
				Assert.Null (CacheMgr.EmailSubscription);
			});
		}

		[Fact]
		public void AskMeLaterKeepsTheOfferAndDontAskAgainEndsIt ()
		{
			var app = AppHost.Launch ();
			var member = OpenMember (app);
			// An entry that would be refused is typed but not registered; Ask me later keeps it in
			// the field for the next opening.
			AppHost.OnMain (() => Field (member).Text = "someone@");
			Tap (member, "Ask me later");
			AppHost.OnMain (() => Assert.Same (app.MainController, app.MainController.NavigationController.TopViewController));
			Assert.True (CacheMgr.AllowIntroductionWhenNoLogin);

			member = OpenMember (app);
			Assert.Equal ("someone@", Field (member).Text);
			Tap (member, "Don't ask again");
			AppHost.OnMain (() => Assert.Same (app.MainController, app.MainController.NavigationController.TopViewController));
			// Relaunch keeping data: the Don't ask again choice persists.
			AppHost.Launch (keepData: true);
			Assert.False (AppHost.OnMain (() => CacheMgr.AllowIntroductionWhenNoLogin));
		}
	}
}
