/*
 * Supplies the Mac work behind AbstractOpenVPNHelper, carried out through the privileged helper
 * client: starting OpenVPN and stopping every OpenVPN process. ConnectWork picks a free local port
 * between 30000 and 40000 and points the helper at the openvpn binary in the app's ovpn folder. It
 * also turns the helper's NSError, or a negative port, into an Exception for the base class
 * callback.
 */
using System;
using Utilizr;
using Utilizr.Async;
using Utilizr.Conversion;
using Utilizr.FileSystem;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Network;
using VPNShared;
using OVPN;
using Foundation;
using AppKit;
using System.Net.Sockets;
using System.IO;
using VPNShared.SoftwareUpdate;
using Engine.Mac.Extensions;

namespace Engine.Mac
{
    public class OpenVPNHelper : AbstractOpenVPNHelper
    {
        public OpenVPNHelper() : base()
        {
        }

        protected override void ConnectWork(string host, string mode, ConnectWorkCallback callback)
        {
            VPNApp.HelperClient.RunOpenVPN(
                server: host, // yes server/host is the same thing for us
                certificatePath: Loadable<Keys>.Instance.CertificateFilePath,
                mode: mode,
                verb: 30,
                port: NetUtil.GetAvailablePort(30000, 40000),
                execPath: Path.Combine(AppInfo.AppDirectory, "ovpn", "openvpn"),
                callback: (port, err) =>
            {
                // Either case becomes a failure, e.g. port -1 with no error gives the message
                // "returned port was -1"; on success the port is passed on with a null error.
                if (err != null || port < 0)
                {
                    Exception ex = err != null ? err.ToException() : new Exception($"Failed to connect via openvpn, returned port was {port}");
                    callback?.Invoke(port, ex);
                }
                else
                {
                    callback?.Invoke(port, null);
                }
            });
        }

        protected override void KillAllOpenVPNConnectionsWork(KillConnectionCallback callback)
        {
            VPNApp.HelperClient.StopAllOpenVPNProcesses(err =>
            {
                callback(err.ToException());
            });
        }
    }
}
