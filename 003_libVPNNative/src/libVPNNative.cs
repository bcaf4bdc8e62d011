using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
namespace libVPNNative {
	// @interface VPNHelperClient : NSObject <IVPNHelperStatusProtocol>
	[BaseType (typeof(NSObject))]
	[DisableDefaultCtor]
	interface VPNHelperClient : IIVPNHelperStatusProtocol
	{
		[Export ("init")]
		IntPtr Constructor ();

		// -(void)destroy;
		[Export ("destroy")]
		void Destroy ();

		// -(BOOL)installHelperTool;
		[Export ("installHelperTool")]
		bool InstallHelperTool ();		

		// -(void)invalidateHelperToolConnection;
		[Export ("invalidateHelperToolConnection")]
		void InvalidateHelperToolConnection ();
		
		// -(void)statusChanged:(VPNConnectionStatus)status;
		[Export ("statusChanged:")]
		void StatusChanged (VPNConnectionStatus status);
		
		// @property (readonly) double helperToolVersion;
		[Export ("helperToolVersion")]
		double HelperToolVersion { get; }
	}

	interface IIVPNHelperStatusProtocol {}

	// @protocol IVPNHelperStatusProtocol;
	[Protocol]
	[BaseType (typeof(NSObject))]
	interface IVPNHelperStatusProtocol
	{
		// @required -(void)statusChanged:(VPNConnectionStatus)status;
		[Abstract]
		[Export ("statusChanged:")]
		void StatusChanged (VPNConnectionStatus status);
	}
}
