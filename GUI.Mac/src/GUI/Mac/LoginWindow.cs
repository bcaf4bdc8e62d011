using System;

using Foundation;
using AppKit;

namespace GUI.Mac
{
	[Register ("LoginWindow")]
	public class LoginWindow : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public LoginWindow (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public LoginWindow (NSCoder coder) : base (coder)
		{
		}

		#endregion


        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
	}
}
