// Stand-in for iOS's CoreTelephony framework: the calls and the carrier are those fed to it (FeedCall, FeedCarrier).
// As on iOS, the handlers run off the main thread: on the thread that feeds them, and a call center or network info
// that nothing holds any more is collected and hears nothing.
using System;
using System.Runtime.CompilerServices;
using Foundation;

namespace CoreTelephony
{
	public class CTCall : NSObject
	{
		internal CTCall (string callState)
		{
			CallState = callState;
		}

		public static NSString StateDialing { get; } = new NSString ("CTCallStateDialing");
		public static NSString StateIncoming { get; } = new NSString ("CTCallStateIncoming");
		public static NSString StateConnected { get; } = new NSString ("CTCallStateConnected");
		public static NSString StateDisconnected { get; } = new NSString ("CTCallStateDisconnected");

		public string CallState { get; private set; }
	}

	public class CTCallCenter : NSObject
	{
		static readonly ConditionalWeakTable<CTCallCenter, object> centers = new ConditionalWeakTable<CTCallCenter, object> ();

		public CTCallCenter ()
		{
			centers.Add (this, null);
		}

		public Action<CTCall> CallEventHandler { get; set; }

		/// <summary>Test hook: the phone's call is now in this state (one of CTCall's State names); every call center hears it.</summary>
		public static void FeedCall (string callState)
		{
			Console.WriteLine ("[iOS] call " + callState.Replace ("CTCallState", "").ToLowerInvariant ());
			var call = new CTCall (callState);
			foreach (var center in centers)
				center.Key.CallEventHandler?.Invoke (call);
		}
	}

	/// <summary>A carrier; one made with new knows nothing of the SIM, as on iOS.</summary>
	public class CTCarrier : NSObject
	{
		public CTCarrier ()
		{
		}

		internal CTCarrier (string carrierName, string mobileCountryCode, string mobileNetworkCode)
		{
			CarrierName = carrierName;
			MobileCountryCode = mobileCountryCode;
			MobileNetworkCode = mobileNetworkCode;
		}

		public string CarrierName { get; private set; }
		public string MobileCountryCode { get; private set; }
		public string MobileNetworkCode { get; private set; }
	}

	public class CTTelephonyNetworkInfo : NSObject
	{
		static readonly ConditionalWeakTable<CTTelephonyNetworkInfo, object> infos = new ConditionalWeakTable<CTTelephonyNetworkInfo, object> ();
		static CTCarrier carrier;

		public CTTelephonyNetworkInfo ()
		{
			infos.Add (this, null);
		}

		/// <summary>The carrier of the SIM; null until one is fed.</summary>
		public CTCarrier SubscriberCellularProvider { get { return carrier; } }
		public Action<CTCarrier> SubscriberCellularProviderDidUpdateNotifier { get; set; }

		/// <summary>Test hook: the phone now has the SIM of this carrier; every network info's notifier hears it.</summary>
		public static void FeedCarrier (string carrierName, string mobileCountryCode, string mobileNetworkCode)
		{
			Console.WriteLine ("[iOS] carrier " + carrierName + " (" + mobileCountryCode + " " + mobileNetworkCode + ")");
			var fed = carrier = new CTCarrier (carrierName, mobileCountryCode, mobileNetworkCode);
			foreach (var info in infos)
				info.Key.SubscriberCellularProviderDidUpdateNotifier?.Invoke (fed);
		}

		/// <summary>Test hook: the phone has no SIM, so no carrier is known until one is fed.</summary>
		public static void RemoveCarrier () => carrier = null;
	}
}
