/*
 * Declares CryptoUtil, which has only an empty parameterless constructor.
 */
namespace VELSARA.iOS.Util
{
	using System.Security.Cryptography;

	using Foundation;
    using ObjCRuntime;
    using UIKit;
    using VELSARA.iOS.AppModel;

    public class CryptoUtil
    {
        public CryptoUtil()
        {

        }

    }
}
