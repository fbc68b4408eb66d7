using System;
using System.Timers;
using Foundation;
using UIKit;
using VELSARA.Core;

namespace VELSARA
{
	/// <summary>
	/// The main screen's call buttons: the version and call mode, the first request to the position
	/// proxy, the glow timers, the welcome message and the call itself.
	/// </summary>
	public partial class MainViewController
	{
		[Outlet]
		UIView mainView { get; set; }

		string TAG
		{
			get { return "MainViewController: "; }
		}

		bool NRDBVersion { get; set; }

		// The glow timer exists from the start, because the buttons stop it before the screen has set it up.
		System.Timers.Timer timers = new System.Timers.Timer(500);
		System.Timers.Timer noRingingButtonGlowTimer;
		bool glowOnOff;
		bool glowEmailOnOffRepeater;

		bool hasPlacedEmergencyCall;
		bool emergencyCallActive;
		string zCustomEmergencyNumberToCall;
		string emergencyNrPressed;

		bool tordavanRequestUnderWay;
		bool tordavanProxyAnswered;
		bool activatedBefore;

		/// <summary>The NRDB version is the Info.plist setting NRDBVersion, so both versions can be run.</summary>
		void CheckIfRunningNRDBVersion()
		{
			this.NRDBVersion = TORDAVANConfig.BoolSetting("NRDBVersion");
		}

		/// <summary>
		/// Until the position proxy has answered, asks it (one request at a time) for the alarm-central number; its
		/// answer, OnReturnedTORDAVANRequest, shows the call buttons. After the answer, shows the call buttons'
		/// container with the number that the calls go to.
		/// </summary>
		void InitializeUI()
		{
			if (this.tordavanProxyAnswered)
			{
				this.nrdbCallButtonsContainer.Hidden = false;
				this.labUserDefinedNumber.Text = TORDAVANConfig.Instance.CustomEmergencyNumber;
			}
			else if (!this.tordavanRequestUnderWay)
			{
				this.tordavanRequestUnderWay = true;
				AppDelegate.NetComm.RequestTORDAVANProxyAlarmCentralEmergencyNumber((success, requestCount) =>
					{
						this.tordavanRequestUnderWay = false;
						this.tordavanProxyAnswered = success;
						this.OnReturnedTORDAVANRequest(success, requestCount);
					}
				);
			}
		}

		void SetQuadaToCallsTORDAVANStatus()
		{
			this.quadaToCallsStatus = AppDelegate.NetComm.QuadaToCallsStatus;
		}

		void ChangeTextForQuadaToCalls(QuadaToCallsStatus status)
		{
			this.labNRDBInfo.Text = TORDAVANConfig.TXT_QUADATO_CALLS[status];
		}

		/// <summary>Shows the custom emergency number once it has changed (the settings screen changes it).</summary>
		void ShowTORDAVANNrDbSettingsIfCustomEmergencyNumberChanged()
		{
			var number = TORDAVANConfig.Instance.CustomEmergencyNumber;
			if (this.labUserDefinedNumber.Text != number)
			{
				MyLog.Debug(this.TAG + "Custom emergency number is now " + number);
				this.labUserDefinedNumber.Text = number;
			}
		}

		void OpenNRDBUrl()
		{
			UIApplication.SharedApplication.OpenUrl(new NSUrl(TORDAVANConfig.Setting("NRDBInfoURL")));
		}

		/// <summary>Every 500 ms the address button's glow turns on or off.</summary>
		void GPSTickAndToggleEmailGlow(object sender, ElapsedEventArgs e)
		{
			this.BeginInvokeOnMainThread(() =>
				{
					this.glowEmailOnOffRepeater = !this.glowEmailOnOffRepeater;
					this.AnimationGoToColor(this.glowEmailOnOffRepeater ? Colors.Primary : Colors.RedE1, this.btnAddress);
				}
			);
		}

		/// <summary>Once, 4 s after the call buttons show: the settings ("No Ringing") button glows red.</summary>
		void GPSTickAndToggleNoRingingButtonGlow(object sender, ElapsedEventArgs e)
		{
			this.BeginInvokeOnMainThread(() =>
				{
					this.glowOnOff = !this.glowOnOff;
					this.SettingsGlow(this.btnSettings, this.glowOnOff);
				}
			);
		}

		void AnimationGoToColor(UIColor color, UIView target)
		{
			UIView.Animate(0.4, () =>
				{
					((UIButton)target).SetTitleColor(color, UIControlState.Normal);
				}
				, null
			);
		}

		/// <summary>The welcome message of the first launch; after it, the screen starts.</summary>
		void ShowWelcomeMessage()
		{
			var alertController = UIAlertController.Create(TORDAVANConfig.TXT_WELCOME_TITLE, TORDAVANConfig.TXT_WELCOME_MESSAGE, UIAlertControllerStyle.Alert);
			alertController.AddAction(UIAlertAction.Create(TORDAVANConfig.TXT_COMMON_MSG_OK, UIAlertActionStyle.Default, (a) =>
				{
					TORDAVANConfig.Instance.WelcomeMessageShown = true;
					this.ProceedAfterWelcome();
				})
			);
			this.PresentViewController(alertController, true, null);
		}

		/// <summary>
		/// Dials the number that PlaceCall was given, marks the emergency call active and starts the in-call tracking.
		/// The callback gets the dialled URL once the phone has taken the call over.
		/// </summary>
		void MakeCall(Action<Uri> callback)
		{
			var url = "tel:" + this.zCustomEmergencyNumberToCall;
			this.emergencyCallActive = true;
			this.StartInCallTracking();
			UIApplication.SharedApplication.OpenUrl(new NSUrl(url), new NSDictionary(), (opened) =>
				{
					callback(new Uri(url));
				}
			);
		}

		/// <summary>True on the first activation after the observers are set up (that is after the welcome message).</summary>
		bool IsVeryFirstTime()
		{
			if (this.activatedBefore)
			{
				return false;
			}
			this.activatedBefore = true;
			return true;
		}
	}
}
