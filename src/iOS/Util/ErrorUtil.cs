/*
 * Declares ErrorUtil with a static ShowError that takes a message; the method body is empty.
 */
namespace VELSARA.iOS.Util
{
	using System;

	using Foundation;
    using ObjCRuntime;
    using UIKit;
    using VELSARA.iOS.AppModel;

    public class ErrorUtil
    {

        public ErrorUtil() 
		{
		}

		public static void ShowError(String error) 
		{
		}
    }
}
