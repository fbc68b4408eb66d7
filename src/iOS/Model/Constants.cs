namespace VELSARA.iOS.Model
{
	public static class Constants
	{
		/// <summary>
		/// True in a Debug build: DebugUtil prints its timing lines only then.
		/// </summary>
#if DEBUG
		public static bool DEBUG { get { return true; } }
#else
		public static bool DEBUG { get { return false; } }
#endif
	}
}
