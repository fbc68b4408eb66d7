namespace VELSARA.Core.Database
{
	/// <summary>
	/// A position on the earth, in degrees.
	/// </summary>
	public class Location
	{
		public Location(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude
		{
			get;
			set;
		}

		public double Longitude
		{
			get;
			set;
		}
	}
}
