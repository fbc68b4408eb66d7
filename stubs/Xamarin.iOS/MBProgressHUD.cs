// Stand-in for the MBProgressHUD binding (iOS does not run on Linux): a HUD view that keeps its state and prints
// what it would show.
using System;
using UIKit;

namespace MBProgressHUD
{
	public enum MBProgressHUDMode
	{
		Indeterminate = 0,
		CustomView = 4,
		Text = 5,
	}

	public enum MBProgressHUDAnimation
	{
		ZoomIn = 2,
	}

	public class MTMBProgressHUD : UIView
	{
		public MTMBProgressHUD (UIView view) : base (view.Bounds)
		{
			Hidden = true;
		}

		public string LabelText { get; set; }
		public UIView CustomView { get; set; }
		public MBProgressHUDMode Mode { get; set; }
		public MBProgressHUDAnimation AnimationType { get; set; }
		public bool RemoveFromSuperViewOnHide { get; set; }

		public void Show (bool animated)
		{
			Hidden = false;
			Console.WriteLine ("[iOS] HUD: " + LabelText);
		}

		public void Hide (bool animated)
		{
			Hidden = true;
			if (RemoveFromSuperViewOnHide)
				RemoveFromSuperview ();
		}

		public void Hide (bool animated, double delay) =>
			System.Threading.Tasks.Task.Delay (TimeSpan.FromSeconds (delay)).ContinueWith (_ => BeginInvokeOnMainThread (() => Hide (animated)));
	}
}
