/*
 * A plain view registered for the nib, adding no behaviour of its own.
 */
using System;

using Foundation;
using AppKit;

namespace GUI.Mac
{
	[Register ("WelcomeTips")]
	public class WelcomeTips : NSView
	{
		public WelcomeTips(IntPtr handle) : base(handle)
		{
		}

		[Export ("initWithCoder:")]
		public WelcomeTips (NSCoder coder) : base (coder)
		{
		}
	}
}
