/*
 * Newsletter sign-up row. The user types an e-mail address or a mobile number, and each edit
 * leaves the send button enabled only while the entry validates. The two buttons post
 * notifications that InfoViewController handles: one declines, and the other carries the entry
 * under the key email.
 */
using System;
using System.CodeDom.Compiler;
using CoreGraphics;
using Foundation;
using UIKit;

namespace VELSARA
{
	[Register ("NewsletterTableCell")]
	public partial class NewsletterTableCell : UITableViewCell
	{
		//
		// PRIVATE METHODS
		//

		[Action("OnNoThankyouClicked:")]
		void OnNoThankyouClicked(NSObject sender) {
			// InfoViewController answers by setting the newsletter state to 0 and rebuilding its
			// table without this row.
			NSNotificationCenter.DefaultCenter.PostNotificationName("NewsletterNoThankyouHasClicked", this, null);
		}
		
		[Action("OnSendClicked:")]
		void OnSendClicked(NSObject sender) {
			NotifySendClicked();
		}
		
		void NotifySendClicked() {
			// Hides the keyboard before the entry is checked and any alert is shown.
			txtEmailOrMobile.ResignFirstResponder();
			string email = this.txtEmailOrMobile.Text;
			// An e-mail entry must split into exactly two parts around one '@'; a mobile number
			// (the field's other content type) is sent as it is.
			string[] components = email.Split(new char[] { '@' });
			if ((txtEmailOrMobile.TextContentType == UITextContentType.EmailAddress) && (components.Length != 2)) {
				UIAlertView alert = new UIAlertView("Nelze registrovat, email je nekompletní (nebo chybí zavináč)", "", null, "OK", null);
                alert.Show();
				return;
			}
			// InfoViewController registers the complete address on this name.
			NSNotificationCenter.DefaultCenter.PostNotificationName("NewsletterSendHasClicked", this, NSDictionary.FromObjectAndKey(new NSString(email), new NSString("email")));
		}

		[Action("OnEmailOrMobileNumberChanged:")]
		void OnEmailOrMobileNumberChanged(NSObject sender) {
			// Runs on each edit, so the mode and the send button always follow the current text.
			var identifierWithMobileNumber = UITextContentType.TelephoneNumber;
			var identifierWithoutMobileNumber = UITextContentType.EmailAddress;
			// Content type is used as a mode flag: phone by default, e-mail when the entry has an '@'.
			txtEmailOrMobile.TextContentType = identifierWithMobileNumber;
			if (!StuffStatics.isEmpty(txtEmailOrMobile.Text) && txtEmailOrMobile.Text.Contains("@"))
				txtEmailOrMobile.TextContentType = identifierWithoutMobileNumber;
			// Validate
			if (txtEmailOrMobile.TextContentType == identifierWithMobileNumber) {
				// phonenumber
				if (UIStatics.Utils.isValidMobile(txtEmailOrMobile.Text)) {
					// Enabled at full alpha and disabled at 0.75, the same pair that Setup starts
					// from.
					btnSend.Enabled = true;
					btnSend.Alpha = 1.0f;
				} else {
					btnSend.Enabled = false;
					btnSend.Alpha = 0.75f;
				}
			} else {
				// email
				if (UIStatics.Utils.isValidEmail(txtEmailOrMobile.Text)) {
					btnSend.Enabled = true;
					btnSend.Alpha = 1.0f;
				} else {
					btnSend.Enabled = false;
					btnSend.Alpha = 0.75f;
				}
			}
		}

		//
		// PUBLIC METHODS
		//

		public void Setup() {
			// A new or reused cell starts with sending disabled until an edit validates.
			btnSend.Enabled = false;
			btnSend.Alpha = 0.75f;
		}
	}

	public partial class NewsletterTableCell : UITableViewCell
	{
		#region Designer Outlets

		[Outlet]
		private UIButton btnNoThanks {
			get;
			set;
		}

		[Outlet]
		private UIButton btnSend {
			get;
			set;
		}

		[Outlet]
		private UILabel labHeader {
			get;
			set;
		}

		[Outlet]
		private UITextField txtEmailOrMobile {
			get;
			set;
		}

		void ReleaseDesignerOutlets ()
		{
			if (btnNoThanks != null) {
				btnNoThanks.Dispose ();
				btnNoThanks = null;
			}

			if (btnSend != null) {
				btnSend.Dispose ();
				btnSend = null;
			}

			if (labHeader != null) {
				labHeader.Dispose ();
				labHeader = null;
			}

			if (txtEmailOrMobile != null) {
				txtEmailOrMobile.Dispose ();
				txtEmailOrMobile = null;
			}
		}
		#endregion
	}
}
