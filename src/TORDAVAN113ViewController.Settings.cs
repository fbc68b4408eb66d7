using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreLocation;
using CoreTelephony;
using Foundation;
using UIKit;
using VELSARA.Core;

namespace VELSARA
{
	/// <summary>
	/// The TORDAVAN113 screen's settings, scene and tracking state, and the helpers its other part calls.
	/// </summary>
	public partial class TORDAVAN113ViewController
	{
		[Outlet]
		private UIButton btnAccidentCam { get; set; }

		private System.Timers.Timer _notificationTimerCallCentralWarning;
		private System.Timers.Timer _flashTimer;

		private CLLocationManager _locationManager;
		private CLLocation _currentLocation;
		private CLLocation _lastLocation;
		private CLLocation _lastCrossedLocation;
		private CLLocation nextLocation;
		private double _distFilter;

		// Held here: iOS stops the events of a network info or call center once it is collected.
		private CTTelephonyNetworkInfo netInfo;
		private CTCallCenter callCenter;

		/// <summary>
		/// The stored-location marker's region: moves inside it leave the marker where it is.
		/// </summary>
		private readonly List<CLCircularRegion> _circularRegions = new List<CLCircularRegion>();

		private List<ClosedPositioModel> _overAllPositions;

		private readonly LocationService locationService = PositionTracking.Shared.Location;
		private readonly DocumentStorage documentStorage = new DocumentStorage();
		private bool _trackingStarted;

		private Dictionary<string, Dictionary<string, string>> translations
		{
			get { return Setup.translations; }
		}

		private AppDelegate appDelegate
		{
			get { return AppDelegate.current; }
		}

		/// <summary>
		/// Shows the configured call buttons' names and numbers; the one that calls the user's emergency number
		/// is selected. The call area shows only when the phone can place calls.
		/// </summary>
		private void SetupCallButtons(string emergencyNumber)
		{
			SetupCallButton(ButtonArrangementSate.Left, btnCallLeft, labCallLeftInfo, labCallLeftNumber, emergencyNumber);
			SetupCallButton(ButtonArrangementSate.Middle, btnCallMiddle, labCallMiddleInfo, labCallMiddleNumber, emergencyNumber);
			SetupCallButton(ButtonArrangementSate.Right, btnCallRight, labCallRightInfo, labCallRightNumber, emergencyNumber);
			CheckCanPlaceCall();
		}

		private void SetupCallButton(ButtonArrangementSate place, UIButton button, UILabel info, UILabel number, string emergencyNumber)
		{
			var node = Configuration.Configuration.RootNodes.ElementAtOrDefault((int)place);
			info.Text = node?.Name;
			number.Text = node?.Number;
			button.Selected = node != null && node.Number == emergencyNumber;
		}

		/// <summary>
		/// Applies the settings; the first time it also starts the tracking and the notification handlers.
		/// </summary>
		private void PerformActionsForSettings()
		{
			SetupCallButtons(Configuration.Configuration.GetSetting(ConfigurationSettings.SettingsKeyPhoneNumberEmergency));
			SetupNotification();
			SetupScene();

			if (_trackingStarted)
				return;
			_trackingStarted = true;

			NotificationService.SubscribeNotification("LocationStoredChangedEventOccured", OnLocationStoredChangedEventOccured);
			NotificationService.SubscribeNotification("LocationRemoveEventOccured", OnLocationRemoveEventOccured);
			NotificationService.SubscribeNotification("DeleteStoredLocation", OnDeleteStoredLocation);
			NotificationService.SubscribeNotification("SceneOfAccidentTabSelectedOccured", (notification) =>
			{
				StateManager.LeftSideState = LeftState.SceneOfAccident;
				SetupScene();
				OnSceneOfAccidentTabSelectedOccured(notification);
			});
			NotificationService.SubscribeNotification("MyPosistionTabSelectedOccured", (notification) =>
			{
				StateManager.LeftSideState = LeftState.MyPosition;
				OnMyPosistionTabSelectedOccured(notification);
			});

			StartGPSTracking();
			if (locationService.LocationManager != null)
			{
				// The last seen distance filter is the manager's own until it changes.
				_distFilter = locationService.LocationManager.DistanceFilter;
				locationService.LocationManager.LocationsUpdated += OnLocationsUpdated;
				locationService.LocationManager.UpdatedHeading += OnHeadingUpdated;
			}
			RequestLocationAuthorization();
			StartCellReceptionTracking();
			StartInCallTracking();
		}

		private void CheckForAppSettings()
		{
			Configuration.Configuration.Refresh();
			PerformActionsForSettings();
		}

		private void OnLocationChangedStored()
		{
			if (_currentLocation == null)
				return;
			StateManager.MapCamera.Marker = _currentLocation.Coordinate;
			_circularRegions.Clear();
			_circularRegions.Add(new CLCircularRegion(_currentLocation.Coordinate, _currentLocation.HorizontalAccuracy, "StoredLocation"));
			myTableView.ReloadData();
		}

		private void RemoveLocation()
		{
			StateManager.MapCamera.Marker = null;
			_circularRegions.Clear();
			myTableView.ReloadData();
		}

		private void DeleteSceneOfAccident()
		{
			try_catch(() =>
			{
				var path = Path.Combine(Configuration.Configuration.GetSetting(ConfigurationSettings.SettingsKeyFilePathToLocalDataContainer), ProjectConstants.FilePathSceneOfAccidentPositionFile);
				if (File.Exists(path))
					File.Delete(path);
				_overAllPositions = null;
				documentStorage.DeleteScenesOfAccident();
			});
		}

		/// <summary>
		/// Leaves the accident camera, which ends its recording; the camera button loses the scene's image.
		/// </summary>
		private void StopRecordVideo()
		{
			ui(() =>
			{
				btnAccidentCam.SetImage(null, UIControlState.Normal);
				if (NavigationController != null && NavigationController.TopViewController is AccidentCamViewController)
					NavigationController.PopViewController(true);
			});
		}

		/// <summary>
		/// Ends the background task once the reminder is handed to the notification centre.
		/// </summary>
		private void Kill()
		{
			appDelegate.EndBackgroundTask();
		}

		private void handleClick(NSObject sender, Configuration.CallNode node)
		{
			if (node != null)
				PlaceCall(node.Number);
		}

		private void ui(Action action)
		{
			InvokeOnMainThread(action);
		}

		private void try_catch(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Console.WriteLine("TORDAVAN113: " + e);
			}
		}
	}
}
