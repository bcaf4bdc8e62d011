/*
 * Keeps the button's layer colour in step with the mouse. It uses the active colour while the
 * button is pressed, the highlight colour while the pointer is over it, and the base colour
 * otherwise. Active and highlight each fall back to the base colour when unset.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using Util;

namespace UI
{
	/// <summary>
	/// A flat button that paints its own background: normal, while pressed (active) and under the mouse (highlight).
	/// </summary>
	[Register("AppButton")]
	public class AppButton : NSButton
	{
		NSColor _backgroundColor = ColorHelper.GREEN_COLOR;
		NSColor _textColor = NSColor.White;

		public AppButton(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public AppButton(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		void Initialize()
		{
			WantsLayer = true;
			FocusRingType = NSFocusRingType.None;
			// An empty rect with InVisibleRect makes the tracking area follow the visible bounds,
			// and ActiveInKeyWindow limits hover to the key window.
			AddTrackingArea(new NSTrackingArea(CGRect.Empty, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect, this, null));
		}

		public NSColor BackgroundColor
		{
			get { return _backgroundColor; }
			set
			{
				_backgroundColor = value;
				Layer.BackgroundColor = value.CGColor;
			}
		}

		public NSColor BackgroundActiveColor { get; set; }

		public NSColor HighlightColor { get; set; }

		public NSColor TextColor
		{
			get { return _textColor; }
			set
			{
				_textColor = value;
				AttributedTitle = ButtonHelper.ButtonTitleWithString(Title, value, Font);
			}
		}

		public override void MouseDown(NSEvent theEvent)
		{
			Layer.BackgroundColor = (BackgroundActiveColor ?? BackgroundColor).CGColor;
			// The base MouseDown runs the button's tracking loop until release, so the next line
			// restores the colour after the press ends.
			base.MouseDown(theEvent);
			Layer.BackgroundColor = BackgroundColor.CGColor;
		}

		public override void MouseEntered(NSEvent theEvent)
		{
			Layer.BackgroundColor = (HighlightColor ?? BackgroundColor).CGColor;
		}

		public override void MouseExited(NSEvent theEvent)
		{
			Layer.BackgroundColor = BackgroundColor.CGColor;
		}
	}
}
