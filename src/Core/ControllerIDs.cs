namespace VELSARA.Core
{
	/// <summary>The storyboard IDs of the screens that are opened by code.</summary>
	public static class ControllerIDs
	{
		public const string TORDAVANSettingsWithNRDBController = "TORDAVANSettingsWithNRDBViewController";
		public const string MobileRegistrerController = "RegisterMobileController";
		public const string MemberController = "MemberViewController";
	}
}
