using Foundation;

namespace VELSARA
{
	public partial class DeveloperViewController
	{
		[Outlet]
		UIKit.UILabel labReception1 { get; set; }
		[Outlet]
		UIKit.UILabel labReception2 { get; set; }
		[Outlet]
		UIKit.UILabel labReception3 { get; set; }
		[Outlet]
		UIKit.UILabel labReception4 { get; set; }
		[Outlet]
		UIKit.UILabel labReception5 { get; set; }
		[Outlet]
		UIKit.UISwitch swiReception { get; set; }
	}
}
