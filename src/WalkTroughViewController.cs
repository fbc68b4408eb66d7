using Foundation;
using UIKit;

namespace VELSARA
{
	/// <summary>The hints on the main screen's use, shown from its info button; Close goes back to it.</summary>
	[Register("WalkTroughViewController")]
	public class WalkTroughViewController : UIViewController
	{
		public MainViewController HomeViewController { get; set; }

		[Action("OnBtnCloseClicked:")]
		void OnBtnCloseClicked(NSObject sender)
		{
			this.NavigationController.PopToViewController(this.HomeViewController, true);
		}
	}
}
