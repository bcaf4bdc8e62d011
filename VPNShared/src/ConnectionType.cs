/*
 * Tunnel protocol choices, numbered from 1, so a default zero value matches no named type.
 */
namespace VPNShared
{
    /// <summary>
    /// VPN tunnel types available for connection
    /// </summary>
    public enum ConnectionType
    {
        PPTP = 1,
        L2TP_IPSEC = 2,
        IKEV2 = 3,
        CISCO_IPSEC = 4,
        SSTP = 5,
        OPEN_VPN = 6
    }
}
