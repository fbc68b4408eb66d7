/*
 * Declares iOSUtil, which has only an empty parameterless constructor.
 */
namespace VELSARA.iOS.Util
{
	using Foundation;
    using ObjCRuntime;
    using UIKit;
    using VELSARA.iOS.AppModel;
    using VELSARA.iOS.Model;

    public class iOSUtil 
	{
		public iOSUtil() 
		{
		}
	}
}
