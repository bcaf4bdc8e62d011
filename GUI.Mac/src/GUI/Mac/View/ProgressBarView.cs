/*
 * Draws a horizontal progress bar: a blue subview anchored at the left whose width is the clamped
 * progress times the view's width.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using Util;

namespace GUI.Mac.View
{
	[Register("ProgressBarView")]
	public class ProgressBarView : NSView
	{
		NSView _bar;
		float _progress;

		public ProgressBarView(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public ProgressBarView(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		void Initialize()
		{
			WantsLayer = true;
			_bar = new NSView();
			_bar.WantsLayer = true;
			_bar.Layer.BackgroundColor = ColorHelper.BLUE_COLOR.CGColor;
			AddSubview(_bar);
		}

		/// <summary>
		/// Share done, from 0 to 1; the bar fills that share of the view's width.
		/// </summary>
		public float Progress
		{
			get { return _progress; }
			set
			{
				// Clamped to 0..1, so 1.4 fills the bar; the frame updates only when Progress is
				// set, not when the view resizes.
				_progress = Math.Max(0, Math.Min(1, value));
				_bar.Frame = new CGRect(0, 0, Bounds.Width * _progress, Bounds.Height);
			}
		}
	}
}
