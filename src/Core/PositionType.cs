namespace VELSARA.Core
{
	/// <summary>The GPS modes of the main screen: normal, and during and after an emergency call.</summary>
	public static class PositionType
	{
		public const int Normal = 0;
		public const int Emergency = 1;
	}
}
