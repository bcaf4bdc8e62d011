using System;
using Foundation;
using AppKit;

namespace GUI.Mac.UI
{
	/// <summary>
	/// A layer-backed overlay that keeps mouse events from the views below it.
	/// </summary>
	[Register("TouchBlockView")]
	public class TouchBlockView : NSView
	{
		public TouchBlockView(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public TouchBlockView(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		void Initialize()
		{
			WantsLayer = true;
		}

		public override void MouseDown(NSEvent theEvent)
		{
		}

		public override void MouseUp(NSEvent theEvent)
		{
		}
	}
}
