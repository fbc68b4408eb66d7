using System;
using CoreLocation;
using ObjCRuntime;

namespace VELSARA.Core
{
	/// <summary>
	/// The app's state while it runs: carrier, call, heading, flash and the last network and GPS details.
	/// </summary>
	public static class StateManager
	{
		public static int RightSideState { get; set; }

		/// <summary>
		/// The app runs once it has finished launching.
		/// </summary>
		public static bool IsRunning
		{
			get { return AppDelegate.current != null; }
		}

		public static LeftState LeftSideState { get; set; }

		public static string CarrierName { get; set; }

		public static string CarrierMCC { get; set; }
		public static string CarrierMNC { get; set; }
		public static bool IsInCall { get; set; }
		public static CLHeading Heading { get; set; }

		/// <summary>
		/// The bearing from the phone to the site, in degrees from north.
		/// </summary>
		public static double PoiHeading { get; set; }

		public static MapCamera MapCamera { get; } = new MapCamera();

		public static float PreviousDistance
		{
			get { return MapCamera.PreviousDistance; }
		}

		public static bool IsFlashOn { get; set; }
		public static DateTime GPSUpdateInterval { get; set; }
		public static object NLSettings { get; set; }
		public static string NLCurrentAddress { get; set; }
		public static CLLocation NLGPSDetails { get; set; }

		public static bool IsSimulator
		{
			get { return Runtime.Arch == Arch.SIMULATOR; }
		}
	}

	/// <summary>
	/// What the map screens show: the point the camera aims at, from how far, and the stored-location marker.
	/// </summary>
	public class MapCamera
	{
		public CLLocationCoordinate2D Target { get; private set; }
		public float TargetCoordinateDistance { get; private set; } = 50f;
		public float PreviousDistance { get; private set; } = 50f;
		public CLLocationCoordinate2D? Marker { get; set; }

		public void SetTarget(CLLocationCoordinate2D target, float distance)
		{
			PreviousDistance = TargetCoordinateDistance;
			Target = target;
			TargetCoordinateDistance = distance;
		}
	}
}
