/*
 * Declares SpinnerUtil with two static methods, hideSpinner and hideSpinnerAlt, that each take a
 * progress HUD; both have empty bodies.
 */
namespace VELSARA.iOS.Util
{
	using Foundation;
    using ObjCRuntime;
    using UIKit;
    using MBProgressHUD;
    using VELSARA.iOS.AppModel;

    public class SpinnerUtil
    {

        public SpinnerUtil() 
		{
		}

		public static void hideSpinnerAlt(MTMBProgressHUD hud) 
		{
		}

        public static void hideSpinner(MTMBProgressHUD hud) 
		{	
        }
	}
}
