using CoreTelephony;

namespace VELSARA.Core.Telephony
{
	public static class CTServerConnection
	{
		/// <summary>
		/// The carrier of the phone's SIM, or null when there is none.
		/// </summary>
		public static object GetCellularStatus()
		{
			return new CTTelephonyNetworkInfo().SubscriberCellularProvider;
		}
	}
}
