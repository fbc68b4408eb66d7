/*
 * Declares DeviceUtil, which has only an empty parameterless constructor.
 */
namespace VELSARA.iOS.Util
{
	using Foundation;
    using ObjCRuntime;
    using UIKit;
    using VELSARA.iOS.AppModel;
    
    public class DeviceUtil 
	{
		public DeviceUtil() 
		{
		}
	}
}
