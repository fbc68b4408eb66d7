// Stand-in for iOS's CoreGraphics namespace (iOS does not run on Linux): points, sizes, rectangles, transforms
// and colours, computed for real.
using System;
using System.Linq;

namespace CoreGraphics
{
	public struct CGPoint
	{
		public CGPoint (nfloat x, nfloat y)
		{
			X = x;
			Y = y;
		}

		public nfloat X { get; set; }
		public nfloat Y { get; set; }
	}

	public struct CGSize
	{
		public CGSize (nfloat width, nfloat height)
		{
			Width = width;
			Height = height;
		}

		public nfloat Width { get; set; }
		public nfloat Height { get; set; }
	}

	public struct CGRect
	{
		public static readonly CGRect Empty;

		public CGRect (nfloat x, nfloat y, nfloat width, nfloat height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public nfloat X { get; set; }
		public nfloat Y { get; set; }
		public nfloat Width { get; set; }
		public nfloat Height { get; set; }
		public nfloat Top => Y;
		public nfloat Bottom => Y + Height;
	}

	public struct CGAffineTransform
	{
		public nfloat xx, yx, xy, yy, x0, y0;

		public CGAffineTransform (nfloat xx, nfloat yx, nfloat xy, nfloat yy, nfloat x0, nfloat y0)
		{
			this.xx = xx;
			this.yx = yx;
			this.xy = xy;
			this.yy = yy;
			this.x0 = x0;
			this.y0 = y0;
		}

		public static CGAffineTransform MakeIdentity () => new CGAffineTransform (1, 0, 0, 1, 0, 0);

		/// <summary>A rotation by the angle in radians (counter-clockwise in a y-up system, clockwise on screen).</summary>
		public static CGAffineTransform MakeRotation (nfloat angle)
		{
			var cos = (nfloat)Math.Cos (angle);
			var sin = (nfloat)Math.Sin (angle);
			return new CGAffineTransform (cos, sin, -sin, cos, 0, 0);
		}
	}

	public class CGColor
	{
		public CGColor (nfloat red, nfloat green, nfloat blue, nfloat alpha)
		{
			Components = new [] { red, green, blue, alpha };
		}

		public nfloat[] Components { get; }

		public override bool Equals (object obj) => obj is CGColor c && c.Components.SequenceEqual (Components);
		public override int GetHashCode () => Components.Aggregate (17, (h, c) => h * 31 + c.GetHashCode ());
	}
}
