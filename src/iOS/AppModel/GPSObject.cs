namespace VELSARA.iOS.AppModel
{
	/// <summary>
	/// A GPS position as the app delegate keeps it (the current and the stored one).
	/// </summary>
	public class GPSObject
	{
	}
}
