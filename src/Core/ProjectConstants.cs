using UIKit;

namespace VELSARA.Core
{
	public static class ProjectConstants
	{
		/// <summary>
		/// The stored scene-of-accident positions, under the data container (the file LoadSceneOfAccident reads).
		/// </summary>
		public const string FilePathSceneOfAccidentPositionFile = "OverallClosedPositions/json.txt";

		// Segue identifiers of Main.storyboard.
		public const string SegueAccidentCamViewController = "SegueAccidentCam";
		public const string SegueInfoViewController = "SegueInfo";
		public const string SegueMapViewController = "SegueMap";
		public const string DocumentPopupSegueIdentifier = "DocumentPopup";

		public const string NotificationLocalIdentifierWarningCallCenter = "WarningCallCenter";
		public const string AppNotificationKey = "AppNotification";

		public static bool IsRunningOniOS7AndAbove()
		{
			return UIDevice.CurrentDevice.CheckSystemVersion(7, 0);
		}
	}

	/// <summary>
	/// The keys of Configuration's settings.
	/// </summary>
	public static class ConfigurationSettings
	{
		public const string SettingsKeyPhoneNumberEmergency = "PhoneNumberEmergency";
		public const string SettingsKeyNotificationAccepted = "NotificationAccepted";
		public const string SettingsKeyBackgroundStarted = "BackgroundStarted";
		public const string SettingsKeyGPSPositionUpdated = "GPSPositionUpdated";
		public const string SettingsKeyFilePathToLocalDataContainer = "FilePathToLocalDataContainer";
		public const string SettingsKeyLanguage = "Language";
		public const string SettingsKeyUsername = "Username";
		public const string SettingsKeyIsFlashlightActive = "IsFlashlightActive";
		public const string SettingsKeyCallCentralName = "CallCentralName";
	}

	/// <summary>
	/// The control names under which the texts are kept (Setup.translations).
	/// </summary>
	public static class ControlNames
	{
		public const string locationNamePositionUpdated = "locationNamePositionUpdated";
		public const string notificationTitle = "notificationTitle";
		public const string notificationTitleWithOffice = "notificationTitleWithOffice";
	}

	/// <summary>
	/// The call buttons, in the order of Configuration's RootNodes.
	/// </summary>
	public enum ButtonArrangementSate
	{
		Left,
		Middle,
		Right
	}

	/// <summary>
	/// The tab shown on the screen's left side: the own position or the scene of an accident.
	/// </summary>
	public enum LeftState
	{
		MyPosition,
		SceneOfAccident
	}
}
