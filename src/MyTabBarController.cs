using Foundation;
using UIKit;

namespace VELSARA
{
	/// <summary>
	/// The window's root: one tab per top screen (Main, TORDAVAN113, Info, Legal, Developer), as Main.storyboard lays them out.
	/// </summary>
	[Register ("MyTabBarController")]
	public class MyTabBarController : UITabBarController
	{
	}
}
