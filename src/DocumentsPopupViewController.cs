using Foundation;
using UIKit;

namespace VELSARA
{
	/// <summary>
	/// The documents popover of the TORDAVAN113 screen.
	/// </summary>
	[Register("DocumentsPopupViewController")]
	public class DocumentsPopupViewController : UIViewController
	{
	}
}
