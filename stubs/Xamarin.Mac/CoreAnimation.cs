// Stand-in for Xamarin.Mac's CoreAnimation (CALayer and its animations): layers keep their values,
// animations are kept by key and not played.
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace CoreAnimation
{
	public class CALayer : NSObject
	{
		readonly Dictionary<string, CAAnimation> animations = new Dictionary<string, CAAnimation>();

		public CGColor BackgroundColor { get; set; }
		public CGColor BorderColor { get; set; }
		public nfloat BorderWidth { get; set; }
		public nfloat CornerRadius { get; set; }
		public CGPoint Position { get; set; }
		public CGPoint AnchorPoint { get; set; } = new CGPoint(0.5, 0.5);

		/// <summary>
		/// Keeps the animation object itself, where Core Animation adds a copy, so later changes to
		/// it still show.
		/// </summary>
		public void AddAnimation(CAAnimation animation, string key) => animations[key ?? string.Empty] = animation;
		public void RemoveAnimation(string key) => animations.Remove(key);
		public string[] AnimationKeys => animations.Count == 0 ? null : animations.Keys.ToArray();
	}

	public class CAAnimation : NSObject
	{
		public double Duration { get; set; }
		public float RepeatCount { get; set; }
	}

	public class CABasicAnimation : CAAnimation
	{
		public string KeyPath { get; set; }
		public NSObject From { get; set; }
		public NSObject To { get; set; }
	}
}
