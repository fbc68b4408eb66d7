using Foundation;
using UIKit;
using VELSARA.Core;

namespace VELSARA
{
	/// <summary>
	/// The NRDB settings: the custom emergency number. Saving keeps the number it replaces as the earlier one, and
	/// goes back to the main screen.
	/// </summary>
	[Register("TORDAVANSettingsWithNRDBViewController")]
	public class TORDAVANSettingsWithNRDBViewController : UIViewController
	{
		public MainViewController TopVC { get; set; }

		[Outlet]
		UITextField txtCustomEmergencyNumber { get; set; }

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();
			this.txtCustomEmergencyNumber.Text = TORDAVANConfig.Instance.CustomEmergencyNumber;
		}

		[Action("OnBtnSaveClicked:")]
		void OnBtnSaveClicked(NSObject sender)
		{
			var number = (this.txtCustomEmergencyNumber.Text ?? "").Trim();
			if (number.Length == 0)
			{
				number = TORDAVANConfig.CALL_NUMBER_IF_CUSTOM_NOT_CONFIGURED;
			}
			var config = TORDAVANConfig.Instance;
			if (number != config.CustomEmergencyNumber)
			{
				config.EarlierAssignedCustomEmergencyNumber = config.CustomEmergencyNumber;
				config.CustomEmergencyNumber = number;
			}
			this.NavigationController.PopToViewController(this.TopVC, true);
		}
	}
}
