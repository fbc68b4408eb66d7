/*
 * Runs the main screen: it tracks the GPS position, turns it into a displayed address, and places
 * emergency calls. After the first appearance, ProceedAfterWelcome creates the glow timer,
 * registers app-state observers and starts location updates. Each update flows through
 * HandleLocationsUpdated into UpdateGPSPositionAndAlsoAddressIfSignificantChange and, once the
 * position has moved far enough, into a reverse geocode whose result lands in SetAddressText. A
 * call button goes through PrepareForEmergencyCall, which uses
 * TORDAVANConfig.Instance.EmergencyCallInCommitted to ignore repeat taps; when NRDBVersion is true
 * the position is first sent to the proxy, with retries, before DoPlaceCall and PlaceCall rewrite
 * the address-book emergency contacts and dial. State is shared with AppDelegate.NetComm,
 * TORDAVANConfig.Instance and the static NetworkComm.TORDAVANProxyRequestTimeLimit, which several
 * handlers reset to 0.0.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using CoreGraphics;
using Foundation;
using UIKit;
using MapKit;
using CoreLocation;
using AddressBook;
using VELSARA.Core;
using CoreTelephony;
using ObjCRuntime;

namespace VELSARA
{
	[Register("MainViewController")]
	public partial class MainViewController : UIViewController
	{
		#region View lifecycle

		/// <summary>
		/// Full-screen map created in SetupMap, starting fully transparent; mapWidth and mapHeight
		/// hold the view size taken at that moment.
		/// </summary>
		MKMapView mapMapView;
		nfloat mapWidth;
		nfloat mapHeight;

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			ViewCommon.AddGradientToView(this.View);

			this.viewOverMapTop.BackgroundColor = Colors.PurpleSemitransparent;
			this.viewOverMapBottom.BackgroundColor = Colors.PurpleSemitransparent;

			// a good idea to promptly run, because if internet connection does not come before 2-3 seconds, networking will not work initially
			AppDelegate.NetComm.InitializeWebClient();

			this.mainView.Frame = new CGRect(0, 0, View.Frame.Width, View.Frame.Height);

			// HandleOnEnteredForeground runs this check again on every return to the foreground,
			// so NRDBVersion is re-evaluated while the app runs.
			this.CheckIfRunningNRDBVersion();
		}

		public override void ViewWillDisappear(bool animated)
		{
			base.ViewWillDisappear(animated);
			MyLog.Write("View will disappear");
		}

		public override void ViewDidDisappear(bool animated)
		{
			base.ViewDidDisappear(animated);
			MyLog.Write("View did disappear");	
		}

		public override void ViewWillAppear(bool animated)
		{
			base.ViewWillAppear(animated);
			MyLog.Write("View will appear");
			// ViewWillAppear also runs when a pushed settings or registration screen is popped, so
			// the address search query and the map tap recognizer are reset on every return.
			this.ResetAddressSearchQuery();
			this.RemoveMapTouchedGestureRecognizer();
		}

		/// <summary>
		/// Guards the welcome flow so ShowWelcomeMessageIfFirstLoad runs once per controller
		/// instance, on the first ViewDidAppear.
		/// </summary>
		bool viewHasBeenLoadedBefore;
		/// <summary>
		/// Starts as NotDecided; InitializeNRDBUI asks the server only while it is still
		/// NotDecided, and DoPlaceCall and Call113OldVersion may set it to
		/// CallsPolice113AndAmbulance.
		/// </summary>
		QuadaToCallsStatus quadaToCallsStatus = QuadaToCallsStatus.NotDecided;

		public override void ViewDidAppear(bool animated)
		{
			MyLog.Write("View did appear");
			base.ViewDidAppear(animated);

			if (!this.viewHasBeenLoadedBefore)
			{
				this.viewHasBeenLoadedBefore = true;
				this.ShowWelcomeMessageIfFirstLoad();
			}
				
			// InitializeUI runs on every appearance while the NRDB call-button container is
			// hidden, not only on the first one.
			if (this.nrdbCallButtonsContainer.Hidden)
			{
				this.InitializeUI();
			}
		}

		void ProceedAfterWelcome()
		{
			// Order matters: CheckForAppSettings creates the timer that SetupGlowTimers,
			// KillGlowTimers and the settings and registration handlers call Stop on, so it must
			// run before any of them; SetupPosition starts GPS last, after observers and the
			// language preference are in place.
			this.CheckForAppSettings();
			this.SetupObservers();
			this.SetupAddress();
			this.SetupLocationImage();
			this.SetupLanguage();
			this.SetupPosition(PositionType.Normal);
		}

		/// <summary>
		/// async void: the caller gets control back at the awaited server query and cannot wait for
		/// the status to be decided; the code after the await resumes on the UI thread, which the
		/// polling started at the end relies on.
		/// </summary>
		async void InitializeNRDBUI()
		{
			this.viewOverMapTop.Hidden = true;
			this.viewOverMapBottom.Hidden = true;
			this.vieMapContainer.Hidden = false;

			this.labNRDBInfo.Hidden = false;
			this.btnNRDBInfo.Hidden = false;

			// The server is asked only while the status is undecided; the status moves to the
			// TORDAVAN status only when that call returns true and a custom emergency number is
			// configured, otherwise it stays as it was.
			if (this.quadaToCallsStatus == QuadaToCallsStatus.NotDecided)
			{
				bool decidedServer = await AppDelegate.NetComm.GetQuadaToCallsStatus();
				if (decidedServer)
				{
					if (TORDAVANConfig.Instance.CustomEmergencyNumber != null)
					{
						this.SetQuadaToCallsTORDAVANStatus();
					}
				}
			}
			// The info button is shown in every case; it is enabled only for
			// CallsPolice113AndAmbulance, so any other status shows it disabled.
			this.ChangeTextForQuadaToCalls(this.quadaToCallsStatus);
			if (this.quadaToCallsStatus == QuadaToCallsStatus.CallsPolice113AndAmbulance)
			{
				this.btnInfoOver.Hidden = false;
				this.btnInfoOver.Enabled = true;
			}
			else
			{
				this.btnInfoOver.Hidden = false;
				this.btnInfoOver.Enabled = false;
			}
			this.keepPollingForCustomEmergencyNumber = true;
			this.PollForCustomEmergencyNumberChange();
		}

		/// <summary>
		/// Read at the start of every poll step; setting it false ends the chain, though a step
		/// already in its one-second sleep still runs its check once more before stopping.
		/// </summary>
		bool keepPollingForCustomEmergencyNumber;
		void PollForCustomEmergencyNumberChange()
		{
			// Each step sleeps one second on a thread-pool thread, then runs the check and
			// schedules the next step on the synchronization context captured here; the method
			// must be entered on the UI thread so the check, which touches UIKit, runs there.
			if (this.keepPollingForCustomEmergencyNumber)
			{
				System.Threading.Tasks.Task.Run(() =>
					{
						System.Threading.Thread.Sleep(1000);
					}
				).ContinueWith(task =>
					{
						this.ShowTORDAVANNrDbSettingsIfCustomEmergencyNumberChanged();
						this.PollForCustomEmergencyNumberChange();
					}
				, TaskScheduler.FromCurrentSynchronizationContext()); 
			}
		}

		/// <summary>
		/// InitializeUI runs first for both modes; without NRDBVersion the overlays fade in over
		/// half a second and the address button is enabled and starts glowing only once that fade
		/// completes.
		/// </summary>
		void ShowCallButtons()
		{
			this.InitializeUI();

			if (!this.NRDBVersion)
			{
				this.btnCall.Hidden = true;
				this.viewOverMapTop.Hidden = false;
				this.viewOverMapBottom.Hidden = false;

				UIView.Animate(0.5, 0, UIViewAnimationOptions.CurveLinear, () =>    
					{
						this.viewOverMapTop.Alpha = 1f;
						this.viewOverMapBottom.Alpha = 1f;
					}
					, () =>
					{
						this.btnAddress.Enabled = true;
						this.RedTextGlow(this.btnAddress);
					}
				);
				// The glow timers start right away, while the overlay fade is still running.
				this.SetupGlowTimers();
			}
			else
			{
				this.InitializeNRDBUI();
			}
		}

		void OnReturnedTORDAVANRequest(bool success, int requestCount)
		{
			if (!success)
			{
				return;
			}

			// The call buttons appear only for a successful reply whose request count is within
			// MaxTORDAVANRequestCounter. Any other reply leaves the UI unchanged.
			bool requestAccepted = requestCount <= AppDelegate.NetComm.MaxTORDAVANRequestCounter;
			if (requestAccepted)
			{
				this.ShowCallButtons();
			}
		}

		// Held here: iOS stops a call center's events once it is collected.
		CTCallCenter callCenter;

		/// <summary>
		/// Replaces callCenter with a new instance on each call and routes its events to
		/// OnCallCenterEventOccured; SetGPSSettingsForEmergencyCall calls this too, so every
		/// handled disconnect sets up a fresh call center.
		/// </summary>
		void StartInCallTracking()
		{
			this.hasPlacedEmergencyCall = true;
			this.callCenter = new CTCallCenter();
			callCenter.CallEventHandler = this.OnCallCenterEventOccured;
		}

		/// <summary>
		/// Only a disconnect while emergencyCallActive is set changes anything; the dialing,
		/// incoming and connected states just log the number stored by PlaceCall.
		/// </summary>
		void OnCallCenterEventOccured(CTCall call)
		{
			if (call.CallState == CTCall.StateDialing)
			{
				MyLog.Info("hasPlacedEmergencyCall = DIALING " + this.zCustomEmergencyNumberToCall);
			}
			else if (call.CallState == CTCall.StateIncoming)
			{
				MyLog.Info("hasPlacedEmergencyCall = INCOMING " + this.zCustomEmergencyNumberToCall);
			}
			else if (call.CallState == CTCall.StateConnected)
			{
				MyLog.Info("hasPlacedEmergencyCall = CONNECTED " + this.zCustomEmergencyNumberToCall);
			}
			else if (call.CallState == CTCall.StateDisconnected)
			{
				MyLog.Info("hasPlacedEmergencyCall = DISCONNECTED " + this.zCustomEmergencyNumberToCall);
				// Clearing the flag before switching settings means later disconnect events leave
				// tracking alone until emergencyCallActive is set again.
				if (this.emergencyCallActive)
				{
					this.emergencyCallActive = false;
					this.SetGPSSettingsForEmergencyCall();
				}
			}
			
		}

		/// <summary>
		/// Moves tracking to emergency mode: the send counter is reset, the send interval becomes
		/// the emergency-call interval, and GPS restarts in Emergency mode, where StartGPSTracking
		/// does not set DesiredAccuracy.
		/// </summary>
		void SetGPSSettingsForEmergencyCall()
		{
			AppDelegate.NetComm.ResetTrackingConsecutiveSendCounterToManyTimes();
			AppDelegate.NetComm.TrackingSendIntervalSec = AppDelegate.NetComm.TrackingSendIntervalSecEmergencyCall;
			this.positionType = PositionType.Emergency;
			this.SetupPosition(PositionType.Emergency);

			this.hasPlacedEmergencyCall = true;
			this.StartInCallTracking();


		}

		#endregion
		#region User actions
	    
		[Action("OnBtnNRDBInfoClicked:")]
		void OnBtnNRDBInfoClicked(NSObject sender)
		{
			this.OpenNRDBUrl();
		}

		[Action("OnInfoOverTouchDown:")]
		void OnInfoOverTouchDown(NSObject sender)
		{
			MyLog.Write("***** OVER");
			this.btnSettingsOver.Hidden = false;
			this.btnSettingsOver.Enabled = true;
			ViewCommon.Fade(this.btnSettingsOver, ViewCommon.FadeTo.Visible);
			ViewCommon.Fade(this.btnSettings, ViewCommon.FadeTo.Invisible);
			this.labUserDefinedNumber.TextColor = Colors.RedE1;
			this.labUserDefinedNumber.Font = Fonts.roboto_regular(38f);
			// The red regular font and the 4-point upward nudge are undone only by
			// OnInfoOverTouchUpInside, so the two handlers must stay paired.
			this.labUserDefinedNumber.Center = new CGPoint(this.labUserDefinedNumber.Center.X, this.labUserDefinedNumber.Center.Y - 4);
		}

		[Action("OnInfoOverTouchUpInside:")]
		void OnInfoOverTouchUpInside(NSObject sender)
		{
			// Reverses the touch-down state before the alert is shown.
			this.btnSettingsOver.Hidden = true;
			this.btnSettingsOver.Enabled = false;
			ViewCommon.Fade(this.btnSettingsOver, ViewCommon.FadeTo.Invisible);
			ViewCommon.Fade(this.btnSettings, ViewCommon.FadeTo.Visible);

			this.labUserDefinedNumber.TextColor = Colors.Primary;
			this.labUserDefinedNumber.Font = Fonts.roboto_light(38f);
			this.labUserDefinedNumber.Center = new CGPoint(this.labUserDefinedNumber.Center.X, this.labUserDefinedNumber.Center.Y + 4);

			var alertController = UIAlertController.Create(TORDAVANConfig.TXT_EMRGENCY_CALLS_BY_QUADATO_INFO, "Valgt nummer = numret til politiet", UIAlertControllerStyle.Alert);
			// The change action opens the settings screen by calling the settings button's
			// touch-up handler directly; the cancel action does nothing.
			alertController.AddAction(UIAlertAction.Create(TORDAVANConfig.TXT_EMRGENCY_CALLS_BY_QUADATO_CHANGE, UIAlertActionStyle.Default, (a) => 
				{
					this.OnBtnSettingsTouchUpInside(sender);
				})
			);
			alertController.AddAction(UIAlertAction.Create(TORDAVANConfig.TXT_EMRGENCY_CALLS_BY_QUADATO_CANCEL, UIAlertActionStyle.Default, (obj) => {})
			);
			this.PresentViewController(alertController, true, null);
		}
			
		[Action("OnBtnSettingsTouchDown:")]
		void OnBtnSettingsTouchDown(NSObject sender)
		{
			// Mirror of the info-over pair: touch down shows btnInfoOver and nudges the label up 4
			// points, and OnBtnSettingsTouchUpInside moves it back down.
			this.btnInfoOver.Hidden = false;
			this.btnInfoOver.Enabled = true;
			ViewCommon.Fade(this.btnInfoOver, ViewCommon.FadeTo.Visible);
			ViewCommon.Fade(this.btnInfo, ViewCommon.FadeTo.Invisible);
			this.labUserDefinedNumber.TextColor = Colors.RedE1;
			this.labUserDefinedNumber.Font = Fonts.roboto_regular(38f);
			this.labUserDefinedNumber.Center = new CGPoint(this.labUserDefinedNumber.Center.X, this.labUserDefinedNumber.Center.Y - 4);
		}

		[Action("OnBtnSettingsTouchUpInside:")]
		void OnBtnSettingsTouchUpInside(NSObject sender)
		{
			MyLog.Write("***** Info");
			// timers must already exist here; CheckForAppSettings creates it in
			// ProceedAfterWelcome. Stopping it keeps the glow ticks from running while the
			// settings screen covers this view.
			this.timers.Stop();
			this.btnInfoOver.Hidden = true;
			this.btnInfoOver.Enabled = false;
			ViewCommon.Fade(this.btnInfoOver, ViewCommon.FadeTo.Invisible);
			ViewCommon.Fade(this.btnInfo, ViewCommon.FadeTo.Visible);
			this.labUserDefinedNumber.TextColor = Colors.Primary;
			this.labUserDefinedNumber.Font = Fonts.roboto_light(38f);
			this.labUserDefinedNumber.Center = new CGPoint(this.labUserDefinedNumber.Center.X, this.labUserDefinedNumber.Center.Y + 4);

			// The settings controller gets this controller as TopVC and is pushed onto the
			// navigation stack, so NavigationController must be set.
			var settingsVC = this.Storyboard.InstantiateViewController(ControllerIDs.TORDAVANSettingsWithNRDBController) as TORDAVANSettingsWithNRDBViewController;
			settingsVC.TopVC = this;     
			base.NavigationController.PushViewController(settingsVC, true);
		}

		[Action("OnBtnRegisterMobClicked:")]
		void OnBtnRegisterMobClicked(UIButton sender)
		{
			// Same requirement as the settings handler: timers must exist before Stop is called.
			this.timers.Stop();

			// The registration screen is pushed the same way, with TopVC pointing back at this
			// controller.
			var mobileRegistrerVC = this.Storyboard.InstantiateViewController(ControllerIDs.MobileRegistrerController) as RegisterMobileController;
			mobileRegistrerVC.TopVC = this;     
			base.NavigationController.PushViewController(mobileRegistrerVC, true);
		}

		[Action("OnBtn113Clicked:")]
		void OnBtn113Clicked(NSObject sender)
		{
			MyLog.Write(this.TAG + "OnBtn113Clicked");
			// Each call button passes its digits as a string plus the matching type constant;
			// PrepareForEmergencyCall decides whether the call goes out at once or after the
			// position is sent.
			this.PrepareForEmergencyCall("113", TORDAVANConfig.EMERGENCY_TYPE_113);
		}

		[Action("OnBtn110Clicked:")]
		void OnBtn110Clicked(NSObject sender)
		{
			MyLog.Write(this.TAG + "OnBtn110Clicked");
			this.PrepareForEmergencyCall("110", TORDAVANConfig.EMERGENCY_TYPE_110);
		}

		[Action("OnBtn112Clicked:")]
		void OnBtn112Clicked(NSObject sender)
		{
			MyLog.Write(this.TAG + "OnBtn112Clicked");
			this.PrepareForEmergencyCall("112", TORDAVANConfig.EMERGENCY_TYPE_112);
		}

		/// <summary>
		/// Dials CALL_NUMBER_IF_CUSTOM_NOT_CONFIGURED directly, skipping PrepareForEmergencyCall;
		/// it sets EmergencyCallInCommitted itself, so the call buttons are ignored until
		/// MakeCall's callback in PlaceCall clears it.
		/// </summary>
		void Call113OldVersion()
		{
			MyLog.Write("Running old QuadaTo version - about to call 113");
			this.quadaToCallsStatus = QuadaToCallsStatus.CallsPolice113AndAmbulance;
			this.ChangeTextForQuadaToCalls(this.quadaToCallsStatus);

			TORDAVANConfig.Instance.EmergencyCallInCommitted = true;

			// now we'll place a call
			TORDAVANConfig.Instance.CustomEmergencyNumber = TORDAVANConfig.CALL_NUMBER_IF_CUSTOM_NOT_CONFIGURED;

			this.ShowCallButtons();
			this.PlaceCall(TORDAVANConfig.CALL_NUMBER_IF_CUSTOM_NOT_CONFIGURED, TORDAVANConfig.EMERGENCY_TYPE_113);

		}

		#endregion
		#region "makes the email address & No Ringing button to glow."

		/// <summary>
		/// Runs only without NRDBVersion. timers ticks every 500 ms and repeats;
		/// noRingingButtonGlowTimer fires once, 4000 ms after being enabled. System.Timers.Timer
		/// raises Elapsed on a thread-pool thread, so any UIKit work in the handlers has to be sent
		/// to the main thread.
		/// </summary>
		void SetupGlowTimers()
		{
			if (this.NRDBVersion)
			{
				return;
			}
			this.glowOnOff = false;

			// Stop needs timers to exist already; the old instance is stopped before the field is
			// replaced so it no longer ticks.
			this.timers.Stop();

			this.timers = new System.Timers.Timer(500);
			this.glowEmailOnOffRepeater = false;
			this.glowOnOff = false;
			this.timers.Elapsed += this.GPSTickAndToggleEmailGlow;
			// Setting Enabled true already starts the timer; the later Start call has no further
			// effect on a running timer.
			this.timers.Enabled = true;
			this.timers.AutoReset = true;
			this.timers.Start();

			this.noRingingButtonGlowTimer = new System.Timers.Timer(4000);
			this.noRingingButtonGlowTimer.Elapsed += this.GPSTickAndToggleNoRingingButtonGlow;
			this.noRingingButtonGlowTimer.Enabled = true;
			// AutoReset false makes this a one-shot: it fires once, 4 seconds after Enabled is
			// set, and needs enabling again to fire again.
			this.noRingingButtonGlowTimer.AutoReset = false;
		}

		/// <summary>
		/// noRingingButtonGlowTimer is created only in SetupGlowTimers, so this must not run before
		/// that method has.
		/// </summary>
		void KillGlowTimers()
		{
			MyLog.Write("*** KillGlowTimers ***");
			this.timers.Stop();
			this.noRingingButtonGlowTimer.Stop();
		}

		void RedTextGlow(UIView target)
		{
			MyLog.Write(this.TAG + "TextGlow");

			this.AnimationGoToColor(Colors.RedE1, target);
		}

		/// <summary>
		/// goRed picks the target colour: true animates to RedE1, false back to Primary.
		/// </summary>
		void SettingsGlow(UIButton target, bool goRed)
		{
			MyLog.Write(this.TAG + "SettingsGlow");

			this.AnimationGoToColor(goRed ? Colors.RedE1 : Colors.Primary, target);
		}

		/// <summary>
		/// When the welcome message was shown before, setup proceeds at once; otherwise
		/// ShowWelcomeMessage takes over and ProceedAfterWelcome is not called from here.
		/// </summary>
		void ShowWelcomeMessageIfFirstLoad()
		{
			if (TORDAVANConfig.Instance.WelcomeMessageShown)
			{
				this.ProceedAfterWelcome();
				return;
			}
			this.ShowWelcomeMessage();
		}

		#endregion
		#region Calling respective emergency numbers

		/// <summary>
		/// EmergencyCallInCommitted covers one call attempt; a second tap while it is true returns
		/// at once. Without NRDBVersion the call goes out directly; with it, the position is sent
		/// to the proxy first and the call is placed from the callback.
		/// </summary>
		void PrepareForEmergencyCall(string inputEmergencyNumber, string emergencyType)
		{
			MyLog.Write("PrepareForEmergencyCall " + Convert.ToInt32(TORDAVANConfig.Instance.EmergencyCallInCommitted).ToString());
			if (TORDAVANConfig.Instance.EmergencyCallInCommitted)
			{
				return;
			}
			else
			{
				TORDAVANConfig.Instance.EmergencyCallInCommitted = true;

				if (!this.NRDBVersion)
				{
					this.DoPlaceCall(inputEmergencyNumber, emergencyType);
				}
				else
				{
					this.emergencyNrPressed = inputEmergencyNumber;
					// emergencyNrPressed records the pressed number; the reqCount of 0 makes the
					// first proxy attempt count as attempt 1.
					this.SendPositionToTORDAVANProxy(inputEmergencyNumber, emergencyType, () =>
						{
							// The flag is cleared before dialling; an exception from DoPlaceCall
							// is only logged, so nothing upstream sees the failure.
							TORDAVANConfig.Instance.EmergencyCallInCommitted = false;
							try
							{
								this.DoPlaceCall(inputEmergencyNumber, emergencyType);
							}
							catch (Exception e)
							{
								MyLog.Error(this, "DoPlaceCall Exception1");
							}
						}
						, 0
					);
				}
			}
		}

		/// <summary>
		/// A custom number equal to CALL_NUMBER_IF_CUSTOM_NOT_CONFIGURED switches the status label
		/// to CallsPolice113AndAmbulance before dialling; any other custom number leaves the status
		/// as it is.
		/// </summary>
		void DoPlaceCall(string number, string emergencyType)
		{
			if (TORDAVANConfig.Instance.CustomEmergencyNumber.Equals(TORDAVANConfig.CALL_NUMBER_IF_CUSTOM_NOT_CONFIGURED))
			{
				this.quadaToCallsStatus = QuadaToCallsStatus.CallsPolice113AndAmbulance;
				this.ChangeTextForQuadaToCalls(this.quadaToCallsStatus);
			}
			this.PlaceCall(number, emergencyType);
		}

		delegate void SendPositionCallBack();

		/// <summary>
		/// async void: callers get control back at the first await and see no result or exception.
		/// Success runs the callback; a failed or exhausted request dials the alarm central number
		/// instead of the pressed one and never runs the callback, so EmergencyCallInCommitted is
		/// then cleared only by PlaceCall.
		/// </summary>
		async void SendPositionToTORDAVANProxy(string emergencyNumber, string emergencyType, SendPositionCallBack callback, int reqCount)
		{
			reqCount = reqCount + 1;
			// The current time in whole seconds taken from DateTime.Now ticks. It is compared on
			// the same scale as TORDAVANProxyRequestTimeLimit.
			var checkTime = new TimeSpan(DateTime.Now.Ticks).TotalSeconds;
			// A limit of 0.0, as set after a failure and on background and foreground changes,
			// always passes this test, so the 4-digit number is fetched again before the next
			// request.
			if (checkTime + TORDAVANConfig.TORDAVAN_REQUEST_TIMEOUT_IN_SECONDS > NetworkComm.TORDAVANProxyRequestTimeLimit)
			{
				await AppDelegate.NetComm.RetrieveTORDAVANProxyResponse4DigitNumber();
			}

			try
			{
				// The limit becomes now plus TORDAVAN_REQUEST_TIMEOUT_IN_SECONDS, on the same
				// seconds-since-DateTime-origin scale as checkTime.
				NetworkComm.TORDAVANProxyRequestTimeLimit = new TimeSpan(DateTime.Now.Ticks).TotalSeconds + TORDAVANConfig.TORDAVAN_REQUEST_TIMEOUT_IN_SECONDS;
				bool ok = false;
				// ok is read after the await: unless the callback has set it true by then, the
				// attempt counts as failed.
				await AppDelegate.NetComm.RequestEmergencyPositionIfPossible(DummyDataIfSimulator.TORDAVANProxyKey, DummyDataIfSimulator.TORDAVANProxyPIN, emergencyNumber, emergencyType, TORDAVANConfig.Instance.LanguagePreference, (bool success) =>
					{
						ok = success;
					}
				);
				if (!ok)
				{
					// On a reported failure the limit is reset so the next request refreshes the
					// 4-digit number, and the call goes to the alarm central number with the
					// original emergency type.
					NetworkComm.TORDAVANProxyRequestTimeLimit = 0.0;
					DoPlaceCall(AppDelegate.NetComm.TORDAVANProxyAlarmCentralEmergencyNumber, emergencyType);
				}
				else
				{
					callback();
				}
			}
			catch (Exception e)
			{

				// Retries only while reqCount is below TORDAVAN_REQUEST_RETRIES. With 3 retries,
				// attempts 1 and 2 each start another attempt, and attempt 3 gives up and dials
				// the alarm centre. The retry is not awaited, so this attempt returns at once.
				if (reqCount < TORDAVANConfig.TORDAVAN_REQUEST_RETRIES)
				{
					SendPositionToTORDAVANProxy(emergencyNumber, emergencyType, () => callback(), reqCount);
				}
				else
				{
					MyLog.Error(this, "SendPositionToTORDAVANProxy() Exception: " + e.Message);
					NetworkComm.TORDAVANProxyRequestTimeLimit = 0.0;
					DoPlaceCall(AppDelegate.NetComm.TORDAVANProxyAlarmCentralEmergencyNumber, emergencyType);
				}
			}
					
			return;
		}

		/// <summary>
		/// MakeCall takes no number argument; the number is left in zCustomEmergencyNumberToCall,
		/// which the call event log lines also print. Both branches clear EmergencyCallInCommitted
		/// in MakeCall's callback; with NRDBVersion the emergency contacts are rewritten first.
		/// </summary>
		void PlaceCall(string number, string emergencyType)
		{
			this.zCustomEmergencyNumberToCall = number;
			if (this.NRDBVersion)
			{
				// The alarm central contact is put back first; then, for a custom number, the
				// custom contact replaces the earlier one, and AddEmergencyContact also hands that
				// number to NetComm.SetTORDAVANProxyAlarmCentralEmergencyNumber.
				this.RestoreOldSecurityContacts();

				// if number is set to another emergency number than the ordinary one stored by TORDAVAN Proxy
				if (!TORDAVANConfig.Instance.CustomEmergencyNumber.Equals(TORDAVANConfig.CALL_NUMBER_IF_CUSTOM_NOT_CONFIGURED))
				{
					this.RemoveOldEmergencyNumber(TORDAVANConfig.Instance.CustomEmergencyNumber);
					this.StoreEmergencyContactToAddressBook(TORDAVANConfig.Instance.CustomEmergencyNumber);
				}

				MakeCall((System.Uri uri) =>
					{
						TORDAVANConfig.Instance.EmergencyCallInCommitted = false;
					}
				);
			}
			else
			{
				MakeCall((System.Uri uri) =>
					{
						TORDAVANConfig.Instance.EmergencyCallInCommitted = false;
					}
				);
			}
		}

		/// <summary>
		/// Removes the old emergency contacts and stores NetComm's alarm central number again as
		/// the emergency contact.
		/// </summary>
		void RestoreOldSecurityContacts()
		{
			MyLog.Debug("RestoreOldSecurityContacts: ");
			string emergencyNumber = AppDelegate.NetComm.TORDAVANProxyAlarmCentralEmergencyNumber;
			this.RemoveOldEmergencyNumber(emergencyNumber);
			this.StoreEmergencyContactToAddressBook(emergencyNumber);
		}

		/// <summary>
		/// Two removals: the earlier custom number by phone number, unless it equals
		/// emergencyNumber, and then the cached TheExistingCustomEmergencyPerson by Id when one is
		/// set.
		/// </summary>
		void RemoveOldEmergencyNumber(string emergencyNumber)
		{
			this.RemovePreviousEmergencyContacts(emergencyNumber);

			if (PersonController.TheExistingCustomEmergencyPerson != null)
			{
				
				PersonController.Instance.RemoveSpecificPersonFromAddressBook(PersonController.TheExistingCustomEmergencyPerson.Id);
				MyLog.Debug("Removed earlier assigned emergency contact from address book");
			}
			else
			{   
				MyLog.Debug("NOT Removed earlier assigned NEMERGENCY CONTACT to Address book");
			}
		}

		void StoreEmergencyContactToAddressBook(string emergencyNumber)
		{
			MyLog.Debug("2b Emergency number (storeEmergencyContactToAddressBook) addEmergencyContact: " + emergencyNumber);
			this.AddEmergencyContact(emergencyNumber);
			MyLog.Debug("Emergency number stored: " + emergencyNumber);
		}

		/// <summary>
		/// Adds the contact under EMERGENCY_CONTACT_NAME, caches the person found by that number in
		/// NrdbEmergencyServerPerson, and passes the number to NetComm as the alarm central number.
		/// </summary>
		void AddEmergencyContact(string emergencyNumber)
		{
			MyLog.Debug("3b Emergency number (addEmergencyContact): " + emergencyNumber);
			MyLog.Debug(this.TAG + "Add the number " + emergencyNumber + " to address book ");

			// add entry to address book received from server
			PersonController.Instance.AddPersonToAddressBook(PersonController.EMERGENCY_CONTACT_NAME, emergencyNumber);
			PersonController.NrdbEmergencyServerPerson = PersonController.Instance.GetPersonFromAddressBookByNumber(emergencyNumber);

			AppDelegate.NetComm.SetTORDAVANProxyAlarmCentralEmergencyNumber(emergencyNumber);
		}

		/// <summary>
		/// Nothing is removed when no earlier custom number is stored or when it equals the number
		/// about to be stored.
		/// </summary>
		void RemovePreviousEmergencyContacts(string emergencyNumber)
		{
			MyLog.Debug(this.TAG + "Remove previous Custom Emergency if there is defined one");
			var prevCustomEmergencyNumber = TORDAVANConfig.Instance.EarlierAssignedCustomEmergencyNumber;

			if (!StringUtils.StringIsNullOrEmpty(prevCustomEmergencyNumber) && !prevCustomEmergencyNumber.Equals(emergencyNumber))
			{
				MyLog.Debug(this.TAG + "There was one. Number '" + prevCustomEmergencyNumber + "' is removed.");
				PersonController.Instance.RemovePersonWithPhoneNumber(prevCustomEmergencyNumber);
			}
		}

		#endregion
		#region ** 1. Initialize view
        
		/// <summary>
		/// Creates the glow timer early so later Stop calls have an instance; it is not started
		/// here.
		/// </summary>
		void CheckForAppSettings()
		{
			this.timers = new System.Timers.Timer(500);
		}

		/// <summary>
		/// Each call adds a further registration for every name, so running it twice makes each
		/// handler fire twice per notification.
		/// </summary>
		void SetupObservers()
		{
			NSNotificationCenter.DefaultCenter.AddObserver((NSString)"onActivated", this.HandleOnActivatedOccured);
			NSNotificationCenter.DefaultCenter.AddObserver((NSString)"UIApplicationWillEnterForegroundNotification", this.HandleOnEnteredForeground);
			NSNotificationCenter.DefaultCenter.AddObserver((NSString)"UIApplicationDidEnterBackgroundNotification", this.HandleOnEnteredBackground);
		}
		void SetupAddress()
		{
			// An empty string counts as a known address in UpdateAddress, so no reverse geocode
			// runs until the position moves more than neededAccuracyConstant from
			// addressCoordinate; ResetGPSVariables uses null instead, which forces one.
			this.address = "";
		}
		void SetupLocationImage()
		{
			// Both images stay visible in the hierarchy, but the on image is fully transparent, so
			// only the off image shows.
			this.imgLocationOff.Hidden = false;
			this.imgLocationOn.Hidden = false;
			this.imgLocationOn.Alpha = 0F;
		}
		public void HandleOnActivatedOccured(NSNotification notification)
		{
			MyLog.Write("Activated occurred");
			// OnActivated runs only when IsVeryFirstTime returns true.
			if (this.IsVeryFirstTime())
			{
				this.OnActivated();
			}
		}

		public void HandleOnEnteredForeground(NSNotification notification)
		{
			MyLog.Write("Entered Foreground occurred");
			// A null address forces the next position update to geocode again, and the reset limit
			// makes the next proxy request refresh the 4-digit number.
			this.ResetGPSVariables();

			NetworkComm.TORDAVANProxyRequestTimeLimit = 0.0;
			this.StartGPSIfNotStartedAlreadyAfterActivated();
			this.CheckIfRunningNRDBVersion();
		}

		/// <summary>
		/// Stopping and dropping the location manager makes the next foreground entry start GPS
		/// tracking afresh.
		/// </summary>
		public void HandleOnEnteredBackground(NSNotification notification)
		{
			MyLog.Write("EnteredBackground occurred");
			this.locationManager?.StopUpdatingLocation();
			this.locationManager = null;

			// Resetting the limit makes the next proxy request refresh the 4-digit number first.
			NetworkComm.TORDAVANProxyRequestTimeLimit = 0.0;
			AppDelegate.NetComm.ResetTrackingConsecutiveSendCounterToManyTimes();
		}

		public void HandleOnResignActivation(NSNotification notification)
		{
			MyLog.Write("OnResignActivation occurred");
		}

		/// <summary>
		/// Builds the map, then asks for address-book access.
		/// </summary>
		void OnActivated()
		{
			this.ShowMap();
			this.SetupAddressBookConnection();
		}
			
		void ResetGPSVariables()
		{
			this.address = null;
		}

		void StartGPSIfNotStartedAlreadyAfterActivated()
		{
			// START GPS TRACKING
			if (this.locationManager == null)
			{
				this.StartGPSTracking();
			}
			else
			{
				MyLog.Write("GPSCoordinatesTextWrite() ");
				this.GPSCoordinatesTextWrite();
				this.UpdateGPSPositionAndAlsoAddressIfSignificantChange();
			}
		}

		void ShowMap()
		{
			this.SetupMap();
		}

		void SetupAddressBookConnection()
		{
			MyLog.Debug(this.TAG + "Setup Address book");
			// On denial only an alert is shown; the listener, test-node and cached-person setup
			// run only when access is granted.
			AddressBookController.Instance.ConnectIfPossible((bool granted, NSError error) =>
				{
					if (granted)
					{
						this.ProceedAfterAddressBookConnection();
					}
					else
					{
						new UIAlertView(TORDAVANConfig.TXT_ADDRESSBOOK_PERMISSION, "", null, TORDAVANConfig.TXT_COMMON_MSG_OK, null).Show();
					}
				}
			);

		}

		void ProceedAfterAddressBookConnection()
		{
			MyLog.Debug(this.TAG + "Address book granted ");

			AddressBookController.Instance.AddListenerForAddressBookChanges(new AddressBookListener(this));

			// The first granted connection adds the test-node contact and sets
			// HasUsedTheAppBefore; every later one removes the test node.
			if (!TORDAVANConfig.Instance.HasUsedTheAppBefore)
			{
				PersonController.Instance.AddMyTORDAVAN208006969ToAddressBook(TORDAVANConfig.TORDAVAN_PROXY_ALARM_CENTRAL_TEST_NODE_NUMBER);
				TORDAVANConfig.Instance.HasUsedTheAppBefore = true;
			}
			else
			{
				PersonController.Instance.RemoveTestNode();
			}

			// Caches the person for NetComm's current alarm central number; AddEmergencyContact
			// replaces it when a new emergency contact is stored.
			PersonController.NrdbEmergencyServerPerson = PersonController.Instance.GetPersonFromAddressBookByNumber(AppDelegate.NetComm.TORDAVANProxyAlarmCentralEmergencyNumber);
		}

		void SetupMap()
		{
			// The map covers the whole view and is added above its other subviews, but starts
			// fully transparent; each finished render tries the first zoom.
			this.mapMapView = new MKMapView(new CGRect(0, 0, this.View.Frame.Width, View.Frame.Height));
			this.mapWidth = this.View.Frame.Width;
			this.mapHeight = this.View.Frame.Height;
			this.View.AddSubview(this.mapMapView);
			this.mapMapView.Alpha = 0F;
			this.mapMapView.DidFinishRenderingMap += this.OnDidFinishRenderingMap;
		}

		void OnDidFinishRenderingMap(object sender, MKDidFinishRenderingMapEventArgs e)
		{
			DoMapZoomIfAllReadyAndNotAlreadyDoneAndMemeberNotVisibleForNonNRDBVersion();
		}

		void SetupLanguage()
		{
			NetworkComm.LanguagePreference = TORDAVANConfig.Instance.LanguagePreference;
		}

		void SetupRegisterMobileButton(bool numberIsRegistered)
		{
			// The registration button is hidden once the number is registered and shown otherwise.
			this.btnRegisterMobile.Hidden = numberIsRegistered;
		}
		/// <summary>
		/// positionType is stored before StartGPSTracking, which reads it; any value other than
		/// Normal or Emergency changes nothing and starts no tracking.
		/// </summary>
		void SetupPosition(int positionType)
		{
			if (positionType == PositionType.Normal)
			{
				this.positionType = PositionType.Normal;
				this.StartGPSTracking();               
			}
			else if (positionType == PositionType.Emergency)
			{
				this.positionType = PositionType.Emergency;
				this.StartGPSTracking();               
			}
		}

		/// <summary>
		/// With simulator dummy data set up, no manager is created; otherwise a new manager
		/// replaces the field on each call and its updates go to HandleLocationsUpdated.
		/// </summary>
		void StartGPSTracking()
		{
			if (!DummyDataIfSimulator.SetupSimulatorDummyData())
			{
				this.locationManager = new CLLocationManager();

				// GetPositionAlways runs only on iOS 8 or later.
				if (UIDevice.CurrentDevice.CheckSystemVersion(8, 0))
				{
					GetPositionAlways();
				}

				if (CLLocationManager.LocationServicesEnabled)
				{
					// Only Normal mode asks for ten-metre accuracy; Emergency leaves the new
					// manager at its default best accuracy.
					if (this.positionType == PositionType.Normal)
					{
						this.locationManager.DesiredAccuracy = CLLocation.AccuracyNearestTenMeters; // 10 meters       
					}
					this.locationManager.LocationsUpdated += this.HandleLocationsUpdated;
					this.locationManager.StartUpdatingLocation();
				}
			}
		}

		void HandleLocationsUpdated(object sender, CLLocationsUpdatedEventArgs e)
		{
			// The first reading after a GPS problem resets gpsProblemCounter to the acceptable
			// miss count and marks GPS as working again.
			if (!this.GPSIsOperatingNormally)
			{
				this.gpsProblemCounter = TORDAVANConfig.MISSING_CONSEQUTIVE_GPS_POSITION_ATTEMPTS_ACCEPTABLE;
				this.GPSIsOperatingNormally = true;
			}

			// The last element is the newest reading; prevCoordinate keeps the raw value while
			// currentCoordinate goes through FakeLocation, and the address check below uses
			// prevCoordinate.
			this.prevCoordinate = e.Locations[e.Locations.Length - 1].Coordinate;
			this.currentCoordinate = this.prevCoordinate;
			this.currentCoordinate = this.FakeLocation(this.currentCoordinate);
			this.GPSCoordinatesTextWrite();

			MyLog.Debug(this.TAG + "x1 Accuracy " + this.CurrentAccuracy + " Location " + this.prevCoordinate.Longitude + ", " + this.prevCoordinate.Latitude);

			this.UpdateGPSPositionAndAlsoAddressIfSignificantChange();
			// updateAddressAndPositionAfterCall forces one reverse geocode on the next reading and
			// is cleared first, so it fires once per setting.
			if (this.updateAddressAndPositionAfterCall)
			{
				this.updateAddressAndPositionAfterCall = false;
				this.GeoCoder_ReverseGeocodeCompletion();
			}
			this.DoMapZoomIfAllReadyAndNotAlreadyDoneAndMemeberNotVisibleForNonNRDBVersion();
		}

		#endregion

		public void MemberViewFinished()
		{
			// Without NRDBVersion, shows both overlays and starts the address and settings glows;
			// the null check skips this once the outlets have been released.
			if (!this.NRDBVersion)
			{
				if (this.viewOverMapTop != null)
				{
					this.viewOverMapTop.Hidden = false;
					this.viewOverMapBottom.Hidden = false;
					this.RedTextGlow(this.btnAddress);
					this.SettingsGlow(this.btnSettings, true);
				}
			}
		}

		void DoMapZoomIfAllReadyAndNotAlreadyDoneAndMemeberNotVisibleForNonNRDBVersion()
		{
			if (!this.NRDBVersion)
			{
				UIStoryboardSegue viewController = null;

				if (this.shortenZoomSequence)
				{
					MyLog.Debug(this.TAG + "Shorten down zoom!");
					viewController = null;
				}
				if (this.neverShowStartupTouchesOverlayView)
				{
					MyLog.Debug(this.TAG + "never show startupTouches!");
					viewController = null;
				}

				// The zoom happens at most once: mapIsAlreadyDisplayed is set before zooming,
				// PrepareForSegue sets it too so opening the walkthrough prevents it, and
				// pressedYesAlready also blocks it.
				if (this.allReady && !this.mapIsAlreadyDisplayed && !this.pressedYesAlready && viewController == null)
				{
					MyLog.Debug(this.TAG + "Do zooming...");
					this.mapIsAlreadyDisplayed = true;
					this.ZoomInToCurrentLocation();
				}
				else
				{
					MyLog.Debug(this.TAG + "...do NOT zooming...");
				}
			}
		}

		void UpdateAddress()
		{
			MyLog.Debug("UpdateAddress()");

			// A known address is kept until the position has moved significantly from where it
			// was looked up. Setting address to null, as ResetGPSVariables does, forces a new
			// reverse geocode.
			if (this.address != null && this.distanceFromAddressCoordinate <= this.neededAccuracyConstant)
			{
				MyLog.Debug(this.TAG + "Address decided earlier. Display again. NOT do some GeoCoder_ReverseGeocodeCompletion");
			}
			else
			{
				MyLog.Debug(this.TAG + "No address. GeoCoder_ReverseGeocodeCompletion start...");

				// The address button stays disabled until SetAddressText enables it with a found
				// address; getAddressAttempts counts each lookup started.
				this.btnAddress.Enabled = false;

				this.getAddressAttempts++;

				this.GeoCoder_ReverseGeocodeCompletion();
			}
		}

		/// <summary>
		/// Error and no-placemark results both show UNKNOWN_LOCATION_TEXT_ID with the button
		/// disabled; SetAddressText also stores that text in address, so no new lookup runs until
		/// the position moves beyond neededAccuracyConstant.
		/// </summary>
		void GeocodeCompleteHandler(CLPlacemark[] placemarks, NSError error)
		{
			MyLog.Debug("Geocode complete");

			// Some system error occurred:
			if (error != null)
			{
				MyLog.Error(this,"CLGeocodeCompletionHandler Error: " + error);
				this.IfCurrentLocationUnknownTrySetCurrentLocationNow();

				this.SetAddressText(TORDAVANConfig.UNKNOWN_LOCATION_TEXT_ID);
				return;
			}

			if (placemarks != null && placemarks.Length > 0)
			{
				var p = placemarks[0];

				int parsedStreetNumber;
				// SubThoroughfare carries the street number; a missing or non-numeric value gives
				// null.
				int? streetNumber = Int32.TryParse(p.SubThoroughfare, out parsedStreetNumber) ? parsedStreetNumber : (int?)null;

				var areaOfInterest = (p.AreasOfInterest != null && p.AreasOfInterest.Length > 0) ? p.AreasOfInterest[0] : null;
				var address = string.IsNullOrEmpty((streetNumber == null) ? (areaOfInterest ?? p.Thoroughfare) : p.Thoroughfare) ? null : p.Thoroughfare;
				// area joins postal code and locality with a space; with address "Main St", postal
				// code "1234" and locality "Town" the button reads "Main St i 1234 Town".
				var area = p.PostalCode + " " + p.Locality;

				// addressDisplay pairs the street with the distance in metres from the address
				// coordinate, for example "Main St, 12 m".
				this.addressDisplay = address + ", " + this.distanceFromAddressCoordinate + " m"; 

				MyLog.Info(this.TAG + "Placemark count: " + placemarks.Length + " address: " + address + ", area: " + area + ". First: " + placemarks[0].PostalCode);

				this.SetAddressText(address + " i " + area, true);
			}

			else
			{
				MyLog.Debug(this.TAG + "No placemarks found.");
				SetAddressText(TORDAVANConfig.UNKNOWN_LOCATION_TEXT_ID);
			}
		}

		/// <summary>
		/// Writes the title, enables or disables the button, and stores the text as address, which
		/// UpdateAddress and the position check treat as a known address.
		/// </summary>
		void SetAddressText(string text, bool enabled)
		{
			MyLog.Write("AddressText Set : " + text);

			this.btnAddress.SetTitle(text, UIControlState.Normal);
			this.btnAddress.Enabled = enabled;
			this.address = text;
		}

		/// <summary>
		/// Id-based overload: the text comes from TranslateIdToText and the button is always
		/// disabled.
		/// </summary>
		void SetAddressText(int addressTextConst)
		{
			this.SetAddressText(this.TranslateIdToText(addressTextConst), false);
		}

		/// <summary>
		/// Shows the unknown text for both coordinates and disables the address button.
		/// </summary>
		void PositionTextUnknown()
		{
			this.btnAddress.Enabled = false;                        
			this.labLocationEast.Text = TORDAVANConfig.TXT_UNKNOWN;
			this.labLocationNorth.Text = TORDAVANConfig.TXT_UNKNOWN;
		}
			
		/// <summary>
		/// The distance is measured from prevCoordinate to addressCoordinate; a missing address or
		/// a distance beyond neededAccuracyConstant triggers UpdateAddress, so with a 50 m
		/// constant, 30 m keeps the address and 80 m looks it up again.
		/// </summary>
		void UpdateGPSPositionAndAlsoAddressIfSignificantChange()
		{
			MyLog.Test();
            
			this.DisplayGPSCoordinates(this.myProxyAlarmCentralGPSPosition);

			this.point2 = MKMapPoint.FromCoordinate(this.prevCoordinate);
			MyLog.Debug(this.TAG + "POINT2-HCA " + this.point2.X + "," + this.point2.Y);

			this.distanceFromAddressCoordinate = this.ConvertMapPointsToMeters(this.point2, this.addressCoordinate);
			MyLog.Debug(this.TAG + "GPS Accuracy " + this.distanceFromAddressCoordinate);

			// Change address ony if significant change
			if (this.address == null || this.distanceFromAddressCoordinate > this.neededAccuracyConstant)
			{
				this.UpdateAddress();
			}
		}

		void GPSCoordinatesTextWrite()
		{
			// With allReady set, the view also switches to its working-GPS state before the raw
			// coordinates are shown.
			if (this.allReady)
			{
				MyLog.Write("allReady GPSCoordinatesTextWrite");
				this.ChangeViewWhenGPSSignalWorks();
			}
			this.DisplayGPSCoordinates(this.prevCoordinate);
		}

		void ZoomInToCurrentLocation()
		{
			MyLog.Debug(" * * * * zoom 1");
			this.centeringAfterNextGPSUpdate = false; //don't center when showing animation view
			this.mapIsAlreadyDisplayed = true;

			// FromDistance takes metres, so the region spans MAP_ZOOM_WITH_OVERLAY_ON metres
			// north-south and east-west around addressCoordinate.
			this.mapMapView.SetRegion(MKCoordinateRegion.FromDistance(addressCoordinate, TORDAVANConfig.MAP_ZOOM_WITH_OVERLAY_ON, TORDAVANConfig.MAP_ZOOM_WITH_OVERLAY_ON), true);

		}

		/// <summary>
		/// Order: pick the map or member layout, centre without animation, then drop the tap
		/// recognizer if the top overlay is visible and, when NRDBVersion is true, return to the
		/// NRDB main UI.
		/// </summary>
		void CenterCurrentLocation()
		{
			MyLog.Debug(" * * * * zoom 2");
			this.GotoMemberIfNotDecidedYet();
			this.mapMapView.SetCenterCoordinate(this.addressCoordinate, false);
			this.prefetchInProgress = false;

			if (!this.viewOverMapTop.Hidden)
			{
				this.RemoveMapTouchedGestureRecognizer();
			}

			if (this.NRDBVersion)
			{
				this.ReturnToNRDBMainUI();
			}
		}

		void GotoMemberIfNotDecidedYet()
		{
			// Choosing the map clears the member number and both member map references, hides the
			// top overlay and shows the bottom one and the map; otherwise only the top overlay
			// shows.
			if (this.wantMapInsteadOfAnyMemberNumber)
			{

				MemberNr = null;
				this.mapMemberMain = null;
				this.mapMemberLocal = null;

				if (this.viewOverMapTop != null)
				{
					ViewCommon.Fade(this.viewOverMapTop, ViewCommon.FadeTo.Visible);
					ViewCommon.Fade(this.viewOverMapBottom, ViewCommon.FadeTo.Visible);
				}

				this.viewOverMapTop.Hidden = true;
				this.viewOverMapBottom.Hidden = false;
				this.vieMapContainer.Hidden = false;

			}
			else
			{
				this.viewOverMapTop.Hidden = false;
				this.viewOverMapBottom.Hidden = true;
				this.vieMapContainer.Hidden = true;
			}
		}

		public override void PrepareForSegue(UIStoryboardSegue segue, NSObject sender)
		{
			// Any segue counts as having seen the hint and blocks the first zoom; every segue from
			// this controller must lead to a WalkTroughViewController, as the direct cast throws
			// for any other destination.
			this.lookedAtHint = true;
			this.shortenZoomSequence = true;
			this.mapIsAlreadyDisplayed = true;
			((WalkTroughViewController)segue.DestinationViewController).HomeViewController = this;
			base.PrepareForSegue(segue, sender);
		}

		public override void DidReceiveMemoryWarning()
		{
			base.DidReceiveMemoryWarning();
		}

		#region Outlets

		/// <summary>
		/// Storyboard outlets; ReleaseDesignerOutlets disposes and clears each of them.
		/// </summary>
		[Outlet]
		UIButton btn110Call { get; set; }

		[Outlet]
		UIButton btn112Call { get; set; }

		[Outlet]
		UIButton btn113Call { get; set; }

		[Outlet]
		UIButton btnAddress { get; set; }

		[Outlet]
		UIButton btnCall { get; set; }

		[Outlet]
		UIButton btnInfo { get; set; }

		[Outlet]
		UIButton btnInfoOver { get; set; }

		[Outlet]
		UIButton btnNRDBInfo { get; set; }

		[Outlet]
		UIButton btnRegisterMobile { get; set; }

		[Outlet]
		UIButton btnSettings { get; set; }

		[Outlet]
		UIButton btnSettingsOver { get; set; }

		[Outlet]
		NSLayoutConstraint constraint110Bottom { get; set; }

		[Outlet]
		NSLayoutConstraint constraint112Bottom { get; set; }

		[Outlet]
		NSLayoutConstraint constraint113Bottom { get; set; }

		[Outlet]
		NSLayoutConstraint constraintAccuracyBottom { get; set; }

		[Outlet]
		NSLayoutConstraint constraintTimeBottom { get; set; }

		[Outlet]
		UIImageView imgLocationOff { get; set; }

		[Outlet]
		UIImageView imgLocationOn { get; set; }

		[Outlet]
		UILabel labAccuracySmall { get; set; }

		[Outlet]
		UILabel labAreaName { get; set; }

		[Outlet]
		UILabel labLocationEast { get; set; }

		[Outlet]
		UILabel labLocationNorth { get; set; }

		[Outlet]
		UILabel labNRDBInfo { get; set; }

		[Outlet]
		UILabel labTimeSmall { get; set; }

		[Outlet]
		UILabel labUserDefinedNumber { get; set; }

		[Outlet]
		UILabel labYourPosition { get; set; }

		[Outlet]
		UIView nrdbCallButtonsContainer { get; set; }

		[Outlet]
		UIView vieMapContainer { get; set; }

		[Outlet]
		UIView viewOverMapBottom { get; set; }

		[Outlet]
		UIView viewOverMapTop { get; set; }

		/// <summary>
		/// Disposes each outlet's native object and nulls the property; the null checks let it run
		/// more than once, and code running afterwards finds the outlets null.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (btn110Call != null)
			{
				btn110Call.Dispose();
				btn110Call = null;
			}
			if (btn112Call != null)
			{
				btn112Call.Dispose();
				btn112Call = null;
			}
			if (btn113Call != null)
			{
				btn113Call.Dispose();
				btn113Call = null;
			}
			if (btnAddress != null)
			{
				btnAddress.Dispose();
				btnAddress = null;
			}
			if (btnCall != null)
			{
				btnCall.Dispose();
				btnCall = null;
			}
			if (btnInfo != null)
			{
				btnInfo.Dispose();
				btnInfo = null;
			}
			if (btnInfoOver != null)
			{
				btnInfoOver.Dispose();
				btnInfoOver = null;
			}
			if (btnNRDBInfo != null)
			{
				btnNRDBInfo.Dispose();
				btnNRDBInfo = null;
			}
			if (btnRegisterMobile != null)
			{
				btnRegisterMobile.Dispose();
				btnRegisterMobile = null;
			}
			if (btnSettings != null)
			{
				btnSettings.Dispose();
				btnSettings = null;
			}
			if (btnSettingsOver != null)
			{
				btnSettingsOver.Dispose();
				btnSettingsOver = null;
			}
			if (constraint110Bottom != null)
			{
				constraint110Bottom.Dispose();
				constraint110Bottom = null;
			}
			if (constraint112Bottom != null)
			{
				constraint112Bottom.Dispose();
				constraint112Bottom = null;
			}
			if (constraint113Bottom != null)
			{
				constraint113Bottom.Dispose();
				constraint113Bottom = null;
			}
			if (constraintAccuracyBottom != null)
			{
				constraintAccuracyBottom.Dispose();
				constraintAccuracyBottom = null;
			}
			if (constraintTimeBottom != null)
			{
				constraintTimeBottom.Dispose();
				constraintTimeBottom = null;
			}
			if (imgLocationOff != null)
			{
				imgLocationOff.Dispose();
				imgLocationOff = null;
			}
			if (imgLocationOn != null)
			{
				imgLocationOn.Dispose();
				imgLocationOn = null;
			}
			if (labAccuracySmall != null)
			{
				labAccuracySmall.Dispose();
				labAccuracySmall = null;
			}
			if (labAreaName != null)
			{
				labAreaName.Dispose();
				labAreaName = null;
			}
			if (labLocationEast != null)
			{
				labLocationEast.Dispose();
				labLocationEast = null;
			}
			if (labLocationNorth != null)
			{
				labLocationNorth.Dispose();
				labLocationNorth = null;
			}
			if (labNRDBInfo != null)
			{
				labNRDBInfo.Dispose();
				labNRDBInfo = null;
			}
			if (labTimeSmall != null)
			{
				labTimeSmall.Dispose();
				labTimeSmall = null;
			}
			if (labUserDefinedNumber != null)
			{
				labUserDefinedNumber.Dispose();
				labUserDefinedNumber = null;
			}
			if (labYourPosition != null)
			{
				labYourPosition.Dispose();
				labYourPosition = null;
			}
			if (nrdbCallButtonsContainer != null)
			{
				nrdbCallButtonsContainer.Dispose();
				nrdbCallButtonsContainer = null;
			}
			if (vieMapContainer != null)
			{
				vieMapContainer.Dispose();
				vieMapContainer = null;
			}
			if (viewOverMapBottom != null)
			{
				viewOverMapBottom.Dispose();
				viewOverMapBottom = null;
			}
			if (viewOverMapTop != null)
			{
				viewOverMapTop.Dispose();
				viewOverMapTop = null;
			}
		}

		#endregion
	}
}
