// TEMPORARY placeholders for what src/AppDelegate.cs needs from namespaces another branch writes
// (CoreLocation, CoreTelephony, AddressBook); deleted before this branch is merged.
using Foundation;

namespace CoreLocation
{
	public class CLLocationManager : NSObject { }
	public class CLLocation : NSObject { }
	public class CLGeocoder : NSObject { }
}

namespace CoreTelephony
{
	public class CTTelephonyNetworkInfo : NSObject { }
	public class CTCallCenter : NSObject { }
}

namespace AddressBook
{
	public class ABAddressBook { }
}
