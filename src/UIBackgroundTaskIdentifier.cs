namespace VELSARA
{
	/// <summary>
	/// The identifier of a background task that UIApplication began; Invalid when there is none.
	/// </summary>
	public enum UIBackgroundTaskIdentifier : long
	{
		Invalid = 0
	}
}
