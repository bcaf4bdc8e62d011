/*
 * Native-backed view registered with the Objective-C runtime so the nib can create it; both
 * construction paths, from a native handle or a decoded archive, call Initialize.
 */
using System;

using Foundation;
using AppKit;
using Util;
using VPNShared;
using Engine.Mac;

namespace GUI.Mac
{
	[Register ("SpeedWarningFreeUser")]
	public class SpeedWarningFreeUser : NSView
	{
		public SpeedWarningFreeUser(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export ("initWithCoder:")]
		public SpeedWarningFreeUser (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		void Initialize()
		{
		}
	}
}
