namespace VELSARA.Core
{
	/// <summary>The log of the member and developer screens: the app's log (MyLog), at warning level.</summary>
	public static class LoggerMgr
	{
		public static void Warning (string message)
		{
			MyLog.Write ("WARNING " + message);
		}
	}
}
