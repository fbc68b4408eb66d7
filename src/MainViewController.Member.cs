using Foundation;
using UIKit;
using VELSARA.Core;

namespace VELSARA
{
	public partial class MainViewController
	{
		/// <summary>Opens the member screen; MemberViewController hides it once a registration succeeds.</summary>
		[Outlet]
		public UIButton btnMember { get; set; }

		/// <summary>The developer screen's simulated reception, as last kept.</summary>
		public bool DebugReceptionOn { get; set; } = CacheMgr.DebugReceptionOn;

		[Action("OnBtnMemberClicked:")]
		void OnBtnMemberClicked(NSObject sender)
		{
			var memberVC = this.Storyboard.InstantiateViewController(ControllerIDs.MemberController) as MemberViewController;
			memberVC.SetParent(this);
			base.NavigationController.PushViewController(memberVC, true);
		}

		/// <summary>Closes the member screen and returns to this screen.</summary>
		public void DidFinishLoginViewController()
		{
			base.NavigationController.PopToRootViewController(true);
			this.MemberViewFinished();
		}
	}
}
