using Foundation;
using UIKit;
using VELSARA.Core;

namespace VELSARA
{
	/// <summary>
	/// The map, opened from the TORDAVAN113 screen with the shared map camera.
	/// </summary>
	[Register("MapViewController")]
	public class MapViewController : UIViewController
	{
		public MapCamera MapCamera { get; set; }
	}
}
