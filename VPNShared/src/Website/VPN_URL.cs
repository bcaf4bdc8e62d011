/*
 * Website pages the client can open; values count up from HOME = 0 in declaration order.
 */
using Utilizr.Async;
using Utilizr.Logable;
using Utilizr.Logging;
using Utilizr.Rest;

namespace VPNShared.Website
{
    public enum VPN_URL
    {
        HOME,
        HELP,
        ACCOUNT,
        UPGRADE,
        FORGOT_PASSWORD,
        SIGNUP
    }
}
