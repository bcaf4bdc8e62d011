/*
 * Installs the privileged VPN helper tool through a fresh helper client and returns whether it
 * succeeded.
 */
using libVPNNative;

namespace Engine.Mac
{
    public static class Setup
    {
        public static bool InstallVPNHelperTool()
        {
            var helperClient = new VPNHelperClient();
            return helperClient.InstallHelperTool();
        }
    }
}
