using Foundation;
using MBProgressHUD;
using UIKit;

namespace VELSARA
{
	public partial class MemberViewController
	{
		public override void ViewWillAppear (bool animated)
		{
			base.ViewWillAppear (animated);
			txtEmailOrMobile.Text = NSUserDefaults.StandardUserDefaults.StringForKey ("MemberEmailOrMobile") ?? "";
		}

		void DoClosePickers ()
		{
			View.EndEditing (true);
		}

		/// <summary>
		/// The member screen has no picker: what it holds is the address typed into its field, which is kept
		/// when the screen goes and given back when it shows again.
		/// </summary>
		void DoStorePickerStates ()
		{
			NSUserDefaults.StandardUserDefaults.SetString (txtEmailOrMobile.Text, "MemberEmailOrMobile");
		}

		ProgressHUD ShowProgressHUD (UIView view, string text)
		{
			var hud = new ProgressHUD (view) { LabelText = text, Mode = MBProgressHUDMode.Indeterminate, RemoveFromSuperViewOnHide = true };
			view.AddSubview (hud);
			hud.Show (true);
			return hud;
		}

		class ProgressHUD : MTMBProgressHUD
		{
			public ProgressHUD (UIView view) : base (view)
			{
			}

			public void Hide ()
			{
				Hide (true);
			}
		}
	}
}
