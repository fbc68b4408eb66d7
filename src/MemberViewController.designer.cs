using Foundation;

namespace VELSARA
{
	public partial class MemberViewController
	{
		[Outlet]
		UIKit.UIButton btnAskMeLater { get; set; }

		[Outlet]
		UIKit.UIButton btnDontAskMeAgain { get; set; }
		
		[Outlet]
		UIKit.UIButton btnRegister { get; set; }

		[Outlet]
		UIKit.UILabel labHeder { get; set; }
		
		[Outlet]
		UIKit.UITextField txtEmailOrMobile { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (btnAskMeLater != null) {
				btnAskMeLater.Dispose ();
				btnAskMeLater = null;
			}

			if (btnDontAskMeAgain != null) {
				btnDontAskMeAgain.Dispose ();
				btnDontAskMeAgain = null;
			}

			if (btnRegister != null) {
				btnRegister.Dispose ();
				btnRegister = null;
			}

			if (labHeder != null) {
				labHeder.Dispose ();
				labHeder = null;
			}

			if (txtEmailOrMobile != null) {
				txtEmailOrMobile.Dispose ();
				txtEmailOrMobile = null;
			}
		}
	}
}
