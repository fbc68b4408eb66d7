/*
 * Turns each map button tap into a notification on the default centre, sent with this controller
 * and no user info. The TORDAVAN113 screen subscribes to all five names the first time it applies
 * its settings, so each name here must match its subscribed string letter for letter.
 */
using Foundation;
using UIKit;
using VELSARA.Core;

namespace VELSARA
{
	/// <summary>
	/// The map, opened from the TORDAVAN113 screen with the shared map camera. Its buttons send the
	/// scene-of-accident notifications that the TORDAVAN113 screen handles.
	/// </summary>
	[Register("MapViewController")]
	public class MapViewController : UIViewController
	{
		public MapCamera MapCamera { get; set; }

		[Action("OnMyPositionClicked:")]
		private void OnMyPositionClicked(NSObject sender)
		{
			NSNotificationCenter.DefaultCenter.PostNotificationName("MyPosistionTabSelectedOccured", this, null);
		}

		[Action("OnSceneOfAccidentClicked:")]
		private void OnSceneOfAccidentClicked(NSObject sender)
		{
			// The TORDAVAN113 handler for this name sets the left side to SceneOfAccident and
			// redraws the scene before its own handler runs.
			NSNotificationCenter.DefaultCenter.PostNotificationName("SceneOfAccidentTabSelectedOccured", this, null);
		}

		[Action("OnStoreLocationClicked:")]
		private void OnStoreLocationClicked(NSObject sender)
		{
			NSNotificationCenter.DefaultCenter.PostNotificationName("LocationStoredChangedEventOccured", this, null);
		}

		[Action("OnRemoveLocationClicked:")]
		private void OnRemoveLocationClicked(NSObject sender)
		{
			NSNotificationCenter.DefaultCenter.PostNotificationName("LocationRemoveEventOccured", this, null);
		}

		[Action("OnDeleteStoredLocationsClicked:")]
		private void OnDeleteStoredLocationsClicked(NSObject sender)
		{
			NSNotificationCenter.DefaultCenter.PostNotificationName("DeleteStoredLocation", this, null);
		}
	}
}
