/*
 * User preferences stored in settings.jdat. The initializers give the values before any are
 * loaded: the live release stream, L2TP/IPsec, and welcome tips shown.
 */
using System.IO;
using Utilizr;
using Utilizr.Info;

namespace VPNShared
{
    public class Settings : Loadable<Settings>
    {
        public Settings() : base()
        {
        }

        public string ReleaseStream { get; set; } = UpdateManager.RELEASE_LIVE;
        public ConnectionType Protocol { get; set; } = ConnectionType.L2TP_IPSEC;
        public bool ShowWelcomeTips { get; set; } = true;

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "settings.jdat");
        }
    }
}
