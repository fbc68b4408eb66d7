// Stand-in for iOS's CoreAnimation namespace (iOS does not run on Linux): layers and animations keep what is set;
// nothing is drawn or animated.
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace CoreAnimation
{
	public class CALayer : NSObject
	{
		readonly List<CALayer> sublayers = new List<CALayer> ();
		readonly Dictionary<string, CAAnimation> animations = new Dictionary<string, CAAnimation> ();

		public static CALayer Create () => new CALayer ();

		public CGRect Frame { get; set; }
		public CGColor BackgroundColor { get; set; }
		public CGColor BorderColor { get; set; }
		public nfloat BorderWidth { get; set; }
		public nfloat CornerRadius { get; set; }
		public bool MasksToBounds { get; set; }

		public void AddSublayer (CALayer layer) => sublayers.Add (layer);

		public void InsertSublayer (CALayer layer, int index) => sublayers.Insert (index, layer);

		/// <summary>
		/// Here the animation itself is kept, and a null key gets a made-up one; iOS keeps a copy,
		/// and an animation added without a key cannot be looked up.
		/// </summary>
		public void AddAnimation (CAAnimation animation, string key) => animations [key ?? "animation" + animations.Count] = animation;

		public CAAnimation AnimationForKey (string key) => animations.GetValueOrDefault (key);
	}

	public class CAGradientLayer : CALayer
	{
		public CGColor[] Colors { get; set; }
	}

	public class CAAnimation : NSObject
	{
		public double Duration { get; set; }
		public float RepeatCount { get; set; }
		public bool AutoReverses { get; set; }
	}

	public class CABasicAnimation : CAAnimation
	{
		public static CABasicAnimation FromKeyPath (string path) => new CABasicAnimation { KeyPath = path };

		public string KeyPath { get; private set; }
		public NSObject From { get; set; }
		public NSObject To { get; set; }
	}

	public class CATransaction : NSObject
	{
		/// <summary>The duration of implicit animations (0.25 s unless set).</summary>
		public static double AnimationDuration { get; set; } = 0.25;
	}
}
