/*
 * One release: its version string and download URL.
 */
namespace VPNShared
{
    public class VersionItem
    {
        public VersionItem()
        {
        }

        public string version { get; set; }

        public string url { get; set; }
    }
}
