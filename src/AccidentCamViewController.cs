using Foundation;
using UIKit;
using VELSARA.Core;

namespace VELSARA
{
	/// <summary>
	/// The accident camera, opened from the TORDAVAN113 screen's camera button with the shared map camera.
	/// </summary>
	[Register("AccidentCamViewController")]
	public class AccidentCamViewController : UIViewController
	{
		public MapCamera MapCamera { get; set; }
	}
}
