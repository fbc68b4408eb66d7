/*
 * Shows a prompt asking the user to register for a newsletter with an email address or mobile
 * number, or to dismiss the prompt. SetParent must be called first, since every way out of the
 * screen, including the right bar button, hands control back through the parent's
 * DidFinishLoginViewController. Registering validates the input, calls the backend asynchronously
 * and, on success, records the subscription in the cache and hides the parent's member button.
 */
using System;
using System.Text.RegularExpressions;
using MessageUI;
using VELSARA.Core;
using UIKit;
using Foundation;

namespace VELSARA
{
	[Register ("MemberViewController")]
	public partial class MemberViewController : UIViewController
	{
		MainViewController parent = null;

		public void SetParent (MainViewController controller)
		{
			parent = controller;
		}
		
		#region Custom methods

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
		}

		public override void ViewDidAppear (bool animated)
		{
			base.ViewDidAppear (animated);

			Title = "Become a member";
			NavigationItem.LeftBarButtonItem = NavigationItem.BackBarButtonItem = null;
			NavigationItem.RightBarButtonItem = new UIBarButtonItem (Translation.GetLabel ("search_result_title_back"), UIBarButtonItemStyle.Plain, delegate { parent.DidFinishLoginViewController (); });

			SetupKeyboardRemoveListener ();
			SetupLanguage ();
			SetupSnapshotMode ();

			btnAskMeLater.Layer.CornerRadius = 2.0f;
			btnAskMeLater.Layer.BorderWidth = 0.5f;
			btnAskMeLater.Layer.BorderColor = new CoreGraphics.CGColor (1.0f, 1.0f, 1.0f, 0.3f);
			btnDontAskMeAgain.Layer.CornerRadius = 2.0f;
			btnDontAskMeAgain.Layer.BorderWidth = 0.5f;
			btnDontAskMeAgain.Layer.BorderColor = new CoreGraphics.CGColor (1.0f, 1.0f, 1.0f, 0.3f);
			btnRegister.Layer.CornerRadius = 2.0f;
			btnRegister.Layer.BorderWidth = 0.5f;
			btnRegister.Layer.BorderColor = new CoreGraphics.CGColor (1.0f, 1.0f, 1.0f, 0.3f);
		}
		#endregion

		void SetupKeyboardRemoveListener ()
		{
		}
	
		[Action ("OnBtnAskMeLaterClicked:")]
		void OnBtnAskMeLaterClicked (Foundation.NSObject sender)
		{
			DoClosePickers ();

			this.parent.DidFinishLoginViewController ();
		}
		
		[Action ("OnBtnDontAskAgainClicked:")]
		void OnBtnDontAskAgainClicked (Foundation.NSObject sender)
		{
			DoClosePickers ();

			// Turns off the introduction prompt for logged-out use before closing, which is the
			// only difference from asking later.
			CacheMgr.AllowIntroductionWhenNoLogin = false;
			this.parent.DidFinishLoginViewController ();
		}
		
		[Action ("OnBtnRegisterClicked:")]
		void OnBtnRegisterClicked (Foundation.NSObject sender)
		{
			DoClosePickers ();

			if (string.IsNullOrEmpty (txtEmailOrMobile.Text)) {
				AlertMgr.ShowCustomAlert (Translation.GetLabel ("sidemenu_member_alert_msg"));
			} else {
				Regex emailRegex = new Regex (@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$");
				Regex mobileRegex = new Regex (@"^((\s*\+)[0-9]{1,9})?(\s*[0-9]){5,9}$");
				if (txtEmailOrMobile.Text.Contains ("@")) {
 					if (!emailRegex.IsMatch (txtEmailOrMobile.Text)) {
						AlertMgr.ShowCustomAlert ("The email address is invalid. Please \r\nensure that it contains a valid @ and full stop.");
						// Invalid input is wiped and the field focused again so the user can
						// retype; the screen stays open.
						txtEmailOrMobile.Text = "";
						txtEmailOrMobile.BecomeFirstResponder ();
						return;
					} 
				} else {
					if (!mobileRegex.IsMatch (txtEmailOrMobile.Text)) {
						AlertMgr.ShowCustomAlert ("The mobile number is invalid. Please \r\nensure that it includes a valid +international dialing code followed by numbers.");
						txtEmailOrMobile.Text = "";
						txtEmailOrMobile.BecomeFirstResponder ();
						return;
					}
				}

				// do registration
				DoPerformRegNewsletter (txtEmailOrMobile.Text.Trim());
			}
		}
		
		void SetupLanguage ()
		{
			btnAskMeLater.SetTitle (Translation.GetLabel("sidemenu_member_ask_me_later"), UIControlState.Normal);
			btnAskMeLater.SetTitle (Translation.GetLabel("sidemenu_member_ask_me_later"), UIControlState.Highlighted);
			btnDontAskMeAgain.SetTitle (Translation.GetLabel("sidemenu_member_dont_ask_me"), UIControlState.Normal);
			btnDontAskMeAgain.SetTitle (Translation.GetLabel("sidemenu_member_dont_ask_me"), UIControlState.Highlighted);
			btnRegister.SetTitle (Translation.GetLabel("sidemenu_member_register"), UIControlState.Normal);
			btnRegister.SetTitle (Translation.GetLabel("sidemenu_member_register"), UIControlState.Highlighted);
			labHeder.Text = Translation.GetLabel("sidemenu_member_alert_title");
			txtEmailOrMobile.Placeholder = Translation.GetLabel("sidemenu_member_input");
		}

		void SetupSnapshotMode ()
		{
			var pointDetails = CacheMgr.SnapshotInitiatorPointDetails;
			// Any non-empty caller hides the don't-ask-again button; ask-later is hidden only when
			// ShowDismissNow is true, and shown when it is null or false.
			btnDontAskMeAgain.Hidden = !string.IsNullOrEmpty (pointDetails.Caller);
			btnAskMeLater.Hidden =  pointDetails.ShowDismissNow == null ? false : pointDetails.ShowDismissNow.Value;
		}
		
		[System.Diagnostics.DebuggerStepThrough]
		async void DoPerformRegNewsletter (string email)
		{
			// The value may be a mobile number as well as an email, since the register handler
			// passes either, trimmed. The progress HUD is hidden before the result is checked, so
			// it goes away on both success and failure.
			var hud = ShowProgressHUD (View, "Subscribing");
			var ret = await new Backend ().RegNewsletter (email);
			hud.Hide ();

			if (ret != null) {
				// The member button goes once the backend has registered the entry.
				this.parent.btnMember.Hidden = true;
				CacheMgr.EmailSubscription = email;
				AlertMgr.ShowCustomAlert ((await new Translation ().GetTranslation ("NewsSubscribmsg", "12.0.0.0")).label.ToString ());
				LoggerMgr.Warning (ret);
				this.parent.DidFinishLoginViewController ();
			} else {
				// A null backend result counts as failure: a generic error is shown and the screen
				// stays open.
				AlertMgr.ShowAlertError ();
			}
		}

		public override void ViewWillDisappear (bool animated)
		{
			// Pickers are closed before the view leaves; their states are stored only after it has
			// gone.
			DoClosePickers ();
		}

		public override void ViewDidDisappear (bool animated)
		{
			DoStorePickerStates ();
		}
	}
}
