/*
 * Plain NSView subclass registered as ServerConnectView so the nib can create it; both
 * constructors run an empty Initialize.
 */
using System;
using Foundation;
using AppKit;

namespace XIB
{
	[Register("ServerConnectView")]
	public class ServerConnectView : NSView
	{
		#region Constructors

		public ServerConnectView(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public ServerConnectView(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		void Initialize()
		{
		}

		#endregion
	}
}
