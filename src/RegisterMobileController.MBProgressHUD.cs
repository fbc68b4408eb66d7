using System;
using UIKit;
using MobnathCore;

namespace VELSARA
{
	public partial class RegisterMobileController
	{
		/// <summary>
		/// The app-wide loading and failure HUD, shown over the window with the MBProgressHUD binding.
		/// Name lookup: RegisterMobileController.cs writes MBProgressHUD.ShowLoading() without a using for it, while
		/// MBProgressHUD is also the binding's top-level namespace. A type of this name in VELSARA would break the
		/// "using MBProgressHUD;" inside namespace VELSARA.iOS.Util (SpinnerUtil.cs), and one in an imported namespace
		/// loses to the binding's namespace; a type nested in this controller is found first and breaks neither.
		/// </summary>
		static class MBProgressHUD
		{
			static global::MBProgressHUD.MTMBProgressHUD loading;

			static global::MBProgressHUD.MTMBProgressHUD Show (global::MBProgressHUD.MBProgressHUDMode mode, string text)
			{
				UIWindow window = UIApplication.SharedApplication.Delegate.Window;
				var hud = new global::MBProgressHUD.MTMBProgressHUD (window) { Mode = mode, LabelText = text, RemoveFromSuperViewOnHide = true };
				window.AddSubview (hud);
				hud.Show (true);
				return hud;
			}

			public static void ShowLoading ()
			{
				loading = Show (global::MBProgressHUD.MBProgressHUDMode.Indeterminate, null);
			}

			public static void HideLoading ()
			{
				if (loading != null)
					loading.Hide (true);
				loading = null;
			}

			/// <summary>
			/// Shows the message for two seconds.
			/// </summary>
			public static void ShowFailure (string message)
			{
				Show (global::MBProgressHUD.MBProgressHUDMode.Text, message).Hide (true, 2);
			}

			public static void ShowFailure (Exception exception)
			{
				ShowFailure (I18n.Get (MobileAeroCore.Core.Context.Locals.GetErrorString (exception.Message), true));
			}
		}
	}
}
