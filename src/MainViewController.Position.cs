using System;
using System.Globalization;
using CoreLocation;
using MapKit;
using UIKit;
using VELSARA.Core;

namespace VELSARA
{
	/// <summary>
	/// The main screen's position: the GPS, the address of the position, and the map.
	/// </summary>
	public partial class MainViewController
	{
		/// <summary>
		/// The metres a map point spans at the equator: the earth's circumference over the 2^28 map points of the
		/// world's width. At a latitude it shrinks with the cosine.
		/// </summary>
		const double METERS_PER_MAP_POINT_AT_EQUATOR = 40075016.686 / 268435456.0;

		CLLocationManager locationManager;
		int positionType;
		bool GPSIsOperatingNormally;
		int gpsProblemCounter;
		CLLocationCoordinate2D prevCoordinate;
		MKMapPoint point2;
		double distanceFromAddressCoordinate;

		/// <summary>The place whose address was looked up last; a move is measured from it.</summary>
		CLLocationCoordinate2D addressCoordinate;
		/// <summary>The move, in metres, after which the address counts as changed.</summary>
		readonly double neededAccuracyConstant = 50;

		string address;
		string addressDisplay;
		int getAddressAttempts;
		// The first position after the start, as the first after a call, looks the address up.
		bool updateAddressAndPositionAfterCall = true;

		bool shortenZoomSequence;
		bool neverShowStartupTouchesOverlayView;
		bool mapIsAlreadyDisplayed;
		bool pressedYesAlready;
		bool centeringAfterNextGPSUpdate;
		bool prefetchInProgress;
		bool wantMapInsteadOfAnyMemberNumber;
		bool lookedAtHint;
		object MemberNr { get; set; }
		object mapMemberMain;
		object mapMemberLocal;

		/// <summary>
		/// The screen's position is the one the position proxy gets: setting it hands the fix on to NetworkComm.
		/// </summary>
		CLLocationCoordinate2D currentCoordinate
		{
			get { return AppDelegate.NetComm.LastPosition; }
			set { AppDelegate.NetComm.LastPosition = value; }
		}

		/// <summary>The position that the proxy gets, as the labels show it.</summary>
		CLLocationCoordinate2D myProxyAlarmCentralGPSPosition
		{
			get { return AppDelegate.NetComm.LastPosition; }
		}

		/// <summary>The map shows once the app is active and the GPS works.</summary>
		bool allReady
		{
			get { return this.mapMapView != null && this.GPSIsOperatingNormally; }
		}

		/// <summary>The accuracy the location manager works at (10 m in normal mode); none while it is dropped.</summary>
		double CurrentAccuracy
		{
			get { return this.locationManager == null ? double.NaN : this.locationManager.DesiredAccuracy; }
		}

		void GetPositionAlways()
		{
			this.locationManager.RequestAlwaysAuthorization();
		}

		/// <summary>
		/// With the developer setting FakeLocation ("latitude,longitude" in Info.plist), each fix is taken as that
		/// place; without it the fix stays as it is.
		/// </summary>
		CLLocationCoordinate2D FakeLocation(CLLocationCoordinate2D coordinate)
		{
			var fake = TORDAVANConfig.Setting("FakeLocation");
			if (fake == null)
			{
				return coordinate;
			}
			var parts = fake.Split(',');
			return new CLLocationCoordinate2D(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
		}

		void DisplayGPSCoordinates(CLLocationCoordinate2D coordinate)
		{
			this.labLocationNorth.Text = coordinate.Latitude.ToString("0.00000", CultureInfo.InvariantCulture);
			this.labLocationEast.Text = coordinate.Longitude.ToString("0.00000", CultureInfo.InvariantCulture);
		}

		void ChangeViewWhenGPSSignalWorks()
		{
			this.imgLocationOff.Hidden = true;
			this.imgLocationOn.Alpha = 1f;
			this.labTimeSmall.Text = DateTime.Now.ToString("HH:mm:ss");
		}

		double ConvertMapPointsToMeters(MKMapPoint point, CLLocationCoordinate2D start)
		{
			var startPoint = MKMapPoint.FromCoordinate(start);
			double mapPoints = Math.Sqrt(Math.Pow(point.X - startPoint.X, 2) + Math.Pow(point.Y - startPoint.Y, 2));
			return mapPoints * METERS_PER_MAP_POINT_AT_EQUATOR * Math.Cos(start.Latitude * Math.PI / 180);
		}

		void ResetAddressSearchQuery()
		{
			this.getAddressAttempts = 0;
		}

		/// <summary>
		/// Looks up the address of the current position; GeocodeCompleteHandler shows it. That position becomes the
		/// place that a move is measured from.
		/// </summary>
		void GeoCoder_ReverseGeocodeCompletion()
		{
			this.addressCoordinate = this.currentCoordinate;
			MyLog.Debug(this.TAG + "Address lookup " + this.getAddressAttempts);
			new CLGeocoder().ReverseGeocodeLocation(new CLLocation(this.addressCoordinate.Latitude, this.addressCoordinate.Longitude), this.GeocodeCompleteHandler);
		}

		/// <summary>After a failed lookup, the next position looks the address up again; with no position yet, it shows as unknown.</summary>
		void IfCurrentLocationUnknownTrySetCurrentLocationNow()
		{
			if (!this.GPSIsOperatingNormally)
			{
				this.PositionTextUnknown();
			}
			this.updateAddressAndPositionAfterCall = true;
		}

		string TranslateIdToText(int textId)
		{
			return TORDAVANConfig.TEXTS_BY_ID[textId];
		}

		/// <summary>Back to the NRDB main screen: the map, without the classic overlays.</summary>
		void ReturnToNRDBMainUI()
		{
			this.viewOverMapTop.Hidden = true;
			this.viewOverMapBottom.Hidden = true;
			this.vieMapContainer.Hidden = false;
		}

		/// <summary>While the screen shows its overlays, the map under them takes no touches.</summary>
		void RemoveMapTouchedGestureRecognizer()
		{
			if (this.mapMapView != null)
			{
				this.mapMapView.UserInteractionEnabled = false;
			}
		}
	}
}
