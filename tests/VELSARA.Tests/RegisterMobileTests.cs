/*
 * Tests the mobile-number registration screen. The constructor routes console output into a
 * StringWriter, launches the app against a new StubServer and pushes a fresh
 * RegisterMobileController from the storyboard onto the first tab. A PIN is requested through the
 * number field's keypad Done, read from the SMS line in the captured console and saved; the
 * registration stage in MobileAeroCore is then checked. Dispose restores the console and stops the
 * server. The console buffer holds every line written since the test started.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using CoreAnimation;
using MobnathCore;
using MobnathCore.DataClasses;
using UIKit;
using VELSARA.Server;
using Xunit;

namespace VELSARA.Tests
{
	/// <summary>The register screen, pushed on the Main tab as the main screen's button does, against the server stand-in,
	/// whose console (captured here) carries the SMS with the PIN.</summary>
	public class RegisterMobileTests : IDisposable
	{
		const string Number = "+47 41234567";
		readonly StubServer server = StubServer.Start (0);
		readonly StringWriter console = new StringWriter ();
		readonly TextWriter stdout = Console.Out;
		RegisterMobileController screen;

		public RegisterMobileTests ()
		{
			// Wrapped with TextWriter.Synchronized so that writes from several threads do not
			// interleave in the StringWriter.
			Console.SetOut (TextWriter.Synchronized (console));
			AppHost.Launch (serverUrl: server.Url);
			screen = Push ();
		}

		public void Dispose ()
		{
			Console.SetOut (stdout);
			server.Stop ();
		}

		/// <summary>
		/// Read through AppDelegate.current at each use, so it follows the controllers of the
		/// latest launch.
		/// </summary>
		static UINavigationController MainTab => (UINavigationController)((UITabBarController)AppDelegate.current.Window.RootViewController).ViewControllers [0];

		/// <summary>
		/// Returns the new screen; tests assign it to screen after a relaunch so that Get reads the
		/// current instance.
		/// </summary>
		static RegisterMobileController Push () => AppHost.OnMain (() => {
			var screen = (RegisterMobileController)MainTab.Storyboard.InstantiateViewController ("RegisterMobileController");
			MainTab.PushViewController (screen, true);
			return screen;
		});

		T Get<T> (string outlet) => (T)typeof (RegisterMobileController).GetProperty (outlet, BindingFlags.Instance | BindingFlags.NonPublic).GetValue (screen);

		void Tap (string button) => AppHost.OnMain (() => Get<UIButton> (button).SendActionForControlEvents (UIControlEvent.TouchUpInside));

		/// <summary>
		/// Items[2] of the field's accessory toolbar is tapped as the Done button, so this depends
		/// on the toolbar's item order.
		/// </summary>
		void KeypadDone (string field) => AppHost.OnMain (() => ((UIToolbar)Get<UITextField> (field).InputAccessoryView).Items [2].Tap ());

		/// <summary>Types the number, taps the keypad's Done and waits for the PIN form; returns the PIN from the SMS.</summary>
		string RequestPin ()
		{
			AppHost.OnMain (() => Get<UITextField> ("textFieldInputNumber").Text = Number);
			KeypadDone ("textFieldInputNumber");
			// Allows up to 8000 ms for the SMS round trip before the PIN field shows.
			AppHost.WaitFor (() => !Get<UITextField> ("textFieldInputPin").Hidden, 8000);
			// Matches the number without spaces; the greedy .* leaves the last four digits of the
			// line to the group, so "SMS to +4741234567: PIN 1234" gives "1234". With no match the
			// result is an empty string.
			return Regex.Match (console.ToString (), @"SMS to \+4741234567: .*(\d{4})").Groups [1].Value;
		}

		void SavePin (string pin)
		{
			AppHost.OnMain (() => Get<UITextField> ("textFieldInputPin").Text = pin);
			Tap ("btnSavePin");
		}

		void Register ()
		{
			SavePin (RequestPin ());
			// btnDelete showing marks a validated number.
			AppHost.WaitFor (() => !Get<UIButton> ("btnDelete").Hidden);
		}

		[Fact]
		public void RegisteringANumberShowsThePinFormThenTheValidatedNumberKeptAcrossLaunches ()
		{
			var pin = RequestPin ();
			Assert.Matches (@"^\d{4}$", pin);
			AppHost.OnMain (() => {
				Assert.Equal (Number, Get<UILabel> ("labEnteredNumber").Text);
				Assert.True (Get<UIButton> ("btnGetPin").Hidden);
				Assert.False (Get<UIButton> ("btnSavePin").Hidden);
			});
			SavePin (pin);
			AppHost.WaitFor (() => !Get<UIButton> ("btnDelete").Hidden);
			AppHost.OnMain (() => {
				Assert.Equal (Number, Get<UILabel> ("labEnteredNumber").Text);
				Assert.False (Get<UITextField> ("textFieldInputNumber").UserInteractionEnabled);
				Assert.Equal (Stage.Validated, MobileAeroCore.Core.Mobile.MobileRegisterStage);
			});
			// Waits for the server's console line saying that PIN sending to this number has
			// stopped.
			AppHost.WaitFor (() => console.ToString ().Contains ("No more PIN calls or SMS to +4741234567"));

			// Back keeps the validation; the next launch shows the registered number.
			Tap ("btnBack");
			AppHost.OnMain (() => Assert.Single (MainTab.ViewControllers));
			AppHost.Launch (keepData: true, serverUrl: server.Url);
			screen = Push ();
			AppHost.OnMain (() => {
				Assert.False (Get<UIButton> ("btnDelete").Hidden);
				Assert.Equal (Number, Get<UILabel> ("labEnteredNumber").Text);
			});
		}

		[Fact]
		public void AWrongPinShowsTheFailureAndGoesBackToTheRoot ()
		{
			var pin = RequestPin ();
			// Adds one modulo 10000 and pads to four digits, so the PIN always differs: 9999
			// becomes "0000".
			SavePin (((int.Parse (pin) + 1) % 10000).ToString ("D4"));
			// A wrong PIN pops back to the tab's root with the HUD on the window; the stage
			// returns to NotValidated while the number is kept for the next push.
			AppHost.WaitFor (() => MainTab.ViewControllers.Length == 1);
			AppHost.OnMain (() => Assert.Contains (AppDelegate.current.Window.Subviews.OfType<MBProgressHUD.MTMBProgressHUD> (),
				hud => !hud.Hidden && hud.LabelText == "The PIN is not correct."));
			Assert.Equal (Stage.NotValidated, MobileAeroCore.Core.Mobile.MobileRegisterStage);
			screen = Push ();
			AppHost.OnMain (() => Assert.Equal (Number, Get<UILabel> ("labEnteredNumber").Text));
		}

		[Fact]
		public void BackWhileWaitingForThePinFormAbandonsTheRegistration ()
		{
			AppHost.OnMain (() => Get<UITextField> ("textFieldInputNumber").Text = Number);
			KeypadDone ("textFieldInputNumber");
			// NotValidated is the stage while the PIN form is awaited.
			AppHost.WaitFor (() => MobileAeroCore.Core.Mobile.MobileRegisterStage == Stage.NotValidated);
			Tap ("btnBack");
			// The screen reads the stage every 4 seconds: two reads pass.
			Thread.Sleep (9000);
			Assert.Equal (Stage.NotRegistered, MobileAeroCore.Core.Mobile.MobileRegisterStage);
		}

		[Fact]
		public void CancelOnThePinFormGoesBackToNumberEntry ()
		{
			RequestPin ();
			Tap ("btnCancel");
			AppHost.OnMain (() => {
				var field = Get<UITextField> ("textFieldInputNumber");
				Assert.False (field.Hidden);
				Assert.Equal ("", field.Text);
				Assert.Equal (44, (double)field.Frame.Height);
				Assert.Equal (44, (double)Get<UILabel> ("labEnteredNumber").Frame.Height);
				Assert.True (Get<UITextField> ("textFieldInputPin").Hidden);
				Assert.False (Get<UIButton> ("btnGetPin").Hidden);
			});
		}

		[Fact]
		public void DeleteForgetsTheNumberAndShowsNotRegistered ()
		{
			Register ();
			Tap ("btnDelete");
			AppHost.OnMain (() => {
				Assert.Null (MobileAeroCore.Core.Mobile.MobileNumber);
				Assert.Equal (Stage.NotRegistered, MobileAeroCore.Core.Mobile.MobileRegisterStage);
				Assert.True (Get<UIButton> ("btnDelete").Hidden);
				Assert.False (Get<UIButton> ("btnGetPin").Hidden);
				Assert.False (Get<UITextField> ("textFieldInputNumber").Hidden);
				Assert.True (Get<UITextField> ("textFieldInputNumber").UserInteractionEnabled);
			});
		}

		[Fact]
		public void DoneOnAnEmptyFieldShakesAndAnInvalidNumberIsRefused ()
		{
			// Done on the empty field starts a shake stored under the key "position" that animates
			// transform.translation.x from 0 to 15; no HUD text reaches the console.
			KeypadDone ("textFieldInputNumber");
			AppHost.OnMain (() => {
				var shake = (CABasicAnimation)Get<UITextField> ("textFieldInputNumber").Layer.AnimationForKey ("position");
				Assert.Equal ("transform.translation.x", shake.KeyPath);
				Assert.Equal ("0", shake.From.ToString ());
				Assert.Equal ("15", shake.To.ToString ());
				Assert.DoesNotContain ("HUD", console.ToString ());
			});

			// "12" is refused: btnGetPin pops back to the root with the invalid-number HUD, and no
			// SMS line appears.
			AppHost.OnMain (() => Get<UITextField> ("textFieldInputNumber").Text = "12");
			Tap ("btnGetPin");
			AppHost.WaitFor (() => MainTab.ViewControllers.Length == 1);
			AppHost.OnMain (() => Assert.Contains (AppDelegate.current.Window.Subviews.OfType<MBProgressHUD.MTMBProgressHUD> (),
				hud => hud.LabelText == "This is not a valid mobile number."));
			Assert.DoesNotContain ("SMS to", console.ToString ());
		}
	}
}
