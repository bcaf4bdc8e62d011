/*
 * Branding and service settings loaded through Loadable; unlike the per-user files, this one is
 * read from beside the app, not from the data directory.
 */
using System.IO;
using Utilizr;
using Utilizr.Info;

namespace VPNShared
{
    /// <summary>
    /// Branding and service settings shipped with the app as data in Contents/Resources/config.jdat.
    /// </summary>
    public class Config : Loadable<Config>
    {
        public Config() : base()
        {
        }

        public string BrandName { get; set; }
        public string BrandUrl { get; set; }
        public string ApiServiceUrl { get; set; }
        public string SideMenuBackground { get; set; }
        public string LoginButtonColour { get; set; }
        public string LoginButtonTextColour { get; set; }
        public string MapPinType { get; set; }

        protected override string getLoadPath()
        {
            // GetFullPath resolves the ".." step. For an AppDirectory of /A.app/Contents/MacOS,
            // the result is /A.app/Contents/Resources/config.jdat.
            return Path.GetFullPath(Path.Combine(AppInfo.AppDirectory, "../Resources/config.jdat"));
        }
    }
}
