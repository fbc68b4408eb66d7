/*
 * Writes warnings to the app log with a WARNING prefix.
 */
namespace VELSARA.Core
{
	public static class LoggerMgr
	{
		public static void Warning (string message)
		{
			MyLog.Write ("WARNING " + message);
		}
	}
}
