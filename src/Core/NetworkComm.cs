using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CoreLocation;
using Foundation;
using Newtonsoft.Json.Linq;
using VELSARA.Core.Communication;

namespace VELSARA.Core
{
	/// <summary>
	/// The client of the TORDAVAN position proxy (through CxHttpClient): the alarm-central number, the QuadaTo call
	/// status, the 4-digit response numbers, the emergency-position request and the tracking of the phone's last
	/// position. The proxy refuses a wrong key or PIN with status 403.
	/// </summary>
	public class NetworkComm
	{
		const int MAX_TORDAVAN_REQUEST_COUNTER = 5;
		const int TORDAVAN_REQUEST_RETRY_DELAY_MS = 1000;
		/// <summary>The sends in a row that ResetTrackingConsecutiveSendCounterToManyTimes allows.</summary>
		const int TRACKING_MANY_TIMES = 30;

		/// <summary>Seconds (of DateTime ticks) until which the last response number serves; 0.0 asks a fresh one.</summary>
		public static double TORDAVANProxyRequestTimeLimit { get; set; }
		/// <summary>The language the tracking requests carry.</summary>
		public static string LanguagePreference { get; set; }

		CxHttpClient client;
		Timer trackingTimer;
		int trackingSendIntervalSec;
		int trackingConsecutiveSendCounter;
		string response4DigitNumber;
		CLLocationCoordinate2D lastPosition;

		public int MaxTORDAVANRequestCounter
		{
			get { return MAX_TORDAVAN_REQUEST_COUNTER; }
		}

		public int TrackingSendIntervalSec
		{
			get { return this.trackingSendIntervalSec; }
			set
			{
				this.trackingSendIntervalSec = value;
				this.trackingTimer.Change(value * 1000, value * 1000);
			}
		}

		public int TrackingSendIntervalSecEmergencyCall
		{
			get { return TORDAVANConfig.IntSetting("TrackingSendIntervalSecEmergencyCall"); }
		}

		/// <summary>Where the proxy said the QuadaTo calls go, as last fetched.</summary>
		public QuadaToCallsStatus QuadaToCallsStatus { get; private set; }

		public bool HasPosition { get; private set; }

		/// <summary>The phone's last position, which the emergency request and the tracking send.</summary>
		public CLLocationCoordinate2D LastPosition
		{
			get { return this.lastPosition; }
			set
			{
				this.lastPosition = value;
				this.HasPosition = true;
			}
		}

		/// <summary>Kept across launches: the proxy's number is the fallback when the proxy cannot be used.</summary>
		public string TORDAVANProxyAlarmCentralEmergencyNumber
		{
			get { return NSUserDefaults.StandardUserDefaults.StringForKey("TORDAVANProxyAlarmCentralEmergencyNumber"); }
		}

		public void SetTORDAVANProxyAlarmCentralEmergencyNumber(string number)
		{
			NSUserDefaults.StandardUserDefaults.SetString(number, "TORDAVANProxyAlarmCentralEmergencyNumber");
		}

		public void InitializeWebClient()
		{
			this.client = new CxHttpClient();
			if (this.trackingTimer != null)
			{
				this.trackingTimer.Dispose();
			}
			this.trackingTimer = new Timer(this.SendTrackingPosition);
			this.TrackingSendIntervalSec = TORDAVANConfig.IntSetting("TrackingSendIntervalSec");
		}

		/// <summary>
		/// Fetches the alarm-central number, trying up to MaxTORDAVANRequestCounter times; onReturned gets whether it
		/// came and the number of requests made.
		/// </summary>
		public async void RequestTORDAVANProxyAlarmCentralEmergencyNumber(Action<bool, int> onReturned)
		{
			for (int requestCount = 1; ; requestCount++)
			{
				try
				{
					var answer = await this.client.PostAsync<JObject>("/proxy/alarmcentral", this.Credentials());
					this.SetTORDAVANProxyAlarmCentralEmergencyNumber((string)answer["number"]);
					onReturned(true, requestCount);
					return;
				}
				catch (Exception e)
				{
					MyLog.Error(this, "Request " + requestCount + " for the alarm-central number failed: " + e.Message);
					if (Refused(e) || requestCount >= this.MaxTORDAVANRequestCounter)
					{
						onReturned(false, requestCount);
						return;
					}
				}
				await Task.Delay(TORDAVAN_REQUEST_RETRY_DELAY_MS);
			}
		}

		/// <summary>True when the proxy has decided where the QuadaTo calls go (QuadaToCallsStatus).</summary>
		public async Task<bool> GetQuadaToCallsStatus()
		{
			try
			{
				var answer = await this.client.PostAsync<JObject>("/proxy/callsstatus", this.Credentials());
				this.QuadaToCallsStatus = (QuadaToCallsStatus)Enum.Parse(typeof(QuadaToCallsStatus), (string)answer["status"]);
			}
			catch (Exception e)
			{
				MyLog.Error(this, "No QuadaTo call status, it stays undecided: " + e.Message);
				this.QuadaToCallsStatus = QuadaToCallsStatus.NotDecided;
			}
			return this.QuadaToCallsStatus != QuadaToCallsStatus.NotDecided;
		}

		/// <summary>
		/// Asks the proxy for a fresh response number, which the next requests carry. Without one, the proxy does not
		/// accept the emergency request, so a failure is logged and the number dropped.
		/// </summary>
		public async Task RetrieveTORDAVANProxyResponse4DigitNumber()
		{
			try
			{
				var answer = await this.client.PostAsync<JObject>("/proxy/response", this.Credentials());
				this.response4DigitNumber = (string)answer["response"];
			}
			catch (Exception e)
			{
				MyLog.Error(this, "No fresh response number: " + e.Message);
				this.response4DigitNumber = null;
			}
		}

		/// <summary>
		/// Sends the phone's last position for an emergency call. The callback gets whether the proxy accepted it;
		/// without a position, or when the proxy refuses, that is false. A proxy that cannot be reached throws.
		/// </summary>
		public async Task RequestEmergencyPositionIfPossible(string key, string pin, string emergencyNumber, string emergencyType, string languagePreference, Action<bool> callback)
		{
			if (!this.HasPosition)
			{
				MyLog.Info("No position yet to send to the proxy");
				callback(false);
				return;
			}
			var position = this.LastPosition;
			JObject answer;
			try
			{
				answer = await this.client.PostAsync<JObject>("/proxy/emergency", new { key, pin, response = this.response4DigitNumber, emergencyNumber, emergencyType, language = languagePreference, latitude = position.Latitude, longitude = position.Longitude });
			}
			catch (HttpRequestException e) when (Refused(e))
			{
				MyLog.Error(this, "The proxy refused the emergency request: " + e.Message);
				callback(false);
				return;
			}
			callback((bool)answer["accepted"]);
		}

		public void ResetTrackingConsecutiveSendCounterToManyTimes()
		{
			this.trackingConsecutiveSendCounter = TRACKING_MANY_TIMES;
		}

		/// <summary>Each tick of the tracking timer sends the last position while the counter lasts.</summary>
		async void SendTrackingPosition(object state)
		{
			if (!this.HasPosition || this.trackingConsecutiveSendCounter <= 0)
			{
				return;
			}
			this.trackingConsecutiveSendCounter--;
			var position = this.LastPosition;
			try
			{
				await this.client.PostAsync<JObject>("/proxy/track", new { key = DummyDataIfSimulator.TORDAVANProxyKey, pin = DummyDataIfSimulator.TORDAVANProxyPIN, response = this.response4DigitNumber, language = LanguagePreference, latitude = position.Latitude, longitude = position.Longitude });
			}
			catch (Exception e)
			{
				MyLog.Error(this, "Tracking position not sent: " + e.Message);
			}
		}

		object Credentials()
		{
			return new { key = DummyDataIfSimulator.TORDAVANProxyKey, pin = DummyDataIfSimulator.TORDAVANProxyPIN };
		}

		/// <summary>The proxy answered with 403: it refuses the key or PIN.</summary>
		static bool Refused(Exception e)
		{
			return e is HttpRequestException && e.Message.StartsWith("403:");
		}
	}
}
