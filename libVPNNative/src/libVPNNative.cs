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

		// -(void)addCallback:(void (^)(VPNConnectionStatus, NSError *))callback forConnectionWithName:(NSString *)name;
		[Export ("addCallback:forConnectionWithName:")]
		void AddCallback (VPNStatusCallback callback, string name);

		// -(void)getConnectionHostnameForConnectionWithName:(NSString *)name callback:(void (^)(NSString *, NSError *))callback;
		[Export ("getConnectionHostnameForConnectionWithName:callback:")]
		void GetConnectionHostnameForConnectionWithName (string name, VPNHostnameCallback callback);

		// -(void)getConnectionStatusForConnectionWithName:(NSString *)name callback:(void (^)(VPNConnectionStatus, NSError *))callback;
		[Export ("getConnectionStatusForConnectionWithName:callback:")]
		void GetConnectionStatusForConnectionWithName (string name, VPNStatusCallback callback);

		// -(void)getConnectionStartForConnectionWithName:(NSString *)name callback:(void (^)(NSDate *, NSError *))callback;
		[Export ("getConnectionStartForConnectionWithName:callback:")]
		void GetConnectionStartForConnectionWithName (string name, VPNStartCallback callback);

		// -(void)createConnectionWithHost:(NSString *)host username:(NSString *)username password:(NSString *)password type:(VPNConnectionType)type onDemand:(BOOL)onDemand sharedSecret:(NSString *)sharedSecret connectionName:(NSString *)connectionName callback:(void (^)(NSError *))callback;
		[Export ("createConnectionWithHost:username:password:type:onDemand:sharedSecret:connectionName:callback:")]
		void CreateConnectionWithHost (string host, string username, string password, VPNConnectionType type, bool onDemand, string sharedSecret, string connectionName, VPNErrorCallback callback);

		// -(void)connectServiceWithName:(NSString *)name callback:(void (^)(NSError *))callback;
		[Export ("connectServiceWithName:callback:")]
		void ConnectServiceWithName (string name, VPNErrorCallback callback);

		// -(void)disconnectServiceWithName:(NSString *)name removeOnDemand:(BOOL)removeOnDemand callback:(void (^)(NSError *))callback;
		[Export ("disconnectServiceWithName:removeOnDemand:callback:")]
		void DisconnectServiceWithName (string name, bool removeOnDemand, VPNErrorCallback callback);

		// -(void)runOpenVPNWithServer:(NSString *)server certificatePath:(NSString *)certificatePath mode:(NSString *)mode verb:(int)verb port:(int)port execPath:(NSString *)execPath callback:(void (^)(int, NSError *))callback;
		[Export ("runOpenVPNWithServer:certificatePath:mode:verb:port:execPath:callback:")]
		void RunOpenVPN (string server, string certificatePath, string mode, int verb, int port, string execPath, VPNPortCallback callback);

		// -(void)stopAllOpenVPNProcesses:(void (^)(NSError *))callback;
		[Export ("stopAllOpenVPNProcesses:")]
		void StopAllOpenVPNProcesses (VPNErrorCallback callback);

		// -(void)runShellWithScript:(NSString *)script callback:(void (^)(NSError *))callback;
		[Export ("runShellWithScript:callback:")]
		void RunShellWithScript (string script, VPNErrorCallback callback);
	}

	delegate void VPNErrorCallback (NSError error);

	delegate void VPNStatusCallback (VPNConnectionStatus status, NSError error);

	delegate void VPNHostnameCallback (NSString hostname, NSError error);

	delegate void VPNStartCallback (NSDate date, NSError error);

	delegate void VPNPortCallback (int port, NSError error);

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
