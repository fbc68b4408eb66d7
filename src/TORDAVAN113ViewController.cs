/*
 * Drives a main screen with a table of live state rows, three call buttons, a flashlight button
 * and a call area that is shown only when the system can open tel URLs. Telephony and location
 * callbacks write carrier codes, call state, heading, the bearing to the configured site and the
 * map camera target into StateManager, and then reload the table so its rows show the new values.
 * The location handler also stops position and heading updates once a fix is steady and accurate
 * enough. Scene-of-accident positions are kept in _overAllPositions, read from a JSON file and
 * rewritten in full to the position file on each store. SetupNotification starts a timer with a
 * 120 s interval that feeds SendNotification, which schedules the call-centre warning, and the
 * flashlight runs the torch for 400 ms.
 */
using System;
using System.IO;
using System.Threading;
using UIKit;
using CoreAnimation;
using CoreGraphics;
using CoreTelephony;
using VELSARA.Core;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using VELSARA.Core.Telephony;
using AudioToolbox;
using AVFoundation;
using CoreLocation;
using Foundation;
using VELSARA.Core.Database;
using ObjCRuntime;
using UserNotifications;
using CallKit;
using System.Diagnostics;
using MBProgressHUD;

namespace VELSARA
{
    [Register("TORDAVAN113ViewController")]
    public partial class TORDAVAN113ViewController : UIViewController
    {


		#region Private Constants

		#endregion

		#region Properties

		/// <summary>
		/// These outlets are set from the storyboard when the view loads, so code that uses them
		/// must not run before ViewDidLoad.
		/// </summary>
		[Outlet]
		private UIButton btnCallLeft { get; set; }

		[Outlet]
		private UIButton btnCallMiddle { get; set; }

		[Outlet]
		private UIButton btnCallRight { get; set; }

		[Outlet]
		private UIImageView imgCallLeft { get; set; }

		[Outlet]
		private UIImageView imgCallMiddle { get; set; }

		[Outlet]
		private UIImageView imgCallRight { get; set; }

		[Outlet]
		private UIButton imgFlash { get; set; }

		[Outlet]
		private UILabel labCallLeftInfo { get; set; }

		[Outlet]
		private UILabel labCallLeftNumber { get; set; }

		[Outlet]
		private UILabel labCallMiddleInfo { get; set; }

		[Outlet]
		private UILabel labCallMiddleNumber { get; set; }

		[Outlet]
		private UILabel labCallRightInfo { get; set; }

		[Outlet]
		private UILabel labCallRightNumber { get; set; }

		[Outlet]
		private UITableView myTableView { get; set; }

		[Outlet]
		private UIView viewCallArea { get; set; }

		#endregion


		#region Override UIViewController methods

		/// <summary>
		/// The table is set up before the call buttons. The did-become-active subscription makes
		/// CheckForAppSettings run each time the app returns to the foreground.
		/// </summary>
		public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            SetupTable();

            SetupCallButtons(Configuration.Configuration.GetSetting(ConfigurationSettings.SettingsKeyPhoneNumberEmergency));

            NotificationService.SubscribeNotification(NotificationService.UIApplicationDidBecomeActiveNotification, (notification) => HandleOnActivatedOccured(notification));

        }



        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);
            // Configuration is refreshed first, so PerformActionsForSettings works on current
            // values each time the screen is about to appear.
            Configuration.Configuration.Refresh();
            PerformActionsForSettings();
        }

        public override void ViewDidAppear(bool animated)
        {
            base.ViewDidAppear(animated);
        }

		#endregion

		#region Private NSNotification handlers

        public void HandleOnActivatedOccured(NSNotification notification)
        {
            CheckForAppSettings();
        }

		public void OnLocationStoredChangedEventOccured(NSNotification notification)
		{
		   
			ui(() => OnLocationChangedStored());
		}

		/// <summary>
		/// Unlike OnDeleteStoredLocation, this first stores the current position as a
		/// scene-of-accident entry and only then removes the location from the screen.
		/// </summary>
		public void OnLocationRemoveEventOccured(NSNotification notification)
		{
			StoreSceneOfAccident();
			ui(() => RemoveLocation());
		}
        public void OnDeleteStoredLocation(NSNotification notification)
        {
            DeleteSceneOfAccident();
            ui(()=>RemoveLocation());
        }
       
		public void OnSceneOfAccidentTabSelectedOccured(NSNotification notification)
		{
			LoadSceneOfAccident();
		}

		public void OnMyPosistionTabSelectedOccured(NSNotification notification)
		{
			StopRecordVideo();
		}
        #endregion

        #region Setups

        /// <summary>
        /// The source is built with the right-side state as it is at load time. Rows are 80 points
        /// high, and the header is sized after the first reload.
        /// </summary>
        private void SetupTable()
		{
            myTableView.Source = new TORDAVAN113TableViewSource(this, StateManager.RightSideState);
			myTableView.RowHeight = 80;
			myTableView.ReloadData();

            SetupHeader();
		}

        private void SetupHeader()
        {
            // The fallback header is a red view as wide as the screen and 400 points high, with a
            // 1-point grey line at y 400, its bottom edge.
            var view = new UIView(new CGRect(0, 0, UIScreen.MainScreen.Bounds.Width, 400));
            view.BackgroundColor = UIColor.Red;
            var borderBottom = CALayer.Create();
            borderBottom.Frame = new CGRect(0, 400, View.Bounds.Width, 1);
            borderBottom.BackgroundColor = UIColor.FromRGB(184, 184, 184).CGColor;
            view.Layer.AddSublayer(borderBottom);
            // An existing header with a non-zero height is kept and only resized; otherwise the
            // red view takes its place.
            UIView theView = myTableView.TableHeaderView.Frame.Height > 0 ? myTableView.TableHeaderView : view;
            CGRect theViewFrame = theView.Frame;
            // Whichever view is used gets a fifth of the table's height, so a 600-point table gets
            // a 120-point header.
            theViewFrame.Height = myTableView.Frame.Height * 0.2f;
            theView.Frame = theViewFrame;
            myTableView.TableHeaderView = theView;
        }

		private void SetupNotification()
		{
		    Console.WriteLine("SetupNotification-ViewController");
		    Configuration.Configuration.GetSetting(ConfigurationSettings.SettingsKeyNotificationAccepted, (v,x) => {
				bool value = false;
			    // TryParse sets value to the parsed setting, or to false for text that is not a
			    // boolean, and the test below reads value: "True" passes, while "yes" or null does
			    // not.
			    x = (value == bool.TryParse(v, out value)) ? value : false;
			    // The background-started setting is rewritten from IsRunning on every callback,
			    // whether or not the timer starts.
			    Configuration.Configuration.SetSetting(ConfigurationSettings.SettingsKeyBackgroundStarted, StateManager.IsRunning.ToString());
			    string number = Configuration.Configuration.GetSetting(ConfigurationSettings.SettingsKeyPhoneNumberEmergency);
                if (value && StateManager.IsRunning)
                {
                    // The null check prevents a second timer while one exists. On iOS 10 and
                    // later, SendNotification disposes the timer and clears this field, so a later
                    // call can start a new one. The interval is 1000 × 120 ms, which is 120 s.
                    if (!String.IsNullOrEmpty(number) && _notificationTimerCallCentralWarning == null)
                    {
                            _notificationTimerCallCentralWarning = NotificationService.ScheduleRecurring(DateTime.Now, () =>
                            {
                                ui(()=> SendNotifications());
                                Kill();

                            }, TimeSpan.FromMilliseconds(1000 * 120));
                    }
                }

			});

        }

		/// <summary>
		/// Only the scene-of-accident state gets the screen button image; any other left-side state
		/// stops video recording instead.
		/// </summary>
		private void SetupScene()
		{
			if (StateManager.LeftSideState == LeftState.SceneOfAccident)
				ui(() =>
				   {
						btnAccidentCam.SetImage(UIImage.FromBundle("ic_screen_btn"), UIControlState.Normal);
					});
			else
				StopRecordVideo();
           
		}
		#endregion

		#region Telephony

		private void StartCellReceptionTracking()
		{
			netInfo = new CTTelephonyNetworkInfo();
			netInfo.SubscriberCellularProviderDidUpdateNotifier = TelephoneProviderUpdatedEvent;
            // A provider that is already known is handled at once. Otherwise the notifier is
            // replaced by one that also hides the loading view on the first update.
            if(netInfo.SubscriberCellularProvider != null)
			    TelephoneProviderUpdatedEvent(netInfo.SubscriberCellularProvider);
            else{
                MTMBProgressHUD progressHUD = null;
                // progressHUD is shared by both closures. Nulling it after Hide makes later
                // updates skip the hide, and an update that arrives before the view is created
                // finds null and hides nothing.
                netInfo.SubscriberCellularProviderDidUpdateNotifier = (carrier) => {
                    TelephoneProviderUpdatedEvent(carrier);
                    ui(()=>{ if (progressHUD != null) { progressHUD.Hide(true); progressHUD = null; } });
                };
                // Show loading
                ui(()=>{
                progressHUD = new MTMBProgressHUD(View);
                View.AddSubview(progressHUD);
                if(progressHUD != null){
                 progressHUD.Mode = MBProgressHUDMode.Indeterminate;
                 progressHUD.LabelText = "LOADING\nLOCATION POSITION".TranslatedString();
                 // With this set, Hide also takes the view off the screen, so the notifier does
                 // not need to remove it.
                 progressHUD.RemoveFromSuperViewOnHide = true;
                 progressHUD.AnimationType = MBProgressHUDAnimation.ZoomIn;
                 progressHUD.UserInteractionEnabled = false;
                 progressHUD.Show(true);
                }
                });
            }
		}

		private void TelephoneProviderUpdatedEvent(CTCarrier carrier)
		{
		    CheckCanPlaceCall();

			StateManager.CarrierName = carrier.CarrierName;
			// A carrier without codes reports "0" for MCC and MNC, and the first table row shows
			// that. CarrierName is stored as given, including null.
			StateManager.CarrierMCC = carrier.MobileCountryCode ?? "0";
			StateManager.CarrierMNC = carrier.MobileNetworkCode ?? "0";

			ui(() => myTableView.ReloadData());
		}

		private void CheckCanPlaceCall()
		{
			// The call area follows whether the system can open tel URLs, and this is checked
			// again on every carrier update.
			var callAllowed = UIApplication.SharedApplication.CanOpenUrl(new NSUrl("tel://"));
			ShowCallArea(callAllowed);
		}
		private void ShowCallArea(bool show)
		{
			ui(() =>
			   {
				   viewCallArea.Hidden = !show;
			   });
		}

		private void StartInCallTracking()
		{
			callCenter = new CTCallCenter();
			callCenter.CallEventHandler = OnCallCenterEventOccured;
		}

		private void OnCallCenterEventOccured(CTCall call)
		{
			CheckCallState(call);
		}

		private void CheckCallState(CTCall call)
		{
			if (call == null)
				StateManager.IsInCall = false;
			else
			{
				// Only connected or dialing counts as being in a call; incoming, disconnected and
				// a null call all give false. The states are compared as strings against the
				// constants' ToString values.
				StateManager.IsInCall = call.CallState == CTCall.StateConnected.ToString() || call.CallState == CTCall.StateDialing.ToString();
			}

			ui(() => myTableView.ReloadData());
		}
		#endregion
		#region GPS

		private void StartGPSTracking()
		{
		    // The manager is created once. On iOS 8 and later it asks for when-in-use permission
		    // and is shared through PositionTracking; on older systems the shared manager is left
		    // as it was, and the block below runs only if it is not null.
		    if (_locationManager == null)
			{
				_locationManager = new CLLocationManager();
				if (UIDevice.CurrentDevice.CheckSystemVersion(8, 0))
				{
					_locationManager.RequestWhenInUseAuthorization();
					PositionTracking.Shared.Location.LocationManager = _locationManager;
				}
			}

			if (PositionTracking.Shared.Location.LocationManager != null)
			{
				// A desired accuracy of 1 m and a heading filter of 1 degree ask for the finest
				// updates. The stop test further down compares fixes against this same 1 m.
				PositionTracking.Shared.Location.LocationManager.DesiredAccuracy = 1;
				PositionTracking.Shared.Location.LocationManager.AllowsBackgroundLocationUpdates = true;
				PositionTracking.Shared.Location.LocationManager.StartUpdatingHeading();
				PositionTracking.Shared.Location.LocationManager.HeadingFilter = 1;

				// Each call to StartGPSTracking adds another heading handler and another location
				// handler to the shared manager.
				PositionTracking.Shared.Location.LocationManager.UpdatedHeading += (object sender, CLHeadingUpdatedEventArgs e) =>
				{

					StateManager.Heading = e.NewHeading;

					if (_currentLocation != null)
					{
						StateManager.PoiHeading = locationService.Bearing(new Core.Database.Location(_currentLocation.Coordinate.Latitude, _currentLocation.Coordinate.Longitude), Configuration.Configuration.GetSiteData());
						Debug.WriteLine("PoiHeading: {0}", StateManager.PoiHeading);
					}
							
				};

				PositionTracking.Shared.Location.LocationManager.RequestLocation();

				PositionTracking.Shared.Location.LocationManager.StartUpdatingLocation();
				PositionTracking.Shared.Location.LocationManager.AllowDeferredLocationUpdatesUntil(500000, CLLocationDistance.MaxDistance);

				PositionTracking.Shared.Location.LocationManager.LocationsUpdated += async (object sender, CLLocationsUpdatedEventArgs e) =>
				{
					// A background task is registered only when none is active, so a task already
					// running is not replaced.
					if (AppDelegate.Shared.BackgroundTask == UIApplication.BackgroundTaskInvalid)
						AppDelegate.Shared.RegisterBackgroundTask();

                        // lastCoord is read before the fields shift, so it is the previous fix, and
                        // it stays null until the first fix has arrived.
                        CLLocationCoordinate2D? lastCoord = _currentLocation != null ? _currentLocation.Coordinate : (CLLocationCoordinate2D?)null;
						_lastLocation = _currentLocation;
						_currentLocation = e.Locations.LastOrDefault();

                    // The stored location is refreshed only when both fixes exist, the new one
                    // lies outside every region in _circularRegions, the screen is in
                    // scene-of-accident state, and the coordinate actually changed.
                    if (lastCoord != null && _currentLocation != null && !_circularRegions.Any(x => x.Contains(_currentLocation.Coordinate))){
                         if (StateManager.LeftSideState == LeftState.SceneOfAccident && (lastCoord.Value.Latitude != _currentLocation.Coordinate.Latitude || lastCoord.Value.Longitude != _currentLocation.Coordinate.Longitude))
                         {
                             ui(() => { OnLocationChangedStored(); });
                         }
                    }
									
					// Example: with _distFilter 100 and a 50 m filter, the first branch stores the
					// fix as the last crossed one and sets the filter to MaxDistance. When
					// _distFilter equals the filter, only the fix is stored, and a smaller
					// _distFilter changes nothing.
					if (_distFilter > PositionTracking.Shared.Location.LocationManager.DistanceFilter && PositionTracking.Shared.Location.LocationManager.DistanceFilter != CLLocationDistance.MaxDistance)
					{
							_lastCrossedLocation = _currentLocation;
							PositionTracking.Shared.Location.LocationManager.DistanceFilter = CLLocationDistance.MaxDistance;
					}
					else if (_distFilter > PositionTracking.Shared.Location.LocationManager.DistanceFilter)
						_distFilter = PositionTracking.Shared.Location.LocationManager.DistanceFilter;
					else if (_distFilter == PositionTracking.Shared.Location.LocationManager.DistanceFilter)
					{
						_lastCrossedLocation = _currentLocation;
					}
							
					// When the new fix lies within its own horizontal accuracy of lastCoord, the
					// device counts as not moving. If the accuracy also reaches the 1 m target,
					// position and heading updates stop; a negative vertical accuracy (no valid
					// altitude) does not reach it.
					if (lastCoord != null && new CLLocation(lastCoord.Value.Latitude, lastCoord.Value.Longitude).DistanceFrom(_currentLocation) <= _currentLocation.HorizontalAccuracy)
					{

						if ((_currentLocation.VerticalAccuracy >= 0 && _currentLocation.VerticalAccuracy <= PositionTracking.Shared.Location.LocationManager.DesiredAccuracy) || _currentLocation.HorizontalAccuracy <= PositionTracking.Shared.Location.LocationManager.DesiredAccuracy)
						{
							PositionTracking.Shared.Location.LocationManager.StopUpdatingLocation();
							PositionTracking.Shared.Location.LocationManager.StopUpdatingHeading();
						}

					} else {
							// This branch is also taken on the first fix, when lastCoord is null.
							// The new coordinate is kept, but altitude, accuracies, course and
							// speed come from _locationManager.Location, and the timestamp is now.
							var primaryCoord = new CLLocationCoordinate2D(_currentLocation.Coordinate.Latitude, _currentLocation.Coordinate.Longitude);

							_currentLocation = new CLLocation(primaryCoord, _locationManager.Location.Altitude, _locationManager.Location.HorizontalAccuracy, _locationManager.Location.VerticalAccuracy, _locationManager.Location.Course, _locationManager.Location.Speed, (NSDate)DateTime.Now);
					}

					if (_currentLocation != null)
					{	

						// The update time is stored as a string setting on every pass that has a
						// current fix.
						Configuration.Configuration.SetSetting(ConfigurationSettings.SettingsKeyGPSPositionUpdated, (DateTime.Now).ToString());

						StateManager.PoiHeading = locationService.Bearing(new Core.Database.Location(_currentLocation.Coordinate.Latitude, _currentLocation.Coordinate.Longitude), Configuration.Configuration.GetSiteData());

						// Either way the camera targets the site from GetSiteData, not the device.
						// A target distance of exactly 50 stays at 50; any other goes back to
						// StateManager.PreviousDistance.
						if (StateManager.MapCamera.TargetCoordinateDistance != 50f)
							StateManager.MapCamera.SetTarget(new CoreLocation.CLLocationCoordinate2D(Configuration.Configuration.GetSiteData().Coordinate.Latitude, Configuration.Configuration.GetSiteData().Coordinate.Longitude), distance: StateManager.PreviousDistance);
						else
							StateManager.MapCamera.SetTarget(new CoreLocation.CLLocationCoordinate2D(Configuration.Configuration.GetSiteData().Coordinate.Latitude, Configuration.Configuration.GetSiteData().Coordinate.Longitude), distance: 50f);
					}

				};
			}
		}
       
		/// <summary>
		/// Only a directory path is read. The list comes from json.txt under
		/// OverallClosedPositions, a missing file is created empty, and empty text leaves
		/// _overAllPositions as it was, null included.
		/// </summary>
		private void LoadSceneOfAccident()
		{
         string filePath = Configuration.Configuration.GetSetting(ConfigurationSettings.SettingsKeyFilePathToLocalDataContainer);
		    try_catch(() =>
		    { 
		        var isDir = false;
		        if (Directory.Exists(filePath) && (System.IO.File.GetAttributes(filePath) & FileAttributes.Directory) == FileAttributes.Directory)
		            isDir = true;

		        if(isDir){
		            var documentsPath = Path.Combine(filePath, "OverallClosedPositions");

		            if (!File.Exists(Path.Combine(documentsPath, "json.txt")))
		            {
		                File.Create(Path.Combine(documentsPath, "json.txt")).Dispose();
		            }

		            StreamReader textReader = new StreamReader(Path.Combine(documentsPath, "json.txt"));

		            string jsonResult = textReader.ReadToEnd();
		            textReader.Close();

		            if (!String.IsNullOrEmpty(jsonResult))
		            {
		                _overAllPositions = JsonConvert.DeserializeObject<List<ClosedPositioModel>>(jsonResult);
		            }
		        }
		       
		    });
		}

		/// <summary>
		/// Each call appends one entry for the shared manager's current position and rewrites the
		/// whole list as JSON. When the list has entries, session and user name come from its first
		/// entry; otherwise the session is 0 and the user name comes from settings.
		/// </summary>
		private void StoreSceneOfAccident()
		{
		    try_catch(()=> { 
		        if (_overAllPositions == null)
		            _overAllPositions = new List<ClosedPositioModel>();

		        var formatedString = "";

		        ClosedPositioModel pos = new ClosedPositioModel();

		        if (_overAllPositions.Count > 0)
		        {
		            // The timestamp is formatted once per call, so both records built in the call
		            // get the same string, with dots turned into slashes and spaces into T.
		            formatedString = string.Format("{0:G}", UnixTimeStampUtility.ConvertToTimestamp(DateTime.Now));

		            pos.sessionId = _overAllPositions[0].sessionId;
		            pos.userName = _overAllPositions[0].userName;
		            pos.isSent = false;
		            pos.isNew = false;
		            pos.latitude = PositionTracking.Shared.Location.LocationManager.Location.Coordinate.Latitude;
		            pos.longitude = PositionTracking.Shared.Location.LocationManager.Location.Coordinate.Longitude;
		            pos.locationName = translations[ControlNames.locationNamePositionUpdated][Configuration.Configuration.GetSetting(ConfigurationSettings.SettingsKeyLanguage)];
		            pos.timestamp = formatedString.Replace(".", "/").Replace(" ", "T");
		            pos.userId = 0;

		            // One record goes to documentStorage; the second, with the same time of
		            // storing, is the one added to the list and the file.
		            documentStorage.StoreSceneOfAccident(pos);

		            pos = new ClosedPositioModel();
		            pos.sessionId = _overAllPositions[0].sessionId;
		            pos.userName = _overAllPositions[0].userName;
		            pos.isSent = false;
		            pos.isNew = false;
		            pos.latitude = PositionTracking.Shared.Location.LocationManager.Location.Coordinate.Latitude;
		            pos.longitude = PositionTracking.Shared.Location.LocationManager.Location.Coordinate.Longitude;
		            pos.locationName = translations[ControlNames.locationNamePositionUpdated][Configuration.Configuration.GetSetting(ConfigurationSettings.SettingsKeyLanguage)];
		            pos.timestamp = formatedString.Replace(".", "/").Replace(" ", "T");
		            pos.userId = 0;
		        }
		        else
		        {
		            formatedString = string.Format("{0:G}", UnixTimeStampUtility.ConvertToTimestamp(DateTime.Now));

		            pos.sessionId = 0;
		            pos.userName = Configuration.Configuration.GetSetting(ConfigurationSettings.SettingsKeyUsername);
		            pos.isSent = false;
		            pos.isNew = false;
		            pos.latitude = PositionTracking.Shared.Location.LocationManager.Location.Coordinate.Latitude;
		            pos.longitude = PositionTracking.Shared.Location.LocationManager.Location.Coordinate.Longitude;
		            pos.locationName = translations[ControlNames.locationNamePositionUpdated][Configuration.Configuration.GetSetting(ConfigurationSettings.SettingsKeyLanguage)];
		            pos.timestamp = formatedString.Replace(".", "/").Replace(" ", "T");
		            pos.userId = 0;

		            documentStorage.StoreSceneOfAccident(pos);

		            pos = new ClosedPositioModel();
		            pos.sessionId = 0;
		            pos.userName = Configuration.Configuration.GetSetting(ConfigurationSettings.SettingsKeyUsername);
		            pos.isSent = false;
		            pos.isNew = false;
		            pos.latitude = PositionTracking.Shared.Location.LocationManager.Location.Coordinate.Latitude;
		            pos.longitude = PositionTracking.Shared.Location.LocationManager.Location.Coordinate.Longitude;
		            pos.locationName = translations[ControlNames.locationNamePositionUpdated][Configuration.Configuration.GetSetting(ConfigurationSettings.SettingsKeyLanguage)];
		            pos.timestamp = formatedString.Replace(".", "/").Replace(" ", "T");
		            pos.userId = 0;

		        }

		        // Only the second record of the pair reaches the list, and so the file.
		        _overAllPositions.Add(pos);

		        var documentsPath = Configuration.Configuration.GetSetting(ConfigurationSettings.SettingsKeyFilePathToLocalDataContainer);

				DirectoryEx.TryCreateDirectory(Path.Combine(documentsPath, VELSARA.Core.ProjectConstants.FilePathSceneOfAccidentPositionFile));
		        if (!File.Exists(Path.Combine(documentsPath, VELSARA.Core.ProjectConstants.FilePathSceneOfAccidentPositionFile)))
		        {
		            File.Create(Path.Combine(documentsPath, VELSARA.Core.ProjectConstants.FilePathSceneOfAccidentPositionFile)).Dispose();
		        }

		        // The whole list is serialised each time, so every write carries all entries, not
		        // just the new one.
		        var data = JsonConvert.SerializeObject(_overAllPositions);

		        FileService.WriteText(Path.Combine(documentsPath, VELSARA.Core.ProjectConstants.FilePathSceneOfAccidentPositionFile), data);
		    });

        }
        #endregion

        #region Overrides for UIViewController

        /// <summary>
        /// The map and accident-cam screens receive StateManager.MapCamera, the same camera object
        /// this screen retargets. An exception in any branch, such as one from a segue without an
        /// identifier, is only written to the console.
        /// </summary>
        public override void PrepareForSegue(UIStoryboardSegue segue, NSObject sender)
		{
			try
			{
				if (segue.Identifier.Equals(ProjectConstants.SegueAccidentCamViewController))
				{
					var destinationController = (AccidentCamViewController)segue.DestinationViewController;
					destinationController.MapCamera = StateManager.MapCamera;

				}
				else if (segue.Identifier.Equals(ProjectConstants.SegueInfoViewController))
				{
				}
				else if (segue.Identifier.Equals(ProjectConstants.SegueMapViewController))
				{
					var destinationController = (MapViewController)segue.DestinationViewController;
					destinationController.MapCamera = StateManager.MapCamera;
				}
                else if (segue.Identifier.Equals(ProjectConstants.DocumentPopupSegueIdentifier)){
					var view = ((UINavigationController)segue.DestinationViewController).ViewControllers[0];
					var popCon = new DocumentsPopupViewController();

					popCon.ModalPresentationStyle = UIModalPresentationStyle.Popover;
                    popCon.PopoverPresentationController.BarButtonItem = (UIBarButtonItem)sender;
                   
					view.ModalPresentationStyle = UIModalPresentationStyle.Popover;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.StackTrace);
			}
		}

		#endregion

		#region User Interaction

		[Action("UnwindToMainscreen:")]
		public void UnwindToMainscreen(UIStoryboardSegue segue)
		{
			System.Diagnostics.Debug.WriteLine(@"UnwindToMainscreen");
		}

		[Action("OnFlashClicked:")]
		private void OnFlashClicked(NSObject sender)
		{
			ChangeFlashState();
		}

		[Action("OnInfoViewClicked:")]
		private void OnInfoViewClicked(NSObject sender)
		{

		}

		[Action("OnLeftButtonClicked:")]
		private void OnLeftButtonClicked(NSObject sender)
		{
			// Each button maps to the root node at its ButtonArrangementSate position.
			// ElementAtOrDefault gives null when there are fewer root nodes, and that null is
			// passed to handleClick.
			var node = Configuration.Configuration.RootNodes.ElementAtOrDefault((int)ButtonArrangementSate.Left);
            handleClick(sender, node);
		}

		[Action("OnMiddleButtonClicked:")]
		private void OnMiddleButtonClicked(NSObject sender)
		{
			var node = Configuration.Configuration.RootNodes.ElementAtOrDefault((int)ButtonArrangementSate.Middle);
			handleClick(sender,node);
		}

		[Action("OnRightButtonClicked:")]
		private void OnRightButtonClicked(NSObject sender)
		{
			var node = Configuration.Configuration.RootNodes.ElementAtOrDefault((int)ButtonArrangementSate.Right);
			handleClick(sender,node);
		}
		#endregion

		#region Flashlight

		/// <summary>
		/// Only a torch that is already active is toggled here: if it is on, it is turned off and
		/// the button reset; if it is off, the flash sequence runs. Any other case, including an
		/// available torch that is not active, asks for camera access and runs the sequence once
		/// access is granted.
		/// </summary>
		private void ChangeFlashState()
		{

		    AVCaptureDevice device = AVCaptureDevice.DefaultDeviceWithMediaType(AVMediaType.Video);

		    if (device != null && device.HasTorch && device.TorchAvailable && device.TorchActive)
		    {

		        // Torch changes need the configuration lock, which is released once the branch has
		        // finished.
		        device.LockForConfiguration(out var lockError);

		        if (device.TorchMode == AVCaptureTorchMode.On)
		        {
		            device.TorchMode = AVCaptureTorchMode.Off;
		            SetFlashButton(false);
		            StateManager.IsFlashOn = false;
		        }
		        else
		        {
		            ui(() => PerformFlashSequenceAndWait());
		            StateManager.IsFlashOn = true;
		        }

		        device.UnlockForConfiguration();
		    }
		    else
		    {


		        try_catch(() => {

					AVCaptureDevice.RequestAccessForMediaType(AVMediaType.Video, (granted) => {

						if (granted)
						{
							ui(() => PerformFlashSequenceAndWait());
							StateManager.IsFlashOn = true;
						}
					});
                });
		        
		    }
		}

		private void SetFlashButton(bool active)
		{
			// The state is stored as "True" or "False" before the button image switches between
			// Light_Active and Light_Passiv.
			Configuration.Configuration.SetSetting(ConfigurationSettings.SettingsKeyIsFlashlightActive, active.ToString());
			ui(() =>
			   {
				   imgFlash.SetImage(active == true ? UIImage.FromBundle("Light_Active") : UIImage.FromBundle("Light_Passiv"), UIControlState.Normal);
			   });
		}

		/// <summary>
		/// Returns as soon as the timer starts. Flash and torch are each turned on under their own
		/// configuration lock, and the one-shot 400 ms timer turns them off again.
		/// </summary>
		private void PerformFlashSequenceAndWait()
		{
			AVCaptureDevice device = AVCaptureDevice.DefaultDeviceWithMediaType(AVMediaType.Video);

			if (device != null && device.HasTorch)
			{
				SetFlashButton(true);

				_flashTimer = new System.Timers.Timer();
				_flashTimer.Interval = 400;
				_flashTimer.Elapsed += OnFlashTimerElapsed;
				_flashTimer.AutoReset = false;

				device.LockForConfiguration(out var lockError);
				device.FlashMode = AVCaptureFlashMode.On;
				device.UnlockForConfiguration();

				device.LockForConfiguration(out lockError);
				device.TorchMode = AVCaptureTorchMode.On;
				device.UnlockForConfiguration();
				_flashTimer.Start();
			}
		}

		/// <summary>
		/// System.Timers raises Elapsed on a thread-pool thread, and the work is passed to ui.
		/// Removing the handler and stopping the timer leave it idle; each sequence creates a new
		/// timer.
		/// </summary>
		private void OnFlashTimerElapsed(object o, EventArgs e)
		{
			ui(() =>
			   {
				   AVCaptureDevice device = AVCaptureDevice.DefaultDeviceWithMediaType(AVMediaType.Video);

				   device.LockForConfiguration(out var lockError);
				   device.FlashMode = AVCaptureFlashMode.Off;
				   device.UnlockForConfiguration();

				   device.LockForConfiguration(out lockError);
				   device.TorchMode = AVCaptureTorchMode.Off;
				   device.UnlockForConfiguration();

				   SetFlashButton(false);
				   StateManager.IsFlashOn = false;

				   if (_flashTimer != null)
				   {
					   _flashTimer.Elapsed -= OnFlashTimerElapsed;
					   _flashTimer.Stop();
				   }
			   });
		}
		#endregion


		#region Call
		/// <summary>
		/// A number such as 112 becomes tel:112, and it is opened only when the system reports it
		/// can open tel URLs.
		/// </summary>
		private void PlaceCall(string number)
		{
			try_catch(()=> {
			    var url = new NSUrl("tel:" + number);

				if (UIApplication.SharedApplication.CanOpenUrl(new NSUrl("tel://")))
				   UIApplication.SharedApplication.OpenUrl(url);
            });
		}
		#endregion

		#region Notifications

		/// <summary>
		/// The notification fires 20 s from now. Title and body are translated for the configured
		/// language, and the call-centre name is appended to the body.
		/// </summary>
		private void SendNotifications()
		{

		    var localNotification = new UILocalNotification();
            localNotification.AlertTitle = translations[ControlNames.notificationTitle][Configuration.Configuration.GetSetting(ConfigurationSettings.SettingsKeyLanguage)];
            localNotification.AlertBody = translations[ControlNames.notificationTitleWithOffice][Configuration.Configuration.GetSetting(ConfigurationSettings.SettingsKeyLanguage)] + Configuration.Configuration.GetSetting(ConfigurationSettings.SettingsKeyCallCentralName);
		    localNotification.SoundName = UILocalNotification.DefaultSoundName;

		    SendNotification(localNotification,20);
		}

		/// <summary>
		/// The legacy notification repeats every minute and carries the warning identifier under
		/// the app notification key, added to any user info it already has. From iOS 10 a request
		/// with the same content is also added, and the legacy one is scheduled only inside that
		/// request's completion; below iOS 10 it is scheduled at once.
		/// </summary>
		private void SendNotification(UILocalNotification localNotification,double addSeconds)
		{
		    localNotification.HasAction = true;
		    localNotification.ApplicationIconBadgeNumber = 1;
		    localNotification.FireDate = NSDate.FromTimeIntervalSinceNow(addSeconds);
            localNotification.Category = ProjectConstants.NotificationLocalIdentifierWarningCallCenter;
			if (localNotification.UserInfo != null)
		    {
                var userInfo = new NSMutableDictionary(localNotification.UserInfo);
                userInfo.SetValueForKey(NSObject.FromObject(ProjectConstants.NotificationLocalIdentifierWarningCallCenter),new NSString(ProjectConstants.AppNotificationKey));
                localNotification.UserInfo = userInfo;
		    }
		    else
		    {
				localNotification.UserInfo = NSDictionary.FromObjectAndKey(NSObject.FromObject(ProjectConstants.NotificationLocalIdentifierWarningCallCenter), new NSString(ProjectConstants.AppNotificationKey));
		    }
            localNotification.RepeatInterval = NSCalendarUnit.Minute;
            Action completHandler = null;
            completHandler = () => { UIApplication.SharedApplication.ScheduleLocalNotification(localNotification); };


			if (UIDevice.CurrentDevice.CheckSystemVersion(10, 0))
			{
                var content = new UNMutableNotificationContent();
		        content.Title = Setup.translations[ControlNames.notificationTitle][Configuration.Configuration.GetSetting(ConfigurationSettings.SettingsKeyLanguage)];
                content.Body =  Setup.translations[ControlNames.notificationTitleWithOffice][Configuration.Configuration.GetSetting(ConfigurationSettings.SettingsKeyLanguage)] + Configuration.Configuration.GetSetting(ConfigurationSettings.SettingsKeyCallCentralName);
			    content.Sound = UNNotificationSound.Default;

			    // While the timer exists, its interval sets the delay: 120000 ms / 1000 gives 120
			    // s. Without it, addSeconds is used, which is 20 from SendNotifications. The
			    // trigger does not repeat.
			    var remTimeInterval = _notificationTimerCallCentralWarning != null ? _notificationTimerCallCentralWarning.Interval / 1000 : addSeconds;
			    content.Badge = 1;
                var trigger = UNTimeIntervalNotificationTrigger.CreateTrigger(remTimeInterval, false);
				var request = UNNotificationRequest.FromIdentifier(ProjectConstants.NotificationLocalIdentifierWarningCallCenter, content, trigger);

				var timer = _notificationTimerCallCentralWarning;

                // The timer is stopped and disposed before the request is added, which lets
                // SetupNotification start a fresh one.
                if (_notificationTimerCallCentralWarning != null)
                {
		           
                    timer.Stop();
                    timer.Dispose();
			        _notificationTimerCallCentralWarning = null;
		        }

                if (_notificationTimerCallCentralWarning == null)
                {
		            // Pending requests with the warning identifier are removed before the new one
		            // is added, so only one warning request is pending at a time.
		            UNUserNotificationCenter.Current.GetPendingNotificationRequests((obj) =>
		            {
		                for (int i = 0; i < obj.Count(); i++){
	                        if (obj[i].Identifier == ProjectConstants.NotificationLocalIdentifierWarningCallCenter)
	                        {
	                            UNUserNotificationCenter.Current.RemovePendingNotificationRequests(new string[] { obj[i].Identifier });
	                        }
	                    }
		                UNUserNotificationCenter.Current.AddNotificationRequest(request, (err) =>
                        {
                            if (err != null)
                                Console.WriteLine(err.Description);
                            else
                            {
                                // Only a successful add asks the app delegate to schedule the call
                                // notification; the legacy notification is scheduled in both
                                // outcomes.
                                appDelegate.ScheduleCallNotification(Configuration.Configuration.GetSetting(ConfigurationSettings.SettingsKeyCallCentralName));
                            }
                            completHandler();
                        });
                    });
                }
               
            } else {
			    completHandler();
            }
		}

		/// <summary>
		/// Clears pending and delivered notifications from the UserNotifications centre, as well as
		/// the legacy scheduled notifications.
		/// </summary>
		private void RemoveAllNotifications()
		{
			UNUserNotificationCenter.Current.RemoveAllPendingNotificationRequests();
			UNUserNotificationCenter.Current.RemoveAllDeliveredNotifications();
			UIApplication.SharedApplication.CancelAllLocalNotifications();
		}
		#endregion

		#region Overrides for UIViewController

		public override void ViewWillDisappear(bool animated)
		{
			base.ViewWillDisappear(animated);
		}

		public override void ViewDidDisappear(bool animated)
		{
			base.ViewDidDisappear(animated);
		}

		public override void DidReceiveMemoryWarning()
		{
			base.DidReceiveMemoryWarning();
		}
		#endregion
		#region Private  helpers

		private void ReleaseDesignerOutlets()
        {
        }
        #endregion

        #region Telephony
        private void RequestLocationAuthorization()
        {
	        // Always permission is asked first when a location is already known. After that, a
	        // denied, undetermined or restricted status asks for Always again, and any other
	        // status asks for when-in-use.
	        if (ProjectConstants.IsRunningOniOS7AndAbove() && locationService != null && locationService.LocationManager != null && locationService.LocationManager.Location != null)
		            locationService.LocationManager.RequestAlwaysAuthorization();
	            if (locationService != null && locationService.LocationManager != null)
                {
                    var authStatus = CLLocationManager.Status;
                    if (authStatus == CLAuthorizationStatus.Denied || authStatus == CLAuthorizationStatus.NotDetermined || authStatus == CLAuthorizationStatus.Restricted)
                    {
                        locationService.LocationManager.RequestAlwaysAuthorization();

                    }
                    else
                    {
                        locationService.LocationManager.RequestWhenInUseAuthorization();
                    }
                }
		}

		/// <summary>
		/// Records the time in UTC, keeps the latest fix in nextLocation for OnHeadingUpdated, and
		/// refreshes the carrier fields.
		/// </summary>
		private void OnLocationsUpdated(object sender, CLLocationsUpdatedEventArgs e)
		{
			// Record Time Interval
			StateManager.GPSUpdateInterval = DateTime.Now.ToUniversalTime();


			var nlSettings = CTServerConnection.GetCellularStatus();

			// A null cellular status keeps the previous NLSettings.
			if (nlSettings != null)
			{
				StateManager.NLSettings = nlSettings;
			}

			void OnGPSChange(CLLocation location)
			{
				locationService.ReverseGeocodeLocationAsync(location, x => { StateManager.NLCurrentAddress = x; });
				StateManager.NLGPSDetails = locationService.Location;

			}
			nextLocation = e.Locations.LastOrDefault();

			locationService.PositionsChanged -= OnGPSChange;
			locationService.PositionsChanged += OnGPSChange;

			var carrier = new CTTelephonyNetworkInfo().SubscriberCellularProvider ?? new CTCarrier();

			// Null carrier values fall back: the simulator keeps the previous StateManager values,
			// while a device gets "Unknown", "0" and "0".
			StateManager.CarrierName = carrier.CarrierName ?? (StateManager.IsSimulator ? StateManager.CarrierName : "Unknown");
			StateManager.CarrierMCC = carrier.MobileCountryCode ?? (StateManager.IsSimulator ? StateManager.CarrierMCC : "0");
			StateManager.CarrierMNC = carrier.MobileNetworkCode ?? (StateManager.IsSimulator ? StateManager.CarrierMNC : "0");



		}

		private void OnHeadingUpdated(object sender, CLHeadingUpdatedEventArgs e)
		{
			StateManager.Heading = e.NewHeading;

			// A heading can come before the first fix, which the bearing needs.
			if (nextLocation != null)
				StateManager.PoiHeading = locationService.Bearing(new Core.Database.Location(nextLocation.Coordinate.Latitude, nextLocation.Coordinate.Longitude), Configuration.Configuration.GetSiteData());

		}

		/// <summary>
		/// Reads StateManager on every call instead of keeping state of its own, so a reload shows
		/// the latest values.
		/// </summary>
		public class TORDAVAN113TableViewSource : UITableViewSource
        {
		    public TORDAVAN113TableViewSource(TORDAVAN113ViewController controller, int inputState)
            {
            }

		    public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
            {

            }

            // The rows show the state the screen reloads them for: the carrier, the call and the stored location.
            public override nint RowsInSection(UITableView tableview, nint section)
            {
                // The third row appears only when a marker exists, which keeps GetCell from
                // reading marker.Value while it is null.
                return StateManager.MapCamera.Marker == null ? 2 : 3;
            }

            public override UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath)
            {
                // A new cell is built for each row instead of being dequeued. Row 0 shows name,
                // MCC and MNC, row 1 the call state, and row 2 the marker's latitude and
                // longitude.
                var cell = new UITableViewCell(UITableViewCellStyle.Default, "State");
                var marker = StateManager.MapCamera.Marker;
                cell.TextLabel.Text = indexPath.Row == 0 ? StateManager.CarrierName + " " + StateManager.CarrierMCC + " " + StateManager.CarrierMNC
                    : indexPath.Row == 1 ? (StateManager.IsInCall ? "In a call" : "Not in a call")
                    : "Stored location " + marker.Value.Latitude + ", " + marker.Value.Longitude;
                return cell;
            }
        }

        private void OnSettingsAlertClicked(object s, UIButtonEventArgs b)
        {
		    // From iOS 7, only button index 1 opens the Settings app. On older systems the sender
		    // is an action sheet, and any button except cancel opens it.
		    if (ProjectConstants.IsRunningOniOS7AndAbove())
		        {
		            if (b.ButtonIndex == 1)
		            {
		                UIApplication.SharedApplication.OpenUrl(new NSUrl(UIApplication.OpenSettingsUrlString));
		            }
		        }
		    else
		        {
		            if (((UIActionSheet)s).CancelButtonIndex != b.ButtonIndex)
		            {
		                UIApplication.SharedApplication.OpenUrl(new NSUrl(UIApplication.OpenSettingsUrlString));
		            }
                    
		        }
		}
		#endregion  
	}
}
