using System;

using Foundation;
using AppKit;
using GUI.Mac.UI;
using VPNShared;
using VPNShared.Servers;

namespace GUI.Mac.VIewController
{
	[Register ("QuickConnectView")]
	public class QuickConnectView : NSView
	{
		#region Constructors

		// Called when created from unmanaged code
		public QuickConnectView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public QuickConnectView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
            
		}

		#endregion
	}
}
