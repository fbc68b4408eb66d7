/*
 * Starts the app and acts as its UIKit delegate: Main hands control to UIKit under the name
 * "AppDelegate", which the Register attribute exposes. FinishedLaunching runs once, stores the
 * instance in current, asks for notification permission and starts location and heading tracking.
 * Each location fix or heading change updates fields here and in UIStatics, then posts an
 * NSNotification carrying the positions. A one-second timer posts the same payload as
 * "TimePassedOccured". OnActivated posts "onActivated" on every activation. The many public fields
 * are shared state and settings, and most are not assigned in this class.
 */
using System;
using System.Diagnostics;
using AddressBook;
using UIKit;
using VELSARA.Core.Communication;
using CoreLocation;
using CoreTelephony;
using Foundation;
using VELSARA.iOS.Util;
using VELSARA.iOS.AppModel;


namespace VELSARA
{
	public class Application
    {
        public Application()
		{ 
		} 

		/// <summary>
		/// Passing null as the principal class makes UIKit use UIApplication, and the delegate name
		/// must match the Register attribute below, or launch fails.
		/// </summary>
		static void Main (string[] args)
		{
			UIApplication.Main(args, null, "AppDelegate");
		}
	}

	/// <summary>
	/// Registers the class with the Objective-C runtime under the name that Main passes to
	/// UIApplication.Main.
	/// </summary>
	[Register ("AppDelegate")]
	public class AppDelegate : UIApplicationDelegate
    {


        public string appName;
        public string manufaturer;
        public string model;
        public string version;

        /// <summary>
        /// Stays null until FinishedLaunching assigns it, so callers that read it earlier get null.
        /// </summary>
        public static AppDelegate current { get; private set; }
        public CxHttpClient client { get; private set; }

        public MainViewController MainController
        {
            // Assumes the root is a tab bar controller whose first tab is a navigation controller.
            // The casts throw if either type differs, and "as" returns null when the first screen
            // in that stack is not a MainViewController.
            get { return ((UINavigationController)((UITabBarController)Window.RootViewController).ViewControllers[0]).ViewControllers[0] as MainViewController; }
        }

        #region STATIC

        /// <summary>
        /// These are private-use Unicode code points, so what they show depends on the font of the
        /// label that displays them.
        /// </summary>
        public const string arrowLeftUnicode = "\ue801";
        public const string arrowRightUnicode = "\ue802";
        public const string arrowUpUnicode = "\ue803";
        public const string arrowDownUnicode = "\ue804";

        /// <summary>
        /// The client of the position proxy that the main screen uses.
        /// </summary>
        public static Core.NetworkComm NetComm { get; } = new Core.NetworkComm();

        #endregion


        UIWindow window;

        // class-level declarations
        public override UIWindow Window
        {
            get;
            set;
        }


		public bool isNRDBVersion;
		public bool performCall;
		public bool testScramble;
		public string testMessage;
		public string prodMessage;
		public bool showDeveloperPage;
        public bool overrideGotReception;
        public bool isFinishedLaunching;
        public int viewCallAreaBaseHeight;
        public CTTelephonyNetworkInfo telephonyNetworkInfo;
        public CTCallCenter callCenter;

        public int networkState;

        public bool appActicatedOccured;

        public int segmentedControlSelection;

        public int newsletterState;

        public bool gpsEventOccured;
        public bool gpsHeadingEventOccured;

        public bool gotReception;
        public int gpsCoverage;

        public double gpsAccuracyRequirement;

        public int gpsStoredCoverage;

        public bool storedLocation;

        public bool inCall;

        public double whenToShowCheckAsDirectionLessThanMeters;

        public double highAndLowAccuracyDivider;

        public GPSObject gpsCurrentPositionObject;
        public GPSObject gpsStoredPositionObject;

        public double northRad;

        public bool gpsStarted;

        public CLLocationManager iPhoneLocationManager;
        public CLLocation currentLocation;
        public CLLocation lastLocation;
        public CLGeocoder geocoder;

        public bool gpsPosFound;
        public int lastPositionType;

        public CLLocation lastAddressLocation;
        public double distanceToUpdateAddress;
        public double distanceToResentPosition;

        public double desiredAccuracy;
        public double distanceFilter;

        public double inEmergencyCallAccuracy;
        public double inEmergencyCallFilter;

        public double inBackgroundAccuracy;
        public double inBackgroundFilter;

        public string myCellphoneNumber;
        public string emergencyNumberUserDefined;
        public string emergencyNumberFire;
        public string ShowCallButtons;
        public string emergencyNumberPolice;
        public bool errorOnGPSTrackingShown;

        public ABAddressBook iPhoneAddressBook;

        public bool storeEmergencyNumberToAddressBookGranted;

        public CTCallCenter ctCallCenter;
        public bool previousInCallState;
        public bool callEnded;

        /// <summary>
        /// The app delegate under the name the TORDAVAN113 screen reads it: current.
        /// </summary>
        public static AppDelegate Shared
        {
            get { return current; }
        }

        /// <summary>
        /// Holds the identifier from BeginBackgroundTask, or BackgroundTaskInvalid once the task
        /// has ended.
        /// </summary>
        public nint BackgroundTask { get; private set; }

        /// <summary>
        /// Asks iOS for time to run on in the background; the task ends when the time is up or on EndBackgroundTask.
        /// </summary>
        public void RegisterBackgroundTask()
        {
            // EndBackgroundTask is also the expiration handler, so iOS calls it itself when
            // background time runs out.
            BackgroundTask = UIApplication.SharedApplication.BeginBackgroundTask(EndBackgroundTask);
        }

        public void EndBackgroundTask()
        {
            // The identifier is reset before the task ends, so a second call finds
            // BackgroundTaskInvalid and does nothing. For example, the expiry handler can run
            // after a manual end.
            var task = BackgroundTask;
            BackgroundTask = UIApplication.BackgroundTaskInvalid;
            if (task != UIApplication.BackgroundTaskInvalid)
                UIApplication.SharedApplication.EndBackgroundTask(task);
        }

        /// <summary>
        /// The call-centre reminder is also scheduled as a legacy local notification, which iOS shows only with
        /// registered notification settings; iOS answers in DidRegisterUserNotificationSettings.
        /// </summary>
        public void ScheduleCallNotification(string callCentralName)
        {
            Console.WriteLine("Call reminder scheduled for " + callCentralName);
            // Requests alert, badge and sound settings. The callCentralName value is only written
            // to the console.
            UIApplication.SharedApplication.RegisterUserNotificationSettings(UIUserNotificationSettings.GetSettingsForTypes(UIUserNotificationType.Alert | UIUserNotificationType.Badge | UIUserNotificationType.Sound, null));
        }


        #region LIFECYCLE

        public override void OnActivated(UIApplication application)
        {

            // The flag goes true on the first activation and stays true, while the notification
            // below is posted on every activation.
            if (appActicatedOccured == false)
            {

                appActicatedOccured = true;
            }

            // The main screen waits for this to show its map and connect the address book.
            NSNotificationCenter.DefaultCenter.PostNotificationName("onActivated", null);
        }

        public override void FinishedLaunching(UIApplication application)
        {

            // The flag is never reset here, so any repeat call returns before touching the window
            // or starting a second location manager.
            if (isFinishedLaunching)
                return;

            isFinishedLaunching = true;

            // Window must already be set by this point, because a null value here would throw.
            Window.MakeKeyAndVisible();




            // Concatenating with "" turns the NSObject into its string, and a missing key gives an
            // empty string.
            version = "" + NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"];

            // This is assigned after MakeKeyAndVisible, so code that runs during that call and
            // reads AppDelegate.current sees null.
            AppDelegate.current = this;

            // The info screen follows whether notifications are allowed, and the tracked position.
            UserNotifications.UNUserNotificationCenter.Current.RequestAuthorization(
                UserNotifications.UNAuthorizationOptions.Alert | UserNotifications.UNAuthorizationOptions.Sound,
                (granted, error) => UIStatics.notificationsState = granted ? 1 : 0);
            // Tracking starts only after current is set, so handlers that look up the delegate
            // through it find this instance.
            StartGPSTracking();

            DebugUtil.ShowDebugTime("FINISH");
        }


        /// <summary>
        /// The local version hides the field, so this method only writes to the console. On success
        /// it writes the bundle's short version string; on an exception it writes "ERROR! " plus
        /// the stack trace.
        /// </summary>
        private void GetVersion()
        {
            string version = "0.0.0.0";

            try
            {
                version = "" + NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"];
            }
            catch (Exception e)
            {
                version = "ERROR! " + e.StackTrace;
            }

            System.Console.WriteLine("Version: " + version);
        }









        public override void OnResignActivation(UIApplication application)
        {

        }


        public override void DidEnterBackground(UIApplication application)
        {
            DebugUtil.ShowDebugTime("Open DidEnterBackground");
        }



        public override void DidRegisterUserNotificationSettings(UIApplication application, UIUserNotificationSettings notificationSettings)
        {
            Console.WriteLine("Open DidRegisterUserNotificationSettings.");
        }


        public override void WillEnterForeground(UIApplication application)
        {
        }


        public override void WillTerminate(UIApplication application)
        {
        }

        /// <summary>
        /// Tracks position and heading: each fix and heading is kept here and in UIStatics and posted
        /// as "GPSEventOccured" / "GPSHeadingEventOccured"; "TimePassedOccured" follows every second.
        /// </summary>
        void StartGPSTracking()
        {
            // Within this distance of the stored location the check shows instead of the arrows.
            whenToShowCheckAsDirectionLessThanMeters = 20;
            // Loads the stored location before any notification is posted, so storedCLLocation0
            // can be present from the first event.
            LocationStoredStatus.ReloadData();
            iPhoneLocationManager = new CLLocationManager();
            iPhoneLocationManager.LocationsUpdated += OnLocationsUpdated;
            iPhoneLocationManager.UpdatedHeading += OnHeadingUpdated;
            // Location updates start right away without waiting for the permission answer.
            iPhoneLocationManager.RequestWhenInUseAuthorization();
            iPhoneLocationManager.StartUpdatingLocation();
            iPhoneLocationManager.StartUpdatingHeading();
            gpsStarted = true;
            // The timer fires every second even when no new fix has come in. It is not kept, so
            // nothing here can stop it.
            NSTimer.CreateRepeatingScheduledTimer(1, timer => PostPositions("TimePassedOccured"));
        }

        void OnLocationsUpdated(object sender, CLLocationsUpdatedEventArgs e)
        {
            // The previous fix moves to lastLocation before the newest one is taken. Only the last
            // entry of each batch is used, so earlier points in a batch are not counted.
            lastLocation = currentLocation;
            currentLocation = e.Locations[e.Locations.Length - 1];
            if (lastLocation != null)
                UIStatics.totalMeters += currentLocation.DistanceFrom(lastLocation);
            UIStatics.currentCLLocation = currentLocation;
            gpsPosFound = true;
            gpsEventOccured = true;
            PostPositions("GPSEventOccured");
        }

        void OnHeadingUpdated(object sender, CLHeadingUpdatedEventArgs e)
        {
            // Converts degrees to radians, so 90° becomes π/2 ≈ 1.571. An invalid true heading,
            // which CoreLocation reports as negative, stays negative here.
            northRad = e.NewHeading.TrueHeading * Math.PI / 180.0;
            UIStatics.myHeading = northRad;
            UIStatics.compassArrow = 1;
            gpsHeadingEventOccured = true;
            PostPositions("GPSHeadingEventOccured");
        }

        /// <summary>
        /// Posts the notification with the stored location (storedCLLocation0), the tracked position
        /// (storedCLLocation1) and the current one.
        /// </summary>
        void PostPositions(string name)
        {
            var positions = new NSMutableDictionary();
            // Each key is added only when its value exists, so before the first fix the dictionary
            // may hold just storedCLLocation0, or nothing at all.
            if (LocationStoredStatus.storedCLLocation != null)
                positions.SetValueForKey(LocationStoredStatus.storedCLLocation, new NSString("storedCLLocation0"));
            if (currentLocation != null)
            {
                positions.SetValueForKey(currentLocation, new NSString("storedCLLocation1"));
                // OnLocationsUpdated sets UIStatics.currentCLLocation to currentLocation, so after
                // a fix both keys normally hold the same object.
                positions.SetValueForKey(UIStatics.currentCLLocation, new NSString("currentCLLocation"));
            }
            var notification = NSNotification.FromName(name, this, positions);
            NSNotificationCenter.DefaultCenter.PostNotification(notification);
        }

        #endregion
    }
}
