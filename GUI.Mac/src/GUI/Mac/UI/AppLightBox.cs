using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace GUI.Mac.UI
{
	/// <summary>
	/// A dimmed overlay over the whole window that shows one content view in its middle.
	/// </summary>
	[Register("AppLightBox")]
	public class AppLightBox : TouchBlockView
	{
		NSView _content;

		public AppLightBox(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public AppLightBox(NSCoder coder) : base(coder)
		{
		}

		public NSView Content => _content;

		public void SetContent(NSView content)
		{
			CloseCurrentContent();

			_content = content;
			Layer.BackgroundColor = NSColor.FromDeviceWhite(0, 0.5f).CGColor;
			content.Frame = new CGRect((Bounds.Width - content.Frame.Width) / 2, (Bounds.Height - content.Frame.Height) / 2, content.Frame.Width, content.Frame.Height);
			AddSubview(content);

			// bring the box above the views that were added after it
			var parent = Superview;
			RemoveFromSuperview();
			parent.AddSubview(this);
			Hidden = false;
		}

		public void CloseCurrentContent()
		{
			if (_content != null)
			{
				_content.RemoveFromSuperview();
				_content = null;
			}

			Hidden = true;
		}
	}
}
