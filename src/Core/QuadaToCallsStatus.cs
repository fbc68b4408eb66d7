namespace VELSARA.Core
{
	/// <summary>Where the position proxy sends the QuadaTo emergency calls; the alarm central decides it.</summary>
	public enum QuadaToCallsStatus
	{
		NotDecided,
		CallsPolice113AndAmbulance,
		CallsAlarmCentral,
	}
}
