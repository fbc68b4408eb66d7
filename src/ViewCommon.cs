/*
 * Shared look for the app's screens: fixed colours, Roboto fonts looked up by name, a gradient
 * backdrop, and a 0.3-second alpha fade.
 */
using UIKit;

namespace VELSARA
{
	public static class Colors
	{
		public static UIColor Primary
		{
			get { return UIColor.FromRGB(0x1E, 0x2A, 0x5A); }
		}

		public static UIColor RedE1
		{
			get { return UIColor.FromRGB(0xE1, 0x00, 0x0F); }
		}

		public static UIColor PurpleSemitransparent
		{
			get { return UIColor.FromRGBA(0x5B, 0x2C, 0x83, 0xB3); }
		}
	}

	public static class Fonts
	{
		public static UIFont roboto_regular(float size)
		{
			// UIFont.FromName gives null when no font of that name is installed, so callers get
			// null too.
			return UIFont.FromName("Roboto-Regular", size);
		}

		public static UIFont roboto_light(float size)
		{
			return UIFont.FromName("Roboto-Light", size);
		}
	}

	public static class ViewCommon
	{
		public enum FadeTo
		{
			Visible,
			Invisible,
		}

		/// <summary>Lays a gradient from the primary colour down to a lighter shade behind the view's content.</summary>
		public static void AddGradientToView(UIView view)
		{
			var gradient = new CoreAnimation.CAGradientLayer();
			// The frame is copied from the bounds once, so the gradient does not follow a later
			// resize of the view.
			gradient.Frame = view.Bounds;
			gradient.Colors = new[] { Colors.Primary.CGColor, UIColor.FromRGBA(0x1E, 0x2A, 0x5A, 0x99).CGColor };
			view.Layer.InsertSublayer(gradient, 0);
		}

		public static void Fade(UIView view, FadeTo to)
		{
			UIView.Animate(0.3, () =>
				{
					view.Alpha = to == FadeTo.Visible ? 1f : 0f;
				}
				, null
			);
		}
	}
}
