/*
 * Lifecycle states of a VPN connection; the default value is Disconnected (0).
 */
namespace VPNShared
{
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting
    }
}
