using ObjCRuntime;

namespace libVPNNative
{
	// Status of the helper's VPN connection; the first six follow NEVPNStatus
	[Native]
	public enum VPNConnectionStatus : long
	{
		Invalid = 0,
		Disonnected = 1,
		Connecting = 2,
		Connected = 3,
		Reconnecting = 4,
		Disconnecting = 5,
		InProgress = 6,
		Error = 7
	}

	[Native]
	public enum VPNConnectionType : long
	{
		Ikev2 = 0,
		L2Tp = 1,
		OpenVPN = 2
	}
}
