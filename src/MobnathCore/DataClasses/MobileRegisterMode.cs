namespace MobnathCore.DataClasses
{
	/// <summary>
	/// How the registration is completed (Info.plist "MobileRegisterMode"): in Call mode the register screen is left
	/// as soon as the PIN is confirmed.
	/// </summary>
	public enum MobileRegisterMode
	{
		Sms,
		Call
	}
}
