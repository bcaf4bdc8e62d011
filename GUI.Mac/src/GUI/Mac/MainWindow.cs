using System;

using Foundation;
using AppKit;

namespace GUI.Mac
{
	[Register ("MainWindow")]
	public class MainWindow : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public MainWindow (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public MainWindow (NSCoder coder) : base (coder)
		{
		}
        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        void ReleaseDesignerOutlets()
        {
        }
	}
}
